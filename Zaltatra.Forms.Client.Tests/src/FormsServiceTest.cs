/*
 * Runs integration tests of the forms client against a live server through NUnit. Each test logs
 * in, either directly or with LoginAs, where an admin acts for a user. It then loads the user
 * entry and often uploads an application and form types before creating, submitting or printing
 * forms. The finally blocks delete whatever was created, in reverse order, and log out last so the
 * session is still valid while deleting. BASE_URL, APP_NAME and the user constants are inherited
 * from AtomTest, and file paths come from Constants.
 */
using System;
using System.Collections;
using System.Dynamic;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.IO;
using Google.GData.Client;
using NUnit.Framework;

namespace Zaltatra.Forms.Client.Tests
{
    [TestFixture]
    public class FormsServiceTest : AtomTest
    {

        /// <summary>
        /// Passes this fixture's own type name to the AtomTest base constructor.
        /// </summary>
        public FormsServiceTest()
            : base(typeof(FormsServiceTest).Name)
        {
        }

        /// <summary>
        /// The test passes only if Login throws GDataRequestException, so the server must reject
        /// the wrong password for TEST1_USR.
        /// </summary>
        [Test]
        [ExpectedException(typeof(GDataRequestException))]
        public void TestLoginWrongPassword()
        {
            // No logout is needed, because the login never yields a session here.
            new FormsService(BASE_URL, APP_NAME).Login(TEST1_USR, "not-test1");
        }

        [Test]
        public void TestLoginAsSelf()
        {
            // Declared outside the try so finally can see it; if the constructor throws, it stays
            // null and the null check skips Logout.
            FormsService service = null;

            try
            {
                service = new FormsService(BASE_URL, APP_NAME);

                // Login as the test user.
                service.Login(TEST1_USR, "test1");

                Assert.IsNotNull(service.UserInfo);

                // GetUser takes the part of the login name before '@', so a value like
                // "name@domain" becomes "name".
                UserEntry ue = service.GetUser(TEST1_USR.Split('@')[0]);

                Assert.IsNotNull(ue);

            }           
            finally
            {
                if (service != null)
                    service.Logout();
            }

        }

        [Test]
        public void TestLoginAsOtherUser()
        {
            FormsService service = null;

            ApplicationEntry ae = null;

            try
            {
                // Here the application name is null, unlike the APP_NAME used in TestLoginAsSelf.
                service = new FormsService(BASE_URL, null);

                IDictionary<string, string> parms = new Dictionary<string, string>();

                // autoLogin reaches the server only through the last LoginAs argument; the client
                // code shown does not read it.
                parms.Add("autoLogin", "true");

                // The four nulls sit where TestLoginAsVirtualUser passes a role array, two name
                // strings and an e-mail address; the boolean is false here and true in the next
                // test.
                service.LoginAs(TEST1_USR.Split('@')[0], ADMIN_USR, "admin", false, null, null, null, null, parms);

                Assert.IsNotNull(service.UserInfo);

                // These session details are only printed to standard error for diagnosis; none of
                // them is asserted.
                System.Console.Error.WriteLine("APIKEY=" + service.UserInfo.ApiKey);
                System.Console.Error.WriteLine("IS DESIGNER=" + service.UserInfo.Designer);
                System.Console.Error.WriteLine("TENANT=" + service.UserInfo.TenantId);
                System.Console.Error.WriteLine("SECMGR=" + service.UserInfo.SecurityManagerName);

                string user = TEST1_USR.Split('@')[0];

                UserEntry ue = service.GetUser(user);

                Assert.IsNotNull(ue);

                // ae is assigned before the later steps, so finally still tears down the uploaded
                // application if a later lookup or assertion fails.
                ae = ue.ApplicationFeed.UploadAndInsertApplication(Constants.APPLICATION0_APP);

                Assert.IsNotNull(ae);

                // A null argument queries the applications, and the result is searched by title.
                // This relies on the uploaded package being titled "Application 0" with a form
                // type "Form 1"; if FindByTitle returns null, the next member access throws.
                ApplicationQuery appquery = service.CreateApplicationQuery(null);
                ApplicationFeed af0 = service.Query(appquery);

                ApplicationEntry entry = af0.FindByTitle("Application 0");

                FormTypeEntry fte1 = entry.FormTypeFeed.FindByTitle("Form 1");

                {
                    // Each block reads one link's AbsoluteUri into a scoped local; a missing link
                    // would throw here, so the reads act as existence checks.
                    string s = fte1.FormTypeEditorLink.AbsoluteUri;
                }

                {
                    string s = fte1.FormTypeLink.AbsoluteUri;
                }

                {
                    string s = fte1.FormTypeEditorEmbedLink.AbsoluteUri;
                }

            }
            finally
            {
                if (ae != null)
                {
                    TearDownApplication(ae);
                }

                if (service != null)
                    service.Logout();
            }

        }

