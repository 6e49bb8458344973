using System;
using System.Linq;
using Google.GData.Client;
using NUnit.Framework;

namespace Zaltatra.Forms.Client.Tests
{
    [TestFixture]
    public class ControlTypeTest : AtomTest
    {
        /// <summary>
        /// Our base test form type
        /// </summary>
        private FormTypeEntry TestFormType;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ControlTypeTest()
            : base(typeof(ControlTypeTest).Name)
        {
        }

        /// <summary>
        /// Upload our base form type.
        /// </summary>
        [SetUp]
        public override void SetUp()
        {
            // The base setup runs first because the upload below goes through TestApplication.
            base.SetUp();

            // Each test gets a freshly uploaded form type, so entries inserted through its control
            // type feed never outlive the test.
            TestFormType = TestApplication.FormTypeFeed.UploadAndInsertFormType(
                Constants.TEST_FORM_ZIP, true);
        }

        /// <summary>
        /// Remove our base form type
        /// </summary>
        [TearDown]
        public override void TearDown()
        {
            // Removal of the uploaded form type is wrapped so that a failure here cannot skip the
            // base teardown below.
            try
            {
                // SetUp may have thrown before the upload returned, leaving the field null; there
                // is then nothing to remove.
                if (TestFormType != null)
                {
                    TearDownFormType(TestFormType);
                }
            }
            finally
            {
                // Runs in finally so the base fixture is always torn down, even when removing the
                // uploaded form type throws.
                base.TearDown();
            }
        }

        /// <summary>
        /// Test getting the ControlTypeFeed
        /// </summary>
        [Test]
        public void TestControlTypeFeed()
        {
            //Get our query
            ControlTypeQuery query = this.Service.CreateControlTypeQuery();

            //Query our control types.
            ControlTypeFeed feed = this.Service.Query(query);

            //Did we get the feed
            Assert.IsNotNull(feed);

            //Confirm the feed is not null and has values
            Assert.IsNotNull(feed.Entries);
            // The service is expected to ship a non-empty built-in catalogue of control types.
            Assert.IsTrue(feed.Entries.Count > 0);

            // Traced only after the checks pass, so a failing run prints nothing.
            TraceXml(feed);
        }

        /// <summary>
        /// Test getting a single ControlTypeEntry
        /// </summary>
        [Test]
        public void TestGetControlTypeEntry()
        {
            //Get our query
            ControlTypeQuery query = this.Service.CreateControlTypeQuery();

            //Query our control types.
            ControlTypeFeed feed = this.Service.Query(query);

            //Did we get the feed
            Assert.IsNotNull(feed);

            //Confirm the feed is not null and has values
            Assert.IsNotNull(feed.Entries);
            // Entries[0] below throws on an empty feed, so emptiness is reported here as a plain
            // assertion failure.
            Assert.IsTrue(feed.Entries.Count > 0);

            //Get the first entry
            AtomEntry atomEntry = feed.Entries[0];

            //Get the specified entry.
            ControlTypeEntry entry = this.Service.GetControlType(
                atomEntry.Id.Uri.ToString());

            //Did we get something
            Assert.IsNotNull(entry);

            //Make sure they are not the same object
            Assert.AreNotSame(atomEntry, entry);

            //Make sure the ids are the same
            Assert.AreEqual(atomEntry.Id, entry.Id);
        }

