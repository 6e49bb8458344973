/*
 * Runs NUnit integration tests against a forms service for style entries and for the style (color
 * scheme) setting of form and flow types. SetUp runs before each test and uploads one form type
 * and one flow type into TestApplication; TearDown removes them, so each test starts with fresh
 * types whose Style is read from the server. Style tests upload a style into TestUser's style
 * feed, then fetch it, look up its owner, download its content or query it, and delete it in a
 * finally block. Color scheme tests set Style, call Update, then re-read the entry through Self so
 * assertions see the stored value rather than the local one.
 */
using System.IO;
using Google.GData.Client;
using NUnit.Framework;

namespace Zaltatra.Forms.Client.Tests
{

    [TestFixture]
    public class StyleTest : AtomTest
    {
        /// <summary>
        /// Assigned in SetUp and removed in TearDown; the color scheme tests replace it with the
        /// re-read entry.
        /// </summary>
        private FormTypeEntry TestFormType;
        private FormTypeEntry TestFlowType;
        /// <summary>
        /// Valid scheme names used by TestChangeFormStyle; updateCSTA is applied after a reset to
        /// the default, to show that a second change is also stored.
        /// </summary>
        string updateCS = "Green";
        string updateCSTA = "Aqua";


        public StyleTest() : base(typeof(StyleTest).Name)
        {

        }

        [SetUp]
        public override void SetUp()
        {
            // Calls base.SetUp before the uploads, which go through TestApplication's form type
            // feed.
            base.SetUp();
            // The form type and flow type come from different zips and are uploaded with opposite
            // values of the boolean flag.
            TestFormType = TestApplication.FormTypeFeed.UploadAndInsertFormType(
                Constants.TEST_FORM_ZIP,
                true);
            TestFlowType = TestApplication.FormTypeFeed.UploadAndInsertFormType(
                Constants.TEST_FLOW_ZIP,
                false);
        }

        [TearDown]
        public override void TearDown()
        {
            // The finally block makes base.TearDown run even when deleting a form or flow type
            // throws. The null checks cover a SetUp that failed before assigning one of them.
            try
            {
                if (TestFormType != null)
                {
                    TearDownFormType(TestFormType);
                }
                if (TestFlowType != null)
                {
                    TearDownFormType(TestFlowType);
                }
            }
            finally
            {
                base.TearDown();
            }
        }

        public StyleEntry SetUpStyle(UserEntry user, string fileName)
        {
            // Shorthand that uploads with replace set to true.
            return SetUpStyle(user, fileName, true);
        }

        public StyleEntry SetUpStyle(UserEntry user, string fileName, bool replace)
        {
            System.Console.Error.Write("SetUp Style... ");
            StyleFeed feed = user.StyleFeed;
            // Fails the calling test through Assert if the upload yields null; the entry is also
            // written to standard error for tracing.
            StyleEntry style = feed.UploadStyle(fileName, replace);
            Assert.IsNotNull(style);
            System.Console.Error.WriteLine(style);
            return style;
        }

        public void TearDownStyle(StyleEntry entry)
        {
            try
            {
                // After Delete, re-reading through Self is expected to return null. Every
                // exception here, including a failed Assert, is caught and dropped, so this
                // cleanup never changes the outcome of the calling test.
                entry.Delete();
                entry = entry.Self;
                Assert.IsNull(entry);
            }
            catch (System.Exception)
            {
            }
        }

        public void TestGetStyleFeed()
        {
            // Stays null until the upload succeeds, so the finally block deletes only a style that
            // was actually created.
            StyleEntry entry = null;
            try
            {
                entry = SetUpStyle(TestUser, Constants.TEST_STYLE);
                StyleFeed feed = TestUser.StyleFeed;
                Assert.IsNotNull(feed);
                Assert.IsTrue(feed.Entries.Count > 0);
            }
            finally
            {
                if (entry != null)
                {
                    TearDownStyle(entry);
                }
            }
        }

        [Test]
        public void TestGetStyleEntry()
        {
            // Stays null until the upload succeeds, so the finally block deletes only a style that
            // was actually created.
            StyleEntry entry = null;
            try
            {
                entry = SetUpStyle(TestUser, Constants.TEST_STYLE);
                StyleFeed feed = TestUser.StyleFeed;
                Assert.IsNotNull(feed);
                Assert.IsTrue(feed.Entries.Count > 0);
                AtomTest.TraceXml(feed);
                // Fetches the style again by its id URI through the service rather than through
                // the feed, then checks that the ids match.
                StyleEntry newEntry = Service.GetStyle(
                    entry.Id.Uri.ToString());
                Assert.IsNotNull(newEntry);
                Assert.IsTrue(newEntry.Id == entry.Id);
            }
            finally
            {
                if (entry != null)
                {
                    TearDownStyle(entry);
                }
            }
        }