        [Test]
        public void TestLoginAsOtherUserAndCreateFormInstance()
        {
            FormsService service = null;

            ApplicationEntry ae = null;

            try
            {
                service = new FormsService(BASE_URL, null);

                IDictionary<string, string> parms = new Dictionary<string, string>();

                parms.Add("autoLogin", "true");

                service.LoginAs(TEST1_USR.Split('@')[0], ADMIN_USR, "admin", true, null, null, null, null, parms);

                Assert.IsNotNull(service.UserInfo);

                System.Console.Error.WriteLine("APIKEY=" + service.UserInfo.ApiKey);
                System.Console.Error.WriteLine("IS DESIGNER=" + service.UserInfo.Designer);
                System.Console.Error.WriteLine("TENANT=" + service.UserInfo.TenantId);
                System.Console.Error.WriteLine("SECMGR=" + service.UserInfo.SecurityManagerName);

                string user = TEST1_USR.Split('@')[0];

                UserEntry ue = service.GetUser(user);

                Assert.IsNotNull(ue);

                ae = ue.ApplicationFeed.UploadAndInsertApplication(Constants.APPLICATION0_APP);

                Assert.IsNotNull(ae);

                // This changes the title, updates, and asserts the new title on the entry returned
                // by Self rather than on the locally edited object.
                ae.Title.Text = "Yoo-Hoo Test"; // intentionally to test the update.
                ae.Update();
                ae = ae.Self;
                Assert.AreEqual("Yoo-Hoo Test", ae.Title.Text);

                // The title is restored because the lookup further down finds the application by
                // "Application 0".
                ae.Title.Text = "Application 0";
                ae.Update();
                ae = ae.Self;

                ApplicationQuery appquery = service.CreateApplicationQuery(null);
                ApplicationFeed af0 = service.Query(appquery);

                ApplicationEntry entry = af0.FindByTitle("Application 0");

                FormTypeEntry fte1 = entry.FormTypeFeed.FindByTitle("Form 1");

               {
                    string s = fte1.FormTypeEditorLink.AbsoluteUri;
                }

                {
                    string s = fte1.FormTypeLink.AbsoluteUri;
                }

                {
                    string s = fte1.FormTypeEditorEmbedLink.AbsoluteUri;
                }

                NameValueCollection cparams = new NameValueCollection();
                // The _data parameter gives the new instance a value for the field TextArea3.
                cparams.Add("_data", "{TextArea3:TestTestTest}");
                Uri formInstanceUri = fte1.CreateFormInstance(cparams);
                Assert.NotNull(formInstanceUri);
                // The instance URI must carry an apikey query parameter, which is checked only by
                // substring.
                Assert.IsTrue(formInstanceUri.AbsoluteUri.Contains("apikey="));

                {
                    string s = formInstanceUri.AbsoluteUri;
                }

                // The instance page is fetched with the session's httpGet; only a non-null
                // response is required.
                string s2 = service.httpGet(formInstanceUri.ToString());
                Assert.NotNull(s2);

                // The Util helpers take the instance state and the form id from the instance URI.
                // The form id then loads the FormEntry whose use link is read below.
                string instanceState = Util.GetInstanceState(service, formInstanceUri);

                string formid = Util.ExtractFormId(formInstanceUri);

                FormEntry form = service.GetForm(formid);
                AtomLink alink = form.GetFormUseLink();
                // RelativeOrAbsolute lets the Uri accept the link whether or not it is absolute.
                System.Uri formUseUri = new System.Uri(alink.AbsoluteUri, System.UriKind.RelativeOrAbsolute);

                {
                    string s = formUseUri.AbsoluteUri;
                }

                {
                    string s = form.SelfLink.AbsoluteUri;
                }

            }
            finally
            {
                if (ae != null)
                {
                    TearDownApplication(ae);
                }

                if (service != null)
                    service.Logout();
            }

        }

