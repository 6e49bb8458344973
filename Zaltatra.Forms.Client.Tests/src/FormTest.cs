/*
 * Runs NUnit tests against a live forms service, checking form entries: feeds, links, deletion,
 * use and editing instances, setup from name/value pairs, XML streams and several media sources,
 * submission, printing and saving. Before each test, SetUp uploads two form types: TEST_FORM_ZIP
 * with the flag set to true and TEST_FLOW_ZIP with the flag set to false. The tests treat entries
 * of the second type as flows, which have no control feed. TearDown removes both types, and the
 * base TearDown still runs if a removal throws. Several tests upload their own form type or
 * application and delete it in their finally block. Others rely on TearDown to remove what they
 * create.
 */
using System;
using Google.GData.Client;
using System.Collections.Specialized;
using System.Collections.Generic;
using NUnit.Framework;
using System.IO;

namespace Zaltatra.Forms.Client.Tests
{
	[TestFixture]
	public class FormTest : AtomTest
	{
		/// <summary>
		/// Both fields are set again by every SetUp run and read by most tests.
		/// </summary>
		FormTypeEntry TestFormType;
        FormTypeEntry TestFlowType;

        public FormTest()
			: base(typeof(FormTest).Name)
		{
		}

        // Per test part ------------------------------------------------

        [SetUp]
		public override void SetUp()
		{
			base.SetUp();
			TestFormType = TestApplication.FormTypeFeed.UploadAndInsertFormType(Constants.TEST_FORM_ZIP, true);
            // The second argument is false here and true for the form type; the flow tests rely on
            // this type producing flow entries.
            TestFlowType = TestApplication.FormTypeFeed.UploadAndInsertFormType(Constants.TEST_FLOW_ZIP, false);
        }