        [Test]
        public void TestGetStyleOwner()
        {
            StyleEntry entry = null;
            try
            {
                entry = SetUpStyle(TestUser, Constants.TEST_STYLE);
                StyleFeed feed = TestUser.StyleFeed;
                Assert.IsNotNull(feed);
                Assert.IsTrue(feed.Entries.Count > 0);
                StyleEntry newEntry = Service.GetStyle(
                    entry.Id.Uri.ToString());
                Assert.IsNotNull(newEntry);
                Assert.IsTrue(newEntry.Id == entry.Id);
                // Resolves the owner as a UserEntry; it must be the user whose feed received the
                // upload.
                UserEntry owner = newEntry.GetOwner<UserEntry>();
                Assert.IsNotNull(owner);
                Assert.IsTrue(owner.Id == TestUser.Id);
            }
            finally
            {
                if (entry != null)
                {
                    TearDownStyle(entry);
                }
            }
        }

        [Test]
        public void TestQueryStyleContent()
        {
            StyleEntry entry = null;
            try
            {
                entry = SetUpStyle(TestUser, Constants.TEST_STYLE);
                // Downloads the style's content. The using block disposes the reader, and the text
                // read to the end must be non-empty.
                Stream stream = Service.QueryContent(
                    entry.Content);
                Assert.IsNotNull(stream);
                using (StreamReader reader = new StreamReader(stream))
                {
                    string s = reader.ReadToEnd();
                    Assert.IsNotNull(s);
                    Assert.IsFalse(string.IsNullOrEmpty(s));
                }
            }
            finally
            {
                if (entry != null)
                {
                    TearDownStyle(entry);
                }
            }
        }

        [Test]
        public void TestChangeFormColorScheme()
        {
            // Fresh form types start at Inherit. Self re-reads the entry after Update so the
            // assertion checks the stored scheme, not the local property.
            Assert.AreEqual("Inherit", TestFormType.Style);
            TestFormType.Style = "Blue";
            TestFormType.Update();
            TestFormType = TestFormType.Self;
            Assert.AreEqual("Blue", TestFormType.Style);
        }

        [Test]
        public void TestChangeFormInvalidColorScheme()
        {
            bool pass = false;
            Assert.AreEqual("Inherit", TestFormType.Style);
            // The test expects lower-case blue to make Update throw, while Blue succeeds in
            // TestChangeFormColorScheme, so scheme names are treated as case-sensitive. The pass
            // flag records that an exception occurred.
            TestFormType.Style = "blue";
            try
            {
                TestFormType.Update();
            }
            catch (System.Exception)
            {
                pass = true;
            }
            Assert.True(pass);
        }

        [Test]
        public void TestChangeFlowColorScheme()
        {
            Assert.AreEqual("Inherit", TestFlowType.Style);
            // Same check as for the form type, run on the flow type, which was uploaded with the
            // other flag value.
            TestFlowType.Style = "Blue";
            TestFlowType.Update();
            TestFlowType = TestFlowType.Self;
            Assert.AreEqual("Blue", TestFlowType.Style);
        }

        [Test]
        public void TestChangeFlowInvalidColorScheme()
        {
            bool pass = false;
            Assert.AreEqual("Inherit", TestFlowType.Style);
            // Lower-case blue must make Update throw for a flow type too.
            TestFlowType.Style = "blue";
            try
            {
                TestFlowType.Update();
            }
            catch (System.Exception)
            {
                pass = true;
            }
            Assert.True(pass);
        }
        
        [Test]
        public void TestGetUserStyles()
        {
            StyleFeed feed = TestUser.StyleFeed;
            Assert.NotNull(feed);
            // Uploads a style so the feed has at least one entry to walk.
            StyleEntry style = feed.UploadStyle(Constants.TEST_STYLE, true);
            try
            {
                // Re-reads the feed so it includes the new upload. Each entry must have an owner
                // id and content that can be downloaded, and each stream is disposed right away.
                feed = feed.Self;
                foreach (var entry in feed.Entries)
                {
                    StyleEntry styleEntry = (StyleEntry)entry;
                    Assert.NotNull(styleEntry.OwnerId);
                    AtomContent content = styleEntry.Content;
                    Assert.NotNull(content);
                    Stream stream = Service.QueryContent(content);
                    Assert.IsNotNull(stream);
                    stream.Dispose();
                }
                // A default style query through the service must return the same number of entries
                // as the user's own feed.
                StyleQuery query = Service.CreateStyleQuery();
                StyleFeed feed2 = Service.Query(query) as StyleFeed;
                foreach (var entry in feed2.Entries)
                {
                    var FormStyle = (StyleEntry)entry;
                    System.Console.Error.WriteLine("Theme: " + FormStyle.Title.Text);
                }
                Assert.AreEqual(feed.Entries.Count, feed2.Entries.Count);
            }
            finally
            {
                // The upload is deleted also when an assertion above fails, so the empty-feed
                // checks in the upload/delete tests still find no style.
                style.Delete();
            }
        }

