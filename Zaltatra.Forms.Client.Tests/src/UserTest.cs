/*
 * Tests the user feed and user entries through the base Service and TestUser, and admin-only
 * features through separate services logged in as an admin. The read tests query the feed or fetch
 * an entry and check that the result is a new object with the same id as the known user or
 * application. Inserting or updating a user must throw NotSupportedException. The CSV tests
 * compare the links an ordinary user sees with those an admin sees. They also run an upload, read
 * and delete cycle of users from two CSV files, waiting a fixed time after each upload before
 * querying again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using NUnit.Framework;

using Google.GData.Client;


namespace Zaltatra.Forms.Client.Tests
{
    [TestFixture]
    public class UserTest : AtomTest
    {
        public UserTest()
            : base(typeof(UserTest).Name)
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
        public void TestGetUserFeed()
        {
            UserQuery query = Service.CreateUserQuery(null);

            UserFeed feed = Service.Query(query);
            Assert.IsNotNull(feed);

            Assert.IsNotNull(feed.Entries);
            Assert.IsTrue(feed.Entries.Count > 0);

            // AreNotSame and AreEqual together require the feed to return a separate object
            // carrying the same id as TestUser.
            UserEntry found = feed.FindById(TestUser.Id);
            Assert.IsNotNull(found);
            Assert.AreNotSame(found, TestUser);
            Assert.AreEqual(found.Id, TestUser.Id);
        }

        [Test]
        public void TestGetUserEntry()
        {
            String userEntryUri = ((Uri)TestUser.Id.Uri).ToString();
            // Here GetUser is given the full id URI, whereas TaskTest passes only the name before
            // '@'.
            UserEntry entry = Service.GetUser(userEntryUri);

            Assert.IsNotNull(entry);
            Assert.AreNotSame(entry, TestUser);
            Assert.AreEqual(entry.Id, TestUser.Id);
        }

        [Test]
        public void TestGetAppFeed()
        {
            ApplicationEntry testApp = null;
            try
            {
                // The application is declared outside try so finally can tear it down even when an
                // assertion fails.
                testApp = TestUser.ApplicationFeed.UploadAndInsertApplication(Constants.TEST_APPLICATION);
                Assert.IsNotNull(testApp);

                // Reading ApplicationFeed again after the upload returns a feed that must contain
                // the new application.
                ApplicationFeed feed = TestUser.ApplicationFeed;
                Assert.IsNotNull(feed);

                Assert.IsTrue(feed.Entries.Count > 0);

                ApplicationEntry found = feed.FindById(testApp.Id);
                Assert.IsNotNull(found);
                Assert.AreNotSame(found, testApp);
                Assert.AreEqual(found.Id, testApp.Id);

                foreach (AtomEntry entry in feed.Entries)
                {
                    // Writes each entry to standard error so it shows in the test output.
                    Console.Error.WriteLine("\t" + entry);
                }
            }
            finally
            {
                if (testApp != null)
                {
                    TearDownApplication(testApp);
                }
            }
        }
        /// <summary>
        /// Passes only if inserting into the user feed throws NotSupportedException.
        /// </summary>
        [Test]
        [ExpectedException(typeof(System.NotSupportedException))]
        public void TestCannotInsertUser()
        {
            UserQuery query = Service.CreateUserQuery(null);

            UserFeed feed = Service.Query(query);

            UserEntry user = feed.CreateEntry();

            feed.Insert(user);
        }
        [Test]
        [ExpectedException(typeof(System.NotSupportedException))]
        public void TestCannotUpdateUser()
        {
            // Expected to throw NotSupportedException, which is all this test checks.
            TestUser.Update();
        }
        [Test]
        public void TestNonAdminCsvLinks()
        {
            try
            {
                UserQuery query = Service.CreateUserQuery(null);
                UserFeed feed = Service.Query(query);
                Assert.NotNull(feed);
                // For a non-admin user, the feed must offer no entry post link and neither CSV
                // link.
                Assert.IsNull(feed.EntryPostLink);
                Assert.IsNull(feed.FeedCsvLink);
                Assert.IsNull(feed.FeedPostCsvLink);
            }
            catch (Exception t)
            {
                // Any exception, including AssertionException from the checks above, is printed
                // and then turned into a plain failure. The printed text is what shows the cause.
                Console.Error.WriteLine(t.ToString());
                Assert.IsTrue(false);
            }
        }
        [Test]
        public void TestAdminCsvLinks()
        {
            FormsService service = new FormsService(BASE_URL, null);
            try
            {
                // The login name is the part of the admin address before '@'.
                String user = (ADMIN_USR.Split('@'))[0];
                IDictionary<String, String> headers = new Dictionary<String, String>();
                headers.Add("autoLogin", "true");
                service.LoginAs(user, ADMIN_USR, "admin", false, null, null, null, null, headers);

                UserQuery query = service.CreateUserQuery(null);
                UserFeed feed = service.Query(query);
                Assert.NotNull(feed);
                // Logged in as admin, the same feed must expose all three links that a normal user
                // lacks.
                Assert.IsNotNull(feed.EntryPostLink);
                Assert.IsNotNull(feed.FeedCsvLink);
                Assert.IsNotNull(feed.FeedPostCsvLink);
            }
            catch (Exception t)
            {
                Console.Error.WriteLine(t.ToString());
                Assert.IsTrue(false);
            }
            finally
            {
                // Logs out in finally so the admin session ends whether the checks pass or not.
                service.Logout();
            }
        }
        [Test]
        public void TestUsersCsvUpload()
        {
            FileStream file = null;
            FileStream deleteFile = null;
            FormsService service = new FormsService(BASE_URL, null);

            try
            {
                // Both CSV files are opened before login, so a missing file throws
                // FileNotFoundException before anything on the server changes.
                file = new FileStream(Constants.TEST_USERS_CSV, FileMode.Open);
                Assert.NotNull(file);
                deleteFile = new FileStream(Constants.TEST_DELETE_USERS_CSV, FileMode.Open);
                Assert.NotNull(deleteFile);

                String user = (ADMIN_USR.Split('@'))[0];
                IDictionary<String, String> headers = new Dictionary<String, String>();
                headers.Add("autoLogin", "true");
                service.LoginAs(user, ADMIN_USR, "admin", false, null, null, null, null, headers);

                UserQuery query = service.CreateUserQuery(null);
                UserFeed feed = service.Query(query);
                Assert.NotNull(feed);

                feed.UploadUsersCsv(file, "csv.owner@company.example");
                // Waits three seconds before querying again. The check passes only if the server
                // has applied the upload by then.
                Thread.Sleep(3000);

                feed = service.Query(query);
                Assert.NotNull(feed);

                Boolean user1_test = false;
                Boolean user2_test = false;
                foreach (UserEntry entry in feed.Entries)
                {
                    // A user counts as found only when its id URI text equals "user1_test"
                    // exactly.
                    if (entry.Id.Uri.ToString().Equals("user1_test"))
                    {
                        user1_test = true;
                    }
                    if (entry.Id.Uri.ToString().Equals("user2_test"))
                    {
                        user2_test = true;
                    }
                }
                Assert.IsTrue(user1_test && user2_test, "Uploaded users not found in feed.");

                feed = service.Query(query);
                Assert.NotNull(feed);
                // Reads the whole users CSV as text. Each name only has to appear somewhere in it.
                Stream usersCsv = feed.GetUsersCsv();
                Assert.NotNull(usersCsv);
                String users;
                // The using block disposes the reader, which also closes the stream returned by
                // GetUsersCsv.
                using (StreamReader reader = new StreamReader(usersCsv))
                    users = reader.ReadToEnd();
                Assert.IsFalse(string.IsNullOrEmpty(users));
                Assert.IsTrue(users.Contains("user1_test"), "user1_test not found in read usersCsv");
                Assert.IsTrue(users.Contains("user2_test"), "user2_test not found in read usersCsv");

                feed = service.Query(query);
                Assert.NotNull(feed);
                // Uploads the second file with a null second argument. Afterwards neither test
                // user may appear in the feed.
                feed.UploadUsersCsv(deleteFile, null);
                Thread.Sleep(3000);

                feed = service.Query(query);
                Assert.NotNull(feed);
                user1_test = false;
                user2_test = false;
                foreach (UserEntry entry in feed.Entries)
                {
                    if (entry.Id.Uri.ToString().Equals("user1_test"))
                    {
                        user1_test = true;
                    }
                    if (entry.Id.Uri.ToString().Equals("user2_test"))
                    {
                        user2_test = true;
                    }
                }
                // Fails if either uploaded user is still listed after the delete upload and the
                // wait.
                Assert.IsFalse(user1_test || user2_test, "Failed to delete users from feed.");
            }
            catch (Exception t)
            {
                Console.Error.WriteLine(t.ToString());
                Assert.IsTrue(false);
            }
            finally
            {
                // Both file streams are disposed in finally, whether or not the test failed, and
                // each only if it was opened.
                if (file != null)
                {
                    file.Dispose();
                }
                if (deleteFile != null)
                {
                    deleteFile.Dispose();
                }
                service.Logout();
            }
        }
    }
}