        /// <summary>
        /// Test the ControlTypeFeed queries
        /// </summary>
        [Test]
        public void TestGetControlTypeEntryExtensions()
        {
            //A new FormTypeEntry
            FormTypeEntry typeEntry = null;
            // The extra form type is removed in finally so a failed assertion below does not leave
            // it on the server.
            try
            {
                typeEntry = TestApplication.FormTypeFeed.UploadAndInsertFormType(
                    Constants.TEST_CONTROL_TYPE_SIMPLE_FORM_ZIP, true);

                //Get our query, for the control types of the uploaded form type
                ControlTypeQuery query = this.Service.CreateControlTypeQuery(typeEntry.ControlTypeFeedLink.HRef.ToString());

                //And run it
                ControlTypeFeed feed = this.Service.Query(query);
                TraceXml(feed);

                // Only the first entry is checked; the cast yields null, and the asserts then
                // throw a NullReferenceException rather than fail cleanly, if the feed returns
                // some other entry type.
                ControlTypeEntry entry = feed.Entries[0] as ControlTypeEntry;
                Assert.IsFalse(entry.IsReadOnly);
                Assert.IsFalse(entry.IsRequired);
            }
            finally
            { 
                // Null when the upload itself threw, in which case nothing was created to remove.
                if (typeEntry != null)
                {
                    TearDownFormType(typeEntry);
                }
            }
        }

        /// <summary>
        /// Test inserting a ControlType.
        /// </summary>
        [Test]
        public void TestInsertControlType()
        {
            //Get the control type feed from the form type
            ControlTypeFeed feed = TestFormType.ControlTypeFeed;

            //Create our entry
            ControlTypeEntry entry = feed.CreateEntry();

            //Set some parameters.
            entry.Title = new AtomTextConstruct() { Text = "ABC123" };

            //Insert.
            ControlTypeEntry newEntry = this.Service.Insert(feed, entry);

            // Unlike update and delete, adding a control type to a form type's feed is allowed.
            Assert.IsNotNull(newEntry);
        }

        /// <summary>
        /// Test updating a ControlType.  This test asserts that an
        /// exception should be thrown because updating a control type
        /// is not allowed.
        /// </summary>
        [Test]
        [ExpectedException(typeof(GDataRequestException))]
        public void TestCannotUpdateControlType()
        {
            //Get the control type feed from the form type
            ControlTypeFeed feed = TestFormType.ControlTypeFeed;

            //Create our entry
            ControlTypeEntry entry = feed.CreateEntry();

            //Set some parameters.
            entry.Title = new AtomTextConstruct() { Text = "ABC123" };

            //Insert.
            ControlTypeEntry newEntry = this.Service.Insert(feed, entry);

            // Insert must succeed so the exception expected by the attribute can only come from
            // the update step.
            Assert.IsNotNull(newEntry);

            //Modify its state
            newEntry.Title.Text = "XYZ789";

            //Update.  This should fail because updating a control type isn't
            //supported.
            newEntry = newEntry.Update() as ControlTypeEntry;

            // Reached only if Update returns without throwing; the ExpectedException attribute
            // then fails the test.
            Assert.IsNotNull(newEntry);
        }

        /// <summary>
        /// Test deleting a ControlType.  This test asserts that an
        /// exception should be thrown because deleting a control type
        /// is not allowed.
        /// </summary>
        [Test]
        [ExpectedException(typeof(GDataRequestException))]
        public void TestCannotDeleteControlType()
        {
            //Get the control type feed from the form type
            ControlTypeFeed feed = TestFormType.ControlTypeFeed;

            //Create our entry
            ControlTypeEntry entry = feed.CreateEntry();

            //Set some parameters.
            entry.Title = new AtomTextConstruct() { Text = "ABC123" };

            //Insert the entry.
            ControlTypeEntry newEntry = this.Service.Insert(feed, entry);

            //Check that we inserted it
            Assert.IsNotNull(newEntry);

            //Delete
            newEntry.Delete();
        }

        /// <summary>
        /// Test the parent links of a ControlType
        /// </summary>
        [Test]
        public void TestControlParentLink()
        {
            //Get our query
            ControlTypeQuery query = 
                this.Service.CreateControlTypeQuery();

            //Query our control types.
            ControlTypeFeed feed = this.Service.Query(query);

            // Assumes at least one control type exists, as the feed test asserts.
            ControlTypeEntry entry = feed.Entries[0] as ControlTypeEntry;
            // Every control type, including the first, must carry a link with relation "parent".
            AssertLink(entry.ParentControlTypeLink, "parent");
        }
    }
}
