/*
 * Base fixture and tests that run Atom-feed operations for applications, form types, schemas and
 * scripts against a live forms service. AtomTest.SetUp opens one service session per test,
 * resolves the test user and inserts a fresh application named after the fixture. Each test then
 * works through that shared Service, TestUser and TestApplication. TearDown deletes the
 * application and logs out. SetUp asserts that Service is null, so each SetUp must be preceded by
 * a TearDown, or be the first run.
 */
using System;
using System.IO;
using NUnit.Framework;
using Google.GData.Client;

namespace Zaltatra.Forms.Client.Tests
{
    /// <summary>
    /// Abstract Class for AtomTest
    /// </summary>
    public abstract class AtomTest : Constants
    {
        /// <summary>
        /// The name given here becomes the title of the application that SetUp inserts for every
        /// test.
        /// </summary>
        protected AtomTest(String appName)
        {
            this.AppName = appName;
        }

        public FormsService Service
        {   
            get; private set;
        }

        public String AppName
        {
            get; private set;
        }

        public UserEntry TestUser
        {
            get; private set;
        }

        public ApplicationEntry TestApplication
        {
            get; private set;
        }

        public virtual void SetUp()
        {
            // Guards against a second SetUp without a TearDown in between, which would otherwise
            // leak the earlier session.
            Assert.IsNull(Service);

            Service = new FormsService(BASE_URL, APP_NAME);
            // Login must come first, because GetUser and SetUpApplication both go through this
            // service.
            Service.Login(TEST1_USR, "test1");
            TestUser = Service.GetUser(TEST1_USR.Split('@')[0]);

            TestApplication = SetUpApplication(AppName);
        }

        public virtual void TearDown()
        {
            // The try/finally makes sure logout still runs if deleting the application throws.
            try
            {
                if (TestApplication != null)
                {
                    TearDownApplication(TestApplication);
                }
            }
            finally // make sure we log out of service
            {
                if (Service != null)
                {
                    Service.Logout();
                    // Resetting to null lets the guard in the next SetUp pass.
                    Service = null; 
                }
            }
        }

        /// <summary>
        /// Reads the application feed, builds a new entry from it, titles it and inserts it, then
        /// returns the entry that Insert gives back rather than the local draft. A null Self link
        /// fails the test, so the entry must be readable after the insert.
        /// </summary>
        protected ApplicationEntry SetUpApplication(String appName)
        {
            ApplicationQuery query = Service.CreateApplicationQuery();
            ApplicationFeed feed = Service.Query(query);
            ApplicationEntry entry = feed.CreateEntry();
            entry.Title.Text = appName;
            entry = feed.Insert(entry);
            Assert.IsNotNull(entry.Self);

            return entry;
        }

        protected void TearDownApplication(ApplicationEntry entry)
        {
            // Any exception is swallowed here, a failed assertion included, so cleanup never fails
            // a test. After Delete, Self is expected to be null.
            try
            {
                entry.Delete();
                entry = entry.Self;
                Assert.IsNull(entry);
            }
            catch (Exception)
            {
                //no-op
            }
        }

        /// <summary>
        /// Returns null when the entry is null or has no content source. Otherwise it fetches the
        /// content's absolute URI through the service that the entry itself carries, and the caller
        /// owns the returned stream.
        /// </summary>
        protected Stream DownloadFormType(FormTypeEntry ftEntry)
        {
            if (ftEntry == null)
            {
                return null;
            }    
            if (ftEntry.Content.Src == null)
            {
                return null;
            }   

            String strUri = ftEntry.Content.AbsoluteUri; 
            FormsService zaltatraService = ftEntry.FormsService;
            Uri uri = new Uri(strUri);
            Stream stream = zaltatraService.Query(uri);
            
            return stream;
        }

        protected void TearDownFormType(FormTypeEntry entry)
        {
            try
            {
                entry.Delete();
                entry = entry.Self;
                Assert.IsNull(entry);
            }
            catch (Exception)
            {
                //no-op
            }
        }

        /// <summary>
        /// Works the same way as TearDownApplication: it deletes the schema, and any error is
        /// ignored.
        /// </summary>
        protected void TearDownSchema(SchemaEntry entry)
        {
            try
            {
                entry.Delete();
                entry = entry.Self;
                Assert.IsNull(entry);
            }
            catch (Exception)
            {
                //no-op
            }
        }

        /// <summary>
        /// Passes only when the link exists, has both an href and a rel, and the rel exactly
        /// matches the expected string.
        /// </summary>
        public void AssertLink(AtomLink link, String rel)
        {
            Assert.IsNotNull(link);
            Assert.IsNotNull(link.HRef);
            Assert.IsNotNull(link.Rel);
            Assert.IsTrue(link.Rel.Equals(rel));
        }

