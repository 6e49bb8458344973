/*
 * Tests the document-type feeds that a schema or a form type exposes, against a live server
 * reached through the base class's Service and TestApplication. Each test creates server-side
 * state first, either a schema uploaded from a zip or XSD or a form type uploaded from a zip. It
 * then reads the document-type feed and removes what it created in a finally block, so a failed
 * assertion still cleans up. The third test copies the document types of a purchase-order schema
 * into a form type and checks which of the resulting types may be deleted.
 */
using System;
using System.Collections.Generic;

using NUnit.Framework;

using Google.GData.Client;


namespace Zaltatra.Forms.Client.Tests
{
    [TestFixture]
    public class DocumentTypeTest : AtomTest
    {
        /// <summary>
        /// Passes the class name to the base constructor, the same pattern every fixture in this
        /// document uses.
        /// </summary>
        public DocumentTypeTest()
            : base(typeof(DocumentTypeTest).Name)
        {
        }

        [SetUp]
        public override void SetUp()
        {
            base.SetUp();
        }

        [TearDown]
        public override void TearDown()
        {
            base.TearDown();
        }

        [Test]
        public void TestGetDocumentTypeEntry()
        {
            SchemaEntry testSchemaEntry = null;
            try
            {
                // The arguments are the zip, the XSD file name inside it and a name. The entry is
                // declared outside try so that finally can tear it down.
                testSchemaEntry = TestApplication.SetupSchemaZip(Constants.EMPLOYEE_XSD_ZIP, "Employee.xsd", "testSchema");

                DocumentTypeFeed feed = testSchemaEntry.DocumentTypeFeed;

                Assert.IsNotNull(feed);
                Assert.IsNotNull(feed.Entries);

                Assert.IsTrue(feed.Entries.Count > 0);
                AtomTest.TraceXml(feed);

                foreach (DocumentTypeEntry entry in feed.Entries)
                {
                }
            }
            finally
            {
               // The entry stays null when setup threw, and then there is nothing to remove.
               if (testSchemaEntry != null) TearDownSchema(testSchemaEntry);
            }
        }

        /// <summary>
        /// Passes only if a GDataRequestException escapes the method. Teardown in finally still
        /// runs first. An assertion failure earlier raises AssertionException, which does not
        /// match, so it fails the test.
        /// </summary>
        [Test]
        [ExpectedException(typeof(GDataRequestException))]
        public void TestCannotDeleteDocumentTypeEntry()
        {
            SchemaEntry purchaseOrderSchemaEntry = null;
            try
            {
                purchaseOrderSchemaEntry = TestApplication.SetUpSchema(Constants.PURCHASE_ORDER_XSD, null);

                DocumentTypeFeed feed = purchaseOrderSchemaEntry.DocumentTypeFeed;

                Assert.IsNotNull(feed);
                Assert.IsNotNull(feed.Entries);

                Assert.IsTrue(feed.Entries.Count > 0);

                // The title is the schema's target namespace followed by "#" and the element name.
                DocumentTypeEntry commentType = feed.FindByTitle("http://tempuri.org/po.xsd#comment");
                Assert.IsNotNull(commentType);

                // Fetches the same entry again by its id URI to show it can be read on its own
                // before the delete is tried.
                string commentTypeEntryUri = ((Uri)commentType.Id.Uri).ToString();
                DocumentTypeEntry entry = Service.GetDocumentType(commentTypeEntryUri);
                Assert.IsNotNull(entry);
                // Expected to throw GDataRequestException, because the server refuses the delete.
                commentType.Delete();
            }
            finally
            {
                if (purchaseOrderSchemaEntry != null) TearDownSchema(purchaseOrderSchemaEntry);
            }
        }

        [Test]
        public void TestAddSchemaElementsToFormType()
        {
            SchemaEntry purchaseOrderSchemaEntry = null;
            FormTypeEntry typeEntry = null;
            try
            {
                // Holds distinct titles only, so a title seen both in the form type and in the
                // schema is counted once.
                List<String> docTypeTitles = new List<string>();
                typeEntry = TestApplication.FormTypeFeed.UploadAndInsertFormType(Constants.TEST_FORM_ZIP, true);
                DocumentTypeFeed typeDocTypesFeed = typeEntry.DocumentTypeFeed;

                foreach (DocumentTypeEntry typeEntryDocType in typeDocTypesFeed)
                {
                    if (!docTypeTitles.Contains(typeEntryDocType.Title.Text))
                    {
                        docTypeTitles.Add(typeEntryDocType.Title.Text);
                    }
                }

                purchaseOrderSchemaEntry = TestApplication.SetUpSchema(Constants.PURCHASE_ORDER_XSD, null);
                DocumentTypeFeed pofeed = purchaseOrderSchemaEntry.DocumentTypeFeed;

                foreach (DocumentTypeEntry poEntryDocType in pofeed)
                {
                    AtomEntry newEntry;
                    // CreateEntry builds an entry for the form type's feed from the schema's
                    // entry. Insert posts it and returns the server's copy, whose title is then
                    // recorded.
                    DocumentTypeEntry documentType = typeDocTypesFeed.CreateEntry(poEntryDocType);
                    newEntry = typeDocTypesFeed.Insert(documentType);
                    if (!docTypeTitles.Contains(newEntry.Title.Text))
                    {
                        docTypeTitles.Add(newEntry.Title.Text);
                    }
                }

                // Rereads the feed from the form type so the count reflects the server after all
                // inserts, not the snapshot taken before them.
                typeDocTypesFeed = typeEntry.DocumentTypeFeed;

                // Holds only if the feed has exactly one entry per distinct title. For example, 2
                // original types plus 3 new schema titles must give 5 entries.
                Assert.IsTrue(typeDocTypesFeed.Entries.Count == docTypeTitles.Count);
                foreach (DocumentTypeEntry documentType in typeDocTypesFeed.Entries)
                {
                    // Titles containing "#form" or "#default" mark types the server must refuse to
                    // delete. Every other type must delete without error.
                    Boolean formActivityType = documentType.Title.Text.Contains("#form");
                    Boolean defaultActivityType = documentType.Title.Text.Contains("#default");
                    if (!formActivityType && !defaultActivityType)
                    {
                        try
                        {
                            documentType.Delete();
                        }
                        catch (Exception e)
                        {
                            Assert.Fail("Deleting non-default documentType should be allowed from " + typeEntry + ": " + e);
                        }
                    }
                    else
                    {
                        try
                        {
                            documentType.Delete();
                            Assert.Fail("Deleting default documentType should not be allowed from " + typeEntry);
                        }
                        catch (AssertionException) { throw; }
                        catch (Exception) { }
                    }
                }
            }
            finally
            {
                if (purchaseOrderSchemaEntry != null) TearDownSchema(purchaseOrderSchemaEntry);
                if (typeEntry != null) TearDownFormType(typeEntry);
            }
        }
    }
}
