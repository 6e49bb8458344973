/*
 * Runs NUnit integration tests that upload a forms application, fill its form and flow types with
 * XML documents, signature images, signature XML, attachments and field values, and send them to a
 * forms service. SetUp logs in as a test user, loads that user and uploads the signature
 * application. TearDown removes the application and logs out, so each test starts with a fresh
 * copy, which the tests find again by its title. Two ways of building an instance are tested: the
 * entry's CreateFormInstance with hand-built MediaFileSource parts, and FormEntryBuilder. The
 * builder's CreateFormInstance returns a save URI, and its CreateFormEntry returns an entry whose
 * SubmitInstance may return response parts. Tests that need other applications upload them and
 * remove them in their own finally blocks.
 */
using Google.GData.Client;
using Zaltatra.Forms.Client;

using NUnit.Framework;

using System;
using System.IO;
using System.Web;
using System.Xml;
using System.Text;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Zaltatra.Forms.Client.Tests
{
    /// <summary>
    /// Every test runs against a live service through the session opened in SetUp, so one test's
    /// result depends on the server accepting the application uploaded there.
    /// </summary>
    [TestFixture]
    public class SignatureTest: AtomTest
    {
        /// <summary>
        /// Resource paths are computed once, when the class is initialised, from
        /// Constants.RESOURCE_DIR. The tests open them with FileMode.Open, which throws if a file
        /// is absent, and that failure comes before any service call.
        /// </summary>
        static readonly string SIGNATUREAPP_APP =
            Path.Combine(Constants.RESOURCE_DIR, 
                         "SignatureApp_app.zip");

        static readonly string ATTACHMENT_APP =
            Path.Combine(Constants.RESOURCE_DIR,
                         "InitWithAttachment_app.zip");

        static readonly string DIGITALLY_SIGNED_SECTION_FORM_XML =
            Path.Combine(Constants.RESOURCE_DIR, 
                         "DigitallySignedSection_form.xml");

        /// <summary>
        /// The signature XML is sent as its own part beside the form document. The builder takes it
        /// through DigitalSignature, and the hand-built requests name its part
        /// "ZaltatraSignatures".
        /// </summary>
        static readonly string DIGITALLY_SIGNED_SECTION_ZALTATRA_SIGNATURES_XML =
            Path.Combine(Constants.RESOURCE_DIR, 
                         "DigitallySignedSection_zaltatra_signatures.xml");

        static readonly string WET_SIGNED_FORM_FORM_XML =
            Path.Combine(Constants.RESOURCE_DIR, 
                         "WetSignedForm_form.xml");

        static readonly string WET_SIGNED_FORM_SIGNATURE_SIGNATURE_PNG =
            Path.Combine(Constants.RESOURCE_DIR, 
                         "WetSignedForm_Signature_signature.png");

        /// <summary>
        /// This image is used in three places: as the wet signature of the "Details" control, and
        /// as raw bytes copied into memory streams by the attachment tests.
        /// </summary>
        static readonly string WET_SIGNED_SECTION_DETAILS_SIGNATURE_PNG =
            Path.Combine(Constants.RESOURCE_DIR,
                         "WetSignedSection_Details_signature.png");

        static readonly string WET_SIGNED_SECTION_FORM_XML =
            Path.Combine(Constants.RESOURCE_DIR,
                         "WetSignedSection_form.xml");

        static readonly string WET_SIGNED_SECTION_ZALTATRA_SIGNATURES_XML =
            Path.Combine(Constants.RESOURCE_DIR, 
                         "WetSignedSection_zaltatra_signatures.xml");

        /// <summary>
        /// The subfolder is joined to RESOURCE_DIR with a literal '/', and Path.Combine then adds
        /// the platform separator before the file name. The paths for this multi-signature
        /// application all share that subfolder.
        /// </summary>
        static readonly string MULT_SIGNATURE_APP =
            Path.Combine(Constants.RESOURCE_DIR + "/MultSigTest",
                         "MultDigitalSignatures_app.zip");

        static readonly string MULT_SIG_FORM_WET_SIG_PNG =
            Path.Combine(Constants.RESOURCE_DIR + "/MultSigTest",
                         "FormSig_signature.png");
        static readonly string MULT_SIG_SECTION3_EMB_WET_SIG_PNG =
            Path.Combine(Constants.RESOURCE_DIR + "/MultSigTest",
                         "Section3Emb_signature.png");
        static readonly string MULT_SIG_SECTION1_WET_SIG_PNG =
            Path.Combine(Constants.RESOURCE_DIR + "/MultSigTest",
                         "SignatureSection1_signature.png");

        static readonly string MULT_SIG_FORM_XML =
            Path.Combine(Constants.RESOURCE_DIR  + "/MultSigTest", "multSig_form.xml");
        static readonly string MULT_SIG_ZALTATRA_SIGNATURES_XML =
            Path.Combine(Constants.RESOURCE_DIR + "/MultSigTest", "multSigZaltatraSignatures.xml");

        /// <summary>
        /// This application is uploaded and removed inside the flow test itself, not by SetUp, and
        /// its resources live in the "Signature_app" subfolder.
        /// </summary>
        static readonly string FLOW_SIGNATUREAPP_APP =
            Path.Combine(Constants.RESOURCE_DIR, 
                         "SignedSection_app.zip");

        static readonly string WET_SIGNED_SECTION_FLOW_SIGNATURE_PNG =
            Path.Combine(Constants.RESOURCE_DIR + "/Signature_app",
                         "flow_wet_signature.png");
        static readonly string WET_SIGNED_SECTION_FLOW_XML =
            Path.Combine(Constants.RESOURCE_DIR + "/Signature_app",
                         "signed_section_flow.xml");
        static readonly string WET_SIGNED_SECTION_FLOW_ZALTATRA_SIGNATURES_XML =
            Path.Combine(Constants.RESOURCE_DIR + "/Signature_app", 
                         "digital_signature_flow.xml");


        /// <summary>
        /// The three fields are reassigned by every SetUp. TearDown reads appEntry and
        /// localService, so a test that sets either of them to null would stop its cleanup.
        /// </summary>
        private FormsService localService = null;
        private ApplicationEntry appEntry = null;

        /// <summary>
        /// This is the user loaded in SetUp. Tests that need extra applications upload them through
        /// this user's ApplicationFeed.
        /// </summary>
        private UserEntry localUser = null;

        /// <summary>
        /// The base AtomTest constructor receives the class name, taken by reflection so that it
        /// follows a rename of the class.
        /// </summary>
        public SignatureTest()
            : base(typeof(SignatureTest).Name)
        { }

        [SetUp]
        public override void SetUp()
        {
            // A new service is created for each test, so no login state is carried from one test
            // to the next.
            localService = new FormsService(BASE_URL, null);

            // Only the part before the first '@' is used as the user name. For example,
            // "someone@host" gives "someone"; a value with no '@' passes unchanged.
            string user = TEST1_USR.Split('@')[0];
            IDictionary<string, string> requestHeaders = new Dictionary<string, string>();
            requestHeaders.Add("autoLogin", "true");

            // The admin account logs in on behalf of the test user, with the "autoLogin" request
            // header set to "true". The user lookup that follows must succeed under that session,
            // or the assertion stops the test before the upload.
            localService.LoginAs(user, ADMIN_USR, "admin", false, null, null, null, null, requestHeaders );
            localUser = localService.GetUser(user);
            Assert.IsNotNull(localUser);

            // The uploaded application is kept in appEntry only so that TearDown can remove it.
            // Tests locate it again by querying for the title "SignatureApp".
            appEntry = localUser.ApplicationFeed.UploadAndInsertApplication(
                                                            SIGNATUREAPP_APP);
            Assert.IsNotNull(appEntry);
        }

        [TearDown]
        public override void TearDown()
        {
            // Each step is guarded by a null check, so TearDown skips removing an application that
            // was never uploaded and skips logging out of a service that was never created.
            if (appEntry != null)
            {
                TearDownApplication(appEntry);
            }
            if (localService != null)
            {
                localService.Logout();
            }
        }

        [Test]
        public void TestWetSignedSection()
        {
            // All streams are opened before the try block, and the finally block disposes each of
            // them. If one constructor throws, the streams opened before it are not reached by
            // that finally.
            FileStream formContentStream =
                        new FileStream(WET_SIGNED_SECTION_FORM_XML,
                                       FileMode.Open);
            FileStream wetSignedDocContentStream =
                        new FileStream(WET_SIGNED_SECTION_ZALTATRA_SIGNATURES_XML,
                                       FileMode.Open);
            FileStream signaturePngContentStream = 
                        new FileStream(WET_SIGNED_SECTION_DETAILS_SIGNATURE_PNG,
                                       FileMode.Open);
            try
            {
                ApplicationQuery theAppQuery = 
                        localService.CreateApplicationQuery(null);
                ApplicationFeed theAppFeed = 
                        localService.Query(theAppQuery);
                // The application and form type are looked up by title. If no entry has that
                // title, the later member calls fail the test and do not skip it.
                ApplicationEntry fnd = 
                        theAppFeed.FindByTitle("SignatureApp");
                FormTypeEntry formEntry = 
                        fnd.FormTypeFeed.FindByTitle("WetSignedSection");

                ControlTypeEntry ctlEntry = 
                        formEntry.ControlTypeFeed.FindByTitle("Details");
                // The control id is the text of the control entry's id URI before the first '!'.
                // For example, an id of "abc!def" gives "abc", and an id with no '!' is used
                // whole.
                string ctlID = ctlEntry.Id.Uri.ToString().Split('!')[0];

                NameValueCollection qsParams = new NameValueCollection();

                // The request carries three parts. The form XML is named "form". The PNG is named
                // "_zaltatra-wet-signature:" followed by the control id, and its content type has
                // the "zaltatra-signature-image=true" parameter. The signature XML is named
                // "ZaltatraSignatures". Each content type also carries a filename parameter.
                Uri formInstanceSaveUri = formEntry.CreateFormInstance(qsParams,
                                                                       new MediaFileSource(formContentStream, "form", 
                                                                                           "application/xml; filename=WetSignedSection_Form.xml"),
                                                                       new MediaFileSource(signaturePngContentStream, "_zaltatra-wet-signature:" + ctlID, 
                                                                                           "image/png;zaltatra-signature-image=true;filename=Signature_signature.png"),
                                                                       new MediaFileSource(wetSignedDocContentStream, "ZaltatraSignatures", 
                                                                                           "application/xml;filename=WetSignedSection_Signature.xml"));

                Assert.NotNull(formInstanceSaveUri);
                string instance = formInstanceSaveUri.AbsoluteUri;
                // Saving and submitting are two separate calls: the URI returned by
                // CreateFormInstance names the saved instance, and submitting it is the second
                // step.
                formEntry.SubmitFormInstance(formInstanceSaveUri);
            }
            finally
            {
                // The finally block releases the file handles even when a service call or an
                // assertion throws. Otherwise the resource files could stay locked until the
                // streams are finalized.
                formContentStream.Dispose();
                wetSignedDocContentStream.Dispose();
                signaturePngContentStream.Dispose();
            }
        }

        [Test]
        public void TestWetSignedSectionUsingFormEntryBuilder()
        {
            ApplicationQuery theAppQuery = 
                localService.CreateApplicationQuery(null);
            ApplicationFeed theAppFeed = 
                localService.Query(theAppQuery);
            ApplicationEntry fnd = 
                theAppFeed.FindByTitle("SignatureApp");
            FormTypeEntry formEntry = 
                fnd.FormTypeFeed.FindByTitle("WetSignedSection");

            ControlTypeEntry ctlEntry = 
                formEntry.ControlTypeFeed.FindByTitle("Details");
            string ctlID = 
                ctlEntry.Id.Uri.ToString().Split('!')[0];

            // The builder takes the same three inputs as the hand-built request through file
            // paths, so the test manages no streams itself. It also adds field values with Data.
            FormEntryBuilder builder = new FormEntryBuilder(formEntry);
            builder.Document("form", WET_SIGNED_SECTION_FORM_XML, "application/xml");
            builder.WetSignature(ctlID, WET_SIGNED_SECTION_DETAILS_SIGNATURE_PNG, "image/png");
            builder.DigitalSignature(WET_SIGNED_SECTION_ZALTATRA_SIGNATURES_XML, "application/xml");
            // The field names "Name" and "Description" and the extra pair "wooly"/"booley" are
            // reused across the builder tests.
            builder.Data("Name", "Dudley");
            builder.Data("wooly", "booley");
            builder.Data("Description", "DooWright");

            // Here the builder's CreateFormInstance returns the save URI. It is submitted through
            // the form type entry, the same as in the hand-built test.
            Uri formInstanceSaveUri = builder.CreateFormInstance();

            Assert.NotNull(formInstanceSaveUri);
            string instance = formInstanceSaveUri.AbsoluteUri;
            formEntry.SubmitFormInstance(formInstanceSaveUri); ;
        }

        [Test]
        public void TestWetSignedForm()
        {
            FileStream formContentStream =
                        new FileStream(WET_SIGNED_FORM_FORM_XML,
                                       FileMode.Open);
            FileStream signaturePngContentStream =
                        new FileStream(WET_SIGNED_FORM_SIGNATURE_SIGNATURE_PNG,
                                       FileMode.Open);
            try
            {

                ApplicationQuery theAppQuery = 
                    localService.CreateApplicationQuery(null);
                ApplicationFeed theAppFeed = 
                    localService.Query(theAppQuery);
                ApplicationEntry fnd = 
                    theAppFeed.FindByTitle("SignatureApp");

                FormTypeEntry formEntry = 
                    fnd.FormTypeFeed.FindByTitle("WetSignedForm");

                ControlTypeEntry ctlEntry = 
                    formEntry.ControlTypeFeed.FindByTitle("Signature");
                string ctlID = 
                    ctlEntry.Id.Uri.ToString().Split('!')[0];

                // Field data is passed as a "_data" query parameter with the literal "{Name:ss}".
                // This request has no signature XML part, only the form document and the wet
                // signature image.
                NameValueCollection qsParams = new NameValueCollection();
                qsParams.Add("_data", "{Name:ss}");

                // The wet signature part is named from the "Signature" control's id, obtained the
                // same way as in the section tests.
                Uri formInstanceSaveUri = formEntry.CreateFormInstance(qsParams,
                                                                       new MediaFileSource(formContentStream, "form", 
                                                                                           "application/xml; filename=WetSignedForm_Form.xml"),
                                                                       new MediaFileSource(signaturePngContentStream, "_zaltatra-wet-signature:" + ctlID, 
                                                                                           "image/png;zaltatra-signature-image=true;filename=Signature_signature.png"));

                Assert.NotNull(formInstanceSaveUri);
                string instance = formInstanceSaveUri.AbsoluteUri;
                formEntry.SubmitFormInstance(formInstanceSaveUri);
            }
            finally
            {
                formContentStream.Dispose();
                signaturePngContentStream.Dispose();
            }
        }


        [Test]
        public void TestWetSignedFormUsingFormEntryBuilder()
        {
            ApplicationQuery theAppQuery = 
                localService.CreateApplicationQuery(null);
            ApplicationFeed theAppFeed = 
                localService.Query(theAppQuery);
            ApplicationEntry fnd = 
                theAppFeed.FindByTitle("SignatureApp");

            FormTypeEntry formEntry = 
                fnd.FormTypeFeed.FindByTitle("WetSignedForm");

            ControlTypeEntry ctlEntry = 
                formEntry.ControlTypeFeed.FindByTitle("Signature");
            string ctlID = 
                ctlEntry.Id.Uri.ToString().Split('!')[0];

            FormEntryBuilder builder = new FormEntryBuilder(formEntry);
            builder.Document("form", WET_SIGNED_FORM_FORM_XML, "application/xml");
            builder.WetSignature(ctlID, WET_SIGNED_FORM_SIGNATURE_SIGNATURE_PNG, "image/png");
            // The form XML file is also attached, as "application/octet-stream" under the id
            // "aaaa". The same file thus goes in twice under different roles.
            builder.Attachment("aaaa", WET_SIGNED_FORM_FORM_XML, "application/octet-stream");
            builder.Data("Name", "Robin");
            builder.Data("wooly", "booley");
            builder.Data("Description", "Testing Testing Testing");

            Uri formInstanceSaveUri = builder.CreateFormInstance();

            Assert.NotNull(formInstanceSaveUri);
            string instance = formInstanceSaveUri.AbsoluteUri;
            formEntry.SubmitFormInstance(formInstanceSaveUri);
        }

        [Test]
        public void TestWetSignedFormUsingFormEntryBuilderFAD()
        {
            ApplicationQuery theAppQuery = 
                localService.CreateApplicationQuery(null);
            ApplicationFeed theAppFeed = 
                localService.Query(theAppQuery);
            ApplicationEntry fnd = 
                theAppFeed.FindByTitle("SignatureApp");

            FormTypeEntry formEntry = 
                fnd.FormTypeFeed.FindByTitle("WetSignedForm");

            ControlTypeEntry ctlEntry = 
                formEntry.ControlTypeFeed.FindByTitle("Signature");
            string ctlID = 
                ctlEntry.Id.Uri.ToString().Split('!')[0];

            FormEntryBuilder builder = new FormEntryBuilder(formEntry);
            builder.Document("form", WET_SIGNED_FORM_FORM_XML, "application/xml");
            builder.WetSignature(ctlID, WET_SIGNED_FORM_SIGNATURE_SIGNATURE_PNG, "image/png");
            builder.Attachment("aaaa", WET_SIGNED_FORM_FORM_XML, "application/octet-stream");
            builder.Data("Name", "ss");
            builder.Data("Description", "robin");
            builder.Data("wooly", "booley");
            // FormActionDocs(true) is what makes SubmitInstance return response parts. The variant
            // without it, further down, asserts that SubmitInstance returns null.
            builder.FormActionDocs(true);

            // CreateFormEntry returns an entry object rather than a save URI, and the test submits
            // it directly through that entry.
            FormEntry fe = builder.CreateFormEntry();
            Assert.NotNull(fe);

            IList<MultipartContentElement> rsp = fe.SubmitInstance();
            // The count pins how many multipart elements the service returns for this set of
            // inputs: the document, the wet signature, the attachment and three Data values.
            // Adding or removing a builder input is expected to change it.
            Assert.AreEqual(7, rsp.Count);

            // Only the first element is checked, and its payload must be well-formed XML or
            // LoadXml throws.
            MultipartContentElement element = rsp[0];
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(element.DataPayload);
            // The first two children of the root element must hold the Data values "ss" and
            // "robin", in that order. This shows that the values given to the builder ended up in
            // the returned document.
            Assert.AreEqual(xmldoc.DocumentElement.ChildNodes[0].InnerText, "ss");
            Assert.AreEqual(xmldoc.DocumentElement.ChildNodes[1].InnerText, "robin");
        }

        [Test]
        public void TestWetSignedFormUsingFormEntryBuilderFAD_16006()
        {
            ApplicationQuery theAppQuery =
                localService.CreateApplicationQuery(null);
            ApplicationFeed theAppFeed =
                localService.Query(theAppQuery);
            ApplicationEntry fnd =
                theAppFeed.FindByTitle("SignatureApp");

            FormTypeEntry formEntry =
                fnd.FormTypeFeed.FindByTitle("WetSignedForm");

            ControlTypeEntry ctlEntry =
                formEntry.ControlTypeFeed.FindByTitle("Signature");
            string ctlID =
                ctlEntry.Id.Uri.ToString().Split('!')[0];

            FormEntryBuilder builder = new FormEntryBuilder(formEntry);
            builder.Document("form", WET_SIGNED_FORM_FORM_XML, "application/xml");
            builder.WetSignature(ctlID, WET_SIGNED_FORM_SIGNATURE_SIGNATURE_PNG, "image/png");
            builder.Attachment("aaaa", WET_SIGNED_FORM_FORM_XML, "application/octet-stream");

            // The action URL contains spaces and commas, so it can only reach the instance URI in
            // encoded form. The loop below decodes it and compares it with the original.
            string frmActionUrl = "http://maps.google.com/maps?q=100 Main St, Springfield, MA";
            // "_formActionUrl" is set as a request parameter, not as form data. The test checks
            // only that it comes back in the query string of the returned URI.
            builder.Parameter("_formActionUrl", frmActionUrl);

            Uri uri = builder.CreateFormInstance();

            string instanceUri = uri.AbsoluteUri;
            // With no '?' in the URI there is no query to search, and Assert.False(true) fails the
            // test at that point.
            int idx = instanceUri.IndexOf('?');
            if (idx < 0)
            {
                Assert.False(true);
            }
            string query = instanceUri.Substring(idx + 1);
            // The query is split on '&'. Each pair is then split on its first '=' only, because of
            // the limit of 2, so an encoded value that still holds '=' keeps it. For example,
            // "_formActionUrl=a=b" gives the name "_formActionUrl" and the value "a=b".
            string[] pairs = query.Split('&');
            bool params_found = false;
            foreach (string pair in pairs)
            {
                string[] nameVal = pair.Split(new char[] { '=' }, 2);
                // Names and values are compared with CurrentCultureIgnoreCase, so a difference
                // only in the case of percent-escapes, such as "%2f" against "%2F", does not fail
                // the check.
                if (string.Equals(nameVal[0], "_formActionUrl", StringComparison.CurrentCultureIgnoreCase))
                {
                    params_found = true;
                    string value = HttpUtility.UrlDecode(nameVal[1], Encoding.UTF8);
                    Assert.IsTrue(string.Equals(value, frmActionUrl, StringComparison.CurrentCultureIgnoreCase));
                }
            }
            // The flag makes the test fail when no "_formActionUrl" pair was found at all. Without
            // it, a missing parameter would pass silently, since the value assertion runs only
            // inside the loop.
            Assert.IsTrue(params_found);
        }

        [Test]
        public void TestWetSignedFormUsingFormEntryBuilderFAD_16044()
        {
            ApplicationQuery theAppQuery =
                localService.CreateApplicationQuery(null);
            ApplicationFeed theAppFeed =
                localService.Query(theAppQuery);
            ApplicationEntry fnd =
                theAppFeed.FindByTitle("SignatureApp");

            FormTypeEntry formEntry =
                fnd.FormTypeFeed.FindByTitle("WetSignedForm");

            ControlTypeEntry ctlEntry =
                formEntry.ControlTypeFeed.FindByTitle("Signature");
            string ctlID =
                ctlEntry.Id.Uri.ToString().Split('!')[0];

            FormEntryBuilder builder = new FormEntryBuilder(formEntry);
            builder.Document("form", WET_SIGNED_FORM_FORM_XML, "application/xml");
            builder.WetSignature(ctlID, WET_SIGNED_FORM_SIGNATURE_SIGNATURE_PNG, "image/png");
            builder.Attachment("aaaa", WET_SIGNED_FORM_FORM_XML, "application/octet-stream");

            // This value carries its own query string with '&' and '='. The check passes only if
            // those characters came back percent-encoded: an unencoded '&' would cut the value at
            // the first '&', and the decoded text would then differ from the original.
            string frmActionUrl = "http://devhost66.example/formsservice?oauth_token=OAUTH_TOKEN_PLACEHOLDER&x-sample-form-id=32&x-sample-form-revision=71";
            builder.Parameter("_formActionUrl", frmActionUrl);

            Uri uri = builder.CreateFormInstance();

            string instanceUri = uri.AbsoluteUri;
            int idx = instanceUri.IndexOf('?');
            if (idx < 0)
            {
                Assert.False(true);
            }
            string query = instanceUri.Substring(idx + 1);
            string[] pairs = query.Split('&');
            bool params_found = false;
            foreach (string pair in pairs)
            {
                // The same parsing as in the previous test. The limit of 2 on Split matters more
                // here, since the value decodes to a string full of '=' signs.
                string[] nameVal = pair.Split(new char[] { '=' }, 2);
                if (string.Equals(nameVal[0], "_formActionUrl", StringComparison.CurrentCultureIgnoreCase))
                {
                    params_found = true;
                    string value = HttpUtility.UrlDecode(nameVal[1], Encoding.UTF8);
                    Assert.IsTrue(string.Equals(value, frmActionUrl, StringComparison.CurrentCultureIgnoreCase));
                }
            }
            Assert.IsTrue(params_found);
        }
        [Test]
        public void TestDigitallySignedSection()
        {
            FileStream formContentStream =
                        new FileStream(DIGITALLY_SIGNED_SECTION_FORM_XML,
                                       FileMode.Open);
            FileStream digitallySignedDocContentStream =
                        new FileStream(DIGITALLY_SIGNED_SECTION_ZALTATRA_SIGNATURES_XML,
                                       FileMode.Open);
            try
            {
                ApplicationQuery theAppQuery = 
                    localService.CreateApplicationQuery(null);
                ApplicationFeed theAppFeed = 
                    localService.Query(theAppQuery);
                ApplicationEntry fnd = 
                    theAppFeed.FindByTitle("SignatureApp");

                FormTypeEntry formEntry = 
                    fnd.FormTypeFeed.FindByTitle("DigitallySignedSection");

                // The query parameter collection is empty. This request has only the form document
                // and the signature XML, with no wet signature part and no control lookup.
                NameValueCollection qsParams = new NameValueCollection();

                // The content type of the form part still carries the filename
                // WetSignedForm_Form.xml, while the signature part is named
                // DigitallySignedSection_Signature.xml.
                Uri formInstanceSaveUri = formEntry.CreateFormInstance(qsParams,
                                                                        new MediaFileSource(formContentStream, "form", 
                                                                                            "application/xml; filename=WetSignedForm_Form.xml"),
                                                                        new MediaFileSource(digitallySignedDocContentStream, "ZaltatraSignatures", 
                                                                                            "application/xml;filename=DigitallySignedSection_Signature.xml"));

                Assert.NotNull(formInstanceSaveUri);
                string instance = formInstanceSaveUri.AbsoluteUri;
                formEntry.SubmitFormInstance(formInstanceSaveUri);
            }
            finally
            {
                formContentStream.Dispose();
                digitallySignedDocContentStream.Dispose();
            }
        }

        [Test]
        public void TestDigitallySignedSectionUsingFormEntryBuilder()
        {
            ApplicationQuery theAppQuery = 
                localService.CreateApplicationQuery(null);
            ApplicationFeed theAppFeed = 
                localService.Query(theAppQuery);
            ApplicationEntry fnd = 
                theAppFeed.FindByTitle("SignatureApp");
            FormTypeEntry formEntry = 
                fnd.FormTypeFeed.FindByTitle("DigitallySignedSection");

            FormEntryBuilder builder = new FormEntryBuilder(formEntry);
            builder.Document("form", DIGITALLY_SIGNED_SECTION_FORM_XML, "application/xml");
            builder.DigitalSignature(DIGITALLY_SIGNED_SECTION_ZALTATRA_SIGNATURES_XML, "application/xml");
            builder.Data("Name", "ss");
            builder.Data("Description", "robin");
            builder.Data("wooly", "booley");

            Uri formInstanceSaveUri = builder.CreateFormInstance();

            Assert.NotNull(formInstanceSaveUri);
            string instance = formInstanceSaveUri.AbsoluteUri;
            formEntry.SubmitFormInstance(formInstanceSaveUri); ;
        }

        [Test]
        public void TestDigitallySignedSectionUsingFormEntryBuilderFAD()
        {
            ApplicationQuery theAppQuery = 
                localService.CreateApplicationQuery(null);
            ApplicationFeed theAppFeed = 
                localService.Query(theAppQuery);
            ApplicationEntry fnd = 
                theAppFeed.FindByTitle("SignatureApp");
            FormTypeEntry formEntry = 
                fnd.FormTypeFeed.FindByTitle("DigitallySignedSection");

            FormEntryBuilder builder = new FormEntryBuilder(formEntry);
            builder.Document("form", DIGITALLY_SIGNED_SECTION_FORM_XML, "application/xml");
            builder.DigitalSignature(DIGITALLY_SIGNED_SECTION_ZALTATRA_SIGNATURES_XML, "application/xml");
            builder.Data("Name", "ss");
            builder.Data("Description", "robin");
            builder.Data("wooly", "booley");
            // With FormActionDocs(true), the submit returns a list; the next test omits the call
            // and expects null.
            builder.FormActionDocs(true);

            FormEntry fe = builder.CreateFormEntry();
            Assert.NotNull(fe);

            IList<MultipartContentElement> rsp = fe.SubmitInstance();
            // Five elements are expected here, against seven in the wet-signed form test, which
            // also sent a wet signature image and an attachment.
            Assert.AreEqual(5, rsp.Count);

            MultipartContentElement element = rsp[0];
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(element.DataPayload);
            // The values here are nested one level deeper than in the wet-signed form: the first
            // child of the root holds them.
            XmlNode node = xmldoc.DocumentElement.ChildNodes[0];
            Assert.AreEqual(node.ChildNodes[0].InnerXml, "ss");
            Assert.AreEqual(node.ChildNodes[1].InnerXml, "robin");
            // InnerText joins the text of every descendant. "ssrobin" therefore shows that this
            // node has no text besides the two values "ss" and "robin".
            Assert.AreEqual(node.InnerText, "ssrobin");
        }

        [Test]
        public void TestDigitallySignedSectionUsingFormEntryBuilderFADreturnsNull()
        {
            ApplicationQuery theAppQuery =
                localService.CreateApplicationQuery(null);
            ApplicationFeed theAppFeed =
                localService.Query(theAppQuery);
            ApplicationEntry fnd =
                theAppFeed.FindByTitle("SignatureApp");
            FormTypeEntry formEntry =
                fnd.FormTypeFeed.FindByTitle("DigitallySignedSection");

            FormEntryBuilder builder = new FormEntryBuilder(formEntry);
            builder.Document("form", DIGITALLY_SIGNED_SECTION_FORM_XML, "application/xml");
            builder.DigitalSignature(DIGITALLY_SIGNED_SECTION_ZALTATRA_SIGNATURES_XML, "application/xml");
            builder.Data("Name", "ss");
            builder.Data("Description", "robin");
            builder.Data("wooly", "booley");

            // Everything matches the previous test except the FormActionDocs(true) call, so any
            // difference in the result comes from that setting.
            FormEntry fe = builder.CreateFormEntry();
            Assert.NotNull(fe);

            IList<MultipartContentElement> rsp = fe.SubmitInstance();
            // With no FormActionDocs(true), SubmitInstance is expected to return null, not an
            // empty list.
            Assert.Null(rsp);
        }

        [Test]
        public void TestMultipleDigitallyWetSignedSectionUsingFormEntryBuilder()
        {
            // This local appEntry hides the field of the same name. The finally block removes only
            // the application uploaded here, while TearDown still removes the one from SetUp.
            ApplicationEntry appEntry = null;
            try
            {
                appEntry = localUser.ApplicationFeed.UploadAndInsertApplication(MULT_SIGNATURE_APP);
                Assert.IsNotNull(appEntry);

                FormTypeEntry formEntry =
                    appEntry.FormTypeFeed.FindByTitle("MultDigSigSectionForm");

                // Three controls are looked up by title, and each one gets its own wet signature
                // image, keyed by its id in the same way as in the other tests.
                ControlTypeEntry ctlEntrySec1 =
                    formEntry.ControlTypeFeed.FindByTitle("SignatureSection1");
                string ctlIdSec1 = ctlEntrySec1.Id.Uri.ToString().Split('!')[0];

                ControlTypeEntry ctlEntrySec3Emb =
                    formEntry.ControlTypeFeed.FindByTitle("Section3Emb");
                string ctlIdSec3Emb = ctlEntrySec3Emb.Id.Uri.ToString().Split('!')[0];

                ControlTypeEntry ctlEntrySigM =
                    formEntry.ControlTypeFeed.FindByTitle("FormSig");
                string ctlIdSigM = ctlEntrySigM.Id.Uri.ToString().Split('!')[0];

                FormEntryBuilder builder = new FormEntryBuilder(formEntry);
                builder.Document("form", MULT_SIG_FORM_XML, "application/xml");
                // A single signature XML document is sent for the whole form, together with the
                // three wet signatures.
                builder.DigitalSignature(MULT_SIG_ZALTATRA_SIGNATURES_XML, "application/xml");
                builder.WetSignature(ctlIdSec1, MULT_SIG_SECTION1_WET_SIG_PNG, "image/png");
                builder.WetSignature(ctlIdSec3Emb, MULT_SIG_SECTION3_EMB_WET_SIG_PNG, "image/png");
                builder.WetSignature(ctlIdSigM, MULT_SIG_FORM_WET_SIG_PNG, "image/png");
                // "TextSection3" sets a field value through Data beside the values in the uploaded
                // form XML. Only the save and the submit are checked, not the stored value.
                builder.Data("TextSection3", "OVERRIDE SECTION 3 TEXT");
                builder.Data("wooly", "booley");

                Uri formInstanceSaveUri = builder.CreateFormInstance();

                Assert.NotNull(formInstanceSaveUri);
                string instance = formInstanceSaveUri.AbsoluteUri;
                formEntry.SubmitFormInstance(formInstanceSaveUri);
            }
            finally
            {
                if (appEntry != null)
                {
                    TearDownApplication(appEntry);
                }
            }
        }

        [Test]
        public void TestWetSignedSectionUsingFormEntryBuilder_NonUsingOwner()
        {
            // The second service starts as null, so the finally block can tell whether it was ever
            // created before logging it out.
            FormsService secondaryService = null;
            try
            {
                ApplicationQuery theAppQuery =
                    localService.CreateApplicationQuery(null);
                ApplicationFeed theAppFeed =
                    localService.Query(theAppQuery);
                ApplicationEntry fnd =
                    theAppFeed.FindByTitle("SignatureApp");
                FormTypeEntry originalFormEntry =
                    fnd.FormTypeFeed.FindByTitle("WetSignedSection");

                ControlTypeEntry ctlEntry =
                    originalFormEntry.ControlTypeFeed.FindByTitle("Details");
                string ctlID = ctlEntry.Id.Uri.ToString().Split('!')[0];

                // We have to change the visiblity of the flow so that this secondary user
                // can even read it
                try
                {
                    // If Update throws, the empty catch lets the test go on with the entry as it
                    // was. The later steps then run against the unchanged visibility.
                    originalFormEntry.Visibility = Visibility.Public;
                    originalFormEntry.Update();
                    // The variable is replaced by the entry's Self after the update, and the
                    // builder below is created from that entry.
                    originalFormEntry = originalFormEntry.Self;
                }
                catch (Exception)
                {
                }

                secondaryService = new FormsService(BASE_URL, null);

                string user = TEST2_USR.Split('@')[0];
                IDictionary<string, string> requestHeaders = new Dictionary<string, string>();
                requestHeaders.Add("autoLogin", "true");
                // Unlike SetUp, this login passes true as the fourth argument, and it keeps the
                // returned AutoLoginUserInfo, whose fields are written to standard error below.
                AutoLoginUserInfo userInfo = secondaryService.LoginAs(user, ADMIN_USR, "admin", true, null, null, null, null, requestHeaders);

                Assert.IsNotNull(secondaryService.UserInfo);

                // Only whether an API key exists is written: an empty or null key prints nothing,
                // and any other key prints "<redacted>", so the key itself is never logged.
                System.Console.Error.WriteLine("APIKEY=" + (string.IsNullOrEmpty(userInfo.ApiKey) ? "" : "<redacted>"));
                System.Console.Error.WriteLine("IS DESIGNER=" + userInfo.Designer);
                System.Console.Error.WriteLine("TENANT=" + userInfo.TenantId);
                System.Console.Error.WriteLine("SECMGR=" + userInfo.SecurityManagerName);
                
                UserEntry userEntry = secondaryService.GetUser(user);
                Assert.IsNotNull(userEntry);

                FormEntryBuilder builder = new FormEntryBuilder(originalFormEntry);
                builder.Document("form", WET_SIGNED_SECTION_FORM_XML, "application/xml");
                builder.WetSignature(ctlID, WET_SIGNED_SECTION_DETAILS_SIGNATURE_PNG, "image/png");
                builder.DigitalSignature(WET_SIGNED_SECTION_ZALTATRA_SIGNATURES_XML, "application/xml");
                builder.Data("Name", "Dudley");
                builder.Data("wooly", "booley");
                builder.Data("Description", "DooWright");

                // The entry is created through the second user's service, not the fixture's, so
                // its calls run under that user's session.
                FormEntry fe = builder.CreateFormEntry(secondaryService);
                Assert.NotNull(fe);

                AtomLink urlLink = fe.GetFormUseLink();
                // The form-use link is turned into a Uri with RelativeOrAbsolute, and its
                // AbsoluteUri is read below.
                Uri landingUri = new Uri(urlLink.AbsoluteUri, UriKind.RelativeOrAbsolute);
                Assert.NotNull(landingUri);

                string instance = landingUri.AbsoluteUri;

                IList<MultipartContentElement> rspList = fe.SubmitInstance();
                // The builder was not given FormActionDocs(true), so the submit is expected to
                // return null, the same as in the earlier null test.
                Assert.IsNull(rspList);

            }
            finally
            {
                // Only the second service is logged out here. The fixture's own service is logged
                // out in TearDown.
                if (secondaryService != null)
                {
                    secondaryService.Logout();
                }
            }
        }

        [Test]
        public void TestWetSignedSectionFlowUsingFormEntryBuilder()
        {
            // This local hides the field, as in the multi-signature test. The flow application is
            // removed here, and the SignatureApp upload is left for TearDown.
            ApplicationEntry appEntry = null;
            try
            {
                appEntry = localUser.ApplicationFeed.UploadAndInsertApplication(FLOW_SIGNATUREAPP_APP);
                Assert.IsNotNull(appEntry);

                // Flow types are looked up through FlowTypeFeed, but the builder takes the result
                // as a FormTypeEntry, the same as a form.
                FormTypeEntry flowEntry =
                    appEntry.FlowTypeFeed.FindByTitle("SignedSectionFlow");

                FormEntryBuilder builder = new FormEntryBuilder(flowEntry);
                builder.Document("form", WET_SIGNED_SECTION_FLOW_XML, "application/xml");
                // The control id is passed as a literal, not looked up by title as in the form
                // tests. It must match the control in the uploaded flow application.
                builder.WetSignature("_HbSVcdVUEeOI1MFh0IIlxA", WET_SIGNED_SECTION_FLOW_SIGNATURE_PNG, "image/png");
                builder.DigitalSignature(WET_SIGNED_SECTION_FLOW_ZALTATRA_SIGNATURES_XML, "application/xml");

                Uri flowInstanceSaveUri = builder.CreateFormInstance();

                Assert.NotNull(flowInstanceSaveUri);
                string instance = flowInstanceSaveUri.AbsoluteUri;
                // The flow instance is submitted through the flow entry, in the same two steps as
                // for forms: save, then submit.
                flowEntry.SubmitFormInstance(flowInstanceSaveUri); ;
            }
            finally
            {
                if (appEntry != null)
                {
                    TearDownApplication(appEntry);
                }
            }
        }

        [Test]
        public void TestFormMultipleAttachmentsUsingFormEntryBuilderFAD()
        {
            // The attachment application is uploaded outside the try block. If the upload throws,
            // there is nothing to remove and the finally block is never entered.
            ApplicationEntry appEntry = localUser.ApplicationFeed.UploadAndInsertApplication(ATTACHMENT_APP);
            MemoryStream stream = new MemoryStream();
            try
            {
                FormTypeEntry formEntry =
                    appEntry.FormTypeFeed.FindByTitle("AttachmentForm");

                FormEntryBuilder builder = new FormEntryBuilder(formEntry);
                // The "upload" id gets three attachments: one from a file path, one from a stream
                // given with an explicit file name, and one more from a path. This checks that a
                // repeated id adds attachments rather than replacing them.
                builder.Attachment("upload", WET_SIGNED_FORM_FORM_XML, "application/octet-stream");
                using (FileStream fs = File.OpenRead(WET_SIGNED_SECTION_DETAILS_SIGNATURE_PNG))
                {
                    fs.CopyTo(stream);
                }
                // The stream overload takes a content type and a file name, since a memory stream
                // has no name of its own.
                builder.Attachment("upload", stream, "image/png", "test3.png");

                builder.Attachment("upload", WET_SIGNED_FORM_SIGNATURE_SIGNATURE_PNG, "image/png");
                builder.FormActionDocs(true);

                FormEntry fe = builder.CreateFormEntry();
                Assert.NotNull(fe);

                string instance = fe.GetFormUseLink().AbsoluteUri;

                IList<MultipartContentElement> rsp = fe.SubmitInstance();
                // Six elements are expected for three attachments on one id, with
                // FormActionDocs(true) set.
                Assert.AreEqual(6, rsp.Count);
            }
            finally
            {
                if (appEntry != null)
                {
                    TearDownApplication(appEntry);
                }
                // The memory stream is released only here, after every call that could read it has
                // run. The builder was given the stream, not a path.
                stream.Close();
                stream.Dispose();
            }
        }

        [Test]
        public void TestFormAttachmentsSameFileNameUsingFormEntryBuilderFAD()
        {
            ApplicationEntry appEntry = localUser.ApplicationFeed.UploadAndInsertApplication(ATTACHMENT_APP);
            try
            {
                // Two ids with one file name: each attachment is kept under its own id.
                FormEntryBuilder builder = new FormEntryBuilder(appEntry.FormTypeFeed.FindByTitle("AttachmentForm"));
                // The same PNG path is attached under two ids, so the two parts have the same file
                // name.
                builder.Attachment("upload", WET_SIGNED_FORM_SIGNATURE_SIGNATURE_PNG, "image/png");
                builder.Attachment("photo", WET_SIGNED_FORM_SIGNATURE_SIGNATURE_PNG, "image/png");
                builder.FormActionDocs(true);
                List<string> names = new List<string>();
                // The part names are gathered from the response. The checks test whether each
                // expected name is present, not how many times it appears.
                foreach (MultipartContentElement part in builder.CreateFormEntry().SubmitInstance())
                    names.Add(part.Name);
                // Each expected name is the builder's SOURCE_ATTACHMENT prefix, then ':', then the
                // attachment id.
                CollectionAssert.Contains(names, FormEntryBuilder.SOURCE_ATTACHMENT + ":upload");
                CollectionAssert.Contains(names, FormEntryBuilder.SOURCE_ATTACHMENT + ":photo");
            }
            finally
            {
                TearDownApplication(appEntry);
            }
        }

        [Test]
        public void TestFlowMultipleAttachmentsUsingFormEntryBuilderFAD()
        {
            ApplicationEntry appEntry = localUser.ApplicationFeed.UploadAndInsertApplication(ATTACHMENT_APP);
            MemoryStream stream = new MemoryStream();
            try
            {
                FormTypeEntry flowEntry =
                    appEntry.FlowTypeFeed.FindByTitle("AttachmentFlow");

                FormEntryBuilder builder = new FormEntryBuilder(flowEntry);
                builder.Attachment("upload", WET_SIGNED_FORM_FORM_XML, "application/octet-stream");
                using (FileStream fs = File.OpenRead(WET_SIGNED_SECTION_DETAILS_SIGNATURE_PNG))
                {
                    fs.CopyTo(stream);
                    // The stream is rewound to position 0 after CopyTo has left it at its end, so
                    // that reading it later starts at the first byte.
                    stream.Position = 0;
                }
                builder.Attachment("upload", stream, "image/png", "test3.png");

                builder.Attachment("upload", WET_SIGNED_FORM_SIGNATURE_SIGNATURE_PNG, "image/png");

                // This flow test stops after saving: it checks that the save URI is non-null and
                // non-empty, and does not submit the instance.
                Uri flowInstanceSaveUri = builder.CreateFormInstance();

                Assert.IsNotNull(flowInstanceSaveUri);
                Assert.IsNotEmpty(flowInstanceSaveUri.AbsoluteUri);
                string instance = flowInstanceSaveUri.AbsoluteUri;
            }
            finally
            {
                // The attachment application is removed and the stream is released in the same
                // finally block, so both happen whether or not an assertion fails.
                if (appEntry != null)
                {
                    TearDownApplication(appEntry);
                }
                stream.Close();
                stream.Dispose();
            }
        }
    }
}