        /// <summary>
        /// Trace the XML of any atom-based object we're given.
        /// </summary>
        /// <param name="atomBase"></param>
        public static void TraceXml(AtomBase atomBase)
        {
            String str = Util.ToXml(atomBase);
            Console.Error.WriteLine(str);
        }

        public static String ToXml(AtomBase atomBase)
        {
            return Util.ToXml(atomBase);
        }

        public static String CreateFileName()
        {
            return string.Format("{0}{1}{2}.pdf", Environment.GetFolderPath(Environment.SpecialFolder.Personal), Path.DirectorySeparatorChar, DateTime.Now.Ticks);
        }
    }

    /// <summary>
    /// Test the operations involving Applications and Atom. 
    /// </summary>
    [TestFixture]
    public class ApplicationTest : AtomTest
    {
        /// <summary>
        /// The class name becomes the application title, so every test here runs against an
        /// application titled "ApplicationTest".
        /// </summary>
        public ApplicationTest()
            : base(typeof(ApplicationTest).Name)
        {
        }

        [SetUp]
        public override void SetUp() {
            base.SetUp();
        }
		
        [TearDown]
        public override void TearDown() {
            base.TearDown();
        }

        [Test]
        public void TestGetAppFeed()
        {
            ApplicationQuery query = Service.CreateApplicationQuery();
            ApplicationFeed feed = Service.Query(query);

            Assert.IsNotNull(feed);
            Assert.IsNotNull(feed.Entries);
            Assert.IsTrue(feed.Entries.Count > 0);

            // AreNotSame together with AreEqual shows that the feed returned a newly parsed object
            // that carries the same Id as the one inserted in SetUp.
            AtomEntry entry = feed.Entries.FindById(TestApplication.Id);
            Assert.IsNotNull(entry);
            Assert.AreNotSame(entry, TestApplication);
            Assert.AreEqual(entry.Id, TestApplication.Id);
        }

        [Test]
        public void TestGetAppEntry()
        {
            String uri = TestApplication.Id.Uri.ToString(); 
            ApplicationEntry entry = Service.GetApplication(uri);

            Assert.IsNotNull(entry);
            Assert.AreNotSame(entry, TestApplication);
            Assert.AreEqual(entry.Id, TestApplication.Id);
        }

        [Test]
        public void TestGetAppFeedOwner()
        {
            // The feed is built directly on the service's base URI, with no query. The test then
            // expects Owner to resolve the user whose Id has just been assigned to OwnerId.
            ApplicationFeed feed = new ApplicationFeed(Service.BaseUri, Service);

            String ownerId = feed.OwnerId = TestUser.Id.Uri.ToString();
            Assert.IsFalse(String.IsNullOrEmpty(ownerId));

            UserEntry owner = feed.Owner;
            Assert.IsNotNull(owner);

            Assert.AreEqual(owner.Id, TestUser.Id);
        }

        [Test]			
        public void TestGetAppEntryOwner()
        {
            ApplicationEntry entry = this.TestApplication;

            // The owner of the application inserted in SetUp must be the logged-in test user.
            String ownerId = entry.OwnerId;
            Assert.IsFalse(String.IsNullOrEmpty(ownerId));

            UserEntry owner = entry.Owner;
            Assert.IsNotNull(owner);

            Assert.AreEqual(owner.Id, TestUser.Id);
            
        }

        [Test]
        public void TestGetFormTypeFeed()
        {
            FormTypeEntry entry = null;
            try
            {
                // The uploaded form type must show up in the application's form-type feed, which
                // is fetched after the upload.
                entry = TestApplication.FormTypeFeed.UploadAndInsertFormType(Constants.FORMTYPE_ATOM_TEST_ZIP, true);
                Assert.IsNotNull(entry);
                AssertLink(TestApplication.FormTypeFeedLink, "formtypes");

                FormTypeFeed feed = TestApplication.FormTypeFeed;
                Assert.IsNotNull(feed);
                TraceXml(feed);
                TraceXml(entry);

                Assert.IsTrue(feed.Entries.Count > 0);

                FormTypeEntry foundEntry = feed.FindById(entry.Id);
                Assert.IsNotNull(foundEntry);
                Assert.AreNotSame(foundEntry, entry);
                Assert.AreEqual(foundEntry.Id, entry.Id);

                foreach (AtomEntry formTypeEntry in feed.Entries)
                {
                    Console.Error.WriteLine("\t" + formTypeEntry);
                }
            }
            finally
            {
                if (entry != null)
                {
                    // This calls Delete directly instead of TearDownFormType, so an error during
                    // cleanup here surfaces as a test failure.
                    entry.Delete();
                }
            }
        }