		[TearDown]
		public override void TearDown()
		{
			// An exception while removing the form type skips removing the flow type, but the
			// finally block still runs base.TearDown.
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

        [Test]
        public void TestGetFormFeed()
        {
            Uri formUri = null;
            try
            {
                NameValueCollection init = null;
                // CreateFormInstance returns the new instance's URI, not an entry, so cleanup goes
                // through CancelFormInstance rather than Delete.
                formUri = TestFormType.CreateFormInstance(init);

                FormFeed feed = TestFormType.FormFeed;
                Assert.IsNotNull(feed);
                // The form feed's owner is the form type, compared as the string form of its id
                // URI.
                Assert.AreEqual(feed.OwnerId, TestFormType.Id.Uri.ToString());
                FormTypeEntry owner = feed.Owner;
                Assert.IsNotNull(owner);
            }
            finally
            {
                if (formUri != null)
                {
                    TestFormType.CancelFormInstance(formUri);
                }
            }
        }

        [Test]
        public void TestGetFormEntry()
        {
            Uri formUri = null;
            try
            {
                NameValueCollection init = null;
                formUri = TestFormType.CreateFormInstance(init);

                FormFeed feed = TestFormType.FormFeed;
                Assert.IsNotNull(feed);
                Assert.IsTrue(feed.Entries.Count > 0);
                AtomEntry formFeedEntry = feed.Entries[0];

                // Reads the first feed entry again by its id URI and checks that the ids match.
                FormEntry entry = Service.GetForm(formFeedEntry.Id.Uri.ToString());
                Assert.IsNotNull(entry);
                Assert.AreEqual(formFeedEntry.Id, entry.Id);
            }
            finally
            {
                if (formUri != null)
                {
                    TestFormType.CancelFormInstance(formUri);
                }
            }
        }

        [Test]
        public void TestGetFormExtensions()
        {
            Uri formUri = null;
            try
            {
                NameValueCollection init = null;
                formUri = TestFormType.CreateFormInstance(init);
                FormFeed feed = TestFormType.FormFeed;
                Assert.IsNotNull(feed);
                Assert.IsTrue(feed.Entries.Count > 0);
                // The foreach casts each feed entry to FormEntry, so any entry of another type
                // throws InvalidCastException.
                foreach(FormEntry entry in feed.Entries)
                {
                    Assert.IsFalse(entry.IsDirtyInstance);
                    Assert.AreEqual(entry.FormTypeId, TestFormType.Id.Uri.ToString());
                    FormTypeEntry type = entry.FormType;
                    Assert.IsNotNull(type);
                    // Unlike the feed, whose owner is the form type, each entry's owner is the
                    // test application.
                    Assert.AreEqual(entry.OwnerId,TestApplication.Id.Uri.ToString());

                    ApplicationEntry app = entry.Owner;
                    Assert.IsNotNull(app);
                }
            }
            finally
            {
                if (formUri != null)
                {
                    TestFormType.CancelFormInstance(formUri);
                }
            }
        }

        [Test]
        public void TestCanDeleteFormEntry()
        {
            // No try/finally, because deleting the entry is the test itself; after deletion
            // GetForm must return null, not throw.
            FormEntry entry = TestFormType.CreateFormEntry();
            AtomId id = entry.Id;
            entry.Delete();

            FormEntry newEntry = Service.GetForm(id.Uri.ToString());
            Assert.IsNull(newEntry);
        }

        [Test]
        public void TestCanDeleteFlowEntry()
        {
            FormEntry entry = TestFlowType.CreateFormEntry();
            AtomId id = entry.Id;
            entry.Delete();

            FormEntry newEntry = Service.GetForm(id.Uri.ToString());
            Assert.IsNull(newEntry);
        }

        [Test]
        public void TestFormTypeLink()
        {
            FormEntry entry = null;
            try
            {
                entry = TestFormType.CreateFormEntry();
                // AssertLink checks the link against the name "formtype"; the URL must also
                // contain the "/formtype" path segment.
                AssertLink(entry.FormTypeLink, "formtype");
                Assert.IsTrue(entry.FormTypeLink.AbsoluteUri.Contains("/formtype"), "Seems that the FormTypeLink is returning a wrong url: " + entry.FormTypeLink.AbsoluteUri);
            }
            finally
            {
                if (entry != null)
                    entry.Delete();
            }
        }

        [Test]
        public void TestControlFeedLinkForForm()
        {
            FormEntry entry = null;
            try
            {
                entry = TestFormType.CreateFormEntry();
                // Same check for the controls feed link, with the name and path segment
                // "controls".
                AssertLink(entry.ControlFeedLink, "controls");
                Assert.IsTrue(entry.ControlFeedLink.AbsoluteUri.Contains("/controls"), "Seems that the ControlTypeLink is returning a wrong url: " + entry.ControlFeedLink.AbsoluteUri);
            }
            finally
            {
                if (entry != null)
                    entry.Delete();
            }
        }

        [Test]
        public void TestControlFeedLinkForFlow()
        {
            FormEntry entry = null;
            try
            {
                // should fail because flows do not represent use mode instances.
                entry = TestFlowType.CreateFormEntry();
                // Passes if the link is null or if NotSupportedException is thrown, here or from
                // CreateFormEntry. Any other exception, including a failed assert caught below,
                // ends in a failing assertion.
                Assert.IsNull(entry.ControlFeedLink);
            }
            // exceptions are the expected results.
            catch (NotSupportedException)
            {
            }
            catch (Exception)
            {
                Assert.IsTrue(false);
            }
            finally
            {
                if (entry != null)
                    entry.Delete();
            }
        }

        [Test]
        public void TestControlFeedForFlow()
        {
            FormEntry entry = null;
            try
            {
                // should fail because flows do not represent use mode instances.
                entry = TestFlowType.CreateFormEntry();
                // Same rule as the link test: a null feed or a NotSupportedException passes, and
                // anything else fails.
                ControlFeed feed = entry.ControlFeed;
                Assert.IsNull(feed);
            }
            // exceptions are the expected results.
            catch (NotSupportedException)
            {
            }
            catch (Exception)
            {
                Assert.IsTrue(false);
            }
            finally
            {
                if (entry != null)
                    entry.Delete();
            }
        }

        [Test]
        public void TestCreateFormInstanceInitViaNameValueCollection()
        {
            FormTypeEntry formType = null;
            try
            {
                formType = TestApplication.FormTypeFeed.UploadAndInsertFormType(Constants.FORMTYPE_ATOM_TEST_ZIP, true);
                NameValueCollection init = new NameValueCollection();
                // The "_data" value carries the values for controls A and B, which the asserts
                // below expect as "TestA" and "TestB".
                init.Add("_data", "{A:TestA,B:TestB}");
                FormEntry instance = formType.CreateFormEntry(init);

                // Self re-reads the instance from the service, so the control values checked below
                // are the stored ones.
                instance = instance.Self;
                ControlEntry control = instance.FindControlEntry("A");
                Assert.IsNotNull(control);
                Assert.AreEqual("TestA", control.Value);
                control = instance.FindControlEntry("B");
                Assert.IsNotNull(control);
                Assert.AreEqual("TestB", control.Value);

                // The printed output goes to a file from CreateFileName and is never read back;
                // the test only needs PrintFormInstance not to throw.
                string outFile = AtomTest.CreateFileName();
                using (FileStream fs = File.Create(outFile))
                {
                    instance.PrintFormInstance(fs);
                }
            }
            finally
            {
                if (formType != null)
                    formType.Delete();
            }
        }

        [Test]
        public void TestCreateFormInstanceInitViaXml()
        {
            FormTypeEntry formType = null;
            FormEntry instance = null;
            try
            {
                formType = TestApplication.FormTypeFeed.UploadAndInsertFormType(Constants.FORMTYPE_ATOM_TEST_ZIP, true);
                using (FileStream fs = File.Open(Constants.FORMTYPE_ATOM_TEST_XML, FileMode.Open))
                {
                    // The XML file must give the same values as the "_data" case above: "TestA"
                    // for A and "TestB" for B.
                    instance = formType.CreateFormEntry(fs);
                    instance = instance.Self;
                    ControlEntry control = instance.FindControlEntry("A");
                    Assert.IsNotNull(control);
                    Assert.AreEqual(control.Value, "TestA");
                    control = instance.FindControlEntry("B");
                    Assert.IsNotNull(control);
                    Assert.AreEqual(control.Value, "TestB");

                    string outFile = AtomTest.CreateFileName();
                    using (FileStream fs1 = File.Create(outFile))
                    {
                        instance.PrintFormInstance(fs1);
                    }
                }
            }
            finally
            {
                if (formType != null)
                    formType.Delete();
            }
        }

        [Test, Ignore("needs the real server: date and time formatting in the _formTz time zone")]
        public void TestCreateFormInstanceInitViaXmlWithDateTimeFields()
        {
            string appFile = Path.Combine(Constants.RESOURCE_DIR, "TestDateTime_app.zip");
            string customerFile = Path.Combine(Constants.RESOURCE_DIR, "TestDateTime_form.xml");
            ApplicationEntry entryOut = null;
            try
            {
                entryOut = TestUser.ApplicationFeed.UploadAndInsertApplication(appFile);
                Assert.IsNotNull(entryOut);
                AssertLink(entryOut.FormTypeFeedLink, "formtypes");
                FormTypeFeed feed = entryOut.FormTypeFeed;
                Assert.IsNotNull(feed);
                TraceXml(feed);
                Assert.IsTrue(feed.Entries.Count > 0);
                FormTypeEntry type = feed.FindByTitle("DateTime Form");
                Assert.IsNotNull(type);
                using (FileStream fs = File.Open(customerFile, FileMode.Open))
                {
                    NameValueCollection init = new NameValueCollection();
                    init.Add("_formTz", "Asia/Kolkata");
                    // This overload takes both the name/value pairs and the XML stream; "_formTz"
                    // picks the time zone used for the expected date and time text below.
                    FormEntry instance = type.CreateFormEntry(init, fs);
                    Assert.IsNotNull(instance);
                    instance = instance.Self;
                    ControlEntry control = instance.FindControlEntry("Date");
                    Assert.IsNotNull(control);
                    Assert.AreEqual(control.Value, "6/21/2013");
                    ControlEntry control1 = instance.FindControlEntry("Time");
                    Assert.IsNotNull(control1);
                    ControlEntry control2 = instance.FindControlEntry("DateTime");
                    Assert.IsNotNull(control2);
                    Assert.AreEqual(control2.Value, "6/21/2013, 4:01 PM");
                    SubmissionEntry entry = instance.Submit();
                    Assert.NotNull(entry);
                    string outFile = AtomTest.CreateFileName();
                    using (FileStream fs1 = File.Create(outFile))
                    {
                        entry.PrintFormInstance(fs1);
                    }
                }
            }
            finally
            {
                if (entryOut != null)
                    TearDownApplication(entryOut);
            }
        }

        [Test]
        public void TestCreateFormInstanceInitViaMultipleFiles()
        {
            string appFile = Path.Combine(Constants.RESOURCE_DIR, "MultidocPOST_app.zip");
            string customerFile = Path.Combine(Constants.RESOURCE_DIR, "MultidocPOST_customer.xml");
            string mainFile = Path.Combine(Constants.RESOURCE_DIR, "MultidocPOST_form.xml");
            // Both streams are opened before the try block and disposed in finally, before the
            // application is torn down.
            FileStream customer = new FileStream(customerFile, FileMode.Open);
            FileStream main = new FileStream(mainFile, FileMode.Open);
            ApplicationEntry entryOut = null;
            try
            {
                entryOut = TestUser.ApplicationFeed.UploadAndInsertApplication(appFile);
                Assert.IsNotNull(entryOut);
                AssertLink(entryOut.FormTypeFeedLink, "formtypes");
                FormTypeFeed feed = entryOut.FormTypeFeed;
                Assert.IsNotNull(feed);
                TraceXml(feed);
                Assert.IsTrue(feed.Entries.Count > 0);
                FormTypeEntry type = feed.FindByTitle("POST to services/yanf");
                Assert.IsNotNull(type);
                // Each source is given a name ("customer" and "form") and the "application/xml"
                // content type, and both go to the server in one create call.
                MediaSource[] sources = new MediaSource[2] { new MediaFileSource(customer,"customer","application/xml"), new MediaFileSource(main,"form","application/xml") };
                // Passes null for the name/value pairs and sends only the media sources; the
                // asserts expect the controls to be filled from the uploaded documents.
                FormEntry instance = type.CreateFormEntry(null, sources);
                Assert.IsNotNull(instance);
                ControlEntry control = instance.FindControlEntry("firstname");
                Assert.IsNotNull(control);
                Assert.AreEqual(control.Value, "test1");
                ControlEntry control1 = instance.FindControlEntry("phone");
                Assert.IsNotNull(control1);
                Assert.AreEqual(control1.Value, "1231231234");
                ControlEntry control2 = instance.FindControlEntry("totalBalance");
                Assert.IsNotNull(control2);
                Assert.AreEqual(control2.Value, "423");
                // Submitting must return a submission entry; this test does not delete it and
                // relies on tearing down the application.
                SubmissionEntry entry = instance.Submit();
                Assert.IsNotNull(entry);
            }
            finally
            {
                customer.Dispose();
                main.Dispose();
                if (entryOut != null)
                    TearDownApplication(entryOut);
            }
        }

        [Test]
        public void TestSubmitFormUseInstance()
        {
            SubmissionEntry entryOut2 = null;
            FormTypeEntry formType = null;
            try
            {
                formType = TestApplication.FormTypeFeed.UploadAndInsertFormType(Constants.TEST_FORM_ZIP, true);
                FormEntry instance = formType.CreateFormEntry();
                Assert.IsFalse(instance.IsDirtyInstance);
                entryOut2 = instance.Submit();
            }
            finally
            {
                // The submission is deleted before its form type, and only if Submit returned one.
                if (entryOut2 != null)
                    entryOut2.Delete();
                if (formType != null)
                    formType.Delete();
            }
        }

        [Test]
        public void TestUseModeFormDirtyOnValueChange()
        {
            FormTypeEntry formType = null;
            try
            {
                formType = TestApplication.FormTypeFeed.UploadAndInsertFormType(Constants.TEST_FORM_ZIP, true);
                NameValueCollection init = null;
                FormEntry instance = formType.CreateFormEntry(init);
                Assert.IsFalse(instance.IsDirtyInstance);
                ControlEntry control = instance.FindControlEntry("TestTextBox");
                Assert.IsTrue(control.Value == null);
                // Sets two values at once; after the re-read, Value joins them with a comma and a
                // space, so ["TestValue", "testValue2"] reads back as "TestValue, testValue2".
                control.Values = new List<string>() { "TestValue","testValue2" };
                Assert.IsNotNull(control.Values);
                Assert.AreEqual(control.Values.Count, 2);
                Assert.AreEqual(control.Values[0],"TestValue");
                Assert.AreEqual(control.Values[1],"testValue2");
                // The local instance was read before the change, so IsDirtyInstance is checked on
                // a fresh copy from Self.
                instance = instance.Self;
                Assert.IsTrue(instance.IsDirtyInstance);
                control = control.Self;
                Assert.AreEqual(control.Value, "TestValue, testValue2");
            }
            finally
            {
                if (formType != null)
                    formType.Delete();
            }
        }

        [Test]
        public void TestEditModeFormDirtyOnValueChange()
        {
            FormTypeEntry formType = null;
            try
            {
                formType = TestApplication.FormTypeFeed.UploadAndInsertFormType(Constants.TEST_FORM_ZIP, true);
                // An editing entry gives its controls an edit link and no use link, which is the
                // reverse of a use-mode instance.
                FormEntry instance = formType.CreateEditingFormEntry();
                Assert.IsFalse(instance.IsDirtyInstance);
                ControlEntry control = instance.FindControlEntry("TestTextBox");
                Assert.IsTrue(control.Value == null);
                AtomLink use = control.GetControlUseLink();
                Assert.IsNull(use);
                AtomLink edit = control.GetControlEditLink();
                Assert.NotNull(edit);

                // The State dictionary is changed and then assigned back through the State setter.
                // IsDirty must be true on the local control even before it is re-read.
                Dictionary<string, object> state = control.State;
                Assert.AreEqual("false", state["hidelabel"]);
                state["hidelabel"] = "true";
                // The label mixes non-ASCII letters with "&", "#" and "%", so that the read-back
                // checks below cover text that needs encoding.
                state["label"] = "Gr\u00fc\u00dfe & #1 100%";
                control.State = state;
                Assert.AreEqual("true", state["hidelabel"]);
                Assert.IsTrue(control.IsDirty());
                // The server keeps the state's text whole, and the inline content reads back as
                // UTF-8.
                ControlEntry stored = control.Self;
                Assert.AreEqual("Gr\u00fc\u00dfe & #1 100%", stored.State["label"]);
                StringAssert.Contains("Gr\u00fc\u00dfe", new StreamReader(Service.QueryContent(stored.Content)).ReadToEnd());

                // retrieve the fresh instance and check the values.
                instance = instance.Self;
                Assert.IsTrue(instance.IsDirtyInstance);
                // Any exception from SubmitEdit(true) is caught and turned into a plain assertion
                // failure.
                try
                {
                    instance.SubmitEdit(true);
                }
                catch
                {
                    Assert.IsTrue(false);
                }
            }
            finally
            {
                if (formType != null)
                    formType.Delete();
            }
        }

        [Test]
        public void TestEditingFormEntryWhileUseFormOpen()
        {
            // The use instance stays open, so the form feed read back lists it too; TearDown
            // deletes the form type and with it both instances.
            TestFormType.CreateFormEntry();
            // The editing entry is created while a use instance of the same type is still open;
            // its controls must still have only edit links.
            FormEntry instance = TestFormType.CreateEditingFormEntry();
            ControlEntry control = instance.FindControlEntry("TestTextBox");
            Assert.IsNull(control.GetControlUseLink());
            Assert.IsNotNull(control.GetControlEditLink());
        }

        [Test]
        public void TestPrintSubmittedFormInstance()
        {
            FormTypeEntry formType = null;
            SubmissionEntry submission = null;
            try
            {
                // Prepare test formEntry
                formType = TestApplication.FormTypeFeed.UploadAndInsertFormType(Constants.FORMTYPE_ATOM_TEST_ZIP, true);
                using (FileStream fs = File.Open(Constants.FORMTYPE_ATOM_TEST_XML, FileMode.Open))
                {
                    FormEntry instance = formType.CreateFormEntry(fs);
                    submission = instance.Submit();
                    String outFile = AtomTest.CreateFileName();
                    using (FileStream outFileFs = File.Create(outFile))
                        submission.PrintFormInstance(outFileFs);
                }
            }
            finally
            {
                if (submission != null)
                    submission.Delete();
                if (formType != null)
                    formType.Delete();
            }
        }

        [Test]
        public void TestCanSaveForm()
        {
            // The task count is read before saving and must grow by exactly one, so any other task
            // added to that feed between the two reads fails the test.
            int count = TestUser.TaskFeed.Entries.Count;
			FormEntry form = TestFormType.CreateFormEntry();
			form.Save();
            // check that there is a new task in user's (AtomTest class) task feed/inbox.
            int newCount = TestUser.TaskFeed.Entries.Count;
            Assert.IsTrue(newCount == count + 1);

            AtomLink link = form.GetFormUseLink();
            Uri formUseUri = new Uri(link.AbsoluteUri, UriKind.RelativeOrAbsolute);
            // The form id is taken from the use link and passed to GetForm as it is; the saved
            // form is left to TearDown, which removes its form type.
            string formId = Util.ExtractFormId(formUseUri);
            FormEntry newform = Service.GetForm(formId);
            Assert.IsNotNull(newform);
		}

		[Test]
		public void TestCanSaveFlow()
		{
		    // Same check as TestCanSaveForm, for an entry created from the flow type.
		    int count = TestUser.TaskFeed.Entries.Count;
		    FormEntry flow = TestFlowType.CreateFormEntry();
		    flow.Save();
		    // check that there is a new task in user's (AtomTest class) task feed/inbox.
		    int newCount = TestUser.TaskFeed.Entries.Count;
		    Assert.IsTrue(newCount == count + 1);

            AtomLink link = flow.GetFormUseLink();
            Uri formUseUri = new Uri(link.AbsoluteUri, UriKind.RelativeOrAbsolute);
            // As with the form, the id is taken from the flow's use link, and the saved flow must
            // be readable through GetForm.
            string formId = Util.ExtractFormId(formUseUri);
            FormEntry newflow = Service.GetForm(formId);
            Assert.IsNotNull(newflow);
        }
    }
}
