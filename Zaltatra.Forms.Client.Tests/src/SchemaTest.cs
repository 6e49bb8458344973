/*
 * NUnit tests for schema entries, run against the service and test application that the inherited
 * AtomTest base supplies. Most tests upload the purchase-order XSD through
 * TestApplication.SetUpSchema, use Service to query, fetch, update or read it, and delete it again
 * with TearDownSchema in a finally block. Doing so keeps the uploaded schema from outliving its
 * test when an assertion fails. SetUp and TearDown only pass control to the base class.
 */
using Google.GData.Client;
using NUnit.Framework;
using System;
using System.IO;

namespace Zaltatra.Forms.Client.Tests
{
    [TestFixture]
    public class SchemaTest : AtomTest
    {
        /// <summary>
        /// The class name is handed to the base constructor.
        /// </summary>
        public SchemaTest() : base(typeof(SchemaTest).Name) { }

        [SetUp]
        public override void SetUp() {
            base.SetUp();
        }

        [TearDown]
        public override void TearDown() {
            base.TearDown();
        }

        [Test]
        public void TestGetSchemaFeed() {
            // Uploading a schema first gives the feed at least one entry, which the Count > 0
            // assertion depends on.
            SchemaEntry se = TestApplication.SetUpSchema(Constants.PURCHASE_ORDER_XSD, null);
            try {
                SchemaQuery query = Service.CreateSchemaQuery(null);
                SchemaFeed feed = Service.Query(query);
                Assert.IsNotNull(feed);
                TraceXml(feed);
                Assert.IsTrue(feed.Entries.Count > 0);
            }
            finally {
                // The null check lets the finally block run when SetUpSchema returned no entry.
                if (se != null) {
                    TearDownSchema(se);
                }
            }
        }

        [Test]
        public void TestCreateEntryForOwner() {
            // No schema is uploaded here. The entry is only built from the application's schema
            // feed, so nothing needs to be torn down.
            SchemaEntry entry = (SchemaEntry)TestApplication.SchemaFeed.CreateEntry(TestApplication);
            Assert.AreEqual(TestApplication.Id.Uri.ToString(), entry.OwnerId);
        }

        [Test]
        public void TestGetSchemaEntry() {
            SchemaEntry se = TestApplication.SetUpSchema(Constants.PURCHASE_ORDER_XSD, null);
            try {
                //Use the Id from the SchemaEntry
                SchemaEntry entry = Service.GetSchema(se.Id.Uri.ToString());
                Assert.IsNotNull(entry);
                TraceXml(entry);
                Assert.IsTrue(entry.Id.Uri == se.Id.Uri);
            } finally {
                if (se != null) {
                    TearDownSchema(se);
                }
            }
        }

        [Test]
        public void TestUpdateAndDeleteSchema() {
            SchemaEntry entry = TestApplication.SetUpSchema(Constants.PURCHASE_ORDER_XSD, null);
            try {
                entry.Title.Text = "My New Title";
                // Update returns the server's copy. The local variable is replaced so that both
                // the assertion and the cleanup in finally use that returned entry.
                entry = entry.Update() as SchemaEntry;
                Assert.IsTrue(entry.Title.Text.Equals("My New Title"));
            } finally {
                if (entry != null) {
                    TearDownSchema(entry);
                }
            }
        }

        [Test]
        public void TestGetSchemaExtensions() {
            SchemaEntry se = TestApplication.SetUpSchema(Constants.PURCHASE_ORDER_XSD, null);
            try {
                SchemaEntry entry = Service.GetSchema(se.Id.Uri.ToString());
                Assert.IsNotNull(entry);
                TraceXml(entry);
                Assert.IsTrue(entry.Id.Uri == se.Id.Uri);
                
                String ownerId = entry.OwnerId;
                String applicationId = TestApplication.Id.Uri.ToString();
                Assert.AreEqual(ownerId, applicationId);
                // A schema uploaded by the test is owned by the application, so it should not be
                // marked as a system schema.
                Assert.IsFalse(entry.IsSystem);
            } finally {
                if (se != null) {
                    TearDownSchema(se);
                }
            }
        }

        [Test]
        public void TestSchemaDocumentTypeFeed() {
            SchemaEntry se = TestApplication.SetUpSchema(Constants.PURCHASE_ORDER_XSD, null);
            try {
                SchemaQuery query = Service.CreateSchemaQuery(null);
                SchemaFeed feed = Service.Query(query);
                Assert.IsNotNull(feed);
                Assert.IsTrue(feed.Entries.Count > 0);
                foreach (SchemaEntry entry in feed.Entries) {
                    // Every entry in the feed is checked, including schemas this test did not
                    // create. Each must expose a doctypes link and a loadable document type feed.
                    AssertLink(entry.DocumentTypeFeedLink, "doctypes");
                    DocumentTypeFeed docTypeFeed = entry.DocumentTypeFeed;
                    Assert.IsNotNull(docTypeFeed);
                    foreach (DocumentTypeEntry docType in docTypeFeed.Entries) {
                        TraceXml(docType);
                    }
                }
            }
            finally {
                if (se != null) {
                    TearDownSchema(se);
                }
            }
        }

        [Test]
        public void TestSchemaGetContent() {
            SchemaEntry se = TestApplication.SetUpSchema(Constants.PURCHASE_ORDER_XSD, null);
            // The assertion sits outside the try, so a null entry fails the test before the
            // finally block would call TearDownSchema on it.
            Assert.IsNotNull(se);
            try {
                Stream resp = Service.QueryContent(se.Content);
                Assert.IsNotNull(resp);
                // Disposing the StreamReader also closes the content stream returned by
                // QueryContent.
                using (StreamReader reader = new StreamReader(resp))
                {
                    String xml = reader.ReadToEnd();
                    Assert.IsNotNull(xml);
                }
            } finally {
                TearDownSchema(se);
            }
        }
    }
}