        [Test]
        public void TestLoginAsOtherUserSubmitAndPrint()
        {
            // All four are declared null outside the try, so finally deletes only what was
            // actually created: submission, then form type, then application.
            FormsService service = null;
            ApplicationEntry ae = null;
            FormTypeEntry fte = null;
            SubmissionEntry fse = null;

            try
            {
                service = new FormsService(BASE_URL, null);

                string user = TEST1_USR.Split('@')[0];
                service.Login(TEST1_USR, "test1");

                UserEntry ue = service.GetUser(user);

                Assert.IsNotNull(ue);

                // The application is uploaded first; the form type zip below is inserted into that
                // application's form type feed.
                ae = ue.ApplicationFeed.UploadAndInsertApplication(Constants.APPLICATION0_APP);

                Assert.IsNotNull(ae);

                // Upload a zip file
               fte = ae.FormTypeFeed.UploadAndInsertFormType(
                    Constants.FORMTYPE_ATOM_TEST_ZIP, true);

                // The XML is the form data for CreateFormEntry; the using block keeps the stream
                // open across submit and print.
                using (FileStream stream = File.Open(Constants.FORMTYPE_ATOM_TEST_XML, FileMode.Open))
                {
                    FormEntry fe = fte.CreateFormEntry(stream);

                    // After a 59-second wait, the heartbeat endpoint must still answer; any
                    // exception from httpGet fails the test through Assert.IsFalse(true).
                    System.Threading.Thread.Sleep(59*1000);
                    try
                    {
                        String _heartbeatUrl = "http://localhost:8082/zaltatra/heartbeat/";
                        string s = service.httpGet(_heartbeatUrl);
                    }
                    catch (Exception)
                    {
                        Assert.IsFalse(true);
                    }

                    // Submit the form and save the submission entry
                    fse = fe.Submit();

                    // The same wait and heartbeat check are repeated after the submission.
                    System.Threading.Thread.Sleep(59*1000);
                    try
                    {
                        String _heartbeatUrl = "http://localhost:8082/zaltatra/heartbeat/";
                        string s = service.httpGet(_heartbeatUrl);
                    }
                    catch (Exception)
                    {
                        Assert.IsFalse(true);
                    }

                    // CreateFileName from AtomTest supplies the output path; PrintFormInstance
                    // writes the printed instance into that file, which the inner using closes.
                    string fileName = AtomTest.CreateFileName();

                    using (FileStream stream2 = File.Create(fileName))
                    {
                        fse.PrintFormInstance(stream2);
                    }

                }

            }
            finally
            {
                if (fse != null)
                {
                    fse.Delete();
                }

                if (fte != null) fte.Delete();

                if (ae != null)
                {
                    TearDownApplication(ae);
                }

                if (service != null)
                    service.Logout();
            }

        }

        [Test]
        public void TestLoginAsVirtualUser()
        {
            FormsService service = null;


            UserEntry ue = null;

            try
            {
                IDictionary<string, string> parms = new Dictionary<string, string>();

                // DateTime.Now.Millisecond ranges over 0–999, so the name is one of 1000 values;
                // at 437 ms it is "test437".
                string user = "test" + DateTime.Now.Millisecond;

                service = new FormsService(BASE_URL, APP_NAME);

                // Logs in for a user made up on the spot, passing two roles, the generated name in
                // both name fields and an e-mail address. parms stays empty here, so no autoLogin
                // is sent.
                service.LoginAs(user, ADMIN_DSM_USR, "admin", true,
                                new string[] {"zaltatra.Designer", "test.role"}, user, user, "virtual.user@mail.example", parms);

                Assert.IsNotNull(service.UserInfo);

                System.Console.Error.WriteLine("APIKEY=" + service.UserInfo.ApiKey);
                System.Console.Error.WriteLine("IS DESIGNER=" + service.UserInfo.Designer);
                System.Console.Error.WriteLine("TENANT=" + service.UserInfo.TenantId);
                System.Console.Error.WriteLine("SECMGR=" + service.UserInfo.SecurityManagerName);

                // The entry is requested for the generated name, so the assertion holds only if
                // LoginAs made that user known to the server.
                ue = service.GetUser(user);

                Assert.IsNotNull(ue);

            }
            finally
            {
                // Nothing was uploaded in this test, so cleanup is just Logout.
                if (service != null)
                    service.Logout();
            }

        }