        [Test]
        public void TestGetFlowTypeFeed()
        {
            FormTypeEntry entry = null;
            try
            {
                // The same zip-upload path as the form-type test, but with the flag set to false
                // and a flow package, which the test then looks for in FlowTypeFeed.
                entry = TestApplication.FormTypeFeed.UploadAndInsertFormType(Constants.TEST_FLOW_ZIP, false);
                Assert.IsNotNull(entry);
                AssertLink(TestApplication.FlowTypeFeedLink, "formtypes");

                FormTypeFeed feed = TestApplication.FlowTypeFeed;
                Assert.IsNotNull(feed);
                TraceXml(feed);
                TraceXml(entry);

                Assert.IsTrue(feed.Entries.Count > 0);

                FormTypeEntry foundEntry = feed.FindById(entry.Id);
                Assert.IsNotNull(foundEntry);
                Assert.AreNotSame(foundEntry, entry);
                Assert.AreEqual(foundEntry.Id, entry.Id);

                foreach (AtomEntry formTypeEntry in feed.Entries)
                {
                    Console.Error.WriteLine("\t" + formTypeEntry);
                }
            }
            finally
            {
                if (entry != null)
                {
                    entry.Delete();
                }
            }
        }

        [Test]
        public void TestGetSchemaFeed()
        {
            SchemaEntry entry = null;
            try
            {
                // The schema is added through the application before the schema feed is read, so
                // the feed must contain it.
                entry = TestApplication.SetUpSchema(TEST_FORM_XSD);
                Assert.IsNotNull(entry);
                AssertLink(TestApplication.SchemaFeedLink, "schemas");

                SchemaFeed feed = TestApplication.SchemaFeed;
                Assert.IsNotNull(feed);

                TraceXml(feed);
                TraceXml(entry);
                Assert.IsTrue(feed.Entries.Count > 0);

                SchemaEntry foundEntry = feed.FindById(entry.Id);
                Assert.IsNotNull(foundEntry);
                Assert.AreNotSame(foundEntry, entry);
                Assert.AreEqual(foundEntry.Id, entry.Id);

                foreach (AtomEntry schemaEntry in feed.Entries)
                {
                    Console.Error.WriteLine("\t" + schemaEntry);
                }
            }
            finally
            {
                if (entry != null)
                {
                    TearDownSchema(entry);
                }
            }
        }

        [Test]
        public void TestInsertAndDelete()
        {
            ApplicationFeed feed = TestUser.ApplicationFeed;
            // A read-only feed would reject the insert below.
            Assert.IsFalse(feed.ReadOnly);
            ApplicationEntry entry = feed.CreateEntry();
            entry.Title.Text = "TestInsertAndDelete";
            entry = feed.Insert(entry);
            Assert.IsNotNull(entry);
            Assert.IsNotNull(entry.Self);
            entry.Delete();
            // After Delete, the entry is expected to have no reachable Self link.
            entry = entry.Self;
            Assert.IsNull(entry);
        }

        [Test]
        public void TestInsertMediaAndDelete()
        {
            ApplicationEntry entry = null;
            try
            {
                entry = TestUser.ApplicationFeed.UploadAndInsertApplication(TEST_APPLICATION);
                Assert.IsNotNull(entry);
            }
            finally // make sure we clean up
            {
                if (entry != null)
                {
                    TearDownApplication(entry);
                }
            }
        }

        [Test]
        public void TestQueryContent()
        {
            ApplicationEntry entry = null;
            try
            {
                entry = TestUser.ApplicationFeed.UploadAndInsertApplication(APPLICATION_FILE);
                Assert.IsNotNull(entry);

                // The content is queried twice because the reader consumes and disposes the first
                // stream. The second stream is then copied to a file on disk.
                var stream = Service.QueryContent(entry.Content);
                Assert.IsNotNull(stream);
                using (var reader = new StreamReader(stream))
                {
                    string content = reader.ReadToEnd();
                    Assert.IsFalse(string.IsNullOrEmpty(content));
                }

                stream = Service.QueryContent(entry.Content);
                Assert.IsNotNull(stream);
                using (stream)
                using (var writer = File.Create(@"C:\temp\TestQueryContent.txt"))
                {
                    stream.CopyTo(writer);
                }
            }
            finally // make sure we clean up
            {
                if (entry != null)
                {
                    TearDownApplication(entry);
                }
            }
        }

        [Test]
        public void TestCanUpdateApplication()
        {
            try
            {
                TestApplication.Update(); // should just work
            }
            catch (Exception e)
            {
                // Prints the full exception before the forced failure, so the cause shows up in
                // the output.
                Console.Error.WriteLine(e.ToString());
                // FAIL...
                Assert.IsTrue(false);
            }
        }

