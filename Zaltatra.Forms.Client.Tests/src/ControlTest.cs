/*
 * Runs NUnit tests against a live forms service, checking the controls of a form instance. Before
 * each test, SetUp uploads a form type from TEST_FORM_ZIP. TearDown removes that form type and
 * then calls the base TearDown, even if the removal throws. Each test creates a form entry from
 * that type, reads its ControlFeed or finds a control by name, and deletes the form in a finally
 * block. TestControlText instead uploads a form type of its own and deletes that.
 */
using System;
using Google.GData.Client;
using System.Collections.Specialized;
using NUnit.Framework;

namespace Zaltatra.Forms.Client.Tests
{
	[TestFixture]
	public class ControlTest : AtomTest
	{
		/// <summary>
		/// Set again by every SetUp run; TearDown removes it only when it is not null.
		/// </summary>
		private FormTypeEntry TestFormType;

		/// <summary>
		/// Hands the fixture's class name to the AtomTest base constructor.
		/// </summary>
		public ControlTest()
			: base(typeof(ControlTest).Name)
		{
		}

		// Per test part ------------------------------------------------

		[SetUp]
		public override void SetUp()
		{
			base.SetUp();
            TestFormType = TestApplication.FormTypeFeed.UploadAndInsertFormType(Constants.TEST_FORM_ZIP, true);
        }

		[TearDown]
		public override void TearDown()
		{
			// The try/finally makes base.TearDown run even when TearDownFormType throws.
			try
			{
				if (TestFormType != null)
				{
					TearDownFormType(TestFormType);
				}
			}
			finally
			{
					base.TearDown();
			}
		}

		[Test]
		public void TestGetControlFeed()
		{
            FormEntry form = null;
			try
			{
			    // Every run creates a new form instance from the shared form type, so a test never
			    // sees controls left by another test.
			    form = TestFormType.CreateFormEntry();
				ControlFeed feed = form.ControlFeed;
				Assert.IsNotNull(feed);
				AtomTest.TraceXml(feed);
				Assert.IsNotNull(feed.Owner);
				// The feed's Owner must resolve back to the form it was read from, compared by the
				// Id URIs.
				Assert.AreEqual(feed.Owner.Id.Uri, form.Id.Uri);
			}
			finally
			{
				if (form != null)
					form.Delete();
			}
		}

        [Test]
        public void TestGetControlEntry()
        {
            FormEntry form = null;
            try
            {
                form = TestFormType.CreateFormEntry();
                ControlFeed feed = form.ControlFeed;
                Assert.IsNotNull(feed);
                Assert.IsTrue(feed.Entries.Count > 0);
                AtomEntry entry = feed.Entries[0];
                // Fetches the first control again by its id URI through the service, so the check
                // covers the entry as read directly, not as a feed item.
                ControlEntry control = Service.GetControl(entry.Id.Uri.ToString());
                Assert.IsNotNull(control);
                Assert.AreEqual(entry.Id, control.Id);
                AtomTest.TraceXml(control);
                Assert.IsNotNull(feed.Owner);
                Assert.AreEqual(feed.Owner.Id.Uri, form.Id.Uri);
            }
            finally
            {
                if (form != null)
                    form.Delete();
            }
        }

        /// <summary>
        /// The test passes only if a GDataRequestException escapes, which the lookup of the deleted
        /// control is expected to raise; the form is still deleted in finally first.
        /// </summary>
        [Test]
        [ExpectedException(typeof(Google.GData.Client.GDataRequestException))]
        public void TestDeleteControlEntry()
        {
            FormEntry form = null;
            try
            {
                form = TestFormType.CreateFormEntry();
                ControlFeed feed = form.ControlFeed;
                AtomEntry entry = feed.Entries[0];
                entry.Delete();
                ControlEntry control = Service.GetControl(entry.Id.Uri.ToString());
                Assert.IsNull(control);
            }
            finally
            {
                if (form != null)
                    form.Delete();
            }
        }

        [Test]
        public void TestControlClick()
        {
            FormEntry form = null;
            try
            {
                form = TestFormType.CreateFormEntry();
                // The control name must exist in the form from TEST_FORM_ZIP; the test has no
                // assertion, so it passes whenever Click does not throw.
                ControlEntry control = form.FindControlEntry("TestTrigger");
                control.Click();
            }
            finally
            {
                    if(form != null)
                        form.Delete();
            }
        }

        [Test]
        public void TestControlText()
        {
            FormTypeEntry formType = null;
            try
            {
                // Uses its own form type here instead of TestFormType; deleting this type in
                // finally is the only cleanup, and the instance is not deleted separately.
                formType = TestApplication.FormTypeFeed.UploadAndInsertFormType(Constants.TEST_FORM_ZIP, true);
                NameValueCollection init = null;
                FormEntry instance = formType.CreateFormEntry(init);
                Uri useLink = new Uri(instance.GetFormUseLink().AbsoluteUri);
                // Fetches the instance state through the use link before any control is read.
                Util.GetInstanceState(Service, useLink);
                ControlEntry control = instance.FindControlEntry("TestTextBox");
                Assert.IsTrue(control.Value == null);
                control.Value = "TestValue";
                Assert.AreEqual(control.Value, "TestValue");
                // Self re-reads the control, so this assert checks the value held by the service,
                // not the local copy.
                control = control.Self;
                Assert.AreEqual(control.Value, "TestValue");
                // Quotes, a backslash and an apostrophe reach the server as they are.
                control.Value = "Say \"hi\" to O'Neil \\o/";
                Assert.AreEqual("Say \"hi\" to O'Neil \\o/", control.Self.Value);
            }
            finally
            {
                if (formType != null)
                    formType.Delete();
            }
        }
	}
}
