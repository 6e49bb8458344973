/*
 * Tests the tasks created when forms are saved or submitted. Three tests run a two-user flow. The
 * first user creates an application titled "TestSubmitApproveWorkflow", uploads an approval-flow
 * form type into it, submits a form and logs out; the second user then logs in and reads their
 * task feed. Those tests build their own services, and in finally they log in as the first user
 * again to find the application by title and tear it down. They do this because the objects
 * created in try are out of scope there. The other tests use the base's shared application and
 * user, save a form, and check a task's state, kind, key-field lookup or deletion.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Text;

using NUnit.Framework;

using Google.GData.Client;


namespace Zaltatra.Forms.Client.Tests
{
    [TestFixture]
    public class TaskTest : AtomTest
    {
        public TaskTest()
            : base(typeof(TaskTest).Name)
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
        public void TestGetTaskFeed()
        {
            try
            {
                // Each user gets a separate service, since each logs in once and logs out. The
                // base Service is not used in this flow.
                FormsService service1 = new FormsService(BASE_URL, APP_NAME);
                service1.Login(TEST1_USR, "test1");

                string shortUser1 = TEST1_USR.Split('@')[0];

                ApplicationQuery query = service1.CreateApplicationQuery();
                ApplicationFeed feed = service1.Query(query);
                ApplicationEntry appEntry = feed.CreateEntry();
                appEntry.Title.Text = "TestSubmitApproveWorkflow";
                // Insert returns the created entry from the server, and later calls must use that
                // entry rather than the local draft.
                appEntry = feed.Insert(appEntry);

                NameValueCollection templateLocalVariables = new NameValueCollection();
                // The "_data" variable carries the form's initial field values, here SubmitText
                // set to 123.
                templateLocalVariables.Add("_data", "{SubmitText:123}");

                FormTypeEntry typeEntry = appEntry.FormTypeFeed.UploadAndInsertFormType(Constants.TEST_APPROVAL_FLOW_ZIP, false);

                FormEntry form = typeEntry.CreateFormEntry(templateLocalVariables);
                // The same "next" value is sent as nextActivityTypeId when the second user
                // completes the task in TestSubmitApproveWorkflow.
                form.Submit("next");
                service1.Logout();

                FormsService service2 = new FormsService(BASE_URL, APP_NAME);
                service2.Login(TEST2_USR, "test2");

                string shortUser2 = TEST2_USR.Split('@')[0];
                // GetUser is given the part of the address before '@', so "x@y" becomes "x".
                UserEntry userEntry = service2.GetUser(shortUser2);
                Assert.IsNotNull(userEntry.TaskFeed);

                // A count above zero shows the second user has some task, not that it is the one
                // just submitted.
                Assert.IsTrue(userEntry.TaskFeed.Entries.Count > 0);
                service2.Logout();
            }
            finally
            {
                //cleanup
                FormsService service = new FormsService(BASE_URL, APP_NAME);
                // Cleanup logs in again because service1 is already logged out, or was never
                // created if try failed early.
                service.Login(TEST1_USR, "test1");

                string shortUser = TEST1_USR.Split('@')[0];
                UserEntry ue = service.GetUser(shortUser);

                if (ue.ApplicationFeed != null)
                {
                    ApplicationEntry ae = ue.ApplicationFeed.FindByTitle("TestSubmitApproveWorkflow");
                    // When setup failed before the insert, there may be no such application, so
                    // the null check skips teardown.
                    if (ae != null)
                    {
                        TearDownApplication(ae);
                    }
                }

                service.Logout();
            }
        }


        [Test]
        public void TestGetTaskEntry()
        {
            try
            {
                FormsService service1 = new FormsService(BASE_URL, APP_NAME);
                service1.Login(TEST1_USR, "test1");

                string shortUser1 = TEST1_USR.Split('@')[0];
                UserEntry entry1 = service1.GetUser(shortUser1);

                ApplicationQuery query = service1.CreateApplicationQuery();
                ApplicationFeed feed = service1.Query(query);
                ApplicationEntry appEntry = feed.CreateEntry();
                appEntry.Title.Text = "TestSubmitApproveWorkflow";
                appEntry = feed.Insert(appEntry);

                NameValueCollection templateLocalVariables = new NameValueCollection();
                templateLocalVariables.Add("_data", "{SubmitText:123}");

                FormTypeEntry typeEntry = appEntry.FormTypeFeed.UploadAndInsertFormType(Constants.TEST_APPROVAL_FLOW_ZIP, false);


                FormEntry form = typeEntry.CreateFormEntry(templateLocalVariables);
                form.Submit("next");
                service1.Logout();

                FormsService service2 = new FormsService(BASE_URL, APP_NAME);
                service2.Login(TEST2_USR, "test2");

                string shortUser2 = TEST2_USR.Split('@')[0];
                UserEntry userEntry = service2.GetUser(shortUser2);
                Assert.IsNotNull(userEntry.TaskFeed);

                Assert.IsTrue(userEntry.TaskFeed.Entries.Count > 0);
                TaskEntry entry =
                    userEntry.TaskFeed.Entries[0] as TaskEntry;

                // Fetches the task again by its id URI and compares ids, so retrieving a single
                // task must match the entry in the feed.
                TaskEntry taskEntry = service2.GetTask(((Uri)entry.Id.Uri).ToString());
                Assert.AreEqual(entry.Id, taskEntry.Id);
                service2.Logout();
            }
            finally
            {
                FormsService service = new FormsService(BASE_URL, APP_NAME);
                service.Login(TEST1_USR, "test1");

                string shortUser = TEST1_USR.Split('@')[0];
                UserEntry ue = service.GetUser(shortUser);

                if (ue.ApplicationFeed != null)
                {
                    ApplicationEntry ae = ue.ApplicationFeed.FindByTitle("TestSubmitApproveWorkflow");
                    if (ae != null)
                    {
                        TearDownApplication(ae);
                    }
                }

                service.Logout();
            }
        }

        [Test]
        public void TestCanGetTaskEntryByKeyFieldValue()
        {
            FormTypeEntry typeEntry = null;
            try
            {
                typeEntry = TestApplication.FormTypeFeed.UploadAndInsertFormType(Constants.TEST_FORM_ZIP, true);

                NameValueCollection templateLocalVariables = new NameValueCollection();
                // TestTextBox is given 123, the value the task query below filters on.
                templateLocalVariables.Add("_data", "{TestTextBox:123}");

                FormEntry form = typeEntry.CreateFormEntry(templateLocalVariables);
                form.Save();

                TaskQuery query = Service.CreateTaskQuery();
                // The filter asks for tasks whose $key1 equals '123'. The test passes if any such
                // task is found.
                query.Filters.Add("$key1 eq '123'");
                TaskFeed feed = Service.Query(query);
                Assert.IsTrue(feed.Entries.Count > 0);
            }
            finally
            {
                if (typeEntry != null) TearDownFormType(typeEntry);
            }
        }

        [Test]
        public void TestCanGetTaskState()
        {
            FormTypeEntry typeEntry = null;
            try
            {
                typeEntry = TestApplication.FormTypeFeed.UploadAndInsertFormType(Constants.TEST_FORM_ZIP, true);

                // A null collection creates the form with no initial field values.
                NameValueCollection templateLocalVariables = null;

                FormEntry form = typeEntry.CreateFormEntry(templateLocalVariables);
                form.Save();

                TaskFeed taskFeed = TestUser.TaskFeed;
                // Takes the last entry of the user's task feed as the task this save created.
                TaskEntry task = taskFeed[taskFeed.Entries.Count - 1];

                // After Save alone, without Submit, the task state is expected to be "SAVED".
                Assert.AreEqual(task.State, "SAVED");
            }
            finally
            {
                if (typeEntry != null) TearDownFormType(typeEntry);
            }
        }

        [Test]
        public void TestCanDeleteTaskEntry()
        {
            FormTypeEntry typeEntry = null;
            try
            {
                typeEntry =
                    TestApplication.FormTypeFeed.UploadAndInsertFormType(Constants.FORMTYPE_ATOM_TEST_ZIP, true);


                FormEntry form = typeEntry.CreateFormEntry();
                // Records the ids of existing tasks before saving, so the new task can be told
                // apart afterwards.
                var before = TestUser.TaskFeed.Entries.Select(e => e.Id.Uri.ToString()).ToList();
                form.Save();

                // Takes the task that the save added, so older tasks of the user are left alone.
                AtomEntry taskEntry = TestUser.TaskFeed.Entries.FirstOrDefault(e => !before.Contains(e.Id.Uri.ToString()));

                // A null result means no new id appeared after the save.
                Assert.IsNotNull(taskEntry, "A task was not created as result of save");
                taskEntry.Delete();
            }
            catch (Exception e)
            {
                // Any exception from creating, saving or deleting fails the test, reporting the
                // original error.
                Assert.IsFalse(true, e.ToString());
            }
            finally
            {
                if (typeEntry != null)
                {
                    TearDownFormType(typeEntry);
                }
            }
        }

        [Test]
        public void TestSubmitApproveWorkflow()
        {
            try
            {
                FormsService service1 = new FormsService(BASE_URL, APP_NAME);
                service1.Login(TEST1_USR, "test1");

                string shortUser1 = TEST1_USR.Split('@')[0];
                UserEntry userEntry1 = service1.GetUser(shortUser1);

                ApplicationQuery query = service1.CreateApplicationQuery();
                ApplicationFeed feed = service1.Query(query);
                ApplicationEntry appEntry = feed.CreateEntry();
                appEntry.Title.Text = "TestSubmitApproveWorkflow";
                appEntry = feed.Insert(appEntry);


                NameValueCollection templateLocalVariables = new NameValueCollection();
                templateLocalVariables.Add("_data", "{SubmitText:123}");

                FormTypeEntry typeEntry = appEntry.FormTypeFeed.UploadAndInsertFormType(Constants.TEST_APPROVAL_FLOW_ZIP, false);


                FormEntry form = typeEntry.CreateFormEntry(templateLocalVariables);
                form.Submit("next");
                service1.Logout();

                FormsService service2 = new FormsService(BASE_URL, APP_NAME);
                service2.Login(TEST2_USR, "test2");

                string shortUser2 = TEST2_USR.Split('@')[0];
                UserEntry user2 = service2.GetUser(shortUser2);
                Assert.IsTrue(user2.TaskFeed.Entries.Count > 0);

                // Takes the last task of the second user as the one produced by the first user's
                // submit.
                TaskEntry taskEntry = user2.TaskFeed.Entries[user2.TaskFeed.Entries.Count - 1] as TaskEntry;

                NameValueCollection templateLocalVariables2 = new NameValueCollection();
                templateLocalVariables2.Add("_data", "{SubmitText:YES}");

                // The URI from CreateFormInstance must already carry a query string, since the
                // parameters below are appended with "&".
                Uri formUri = taskEntry.CreateFormInstance();
                StringBuilder completeFormEntryUri = new StringBuilder(formUri.ToString());
                completeFormEntryUri.Append("&nextActivityTypeId=next&formAction=Submit");

                // Posts with no body. Nothing is asserted, so the test passes as long as the post
                // and logout do not throw.
                service2.httpPost(completeFormEntryUri.ToString(), null);
                service2.Logout();
            }
            finally
            {
                FormsService service = new FormsService(BASE_URL, APP_NAME);
                service.Login(TEST1_USR, "test1");

                string shortUser = TEST1_USR.Split('@')[0];
                UserEntry ue = service.GetUser(shortUser);

                if (ue.ApplicationFeed != null)
                {
                    ApplicationEntry ae = ue.ApplicationFeed.FindByTitle("TestSubmitApproveWorkflow");
                    if (ae != null)
                    {
                        TearDownApplication(ae);
                    }
                }

                service.Logout();
            }
        }

        [Test]
        public void TestFormKind()
        {
            FormTypeEntry typeEntry = null;
            try
            {
                typeEntry = TestApplication.FormTypeFeed.UploadAndInsertFormType(Constants.TEST_FORM_ZIP, true);

                NameValueCollection templateLocalVariables = null;

                FormEntry form = typeEntry.CreateFormEntry(templateLocalVariables);
                form.Save();

                TaskFeed taskFeed = TestUser.TaskFeed;
                TaskEntry task = taskFeed[taskFeed.Entries.Count - 1];

                // A task created by saving a form is expected to have kind "FORM".
                Assert.AreEqual(task.Kind, "FORM");
            }
            finally
            {
                if (typeEntry != null) TearDownFormType(typeEntry);
            }
        }
    }
}
