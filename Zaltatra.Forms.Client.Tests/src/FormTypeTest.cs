/*
 * Exercises form-type and flow-type entries of one test application against a live service,
 * through the GData-style feed, entry and query types. Before each test, SetUp uploads one form
 * package and one flow package into the application's form-type feed and keeps the returned
 * entries in two fields. TearDown removes whichever of them exists and then hands over to the base
 * class. Many tests create an entry with CreateEntry, set properties, Insert it, optionally Update
 * it and re-read it through Self, and delete it in a finally block, so the delete is attempted
 * even when an assertion fails. Others query feeds by category, follow entry links, copy entries,
 * submit and print instances, post documents, and count the entries left after upload, replace and
 * copy calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections.Specialized;

using Google.GData.Client;

using NUnit.Framework;

namespace Zaltatra.Forms.Client.Tests
{
    ///<summary>
    ///</summary>
	[TestFixture()]
	public class FormTypeTest : AtomTest
    {
		/// <summary>
		/// Form entry uploaded from the test form package before every test. Tests read its Id,
		/// Kind, links, content and submissions, TestFormTypeCopy edits its Title and Summary in
		/// place, and TearDown removes it.
		/// </summary>
		private FormTypeEntry TestFormType;
        /// <summary>
        /// Flow entry uploaded from the test flow package before every test. The flow feed, kind
        /// and NotSupportedException tests compare against it, and TearDown removes it the same way
        /// as the form entry.
        /// </summary>
        private FormTypeEntry TestFlowType;
		
		/// <summary>
		/// Only hands the class name to the base fixture constructor; all per-test state comes from
		/// SetUp, not from here.
		/// </summary>
		public FormTypeTest() : base(typeof(FormTypeTest).Name)
		{
		}
		
        [SetUp()]
        public override void SetUp()
        {
			// Called before the uploads, which go through TestApplication; if it throws, neither
			// field is assigned in this run.
			base.SetUp();
			// Both packages go into the same feed, TestApplication.FormTypeFeed. The form upload
			// passes true and the flow upload false as the second argument, and the two returned
			// entries become the state every test shares.
			TestFormType = TestApplication.FormTypeFeed.UploadAndInsertFormType(Constants.TEST_FORM_ZIP, true);
            TestFlowType = TestApplication.FormTypeFeed.UploadAndInsertFormType(Constants.TEST_FLOW_ZIP, false);
        }

        [TearDown()]
        public override void TearDown()
        {
            // The try/finally makes base.TearDown run even when deleting one of the entries
            // throws; the exception still propagates once the finally has run.
            try
            {
                // A null field is skipped, so an upload that never returned an entry does not turn
                // teardown into a null-reference failure.
                if (TestFormType != null)
                {
                    TearDownFormType(TestFormType);
                }
                if (TestFlowType != null)
                {
                    // Removed after the form entry. If the form entry's TearDownFormType throws,
                    // this call is skipped and control goes straight to the finally.
                    TearDownFormType(TestFlowType);
                }
            }
            finally
            {
                // Reached whatever the deletions above did, so the base fixture is always cleaned
                // up last.
                base.TearDown();
            }
		}
									
		// FormType Feed

		[Test]
		public void TestGetFormTypeFeed()
		{
			// The query is built through Service and restricted to the form category, so the
			// result comes from Service.Query rather than from the fixture's own entry objects.
			FormTypeQuery formTypeQuery = Service.CreateFormTypeQuery();
			formTypeQuery.AddCategory(FormTypeFeed.FORM_CATEGORY);

			FormTypeFeed formTypeFeed = Service.Query(formTypeQuery);

			Assert.IsNotNull(formTypeFeed);
			Assert.IsNotNull(formTypeFeed.Entries);
			// The SetUp form entry should be among the results, so an empty feed fails here before
			// the lookup is even tried.
			Assert.IsTrue(formTypeFeed.Entries.Count > 0);

			// FindById looks the SetUp entry up by its Id among the queried entries; a null result
			// means the category query did not return it.
			FormTypeEntry entry = formTypeFeed.FindById(TestFormType.Id);
			
            Assert.IsNotNull(entry);
			// The queried entry has to be a different object from the one SetUp holds yet carry
			// the same Id, which shows the feed built its own entry objects from the response.
			Assert.AreNotSame(entry, TestFormType);
			Assert.AreEqual(entry.Id, TestFormType.Id);

            // Every entry in a form-category result must report Kind FORM; a single FLOW entry
            // makes the test fail.
            foreach (FormTypeEntry et in formTypeFeed.Entries)
            {
                Assert.IsTrue(et.Kind == "FORM");
            }
		}

		[Test]
        public void TestGetFormTypeEntry()
        {
            // The entry's Id URI is used directly as the address for GetFormType, so this fetch
            // relies on the Id being a resolvable URI.
            String url = TestFormType.Id.Uri.ToString();
            FormTypeEntry entry = Service.GetFormType(url);

            Assert.IsNotNull(entry);
            // Same identity checks as the feed test: a separate object with an equal Id.
            Assert.AreNotSame(entry, TestFormType);
            Assert.AreEqual(entry.Id, TestFormType.Id);
            Assert.IsTrue(entry.Kind == "FORM");
            // Unlike the flow fetch below, the form fetch must also expose a non-null Owner.
            Assert.IsNotNull(entry.Owner);
        }

        [Test]
        public void TestGetFormTypeFeedOwner()
        {
            // A bare feed built from the service base URI with no query run; its owner comes only
            // from the OwnerId assigned on the next line.
            FormTypeFeed feed = new FormTypeFeed(Service.BaseUri, Service);
            // The chained assignment sets feed.OwnerId and copies the same string into ownerId;
            // the value is the string form of the test application's Id URI.
            String ownerId = feed.OwnerId = TestApplication.Id.Uri.ToString();

            Assert.IsFalse(String.IsNullOrEmpty(ownerId));

            // Owner is read only after OwnerId is set; it has to resolve to an ApplicationEntry
            // whose Id equals the test application's Id.
            ApplicationEntry app = feed.Owner;

            Assert.IsNotNull(app);
            Assert.AreEqual(app.Id, TestApplication.Id);
        }

        [Test]
        public void TestGetFormTypeEntryOwner()
        {
            FormTypeFeed feed = new FormTypeFeed(Service.BaseUri, Service);
            String ownerId = feed.OwnerId = TestApplication.Id.Uri.ToString();

            Assert.IsFalse(String.IsNullOrEmpty(ownerId));

            // Same owner lookup at entry level: the feed creates the entry, the entry is added to
            // the feed's Entries, and OwnerId is then copied from the feed before Owner is read.
            FormTypeEntry entry = feed.CreateEntry();
            feed.Entries.Add(entry);
            entry.OwnerId = feed.OwnerId;

            // The entry is never inserted, so this checks Owner on an entry that exists only
            // locally.
            ApplicationEntry app = entry.Owner;

            Assert.IsNotNull(app);
            Assert.AreEqual(app.Id, TestApplication.Id);
        }

		[Test]
		public void TestGetFlowFeed()
		{
			// Mirror of TestGetFormTypeFeed for the flow category, checked against the SetUp flow
			// entry instead of the form entry.
			FormTypeQuery formTypeQuery = Service.CreateFormTypeQuery();
			formTypeQuery.AddCategory(FormTypeFeed.FLOW_CATEGORY);

			FormTypeFeed formTypeFeed = Service.Query(formTypeQuery);

			Assert.IsNotNull(formTypeFeed);
			Assert.IsNotNull(formTypeFeed.Entries);
			Assert.IsTrue(formTypeFeed.Entries.Count > 0);

			// A null here means the flow-category query did not return the entry SetUp uploaded
			// from the flow package.
			FormTypeEntry entry = formTypeFeed.FindById(TestFlowType.Id);
			
            Assert.IsNotNull(entry);
			Assert.AreNotSame(entry, TestFlowType);
			Assert.AreEqual(entry.Id, TestFlowType.Id);

            foreach (FormTypeEntry et in formTypeFeed.Entries)
            {
                // Any entry that does not report FLOW in the flow-category result fails the test.
                Assert.IsTrue(et.Kind == "FLOW");
            }
		}

		[Test]
        public void TestGetFlowEntry()
        {
            // Same fetch-by-Id-URI path as TestGetFormTypeEntry, applied to the flow entry.
            String url = TestFlowType.Id.Uri.ToString();
            FormTypeEntry entry = Service.GetFormType(url);

            Assert.IsNotNull(entry);
            Assert.AreNotSame(entry, TestFlowType);
            Assert.AreEqual(entry.Id, TestFlowType.Id);
            // Kind is the last check; Owner is not asserted for the flow entry.
            Assert.IsTrue(entry.Kind == "FLOW");
        }

// Update FormType

        [Test]
        public void TestInsertAndDeleteFormType()
        {
            // Declared outside the try so the finally can see it. If CreateEntry throws it stays
            // null and nothing is deleted; if Insert throws it still holds the unsaved entry from
            // CreateEntry, which the finally passes to TearDownFormType.
            FormTypeEntry formType = null;
            try
            {
                FormTypeFeed feed = TestApplication.FormTypeFeed;
                // The application's form-type feed has to accept writes for the Insert below to
                // make sense.
                Assert.IsFalse(feed.ReadOnly);

                formType = feed.CreateEntry();

                formType.Title.Text = "TestInsertAndDeleteFormType";

                // The entry returned by Insert replaces the local one, so the Self check and the
                // teardown work on the inserted entry.
                formType = feed.Insert(formType);

                // Delete is determined by a Link element within the insert entry.
                Assert.IsNotNull(formType.Self);
            }
            finally
            {
                if (formType != null)
                {
                    TearDownFormType(formType);
                }
            }
        }

        [Test]
        public void TestUpdateAndDeleteFormType()
        {
            
            // Same null-then-assign pattern as the insert test, so the finally tears down only
            // what was created.
            FormTypeEntry formType = null;
            try
            {
                FormTypeFeed feed = TestApplication.FormTypeFeed;

                formType = feed.CreateEntry();
                formType = feed.Insert(formType);

                formType.Title.Text = "My New Title";
                // The result of Update is cast with as; if it were not a FormTypeEntry, formType
                // would become null, the title check would throw, and the finally would skip
                // teardown.
                formType = formType.Update() as FormTypeEntry;
                // The title set on the local entry has to come back unchanged in the entry Update
                // returns.
                Assert.IsTrue(formType.Title.Text.Equals("My New Title"));
            }
            finally
            {
                if (formType != null)
                {
                    TearDownFormType(formType);
                }
            }
        }

        [Test]
        [ExpectedException(typeof(NotSupportedException))]
        public void TestCannotUpdateFormTypeWithMedia()
        {
            // This test is expected to end with NotSupportedException; when that happens, the
            // title assertion after Update is never reached.
            FormTypeEntry formType = null;
            try
            {
                FormTypeFeed feed = TestApplication.FormTypeFeed;

                formType = feed.CreateEntry();
                formType = feed.Insert(formType);

                formType.Title.Text = "My New Title";
                // Setting MediaSource on an entry that already exists is the step this test
                // expects to make Update throw NotSupportedException.
                formType.MediaSource = new MediaFileSource(Constants.TEST_FORM_ZIP, ApplicationFeed.MEDIA_SOURCE_TYPE);
                // The finally below still tears the inserted entry down before NUnit compares the
                // exception type with the expected one.
                formType = formType.Update() as FormTypeEntry;
                Assert.IsTrue(formType.Title.Text.Equals("My New Title"));
            }
            finally
            {
                if (formType != null)
                {
                    TearDownFormType(formType);
                }
            }
        }

        [Test]
        public void TestQueryFormTypeContent()
        {
            // Uses the SetUp entry directly, so no entry is created or removed in this test.
            FormTypeEntry formType = TestFormType;
            
            Assert.IsNotNull(formType);

            // QueryContent is given the entry's Content; the test only requires a non-null stream
            // that yields some text.
            Stream mediaStream = Service.QueryContent(formType.Content);
            Assert.IsNotNull(mediaStream);

            // Disposing the StreamReader also disposes mediaStream, so the response stream is
            // closed when the block ends.
            using (StreamReader reader = new StreamReader(mediaStream))
            {
                String responseContent = reader.ReadToEnd();
                Assert.IsFalse(String.IsNullOrEmpty(responseContent));
            }
        }

        [Test]
        public void TestQueryFormByFormCategory()
        {
            FormTypeEntry formType = null;
            try
            {
                // A fresh entry is inserted before the query; its kind is left as CreateEntry
                // gives it.
                FormTypeFeed feed = TestApplication.FormTypeFeed;

                formType = feed.CreateEntry();
                formType = feed.Insert(formType);

                FormTypeQuery query = Service.CreateFormTypeQuery();
                // Instead of the FORM_CATEGORY constant, the category is built by hand from the
                // string FORM with the AND operator and added to Categories directly.
                QueryCategory formCategory = new QueryCategory("FORM", QueryCategoryOperator.AND);
                query.Categories.Add(formCategory);

                FormTypeFeed feed2 = Service.Query(query);
                // The count check must come first: the per-entry kind loop below would pass on an
                // empty result because it would run zero times.
                Assert.IsTrue(feed2.Entries.Count > 0);

                foreach (FormTypeEntry t in feed2.Entries)
                {
                    Assert.AreEqual(t.Kind, "FORM");
                }
            }
            finally
            {
                if (formType != null)
                {
                    TearDownFormType(formType);
                }
            }
        }

        [Test]
        public void TestQueryFormByFlowCategory()
        {
            FormTypeEntry formType = null;
            try
            {
                FormTypeFeed feed = TestApplication.FormTypeFeed;

                formType = feed.CreateEntry();
                // Same setup as the form-category query: one freshly inserted entry, deleted again
                // in the finally.
                formType = feed.Insert(formType);

                FormTypeQuery query = Service.CreateFormTypeQuery();
                // Same hand-built category path as the form test, this time with FLOW.
                QueryCategory flowCategory = new QueryCategory("FLOW", QueryCategoryOperator.AND);
                query.Categories.Add(flowCategory);

                FormTypeFeed feed2 = Service.Query(query);
                // As in the form query, a non-empty result is required before the kind loop, which
                // would otherwise pass trivially.
                Assert.IsTrue(feed2.Entries.Count > 0);

                foreach (FormTypeEntry t in feed2.Entries)
                {
                    Assert.AreEqual(t.Kind, "FLOW");
                }
            }
            finally
            {
                if (formType != null)
                {
                    TearDownFormType(formType);
                }
            }
        }
		
    // FormTypeEntry
		
        [Test]
        public void TestFormKind()
        {
            // Equals is called on the literal, so a null Kind on the SetUp entry gives false and a
            // failed assertion rather than a NullReferenceException.
            Assert.IsTrue("FORM".Equals(TestFormType.Kind));
        }

        [Test]
        public void TestFlowKind()
        {
            // Same literal-first comparison for the SetUp flow entry.
            Assert.IsTrue("FLOW".Equals(TestFlowType.Kind));
        }

		[Test]
		public void TestFormVisibilityDefault()
		{
            // Feed, entry and title are set up before the try, so a failure in these lines skips
            // the finally and leaves nothing on the server.
            FormTypeFeed feed = TestApplication.FormTypeFeed;
            FormTypeEntry entry = feed.CreateEntry();
            entry.Title.Text = "TestFormVisibilityDefault";
            try
            {
                entry.Kind = "FORM";
                Assert.IsTrue(entry.Kind == "FORM");
                // Read before any insert: a new FORM entry already reports Private without being
                // set.
                Visibility vis = entry.Visibility;
                Assert.IsTrue(vis == Visibility.Private);

                // The inserted entry replaces the local one, so the checks below read what Insert
                // returned.
                entry = feed.Insert(entry);

                Assert.IsTrue(entry.Kind == "FORM");
                // Private has to survive the round trip through Insert without ever being set
                // explicitly.
                Assert.IsTrue(entry.Visibility == Visibility.Private);
            }
            finally
            {
                // Delete is determined by a Link element within the insert entry.
                if (entry != null && entry.Service != null)
                {
                    // Runs only when entry is non-null and has a Service. If Insert threw, entry
                    // is still the object from CreateEntry, and Delete is called only if that
                    // object has a Service.
                    entry.Delete();
                }
            }
		}

        [Test]
        public void TestFormVisibilityPrivate()
        {
            FormTypeFeed feed = TestApplication.FormTypeFeed;
            FormTypeEntry entry = feed.CreateEntry();
            entry.Title.Text = "TestFormVisibilityPrivate";
            try
            {
                entry.Kind = "FORM";
                Assert.IsTrue(entry.Kind == "FORM");
                // Setting Private explicitly must read back as Private both before and after the
                // insert, the same as the default.
                entry.Visibility = Visibility.Private;

                Assert.IsTrue(entry.Visibility == Visibility.Private);

                entry = feed.Insert(entry);

                Assert.IsTrue(entry.Kind == "FORM");
                Assert.IsTrue(entry.Visibility == Visibility.Private);
            }
            finally
            {
                // Delete is determined by a Link element within the insert entry.
                if (entry != null && entry.Service != null)
                {
                    entry.Delete();
                }
            }
        }

        [Test]
        public void TestFormVisibilityPublic()
        {
            FormTypeFeed feed = TestApplication.FormTypeFeed;
            FormTypeEntry entry = feed.CreateEntry();
            entry.Title.Text = "TestFormVisibilityPublic";
            try
            {
                entry.Kind = "FORM";
                Assert.IsTrue(entry.Kind == "FORM");
                // Public is set on the unsaved entry and must read back at once, then again from
                // the entry Insert returns.
                entry.Visibility = Visibility.Public;

                Assert.IsTrue(entry.Visibility == Visibility.Public);

                entry = feed.Insert(entry);

                Assert.IsTrue(entry.Kind == "FORM");
                Assert.IsTrue(entry.Visibility == Visibility.Public);
            }
            finally
            {
                // Delete is determined by a Link element within the insert entry.
                if (entry != null && entry.Service != null)
                {
                    entry.Delete();
                }
            }
        }

        [Test]
        public void TestFormVisibilityPublicTenant()
        {
            FormTypeFeed feed = TestApplication.FormTypeFeed;
            FormTypeEntry entry = feed.CreateEntry();
            entry.Title.Text = "TestFormVisibilityPublicTenant";
            try
            {
                entry.Kind = "FORM";
                Assert.IsTrue(entry.Kind == "FORM");
                // PublicTenant goes through the same set, check, insert, check path as Public.
                entry.Visibility = Visibility.PublicTenant;

                Assert.IsTrue(entry.Visibility == Visibility.PublicTenant);

                entry = feed.Insert(entry);

                Assert.IsTrue(entry.Kind == "FORM");
                Assert.IsTrue(entry.Visibility == Visibility.PublicTenant);
            }
            finally
            {
                // Delete is determined by a Link element within the insert entry.
                if (entry != null && entry.Service != null)
                {
                    entry.Delete();
                }
            }
        }

        [Test]
        public void TestFormVisibilityCustom()
        {
            FormTypeFeed feed = TestApplication.FormTypeFeed;
            FormTypeEntry entry = feed.CreateEntry();
            entry.Title.Text = "TestFormVisibilityCustom";
            try
            {
                entry.Kind = "FORM";
                Assert.IsTrue(entry.Kind == "FORM");
                // Custom is the only visibility that is changed after insert: it goes Custom, then
                // Private, then Custom again through two updates.
                entry.Visibility = Visibility.Custom;

                Assert.IsTrue(entry.Visibility == Visibility.Custom);

                entry = feed.Insert(entry);

                Assert.IsTrue(entry.Kind == "FORM");
                Assert.IsTrue(entry.Visibility == Visibility.Custom);

                // Update to Private
                entry.Visibility = Visibility.Private;

                // The value returned by Update is not used; entry is replaced with what Self
                // returns, so the next check reads that object instead of the locally edited one.
                entry.Update();
                entry = entry.Self;

                Assert.IsTrue(entry.Visibility == Visibility.Private);

                // Switching back to Custom checks that the change away from Custom can be
                // reversed; the same Update-then-Self step reads the result.
                entry.Visibility = Visibility.Custom;
                entry.Update();
                entry = entry.Self;

                // After the second switch the entry held in entry is the one from Self, and that
                // is what the finally deletes.
                Assert.IsTrue(entry.Visibility == Visibility.Custom);
            }
            finally
            {
                // Delete is determined by a Link element within the insert entry.
                if (entry != null && entry.Service != null)
                {
                    entry.Delete();
                }
            }
        }

        [Test]
        public void TestFlowVisibilityDefault()
        {
            FormTypeFeed feed = TestApplication.FormTypeFeed;
            FormTypeEntry entry = feed.CreateEntry();
            entry.Title.Text = "TestFlowVisibilityDefault";
            try
            {
                // Flow entries start Private too; the default is checked before and after insert,
                // as for forms.
                entry.Kind = "FLOW";
                Assert.IsTrue(entry.Kind == "FLOW");
                Visibility vis = entry.Visibility;
                // The visibility is read into a local before insert only to compare it with
                // Private.
                Assert.IsTrue(vis == Visibility.Private);

                entry = feed.Insert(entry);

                Assert.IsTrue(entry.Kind == "FLOW");
                Assert.IsTrue(entry.Visibility == Visibility.Private);
            }
            finally
            {
                // Delete is determined by a Link element within the insert entry.
                if (entry != null && entry.Service != null)
                {
                    entry.Delete();
                }
            }
        }

        [Test]
        public void TestFlowVisibilityPrivate()
        {
            FormTypeFeed feed = TestApplication.FormTypeFeed;
            FormTypeEntry entry = feed.CreateEntry();
            entry.Title.Text = "TestFlowVisibilityPrivate";
            try
            {
                entry.Kind = "FLOW";
                Assert.IsTrue(entry.Kind == "FLOW");
                // Explicit Private for a flow, mirroring the form case.
                entry.Visibility = Visibility.Private;

                Assert.IsTrue(entry.Visibility == Visibility.Private);

                entry = feed.Insert(entry);

                Assert.IsTrue(entry.Kind == "FLOW");
                Assert.IsTrue(entry.Visibility == Visibility.Private);
            }
            finally
            {
                // Delete is determined by a Link element within the insert entry.
                if (entry != null && entry.Service != null)
                {
                    entry.Delete();
                }
            }
        }

        [Test]
        public void TestFlowVisibilityPublic()
        {
            FormTypeFeed feed = TestApplication.FormTypeFeed;
            FormTypeEntry entry = feed.CreateEntry();
            entry.Title.Text = "TestFlowVisibilityPublic";
            try
            {
                entry.Kind = "FLOW";
                Assert.IsTrue(entry.Kind == "FLOW");
                // Public for a flow, read back before and after insert.
                entry.Visibility = Visibility.Public;

                Assert.IsTrue(entry.Visibility == Visibility.Public);

                entry = feed.Insert(entry);

                Assert.IsTrue(entry.Kind == "FLOW");
                Assert.IsTrue(entry.Visibility == Visibility.Public);
            }
            finally
            {
                // Delete is determined by a Link element within the insert entry.
                if (entry != null && entry.Service != null)
                {
                    entry.Delete();
                }
            }
        }

        [Test]
        public void TestFlowVisibilityPublicTenant()
        {
            FormTypeFeed feed = TestApplication.FormTypeFeed;
            FormTypeEntry entry = feed.CreateEntry();
            entry.Title.Text = "TestFlowVisibilityPublicTenant";
            try
            {
                entry.Kind = "FLOW";
                Assert.IsTrue(entry.Kind == "FLOW");
                // PublicTenant for a flow, read back before and after insert.
                entry.Visibility = Visibility.PublicTenant;

                Assert.IsTrue(entry.Visibility == Visibility.PublicTenant);

                entry = feed.Insert(entry);

                Assert.IsTrue(entry.Kind == "FLOW");
                Assert.IsTrue(entry.Visibility == Visibility.PublicTenant);
            }
            finally
            {
                // Delete is determined by a Link element within the insert entry.
                if (entry != null && entry.Service != null)
                {
                    entry.Delete();
                }
            }
        }

        [Test]
        public void TestFlowVisibilityCustom()
        {
            FormTypeFeed feed = TestApplication.FormTypeFeed;
            FormTypeEntry entry = feed.CreateEntry();
            entry.Title.Text = "TestFlowVisibilityCustom";
            try
            {
                entry.Kind = "FLOW";
                Assert.IsTrue(entry.Kind == "FLOW");
                // Custom for a flow, followed by the same Private and back-to-Custom updates as
                // the form variant.
                entry.Visibility = Visibility.Custom;

                Assert.IsTrue(entry.Visibility == Visibility.Custom);

                entry = feed.Insert(entry);

                Assert.IsTrue(entry.Kind == "FLOW");
                Assert.IsTrue(entry.Visibility == Visibility.Custom);

                // Update to Private
                entry.Visibility = Visibility.Private;

                // Update's return value is ignored here as well; the check that follows reads the
                // entry returned by Self.
                entry.Update();
                entry = entry.Self;

                Assert.IsTrue(entry.Visibility == Visibility.Private);

                entry.Visibility = Visibility.Custom;
                entry.Update();
                entry = entry.Self;

                Assert.IsTrue(entry.Visibility == Visibility.Custom);
            }
            finally
            {
                // Delete is determined by a Link element within the insert entry.
                if (entry != null && entry.Service != null)
                {
                    entry.Delete();
                }
            }
        }

        [Test]
        public void TestFormDeployStateDefault()
        {
            FormTypeFeed feed = TestApplication.FormTypeFeed;
            FormTypeEntry entry = feed.CreateEntry();
            entry.Title.Text = "TestFormDeployStateDefault";
            try
            {
                entry.Kind = "FORM";
                Assert.IsTrue(entry.Kind == "FORM");
                // A new entry starts in Development before it is inserted.
                DeployState state = entry.DeployState;
                Assert.IsTrue(state == DeployState.Development);

                entry = feed.Insert(entry);

                Assert.IsTrue(entry.Kind == "FORM");
                Assert.IsTrue(entry.DeployState == DeployState.Development);
            }
            finally
            {
                // Delete is determined by a Link element within the insert entry.
                if (entry != null && entry.Service != null)
                {
                    entry.Delete();
                }
            }
        }

        [Test]
        public void TestFormDeployStateDevelopment()
        {
            FormTypeFeed feed = TestApplication.FormTypeFeed;
            FormTypeEntry entry = feed.CreateEntry();
            entry.Title.Text = "TestFormDeployStateDevelopment";
            try
            {
                entry.Kind = "FORM";
                Assert.IsTrue(entry.Kind == "FORM");
                // Development is set explicitly even though it matches the default; after insert
                // the entry is moved on to Production.
                entry.DeployState = DeployState.Development;

                Assert.IsTrue(entry.DeployState == DeployState.Development);

                entry = feed.Insert(entry);

                Assert.IsTrue(entry.Kind == "FORM");
                Assert.IsTrue(entry.DeployState == DeployState.Development);

                // The move to Production happens on the inserted entry, then Update sends it and
                // Self supplies the entry that is checked.
                entry.DeployState = DeployState.Production;

                entry.Update();
                entry = entry.Self;

                Assert.IsTrue(entry.DeployState == DeployState.Production);
            }
            finally
            {
                // Delete is determined by a Link element within the insert entry.
                if (entry != null && entry.Service != null)
                {
                    entry.Delete();
                }
            }
        }

        [Test]
        public void TestFormDeployStateProduction()
        {
            FormTypeFeed feed = TestApplication.FormTypeFeed;
            FormTypeEntry entry = feed.CreateEntry();
            entry.Title.Text = "TestFormDeployStateProduction";
            try
            {
                entry.Kind = "FORM";
                Assert.IsTrue(entry.Kind == "FORM");
                // Visibility is set to Public before Production is requested; after insert only
                // Kind and DeployState are checked for the form.
                entry.Visibility = Visibility.Public;
                Assert.IsTrue(entry.Visibility == Visibility.Public);
                entry.DeployState = DeployState.Production;

                Assert.IsTrue(entry.DeployState == DeployState.Production);

                entry = feed.Insert(entry);

                Assert.IsTrue(entry.Kind == "FORM");
                Assert.IsTrue(entry.DeployState == DeployState.Production);
            }
            finally
            {
                // Delete is determined by a Link element within the insert entry.
                if (entry != null && entry.Service != null)
                {
                    entry.Delete();
                }
            }
        }

        [Test]
        public void TestFlowDeployStateDefault()
        {
            FormTypeFeed feed = TestApplication.FormTypeFeed;
            FormTypeEntry entry = feed.CreateEntry();
            entry.Title.Text = "TestFlowDeployStateDefault";
            try
            {
                entry.Kind = "FLOW";
                Assert.IsTrue(entry.Kind == "FLOW");
                DeployState state = entry.DeployState;
                Assert.IsTrue(state == DeployState.Development);

                // TraceXml is called on the entry before Insert and again on the entry Insert
                // returns.
                TraceXml(entry);

                entry = feed.Insert(entry);

                TraceXml(entry);

                Assert.IsTrue(entry.Kind == "FLOW");
                Assert.IsTrue(entry.DeployState == DeployState.Development);

                // This default-state test also moves the flow to Production by Update, which the
                // form default test does not do.
                entry.DeployState = DeployState.Production;

                entry.Update();
                entry = entry.Self;

                Assert.IsTrue(entry.DeployState == DeployState.Production);
            }
            finally
            {
                // Delete is determined by a Link element within the insert entry.
                if (entry != null && entry.Service != null)
                {
                    entry.Delete();
                }
            }
        }

        [Test]
        public void TestFlowDeployStateDevelopment()
        {
            FormTypeFeed feed = TestApplication.FormTypeFeed;
            FormTypeEntry entry = feed.CreateEntry();
            entry.Title.Text = "TestFlowDeployStateDevelopment";
            try
            {
                entry.Kind = "FLOW";
                Assert.IsTrue(entry.Kind == "FLOW");
                // Explicit Development for a flow; unlike the form variant, no update to
                // Production follows.
                entry.DeployState = DeployState.Development;

                Assert.IsTrue(entry.DeployState == DeployState.Development);

                entry = feed.Insert(entry);

                Assert.IsTrue(entry.Kind == "FLOW");
                Assert.IsTrue(entry.DeployState == DeployState.Development);
            }
            finally
            {
                // Delete is determined by a Link element within the insert entry.
                if (entry != null && entry.Service != null)
                {
                    entry.Delete();
                }
            }
        }

        [Test]
        public void TestFlowDeployStateProduction()
        {
            FormTypeFeed feed = TestApplication.FormTypeFeed;
            FormTypeEntry entry = feed.CreateEntry();
            entry.Title.Text = "TestFlowDeployStateProduction";
            try
            {
                entry.Kind = "FLOW";
                Assert.IsTrue(entry.Kind == "FLOW");
                // Same Public-then-Production order as the form test before the insert.
                entry.Visibility = Visibility.Public;
                Assert.IsTrue(entry.Visibility == Visibility.Public);
                entry.DeployState = DeployState.Production;

                Assert.IsTrue(entry.DeployState == DeployState.Production);

                entry = feed.Insert(entry);

                Assert.IsTrue(entry.Kind == "FLOW");
                // The flow variant also requires Public to survive the insert, which the form
                // variant does not check.
                Assert.IsTrue(entry.Visibility == Visibility.Public);
                Assert.IsTrue(entry.DeployState == DeployState.Production);
            }
            finally
            {
                // Delete is determined by a Link element within the insert entry.
                if (entry != null && entry.Service != null)
                {
                    entry.Delete();
                }
            }
        }

        [Test]
        public void TestFormReadOnlyDefault()
        {
            FormTypeFeed feed = TestApplication.FormTypeFeed;
            FormTypeEntry entry = feed.CreateEntry();
            entry.Title.Text = "TestFormReadOnlyDefault";
            try
            {
                // IsReadOnly is false on a new entry that never had it set, and stays false after
                // insert.
                Assert.IsTrue(!entry.IsReadOnly);

                entry = feed.Insert(entry);

                Assert.IsTrue(!entry.IsReadOnly);
            }
            finally
            {
                // Delete is determined by a Link element within the insert entry.
                if (entry != null && entry.Service != null)
                {
                    entry.Delete();
                }
            }
        }

        [Test]
        public void TestFormReadOnlyFalse()
        {
            FormTypeFeed feed = TestApplication.FormTypeFeed;
            FormTypeEntry entry = feed.CreateEntry();
            entry.Title.Text = "TestFormReadOnlyFalse";
            try
            {
                // Explicit false must read back false before and after insert, the same as the
                // default.
                entry.IsReadOnly = false;
                Assert.IsTrue(!entry.IsReadOnly);

                entry = feed.Insert(entry);

                Assert.IsTrue(!entry.IsReadOnly);
            }
            finally
            {
                // Delete is determined by a Link element within the insert entry.
                if (entry != null && entry.Service != null)
                {
                    entry.Delete();
                }
            }
        }

        [Test]
        public void TestFormReadOnlyTrue()
        {
            FormTypeFeed feed = TestApplication.FormTypeFeed;
            FormTypeEntry entry = feed.CreateEntry();
            entry.Title.Text = "TestFormReadOnlyTrue";
            try
            {
                // Setting true must read back at once and survive the insert; the entry is still
                // deleted in the finally.
                entry.IsReadOnly = true;
                Assert.IsTrue(entry.IsReadOnly);

                entry = feed.Insert(entry);

                Assert.IsTrue(entry.IsReadOnly);
            }
            finally
            {
                // Delete is determined by a Link element within the insert entry.
                if (entry != null && entry.Service != null)
                {
                    entry.Delete();
                }
            }
        }

        [Test]
        public void TestFormCreateWithElementName()
        {
            FormTypeFeed feed = TestApplication.FormTypeFeed;
            FormTypeEntry entry = feed.CreateEntry();
            entry.Title.Text = "TestFormCreateWithElementName";
            try
            {
                entry.Kind = "FORM";
                Assert.IsTrue(entry.Kind == "FORM");
                // The element name set before insert must come back unchanged after it and can
                // then be changed through Update.
                entry.ElementName = "testingTesting";

                Assert.IsTrue(entry.ElementName == "testingTesting");

                entry = feed.Insert(entry);

                Assert.IsTrue(entry.Kind == "FORM");
                Assert.IsTrue(entry.ElementName == "testingTesting");

                // Update the element name
                entry.ElementName = "robin123";

                // Update sends the new element name; Self then supplies the entry whose name is
                // compared.
                entry.Update();
                entry = entry.Self;

                Assert.IsTrue(entry.ElementName == "robin123");
            }
            finally
            {
                // Delete is determined by a Link element within the insert entry.
                if (entry != null && entry.Service != null)
                {
                    entry.Delete();
                }
            }
        }

        [Test]
        public void TestFormUpdateElementName()
        {
            FormTypeFeed feed = TestApplication.FormTypeFeed;
            FormTypeEntry entry = feed.CreateEntry();
            entry.Title.Text = "TestFormUpdateElementName";
            try
            {
                entry.Kind = "FORM";
                Assert.IsTrue(entry.Kind == "FORM");
                // Without an explicit element name the unsaved entry reports null.
                Assert.IsNull(entry.ElementName);

                entry = feed.Insert(entry);

                Assert.IsTrue(entry.Kind == "FORM");
                // After insert an unnamed FORM entry reports form as its element name; the update
                // below then replaces it.
                Assert.IsTrue(entry.ElementName == "form");
                // Update the element name
                entry.ElementName = "robin123";

                entry.Update();
                entry = entry.Self;

                Assert.IsTrue(entry.ElementName == "robin123");
            }
            finally
            {
                // Delete is determined by a Link element within the insert entry.
                if (entry != null && entry.Service != null)
                {
                    entry.Delete();
                }
            }
        }

        [Test]
        public void TestFlowCreateWithElementName()
        {
            FormTypeFeed feed = TestApplication.FormTypeFeed;
            FormTypeEntry entry = feed.CreateEntry();
            entry.Title.Text = "TestFlowCreateWithElementName";
            try
            {
                entry.Kind = "FLOW";
                Assert.IsTrue(entry.Kind == "FLOW");
                entry.ElementName = "testingTesting";

                Assert.IsTrue(entry.ElementName == "testingTesting");

                entry = feed.Insert(entry);

                Assert.IsTrue(entry.Kind == "FLOW");
                Assert.IsTrue(entry.ElementName == "testingTesting");

                // Update the element name
                entry.ElementName = "robin123";

                entry.Update();
                entry = entry.Self;

                Assert.IsTrue(entry.ElementName == "robin123");
            }
            finally
            {
                // Delete is determined by a Link element within the insert entry.
                if (entry != null && entry.Service != null)
                {
                    entry.Delete();
                }
            }
        }

        [Test]
        public void TestFlowUpdateElementName()
        {
            FormTypeFeed feed = TestApplication.FormTypeFeed;
            FormTypeEntry entry = feed.CreateEntry();
            entry.Title.Text = "TestFlowUpdateElementName";
            try
            {
                entry.Kind = "FLOW";
                Assert.IsTrue(entry.Kind == "FLOW");
                // An unnamed FLOW entry also reports null before insert.
                Assert.IsNull(entry.ElementName);

                entry = feed.Insert(entry);

                Assert.IsTrue(entry.Kind == "FLOW");
                // After insert the unnamed flow reports the same value, form, as an unnamed form
                // entry.
                Assert.IsTrue(entry.ElementName == "form");
                // Update the element name
                entry.ElementName = "robin123";

                entry.Update();
                entry = entry.Self;

                Assert.IsTrue(entry.ElementName == "robin123");
            }
            finally
            {
                // Delete is determined by a Link element within the insert entry.
                if (entry != null && entry.Service != null)
                {
                    entry.Delete();
                }
            }
        }
		
        [Test]
        public void TestFormTypePopupLink()
        {
            // AssertLink is given the popup link and formtype-popup; the next two asserts also
            // require /formtype/ and /popupform in its absolute URI.
            AssertLink(TestFormType.FormTypePopupLink, "formtype-popup");
            Assert.IsTrue(TestFormType.FormTypePopupLink.AbsoluteUri.Contains("/formtype/"), "Seems that the FormTypeEmbedLink is returning a wrong url: " + TestFormType.FormTypePopupLink.AbsoluteUri);
            Assert.IsTrue(TestFormType.FormTypePopupLink.AbsoluteUri.Contains("/popupform"), "Seems that the FormTypeEmbedLink is returning a wrong url: " + TestFormType.FormTypePopupLink.AbsoluteUri);
        }

        [Test]
        public void TestFormTypeEditorLink()
        {
            AssertLink(TestFormType.FormTypeEditorLink, "formtype-editor");
            // The URI is written to standard error so it can be inspected after a run; only
            // /formtype/ is required in it.
            Console.Error.WriteLine(TestFormType.FormTypeEditorLink.AbsoluteUri);
            Assert.IsTrue(TestFormType.FormTypeEditorLink.AbsoluteUri.Contains("/formtype/"), "Seems that the FormTypeEditorLink is returning a wrong url: " + TestFormType.FormTypeEditorLink.AbsoluteUri);
        }

        [Test]
        public void TestFormTypeEditorEmbedLink()
        {
            // The editor-embed link is checked with the same formtype-editor name as the editor
            // link, and must contain both /formtype/ and /embed.
            AssertLink(TestFormType.FormTypeEditorEmbedLink, "formtype-editor");
            Console.Error.WriteLine(TestFormType.FormTypeEditorEmbedLink.AbsoluteUri);
            Assert.IsTrue(TestFormType.FormTypeEditorEmbedLink.AbsoluteUri.Contains("/formtype/"), "Seems that the FormTypeEditorEmbedLink is returning a wrong url: " + TestFormType.FormTypeEditorEmbedLink.AbsoluteUri);
            Assert.IsTrue(TestFormType.FormTypeEditorEmbedLink.AbsoluteUri.Contains("/embed"), "Seems that the FormTypeEditorEmbedLink is returning a wrong url: " + TestFormType.FormTypeEditorEmbedLink.AbsoluteUri);
        }

        [Test]
        public void TestFormTypeEmbedLink()
        {
            // The embed link is checked with the plain formtype name and must contain /formtype/
            // and /embed.
            AssertLink(TestFormType.FormTypeEmbedLink, "formtype");
            Assert.IsTrue(TestFormType.FormTypeEmbedLink.AbsoluteUri.Contains("/formtype/"), "Seems that the FormTypeEmbedLink is returning a wrong url: " + TestFormType.FormTypeEmbedLink.AbsoluteUri);
            Assert.IsTrue(TestFormType.FormTypeEmbedLink.AbsoluteUri.Contains("/embed"), "Seems that the FormTypeEmbedLink is returning a wrong url: " + TestFormType.FormTypeEmbedLink.AbsoluteUri);
        }

        [Test]
        public void TestFormTypeLinkWithParameters()
        {
            // GetFormTypeLink builds a link from the given parameters: resize=true is expected in
            // the URI as _resize=true, with an underscore in front of the name.
            NameValueCollection linkParams = new NameValueCollection();
            linkParams.Add("resize", "true");
            AtomLink link = TestFormType.GetFormTypeLink(linkParams);
            AssertLink(link, "formtype");
            // The generated link has to be typed text/html.
            Assert.AreEqual("text/html", link.Type);
            Assert.IsTrue(link.AbsoluteUri.Contains("_resize=true"));
        }

        [Test]
        public void TestFormTypeLink()
        {
            AssertLink(TestFormType.FormTypeLink, "formtype");
            Console.Error.WriteLine(TestFormType.FormTypeLink.AbsoluteUri);
            Assert.IsTrue(TestFormType.FormTypeLink.AbsoluteUri.Contains("/formtype/"), "Seems that the FormTypeLink is returning a wrong url: " + TestFormType.FormTypeLink.AbsoluteUri);
        }

        [Test]
        public void TestSubmissionLink()
        {
            // Only AssertLink is applied to the submissions link; its URI is not inspected.
            AssertLink(TestFormType.SubmissionsLink, "submissions");
        }

        [Test]
        public void TestControlTypeFeedLinkForForm()
        {
            // For a form entry the control-type link is available and is checked with
            // controltypes.
            AssertLink(TestFormType.ControlTypeFeedLink, "controltypes");
        }

        [Test]
        [ExpectedException(typeof(NotSupportedException))]
        public void TestControlTypeFeedLinkForFlow()
        {
            // Reading ControlTypeFeedLink on the flow entry is expected to throw
            // NotSupportedException, so AssertLink is never reached.
            AssertLink(TestFlowType.ControlTypeFeedLink, "controltypes");
        }

//  Copy 

        [Test]
        public void TestFormTypeCopy() 
        {
            FormTypeFeed feed = TestApplication.FormTypeFeed;

            // Inserting an entry that already exists gives back a new entry with a different Id
            // rather than the same one.
            FormTypeEntry copy1 = feed.Insert(TestFormType);
            Assert.IsTrue(copy1 != TestFormType);
            Assert.IsTrue(!copy1.Id.Uri.Equals(TestFormType.Id.Uri));

            // make some changes and insert again
            TestFormType.Title.Text = "Version 2";
            // No Update is made between inserts, so these edits to TestFormType reach the service
            // only through the next Insert.
            TestFormType.Summary.Text = "second insert of TestFormType";

            // Each later insert of the same edited object must give another entry whose Id differs
            // from the original's and whose title is the one just set.
            FormTypeEntry copy2 = feed.Insert(TestFormType);
            Assert.IsTrue(copy2 != TestFormType);
            Assert.IsTrue(!copy2.Id.Uri.Equals(TestFormType.Id.Uri));
            Assert.IsTrue(copy2.Title.Text.Equals("Version 2"));

            // make some more changes and insert again
            TestFormType.Title.Text = "Version 3";
            TestFormType.Summary.Text = "third insert of TestFormType";

            FormTypeEntry copy3 = feed.Insert(TestFormType);
            Assert.IsTrue(copy3 != TestFormType);
            Assert.IsTrue(!copy3.Id.Uri.Equals(TestFormType.Id.Uri));
            Assert.IsTrue(copy3.Title.Text.Equals("Version 3"));
        }

        [Test]
        public void TestFormTypeCopyViaCreateEntry() 
        {
            FormTypeFeed feed = TestApplication.FormTypeFeed;

            // make copy1 by setting FormType.Id
            FormTypeEntry copy1 = feed.CreateEntry();
            // A new entry is given the Id of an existing one; Insert is expected to return a
            // separate entry with its own Id and the title set here.
            copy1.Id = TestFormType.Id ;

            // make one change
            copy1.Title.Text = "Version 2";
            copy1.Summary.Text = "first insert";

            copy1 = feed.Insert(copy1);

            Assert.IsTrue(copy1 != TestFormType);
            Assert.IsTrue(!copy1.Id.Uri.Equals(TestFormType.Id.Uri));
            Assert.IsTrue(copy1.Title.Text.Equals("Version 2"));

            // make copy2 by calling SetPrototypeId on the entry ( let the feed CreateEntry
            // return a FormTypeEntry).
            FormTypeEntry copy2 = feed.CreateEntry();
            // SetPrototypeId is the second way to name the source entry; this copy must differ
            // from the original and from copy1.
            copy2.SetPrototypeId(TestFormType.Id);

            // make one change
            copy2.Title.Text = "Version 3";
            copy2.Summary.Text = "second insert";

            copy2 = feed.Insert(copy2);

            Assert.IsTrue(copy2 != TestFormType);
            // Object and Id are both compared with copy1, so two copies of the same source are
            // shown to be distinct entries.
            Assert.IsTrue(copy2 != copy1);
            Assert.IsTrue(!copy2.Id.Uri.Equals(TestFormType.Id.Uri));
            Assert.IsTrue(!copy2.Id.Uri.Equals(copy1.Id.Uri));
            Assert.IsTrue(copy2.Title.Text.Equals("Version 3"));

            // copy3 
            FormTypeEntry copy3 = feed.CreateEntry();
            // The Id route is used once more after the prototype route, and again a new Id is
            // expected.
            copy3.Id = TestFormType.Id;

            // make one change
            copy3.Title.Text = "Version 4";
            copy3.Summary.Text = "third insert";

            copy3 = feed.Insert(copy3);
            Assert.IsTrue(copy3 != TestFormType);
            Assert.IsTrue(!copy3.Id.Uri.Equals(TestFormType.Id.Uri));
            Assert.IsTrue(copy3.Title.Text.Equals("Version 4"));
        }


        [Test]
        public void TestFormTypeCopyToDiffApp() 
        {
            // The source is fetched again by its Id URI and then handed to a second application's
            // feed.
            FormTypeEntry formTypeEntry = Service.GetFormType(TestFormType.Id.Uri.ToString());

            // The application returned by SetUpApplication is deleted in the finally, even when
            // the copy or its checks fail.
            ApplicationEntry app2 = SetUpApplication("App2");
            try
            {
                FormTypeFeed feed = app2.FormTypeFeed;

                // CreateEntry with the source entry as argument builds the entry to insert into
                // App2's feed; only the title is changed before Insert.
                FormTypeEntry copy = feed.CreateEntry(formTypeEntry);
                copy.Title.Text = "My copy";

                copy = feed.Insert(copy);
                Assert.IsTrue(copy != TestFormType);
                // The copy in the other application must carry an Id different from the source's.
                Assert.IsTrue(!copy.Id.Uri.Equals(TestFormType.Id.Uri));
            }
            finally
            {
                app2.Delete();
            }
        }
	

//  SubmissionFeed (islands of data)

        [Test]
        public void TestSubmissionFeed() 
        {
            // Null is passed as data, so the instance is created with no prefilled values.
            NameValueCollection data = null;
            Uri instanceUrl = TestFormType.CreateFormInstance(data);
            // The instance is submitted before SubmissionFeed is read, because the count check
            // below counts that submission.
            TestFormType.SubmitFormInstance(instanceUrl);

            SubmissionFeed feed = TestFormType.SubmissionFeed;
			
            Assert.IsNotNull(feed);
            Assert.IsNotNull(feed.Entries);
            // Exactly one submission is expected, since the entry comes fresh from SetUp and only
            // one instance was submitted.
            Assert.AreEqual(1, feed.Entries.Count);

            TraceXml(feed);

            // The instance is cancelled after the checks; if an assertion fails first, this call
            // does not run.
            TestFormType.CancelFormInstance(instanceUrl);
        }


//  ControlTypeFeed 


        [Test]
        public void TestControlTypeFeedForForm()
        {
            // Reads the control types of the form entry and prints each one; nothing is asserted,
            // so the test fails only if reading throws.
            ControlTypeFeed feed = TestFormType.ControlTypeFeed;
            foreach (ControlTypeEntry entry in feed.Entries)
            {
                Console.Error.WriteLine(entry.ToString());
                // TypeId is printed only when it is non-null.
                if (entry.TypeId != null)
                {
                    Console.Error.WriteLine("TypeId=" + entry.TypeId);
                }
            }
        }

        [Test]
        [ExpectedException(typeof(NotSupportedException))]
        public void TestControlTypeFeedForFlow()
        {
            // Only reading ControlTypeFeed on a flow entry is tested; the expected
            // NotSupportedException comes from this property.
            ControlTypeFeed feed = TestFlowType.ControlTypeFeed;
        }

// DocumentTypeFeed (functional requirements of the form (i.e. ana-data))
    
        [Test]
        public void TestDocumentTypeFeed()
        {
            // The link must pass AssertLink with doctypes before the feed is read; the entries are
            // printed, not asserted.
            AssertLink(TestFormType.DocumentTypeFeedLink, "doctypes");

            DocumentTypeFeed feed = TestFormType.DocumentTypeFeed;
            foreach (DocumentTypeEntry entry in feed.Entries)
            {
                Console.Error.WriteLine(entry.ToString());
            }
        }

// Upload, download and instances

        [Test]
        public void TestUploadFormType_depricated()
        {
            FormTypeFeed feed = TestApplication.FormTypeFeed;
            // UploadFormType on its own returns an entry whose OwnerId must equal the string form
            // of the test application's Id URI.
            FormTypeEntry entry = feed.UploadFormType(Constants.TEST_FORM_ZIP);

            Assert.IsNotNull(entry);
            Assert.IsNotNull(entry.OwnerId);
            Assert.AreEqual(entry.OwnerId, TestApplication.Id.Uri.ToString());
        }

        [Test]
        public void TestDownloadFormType()
        {
            // A separate entry is uploaded from a different test package, so the SetUp entries are
            // not touched here.
            FormTypeEntry formType = TestApplication.FormTypeFeed.UploadAndInsertFormType(Constants.FORMTYPE_ATOM_TEST_ZIP, true);
            Assert.IsNotNull(formType);

            // DownloadFormType is given the entry first; the content is then queried and read to
            // the end.
            DownloadFormType(formType);
            try
            {
                Stream mediaStream = Service.QueryContent(formType.Content);
                Assert.IsNotNull(mediaStream);

                using (StreamReader reader = new StreamReader(mediaStream))
                {
                    String responseContent = reader.ReadToEnd();
                    Assert.IsFalse(String.IsNullOrEmpty(responseContent));
                }
            }
            finally
            {
                TearDownFormType(formType);
            }
        }

        [Test]
        public void TestDownloadSchema()
        {
            FormTypeEntry formType = TestApplication.FormTypeFeed.UploadAndInsertFormType(Constants.FORMTYPE_ATOM_TEST_ZIP, true);
            Assert.IsNotNull(formType);
            try
            {
                // Prints the FormTypeSchema value; the test passes if reading it does not throw,
                // and the entry is torn down either way.
                Console.Error.WriteLine(formType.FormTypeSchema);
            }
            finally
            {
                TearDownFormType(formType);
            }
        }

        [Test]
        public void TestCreateInstance()
        {
            FormTypeEntry formType = TestApplication.FormTypeFeed.UploadAndInsertFormType(Constants.FORMTYPE_ATOM_TEST_ZIP, true);
            try
            {
                // The XML document file is opened for reading and stays open until the post has
                // returned.
                using (FileStream docStream = new FileStream(Constants.PURCHASE_ORDER_XML, FileMode.Open))
                {
                    String url = formType.FormTypeLink.AbsoluteUri;

                    // Each MediaFileSource wraps an open stream with a part name and a content
                    // type; here there is one part, mydoc, of type application/xml.
                    MediaSource[] documents = new MediaSource[] {
                        new MediaFileSource(docStream, "mydoc", "application/xml")
                    };
                    // Posts the parts to the form-type link's absolute URI with null as the second
                    // argument; the response text is only printed.
                    String response = Service.httpPost(url, null, documents);

                    Console.Error.WriteLine(response);
                    Console.Error.WriteLine();
                }
            }
            finally
            {
                TearDownFormType(formType);
            }
        }

        [Test]
        public void TestCreateInstanceTwoDocuments()
        {
            FormTypeEntry formType = TestApplication.FormTypeFeed.UploadAndInsertFormType(Constants.DATA_ISSUES_FORM, true);
            try
            {
                // All three files stay open until the post finishes; the using statements close
                // them in reverse order afterwards.
                using (FileStream appXmlStream = new FileStream(Constants.DATA_ISSUES_ZALTATRA_XML, FileMode.Open))
                using (FileStream formXmlStream = new FileStream(Constants.DATA_ISSUES_IDATIX_XML, FileMode.Open))
                using (FileStream signatureStream = new FileStream(Constants.DATA_ISSUES_SIG_TXT, FileMode.Open))
                {
                    String url = formType.FormTypeLink.AbsoluteUri;

                    // The array order, not the order in which the files were opened, sets the part
                    // order: formXml, then getAppXml, then the plain-text signature part.
                    MediaSource[] documents = new MediaSource[] {
                        new MediaFileSource(formXmlStream, "formXml", "application/xml"),
                        new MediaFileSource(appXmlStream, "getAppXml", "application/xml"),
                        new MediaFileSource(signatureStream, "ZaltatraSignatures", "text/plain")
                    };
                    String response = Service.httpPost(url, null, documents);

                    Console.Error.WriteLine(response);
                    Console.Error.WriteLine();
                }
            }
            finally
            {
                TearDownFormType(formType);
            }
        }

        [Test]
        public void TestPrintFormInstance()
        {
            FormTypeEntry formType = TestApplication.FormTypeFeed.UploadAndInsertFormType(Constants.FORMTYPE_ATOM_TEST_ZIP, true);
            Assert.IsNotNull(formType);
            try
            {
                NameValueCollection data = new NameValueCollection();
                // The _data parameter carries values to prefill the instance.
                data.Add("_data", "{A:Prefilled via _data}");
                Uri instanceUrl = formType.CreateFormInstance(data);

                // The first print goes to a file named by CreateFileName; File.OpenWrite opens an
                // existing file without truncating it and creates it otherwise.
                String fileName = CreateFileName();
                using (Stream output = File.OpenWrite(fileName))
                {
                    formType.PrintFormInstance(instanceUrl, output);
                }
                // The instance's address without its query prints as well.
                MemoryStream pdf = new MemoryStream();
                // GetLeftPart(UriPartial.Path) keeps scheme, host and path and drops query and
                // fragment, so an instance URI ending in /inst?x=1 is printed as one ending in
                // /inst.
                formType.PrintFormInstance(new Uri(instanceUrl.GetLeftPart(UriPartial.Path)), pdf);
                Assert.IsTrue(pdf.Length > 0);
                // The instance is cancelled only after both prints have run.
                formType.CancelFormInstance(instanceUrl);

                // The file check comes last, after the output stream has been closed by its using
                // block.
                Assert.IsTrue(File.Exists(fileName));
            }
            finally
            {
                if (formType != null)
                {
                    TearDownFormType(formType);
                }
            }
        }

        [Test]
        public void TestLinkParameters()
        {
            // Values already encoded in a link are sent encoded once, and a link without a query
            // gets the parameters as its query.
            NameValueCollection linkParams = new NameValueCollection();
            linkParams.Add("y", "c d");
            // StripParameter removes the apikey pair together with its separator and leaves
            // x=a%20b exactly as it was.
            Assert.AreEqual("http://h/p?x=a%20b", Util.StripParameter("http://h/p?apikey=k&x=a%20b", "apikey"));
            // SetParameters puts the new pair first and the link's existing query after it: y=c d
            // becomes y=c+d, and x=a%20b is decoded once and re-encoded as x=a+b rather than
            // x=a%2520b.
            Assert.AreEqual("http://h/p?y=c+d&x=a+b", Util.SetParameters(new AtomLink("http://h/p?x=a%20b"), linkParams).HRef.ToString());
            // With no query on the link, the result is the link with only the new parameter as its
            // query.
            Assert.AreEqual("http://h/p?y=c+d", Util.SetParameters(new AtomLink("http://h/p"), linkParams).HRef.ToString());
        }

        [Test]
        public void TestReadOnlyWithoutValueAttribute()
        {
            // The flag may come as the element's text; a flag without a value is not read-only.
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            // The flag is given as the element's text, with no value attribute.
            doc.LoadXml("<fd:readOnly xmlns:fd='http://schemas.zaltatra.com/fdata/2008'>true</fd:readOnly>");
            // CreateInstance builds a new extension from the element, with null as the second
            // argument; text true must make IsReadOnly true.
            Assert.IsTrue(((FormTypeReadOnlyExtension)new FormTypeReadOnlyExtension().CreateInstance(doc.DocumentElement, null)).IsReadOnly);
            // A new FormTypeEntry has to hold a readOnly extension that FindExtension can return;
            // setting its Value to null must then make IsReadOnly false.
            FormTypeEntry entry = new FormTypeEntry();
            ((FormTypeReadOnlyExtension)entry.FindExtension("readOnly", "http://schemas.zaltatra.com/fdata/2008")).Value = null;
            Assert.IsFalse(entry.IsReadOnly);
        }

        [Test]
        public void TestCreateFormInstanceEmbed()
        {
            FormsService service = null;
            ApplicationEntry app = null;
            try
            {
                // A separate FormsService is created here rather than reusing Service; it is
                // logged out in the finally.
                service = new FormsService(BASE_URL, null);
                // Keeps the part before the first @; a name with no @ is used whole.
                String userName = TEST1_USR.Split(new char[] { '@' })[0];

                IDictionary<String, String> customParams = new Dictionary<String, String>();
                customParams.Add("autoLogin", "true");
                // customParams carries autoLogin=true into LoginAs alongside the derived user name
                // and the remaining arguments.
                service.LoginAs(userName, ADMIN_USR, "admin", true, null, null, null, null, customParams);

                Assert.IsNotNull(service.UserInfo);
                // Only whether an API key is present is printed, never the key itself; the other
                // lines print user info fields.
                Console.Error.WriteLine("APIKEY=" + (String.IsNullOrEmpty(service.UserInfo.ApiKey) ? "<none>" : "<set>"));
                Console.Error.WriteLine("IS DESIGNER=" + service.UserInfo.Designer);
                Console.Error.WriteLine("TENANT=" + service.UserInfo.TenantId);
                Console.Error.WriteLine("SECMGR=" + service.UserInfo.SecurityManagerName);

                UserEntry user = service.GetUser(userName);
                Assert.IsNotNull(user);

                // The application package is uploaded into the logged-in user's application feed;
                // the finally removes it through TearDownApplication.
                app = user.ApplicationFeed.UploadAndInsertApplication(Constants.APPLICATION0_APP);
                Assert.IsNotNull(app);

                ApplicationQuery query = service.CreateApplicationQuery(null);
                ApplicationFeed appFeed = service.Query(query);
                // The application and its form are looked up by title among the applications the
                // query returns.
                ApplicationEntry application0 = appFeed.FindByTitle("Application 0");
                FormTypeEntry form1 = application0.FormTypeFeed.FindByTitle("Form 1");

                NameValueCollection data = new NameValueCollection();
                // Two parameters go in: _data with prefill values and _docActionUrl.
                data.Add("_data", "{TextArea3:TestTestTest}");
                data.Add("_docActionUrl", "http://blah.com");

                Uri embedUrl = form1.CreateFormInstanceEmbed(data, null);
                Assert.NotNull(embedUrl);
                // Of the given parameters, _data must not appear in the returned URL, and neither
                // may embed=.
                Assert.IsFalse(embedUrl.AbsoluteUri.Contains("_data="));
                Assert.IsFalse(embedUrl.AbsoluteUri.Contains("embed="));
                Assert.IsTrue(embedUrl.AbsoluteUri.Contains("_docActionUrl="));
                // _docActionUrl must be carried in the URL, and an apikey parameter must be added
                // to it.
                Assert.IsTrue(embedUrl.AbsoluteUri.Contains("apikey="));
            }
            finally
            {
                if (app != null)
                {
                    TearDownApplication(app);
                }
                if (service != null)
                {
                    service.Logout();
                }
            }
        }

// Insert, replace and copy forms

        [Test]
        public void TestInsertNewForm()
        {
            // Uploads the test form package again into the same application; the returned entry's
            // OwnerId must match the application's Id URI.
            FormTypeEntry entry = TestApplication.FormTypeFeed.UploadAndInsertFormType(Constants.TEST_FORM_ZIP, true);
            Assert.IsNotNull(entry);
            Assert.IsNotNull(entry.OwnerId);
            Assert.AreEqual(entry.OwnerId, TestApplication.Id.Uri.ToString());
        }

        [Test]
        public void TestInsertNewFormStream()
        {
            // The stream overload takes the open stream, the same flag and the package's file name
            // as third argument; the stream is disposed after the assertions.
            FileStream stream = new FileStream(Constants.TEST_FORM_ZIP, FileMode.Open);
            FormTypeEntry entry = TestApplication.FormTypeFeed.UploadAndInsertFormType(stream, true, Constants.TEST_FORM_ZIP);
            Assert.IsNotNull(entry);
            Assert.IsNotNull(entry.OwnerId);
            Assert.AreEqual(entry.OwnerId, TestApplication.Id.Uri.ToString());
            stream.Dispose();
        }

        [Test]
        public void TestInsertNewFormAndCopy()
        {
            FormTypeEntry entry = TestApplication.FormTypeFeed.UploadAndInsertFormType(Constants.TEST_FORM_ZIP, true);
            Assert.IsNotNull(entry);
            Assert.IsNotNull(entry.OwnerId);
            Assert.AreEqual(entry.OwnerId, TestApplication.Id.Uri.ToString());
            // One entry is expected in the application's form-type feed after this insert.
            Assert.AreEqual(1, TestApplication.FormTypeFeed.Entries.Count);

            // The copy call's return value is not kept, so the asserts that follow recheck the
            // entry from the first upload; only the count reflects the copy.
            TestApplication.FormTypeFeed.UploadAndCopyFormType(Constants.TEST_FORM_ZIP, true);
            // Rechecks the first entry, which the copy call leaves in place.
            Assert.IsNotNull(entry);
            Assert.IsNotNull(entry.OwnerId);
            Assert.AreEqual(entry.OwnerId, TestApplication.Id.Uri.ToString());
            Assert.AreEqual(2, TestApplication.FormTypeFeed.Entries.Count);
        }

        [Test]
        public void TestInsertNewFormAndReplace()
        {
            FormTypeEntry entry = TestApplication.FormTypeFeed.UploadAndInsertFormType(Constants.TEST_FORM_ZIP, true);
            Assert.IsNotNull(entry);
            Assert.IsNotNull(entry.OwnerId);
            Assert.AreEqual(entry.OwnerId, TestApplication.Id.Uri.ToString());
            Assert.AreEqual(1, TestApplication.FormTypeFeed.Entries.Count);

            // Replace keeps the count at one, where the copy call in the test above raised it to
            // two.
            TestApplication.FormTypeFeed.UploadAndReplaceFormType(Constants.TEST_FORM_ZIP, true);
            Assert.IsNotNull(entry);
            Assert.IsNotNull(entry.OwnerId);
            Assert.AreEqual(entry.OwnerId, TestApplication.Id.Uri.ToString());
            Assert.AreEqual(1, TestApplication.FormTypeFeed.Entries.Count);
        }

        [Test]
        public void TestReplaceNewForm()
        {
            // Replace as the first call also yields exactly one entry.
            FormTypeEntry entry = TestApplication.FormTypeFeed.UploadAndReplaceFormType(Constants.TEST_FORM_ZIP, true);
            Assert.IsNotNull(entry);
            Assert.IsNotNull(entry.OwnerId);
            Assert.AreEqual(entry.OwnerId, TestApplication.Id.Uri.ToString());
            Assert.AreEqual(1, TestApplication.FormTypeFeed.Entries.Count);
        }

        [Test]
        public void TestReplaceNewFormStream()
        {
            FileStream stream = new FileStream(Constants.TEST_FORM_ZIP, FileMode.Open);
            // Stream overload of replace; the third argument is the package's file name, and the
            // count must again be one.
            FormTypeEntry entry = TestApplication.FormTypeFeed.UploadAndReplaceFormType(stream, true, Constants.TEST_FORM_ZIP);
            Assert.IsNotNull(entry);
            Assert.IsNotNull(entry.OwnerId);
            Assert.AreEqual(entry.OwnerId, TestApplication.Id.Uri.ToString());
            Assert.AreEqual(1, TestApplication.FormTypeFeed.Entries.Count);
            stream.Dispose();
        }

        [Test]
        public void TestReplaceNewFormAndCopy()
        {
            FormTypeEntry entry = TestApplication.FormTypeFeed.UploadAndReplaceFormType(Constants.TEST_FORM_ZIP, true);
            Assert.IsNotNull(entry);
            Assert.IsNotNull(entry.OwnerId);
            Assert.AreEqual(entry.OwnerId, TestApplication.Id.Uri.ToString());
            Assert.AreEqual(1, TestApplication.FormTypeFeed.Entries.Count);

            // A copy after a replace raises the count from one to two.
            TestApplication.FormTypeFeed.UploadAndCopyFormType(Constants.TEST_FORM_ZIP, true);
            Assert.IsNotNull(entry);
            Assert.IsNotNull(entry.OwnerId);
            Assert.AreEqual(entry.OwnerId, TestApplication.Id.Uri.ToString());
            Assert.AreEqual(2, TestApplication.FormTypeFeed.Entries.Count);
        }

        [Test]
        public void TestReplaceNewFormAndReplace()
        {
            FormTypeEntry entry = TestApplication.FormTypeFeed.UploadAndReplaceFormType(Constants.TEST_FORM_ZIP, true);
            Assert.IsNotNull(entry);
            Assert.IsNotNull(entry.OwnerId);
            Assert.AreEqual(entry.OwnerId, TestApplication.Id.Uri.ToString());
            Assert.AreEqual(1, TestApplication.FormTypeFeed.Entries.Count);

            // Two replaces in a row leave one entry.
            TestApplication.FormTypeFeed.UploadAndReplaceFormType(Constants.TEST_FORM_ZIP, true);
            Assert.IsNotNull(entry);
            Assert.IsNotNull(entry.OwnerId);
            Assert.AreEqual(entry.OwnerId, TestApplication.Id.Uri.ToString());
            Assert.AreEqual(1, TestApplication.FormTypeFeed.Entries.Count);
        }

        [Test]
        public void TestCopyNewForm()
        {
            // A single copy call already gives two entries, one more than the first insert or
            // replace call gives in the tests above.
            FormTypeEntry entry = TestApplication.FormTypeFeed.UploadAndCopyFormType(Constants.TEST_FORM_ZIP, true);
            Assert.IsNotNull(entry);
            Assert.IsNotNull(entry.OwnerId);
            Assert.AreEqual(entry.OwnerId, TestApplication.Id.Uri.ToString());
            Assert.AreEqual(2, TestApplication.FormTypeFeed.Entries.Count);
        }

        [Test]
        public void TestCopyNewFormStream()
        {
            FileStream stream = new FileStream(Constants.TEST_FORM_ZIP, FileMode.Open);
            // Stream copy with an empty third argument; the count must still be two.
            FormTypeEntry entry = TestApplication.FormTypeFeed.UploadAndCopyFormType(stream, true, "");
            Assert.IsNotNull(entry);
            Assert.IsNotNull(entry.OwnerId);
            Assert.AreEqual(entry.OwnerId, TestApplication.Id.Uri.ToString());
            Assert.AreEqual(2, TestApplication.FormTypeFeed.Entries.Count);
            stream.Dispose();
        }

        [Test]
        public void TestCopyNewFormAndCopy()
        {
            FormTypeEntry entry = TestApplication.FormTypeFeed.UploadAndCopyFormType(Constants.TEST_FORM_ZIP, true);
            Assert.IsNotNull(entry);
            Assert.IsNotNull(entry.OwnerId);
            Assert.AreEqual(entry.OwnerId, TestApplication.Id.Uri.ToString());
            Assert.AreEqual(2, TestApplication.FormTypeFeed.Entries.Count);

            // Each copy adds one entry: two after the first call, three after the second.
            TestApplication.FormTypeFeed.UploadAndCopyFormType(Constants.TEST_FORM_ZIP, true);
            Assert.IsNotNull(entry);
            Assert.IsNotNull(entry.OwnerId);
            Assert.AreEqual(entry.OwnerId, TestApplication.Id.Uri.ToString());
            Assert.AreEqual(3, TestApplication.FormTypeFeed.Entries.Count);
        }

        [Test]
        public void TestCopyNewFormAndReplace()
        {
            FormTypeEntry entry = TestApplication.FormTypeFeed.UploadAndCopyFormType(Constants.TEST_FORM_ZIP, true);
            Assert.IsNotNull(entry);
            Assert.IsNotNull(entry.OwnerId);
            Assert.AreEqual(entry.OwnerId, TestApplication.Id.Uri.ToString());
            Assert.AreEqual(2, TestApplication.FormTypeFeed.Entries.Count);

            // A replace after a copy leaves the count at two.
            TestApplication.FormTypeFeed.UploadAndReplaceFormType(Constants.TEST_FORM_ZIP, true);
            Assert.IsNotNull(entry);
            Assert.IsNotNull(entry.OwnerId);
            Assert.AreEqual(entry.OwnerId, TestApplication.Id.Uri.ToString());
            Assert.AreEqual(2, TestApplication.FormTypeFeed.Entries.Count);
        }

// Insert, replace and copy flows

        [Test]
        public void TestInsertNewFlow()
        {
            // Flow uploads go through TestApplication.FlowTypeFeed with false as the flag, the
            // same flag SetUp uses for the flow package.
            FormTypeEntry entry = TestApplication.FlowTypeFeed.UploadAndInsertFormType(Constants.TEST_FLOW_ZIP, false);
            Assert.IsNotNull(entry);
            Assert.IsNotNull(entry.OwnerId);
            Assert.AreEqual(entry.OwnerId, TestApplication.Id.Uri.ToString());
        }

        [Test]
        public void TestInsertNewFlowAndCopy()
        {
            FormTypeEntry entry = TestApplication.FlowTypeFeed.UploadAndInsertFormType(Constants.TEST_FLOW_ZIP, false);
            Assert.IsNotNull(entry);
            Assert.IsNotNull(entry.OwnerId);
            Assert.AreEqual(entry.OwnerId, TestApplication.Id.Uri.ToString());
            Assert.AreEqual(1, TestApplication.FlowTypeFeed.Entries.Count);

            // Counts follow the form pattern: insert gives one entry, and a copy raises it to two.
            TestApplication.FlowTypeFeed.UploadAndCopyFormType(Constants.TEST_FLOW_ZIP, false);
            Assert.IsNotNull(entry);
            Assert.IsNotNull(entry.OwnerId);
            Assert.AreEqual(entry.OwnerId, TestApplication.Id.Uri.ToString());
            Assert.AreEqual(2, TestApplication.FlowTypeFeed.Entries.Count);
        }

        [Test]
        public void TestInsertNewFlowAndReplace()
        {
            FormTypeEntry entry = TestApplication.FlowTypeFeed.UploadAndInsertFormType(Constants.TEST_FLOW_ZIP, false);
            Assert.IsNotNull(entry);
            Assert.IsNotNull(entry.OwnerId);
            Assert.AreEqual(entry.OwnerId, TestApplication.Id.Uri.ToString());
            Assert.AreEqual(1, TestApplication.FlowTypeFeed.Entries.Count);

            // A replace after an insert keeps the flow count at one.
            TestApplication.FlowTypeFeed.UploadAndReplaceFormType(Constants.TEST_FLOW_ZIP, false);
            Assert.IsNotNull(entry);
            Assert.IsNotNull(entry.OwnerId);
            Assert.AreEqual(entry.OwnerId, TestApplication.Id.Uri.ToString());
            Assert.AreEqual(1, TestApplication.FlowTypeFeed.Entries.Count);
        }

        [Test]
        public void TestReplaceNewFlow()
        {
            // Replace as the first call on the flow feed also yields exactly one entry.
            FormTypeEntry entry = TestApplication.FlowTypeFeed.UploadAndReplaceFormType(Constants.TEST_FLOW_ZIP, false);
            Assert.IsNotNull(entry);
            Assert.IsNotNull(entry.OwnerId);
            Assert.AreEqual(entry.OwnerId, TestApplication.Id.Uri.ToString());
            Assert.AreEqual(1, TestApplication.FlowTypeFeed.Entries.Count);
        }

        [Test]
        public void TestReplaceNewFlowAndCopy()
        {
            FormTypeEntry entry = TestApplication.FlowTypeFeed.UploadAndReplaceFormType(Constants.TEST_FLOW_ZIP, false);
            Assert.IsNotNull(entry);
            Assert.IsNotNull(entry.OwnerId);
            Assert.AreEqual(entry.OwnerId, TestApplication.Id.Uri.ToString());
            Assert.AreEqual(1, TestApplication.FlowTypeFeed.Entries.Count);

            // A copy after a replace raises the flow count from one to two.
            TestApplication.FlowTypeFeed.UploadAndCopyFormType(Constants.TEST_FLOW_ZIP, false);
            Assert.IsNotNull(entry);
            Assert.IsNotNull(entry.OwnerId);
            Assert.AreEqual(entry.OwnerId, TestApplication.Id.Uri.ToString());
            Assert.AreEqual(2, TestApplication.FlowTypeFeed.Entries.Count);
        }

        [Test]
        public void TestReplaceNewFlowAndReplace()
        {
            FormTypeEntry entry = TestApplication.FlowTypeFeed.UploadAndReplaceFormType(Constants.TEST_FLOW_ZIP, false);
            Assert.IsNotNull(entry);
            Assert.IsNotNull(entry.OwnerId);
            Assert.AreEqual(entry.OwnerId, TestApplication.Id.Uri.ToString());
            Assert.AreEqual(1, TestApplication.FlowTypeFeed.Entries.Count);

            // Two replaces in a row leave one flow entry.
            TestApplication.FlowTypeFeed.UploadAndReplaceFormType(Constants.TEST_FLOW_ZIP, false);
            Assert.IsNotNull(entry);
            Assert.IsNotNull(entry.OwnerId);
            Assert.AreEqual(entry.OwnerId, TestApplication.Id.Uri.ToString());
            Assert.AreEqual(1, TestApplication.FlowTypeFeed.Entries.Count);
        }

        [Test]
        public void TestCopyNewFlow()
        {
            // A single copy call gives two flow entries, as it does for forms.
            FormTypeEntry entry = TestApplication.FlowTypeFeed.UploadAndCopyFormType(Constants.TEST_FLOW_ZIP, false);
            Assert.IsNotNull(entry);
            Assert.IsNotNull(entry.OwnerId);
            Assert.AreEqual(entry.OwnerId, TestApplication.Id.Uri.ToString());
            Assert.AreEqual(2, TestApplication.FlowTypeFeed.Entries.Count);
        }

        [Test]
        public void TestCopyNewFlowAndCopy()
        {
            FormTypeEntry entry = TestApplication.FlowTypeFeed.UploadAndCopyFormType(Constants.TEST_FLOW_ZIP, false);
            Assert.IsNotNull(entry);
            Assert.IsNotNull(entry.OwnerId);
            Assert.AreEqual(entry.OwnerId, TestApplication.Id.Uri.ToString());
            Assert.AreEqual(2, TestApplication.FlowTypeFeed.Entries.Count);

            // A second copy raises the flow count from two to three.
            TestApplication.FlowTypeFeed.UploadAndCopyFormType(Constants.TEST_FLOW_ZIP, false);
            Assert.IsNotNull(entry);
            Assert.IsNotNull(entry.OwnerId);
            Assert.AreEqual(entry.OwnerId, TestApplication.Id.Uri.ToString());
            Assert.AreEqual(3, TestApplication.FlowTypeFeed.Entries.Count);
        }

        [Test]
        public void TestCopyNewFlowAndReplace()
        {
            FormTypeEntry entry = TestApplication.FlowTypeFeed.UploadAndCopyFormType(Constants.TEST_FLOW_ZIP, false);
            Assert.IsNotNull(entry);
            Assert.IsNotNull(entry.OwnerId);
            Assert.AreEqual(entry.OwnerId, TestApplication.Id.Uri.ToString());
            Assert.AreEqual(2, TestApplication.FlowTypeFeed.Entries.Count);

            // A replace after a copy leaves the flow count at two.
            TestApplication.FlowTypeFeed.UploadAndReplaceFormType(Constants.TEST_FLOW_ZIP, false);
            Assert.IsNotNull(entry);
            Assert.IsNotNull(entry.OwnerId);
            Assert.AreEqual(entry.OwnerId, TestApplication.Id.Uri.ToString());
            Assert.AreEqual(2, TestApplication.FlowTypeFeed.Entries.Count);
        }
    }
}