        [Test]
        public void TestChangeFormStyle()
        {
            ApplicationEntry testApplication = null;
            try
            {
                // Uses its own application rather than TestApplication; TearDownApplication in the
                // finally block removes it.
                testApplication = SetUpApplication(Constants.TEST_STYLE_APPLICATION);
                FormTypeEntry testFormType = testApplication.FormTypeFeed.UploadAndInsertFormType(
                Constants.FORMTYPE_ATOM_TEST_ZIP,
                true);
                
                // Each step below sets Style, calls Update and re-reads the entry through Self
                // before asserting.
                Assert.AreEqual(StyleExtension.STYLE_SCHEME_DFLT, testFormType.Style);
                testFormType.Style = updateCS;
                testFormType.Update();
                testFormType = testFormType.Self;
                Assert.AreEqual(testFormType.Style, updateCS);

                // Both null and the empty string reset the stored scheme to STYLE_SCHEME_DFLT
                // rather than storing an empty value.
                testFormType.Style = null;
                testFormType.Update();
                testFormType = testFormType.Self;
                Assert.AreEqual(testFormType.Style, StyleExtension.STYLE_SCHEME_DFLT);
                
                testFormType.Style = updateCSTA;
                testFormType.Update();
                testFormType = testFormType.Self;
                Assert.AreEqual(testFormType.Style, updateCSTA);

                testFormType.Style = "";
                testFormType.Update();
                testFormType = testFormType.Self;
                Assert.AreEqual(testFormType.Style, StyleExtension.STYLE_SCHEME_DFLT);

                bool exception = false;
                try
                {
                    // An unknown scheme name must make Update throw; the Self re-read is reached
                    // only if it does not.
                    testFormType.Style = "RandomStyleShouldNotBeFoundExpectException";
                    testFormType.Update();
                    testFormType = testFormType.Self;
                }
                catch (System.Exception)
                {
                    exception = true;
                }
                Assert.IsTrue(exception);
            }
            finally
            {
                TearDownApplication(testApplication);
            }
        }

        [Test]
        public void TestUploadAndDeleteStyleForApplication()
        {
            StyleFeed feed = TestUser.StyleFeed;
            Assert.NotNull(feed);
            // Requires TestUser to have no styles before the upload and exactly one after it. This
            // holds only if other tests delete their uploads.
            Assert.AreEqual(0, feed.Entries.Count);
            StyleEntry testStyle = feed.UploadStyle(
                Constants.TEST_STYLE, true);
            Assert.NotNull(testStyle);
            Assert.NotNull(testStyle.OwnerId);
            // Self re-reads the uploaded entry, confirming that it can be fetched back.
            testStyle = testStyle.Self;
            Assert.NotNull(testStyle);
            feed = feed.Self;
            Assert.AreEqual(1, feed.Entries.Count);
            testStyle.Delete();
            feed = feed.Self;
            // After Delete, the refreshed feed is checked by title: no remaining entry may be
            // named MyOwnBlue.
            foreach (var entry in feed.Entries)
            {
                var FormStyle = (StyleEntry)entry;
                if ("MyOwnBlue".Equals(FormStyle.Title.Text))
                {
                    Assert.Fail("MyOwnBlue style did not get deleted");
                }
            }
        }
        
        [Test]
        public void TestUploadAndDeleteStyleForUser()
        {
            StyleFeed feed = TestUser.StyleFeed;
            Assert.NotNull(feed);
            // Repeats the steps of TestUploadAndDeleteStyleForApplication on the same TestUser
            // style feed, with the same empty-before and one-after counts.
            Assert.AreEqual(0, feed.Entries.Count);
            StyleEntry testStyle = feed.UploadStyle(
                Constants.TEST_STYLE, true);
            Assert.NotNull(testStyle);
            Assert.NotNull(testStyle.OwnerId);
            testStyle = testStyle.Self;
            Assert.NotNull(testStyle);
            feed = feed.Self;
            Assert.AreEqual(1, feed.Entries.Count);
            testStyle.Delete();
            feed = feed.Self;
            foreach (var entry in feed.Entries)
            {
                var FormStyle = (StyleEntry)entry;
                if ("MyOwnBlue".Equals(FormStyle.Title.Text))
                {
                    Assert.Fail("MyOwnBlue style did not get deleted");
                }
            }
        }
    }
}