        [Test]
        public void TestFlowCreateFromXML_14293()
        {
            FormsService service = null;

            ApplicationEntry ae = null;

            FormTypeEntry fte = null;

            try
            {
                service = new FormsService(BASE_URL, null);

                IDictionary<string, string> parms = new Dictionary<string, string>();

                parms.Add("autoLogin", "true");

                service.LoginAs(TEST1_USR.Split('@')[0], ADMIN_USR, "admin", false, null, null, null, null, parms);

                Assert.IsNotNull(service.UserInfo);

                String user = TEST1_USR.Split('@')[0];
                UserEntry ue = service.GetUser(user);

                Assert.IsNotNull(ue);

                ae = ue.ApplicationFeed.UploadAndInsertApplication(Constants.APPLICATION0_APP);

                Assert.IsNotNull(ae);

                // upload endpoint zip
                fte = ae.FormTypeFeed.UploadAndInsertFormType(Path.Combine(Constants.RESOURCE_DIR,
                                                                             "PersonalInfoFlow_Schema_flow.zip"), false);
                // The flow zip was inserted above with false as the second argument, where
                // TestLoginAsOtherUserSubmitAndPrint passes true.
                using (FileStream stream = File.Open(Path.Combine(Constants.RESOURCE_DIR,
                                                                   "form_14293.xml"), FileMode.Open))
                {
                    // The form type is read again from the server by its Id URI, and the form
                    // entry is created from that fetched copy rather than from fte.
                    string durl = fte.Id.Uri.ToString();
                    FormTypeEntry fteref = service.GetFormType(durl);
                    FormEntry feButton = fteref.CreateFormEntry(stream);

                    System.Console.Error.WriteLine(feButton.GetFormUseLink().AbsoluteUri);

                    // Submit the button. Begin a new flow.
                    SubmissionEntry fse = feButton.Submit();

                    // A null submission is written to standard error and then fails the test.
                    if (fse == null)
                    {
                        System.Console.Error.WriteLine("SubmissionEntry is NULL!!");
                        Assert.IsFalse(true);
                    }

                }

                // Submitting the form is expected to leave a flow type in the application's flow
                // type feed.
                FormTypeFeed flowTypeFeed = ae.FlowTypeFeed;

                Assert.IsNotNull(flowTypeFeed);

                FormTypeEntry fte3 = flowTypeFeed.FindByTitle("Personal Info Flow - Schema");
                // If no flow type has this title, the second submission is skipped and the test
                // can still pass.
                if (fte3 != null)
                {
                    // These streams are closed on every path, also when CreateFormEntry or Submit
                    // throws.
                    using FileStream stream = new FileStream(Path.Combine(Constants.RESOURCE_DIR,
                                                                      "form_14293.xml"), FileMode.Open);
                    using FileStream stream2 = new FileStream(Path.Combine(Constants.RESOURCE_DIR,
                                                                       "flow_14293.xml"), FileMode.Open);
                    // Besides null, CreateFormEntry gets two media sources: the flow XML labelled
                    // "flow" and the form XML labelled "form", both sent as text/xml.
                    FormEntry feEndpointAlt = fte3.CreateFormEntry(null, new MediaFileSource(stream2, "flow", "text/xml"), new MediaFileSource(stream, "form", "text/xml"));
                    SubmissionEntry fseEndpointAlt = feEndpointAlt.Submit();
                    if (fseEndpointAlt == null)
                    {
                        System.Console.Error.WriteLine("SubmissionEntry2 is NULL!!");
                        Assert.IsFalse(true);
                    }
                    // Closing here releases both files right away; when the using declarations
                    // later dispose the closed streams, that has no further effect.
                    stream.Close();
                    stream2.Close();
                }

            }
            finally
            {
                // Only the uploaded form type and the application are removed; the submissions
                // made in this test are not deleted here.
                if (fte != null) fte.Delete();

                if (ae != null)
                {
                    TearDownApplication(ae);
                }

                if (service != null)
                    service.Logout();
            }

        }

    }
}