        [Test]
        public void TestReplaceAppAndReplace()
        {
            ApplicationEntry entry = null;
            ApplicationEntry entry2 = null;
            try
            {
                // The starting count of 1 is the application inserted in SetUp, so the user must
                // own no other applications. The first replace upload adds an entry (1 to 2), and
                // the second replace of the same package keeps the count at 2.
                Assert.AreEqual(1, TestUser.ApplicationFeed.Entries.Count);
                entry = TestUser.ApplicationFeed.UploadAndReplaceApplication(TEST_APPLICATION);
                Assert.IsNotNull(entry);
                Assert.AreEqual(2, TestUser.ApplicationFeed.Entries.Count);
                entry2 = TestUser.ApplicationFeed.UploadAndReplaceApplication(TEST_APPLICATION);
                Assert.IsNotNull(entry2);
                Assert.AreEqual(2, TestUser.ApplicationFeed.Entries.Count);
            }
            finally // make sure we clean up
            {
                // Both teardowns run, because TearDownApplication swallows its own errors.
                if (entry != null)
                {
                    TearDownApplication(entry);
                }
                if (entry2 != null)
                {
                    TearDownApplication(entry2);
                }
            }
        }

        [Test]
        public void TestReplaceAppAndCopy()
        {
            ApplicationEntry entry = null;
            ApplicationEntry copyEntry = null;
            try
            {
                Assert.AreEqual(1, TestUser.ApplicationFeed.Entries.Count);
                entry = TestUser.ApplicationFeed.UploadAndReplaceApplication(TEST_APPLICATION);
                Assert.IsNotNull(entry);
                Assert.AreEqual(2, TestUser.ApplicationFeed.Entries.Count);
                // A copy upload always adds a new entry, so the count goes from 2 to 3.
                copyEntry = TestUser.ApplicationFeed.UploadAndCopyApplication(TEST_APPLICATION);
                Assert.IsNotNull(copyEntry);
                Assert.AreEqual(3, TestUser.ApplicationFeed.Entries.Count);
            }
            finally // make sure we clean up
            {
                if (entry != null)
                {
                    TearDownApplication(entry);
                }
                if (copyEntry != null)
                {
                    TearDownApplication(copyEntry);
                }
            }
        }

        [Test]
        public void TestInsertAppAndReplace()
        {
            ApplicationEntry entry = null;
            ApplicationEntry entry2 = null;
            try
            {
                Assert.AreEqual(1, TestUser.ApplicationFeed.Entries.Count);
                entry = TestUser.ApplicationFeed.UploadAndInsertApplication(TEST_APPLICATION);
                Assert.IsNotNull(entry);
                Assert.AreEqual(2, TestUser.ApplicationFeed.Entries.Count);
                // After an insert, a replace upload of the same package is expected to add a third
                // entry, not to replace the inserted one, and the last two entries must have equal
                // titles.
                entry2 = TestUser.ApplicationFeed.UploadAndReplaceApplication(TEST_APPLICATION);
                Assert.IsNotNull(entry2);
                Assert.AreEqual(3, TestUser.ApplicationFeed.Entries.Count);
                Assert.AreEqual(TestUser.ApplicationFeed.Entries[1].Title.Text, TestUser.ApplicationFeed.Entries[2].Title.Text);
            }
            finally // make sure we clean up
            {
                if (entry != null)
                {
                    TearDownApplication(entry);
                }
                if (entry2 != null)
                {
                    TearDownApplication(entry2);
                }
            }
        }

        [Test]
        public void TestGetScript()
        {
            //set the script first
            TestApplication.SetScript(TEST_SCRIPT);

            // The script link is checked only after SetScript, because the application is expected
            // to have it once a script exists.
            AtomLink link = TestApplication.Links.FindService("script", null);
            Assert.NotNull(link);
            Assert.NotNull(link.AbsoluteUri);
            Assert.IsTrue(link.AbsoluteUri.Length > 0);

            Stream stream = TestApplication.GetScript();
            Assert.NotNull(stream);
            var sr = new StreamReader(stream);
            string script = sr.ReadToEnd();
            Assert.IsFalse(string.IsNullOrEmpty(script));
            // The fetched script must be exactly 43 characters long.
            Assert.AreEqual(43, script.Length);
            stream.Dispose();
        }

        [Test]
        public void TestDeleteScript()
        {
            //set the script first
            TestApplication.SetScript(TEST_SCRIPT);

            AtomLink link = TestApplication.Links.FindService("script", null);
            Assert.NotNull(link);
            Assert.NotNull(link.AbsoluteUri);
            Assert.IsTrue(link.AbsoluteUri.Length > 0);

            // After the script is deleted, GetScript still returns a stream, but the test expects
            // it to be empty.
            TestApplication.DeleteScript();

            Stream stream = TestApplication.GetScript();
            Assert.NotNull(stream);
            using (var sr = new StreamReader(stream))
            {
                string script = sr.ReadToEnd();
                Assert.IsTrue(string.IsNullOrEmpty(script));
            }
        }
    }
}
