/*
 * NUnit tests that drive the client's submission feed against a live forms server. SetUp uploads a
 * form type and a flow type into the base fixture's TestApplication, and TearDown removes them. In
 * between, each test builds instances from one of those types, submits them, and then reads
 * results in one of two ways: through the type's SubmissionFeed, or through Service.Query with
 * filters, categories, paging or date bounds. The checks cover entry counts, kind and state,
 * links, XML documents, multipart replies and the not-supported operations. Tests that assert an
 * exact count from Service.Query expect to see only the submissions they made themselves.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Threading;
using NUnit.Framework;
using Google.GData.Client;

namespace Zaltatra.Forms.Client.Tests
{
    /// <summary>
    /// Every test method gets a fresh pair of uploaded types, because NUnit runs SetUp and TearDown
    /// around each test.
    /// </summary>
    [TestFixture]
	public class SubmissionTest : AtomTest
	{
		/// <summary>
		/// Form type uploaded in SetUp and shared by most tests; it stays null if that upload
		/// throws, which TearDown checks for.
		/// </summary>
		private FormTypeEntry TestFormType = null;
		/// <summary>
		/// Flow type uploaded in SetUp; the flow tests submit its instances with the extra "finish"
		/// argument.
		/// </summary>
		private FormTypeEntry TestFlowType = null;

		/// <summary>
		/// Passes this fixture's type name to the AtomTest constructor.
		/// </summary>
		public SubmissionTest() : base(typeof(SubmissionTest).Name)
		{
		}
 
		[SetUp]
		public override void SetUp()
		{
			// The base setup runs first, before TestApplication is read.
			base.SetUp();
			// The two uploads differ in their boolean argument, true here and false for the flow
			// zip below.
			TestFormType = TestApplication.FormTypeFeed.UploadAndInsertFormType(Constants.TEST_FORM_ZIP, true);
			TestFlowType = TestApplication.FormTypeFeed.UploadAndInsertFormType(Constants.TEST_FLOW_ZIP, false);
		}

		[TearDown]
		public override void TearDown()
		{
			// The try/finally makes base.TearDown run even when removing a type throws. If the
			// form type's removal throws, the flow type's removal is not attempted.
			try
			{
				// The null checks cover a SetUp that failed before assigning one or both fields.
				if (TestFormType != null)
					TearDownFormType(TestFormType);
				if (TestFlowType != null)
					TearDownFormType(TestFlowType);
			}
			finally
			{
				base.TearDown();
			}
		}

        [Test]
        public void TestGetSubmissionFeed()
        {
			// A null data map creates the instance with no field values.
			NameValueCollection dataMap = null;
			Uri formInstanceUri = TestFormType.CreateFormInstance(dataMap);
			TestFormType.SubmitFormInstance(formInstanceUri);

			SubmissionFeed feed = TestFormType.SubmissionFeed;
            Assert.IsNotNull(feed);
            Assert.IsNotNull(feed.Entries);
            // The form type is uploaded fresh in SetUp, so its feed holds only this test's one
            // submission.
            Assert.IsTrue(feed.Entries.Count == 1);
            TraceXml(feed);

			// The instance is cancelled only when every assert above passes, since a failed NUnit
			// assert throws.
			TestFormType.CancelFormInstance(formInstanceUri);
        }

        [Test]
        public void TestGetSubmissionEntry()
        {
			NameValueCollection dataMap = new NameValueCollection();
			// The "_data" value is a brace-wrapped Field:Value list naming the form's TestTextBox.
			dataMap.Add("_data", "{TestTextBox:123}");
			Uri flowInstanceUri = TestFlowType.CreateFormInstance(dataMap);
			// Flow instances are submitted with an extra string argument, "finish" in every flow
			// test here.
			TestFlowType.SubmitFormInstance(flowInstanceUri, "finish");

			SubmissionFeed feed = TestFlowType.SubmissionFeed;
            // The "as" cast yields null for an entry of another type, and the assert below catches
            // that.
            SubmissionEntry entry = feed.Entries[0] as SubmissionEntry;

            Assert.IsNotNull(entry);
            TraceXml(entry);

			TestFlowType.CancelFormInstance(flowInstanceUri);
        }

        [Test]
        public void TestGetSubmissionError()
        {   
			// Held outside the try so that the finally block can remove the application even after
			// a failed assert.
			ApplicationEntry BadDocURIApplication = null;

            try
            {
				// Uploads a separate application and looks up its form by exact title; the
				// submission fed from it is expected to carry an error.
				BadDocURIApplication = TestUser.ApplicationFeed.UploadAndInsertApplication(Constants.BAD_DOC_URI_APP_ZIP);
				Assert.IsNotNull(BadDocURIApplication);
				FormTypeEntry BadDocTestForm = BadDocURIApplication.FormTypeFeed.FindByTitle("BadDocURI-02-612_form");
				NameValueCollection dataMap = null;

				Uri formInstanceUri = BadDocTestForm.CreateFormInstance(dataMap);
				BadDocTestForm.SubmitFormInstance(formInstanceUri);
                // Gives the server one second after the submit before the feed is read.
                Thread.Sleep(1000);

                SubmissionFeed feed = BadDocTestForm.SubmissionFeed;
                SubmissionEntry entry = feed.Entries[0] as SubmissionEntry;

                Assert.IsNotNull( entry );
                TraceXml( entry );
                // The submission still appears in the feed, and its ErrorExists flag must be set.
                Assert.IsTrue( entry.ErrorExists );

				BadDocTestForm.CancelFormInstance(formInstanceUri);
            }
            finally
            {
				if (BadDocURIApplication != null)
					TearDownApplication(BadDocURIApplication);
            }
        }

        /// <summary>
        /// NUnit's ExpectedException passes the test only if this exact exception type escapes the
        /// method.
        /// </summary>
        [Test, ExpectedException( typeof( System.NotSupportedException ))]
        public void TestCannotInsertSubmission()
        {
			SubmissionFeed feed = TestFormType.SubmissionFeed;
            SubmissionEntry entry = feed.CreateEntry();

            // Submissions cannot be created by the client, so Insert must throw
            // NotSupportedException.
            feed.Insert(entry);
        }

        [Test, ExpectedException( typeof( System.NotSupportedException ))]
        public void TestCannotUpdateSubmission()
        {
			NameValueCollection dataMap = new NameValueCollection();
			dataMap.Add("_data", "{TestTextBox:123}");

			// This alias refers to the same object as TestFormType, so both names below act on one
			// type.
			FormTypeEntry formType = TestFormType;

			Uri formInstanceUri = TestFormType.CreateFormInstance(dataMap);
			formType.SubmitFormInstance(formInstanceUri);

            SubmissionFeed feed = formType.SubmissionFeed;
            Assert.IsNotNull( feed );
            Assert.IsTrue( feed.Entries.Count > 0 );

            SubmissionEntry entry = feed.Entries[0] as SubmissionEntry;

            // Update must throw NotSupportedException. The exception ends the test before any
            // cleanup, so the instance is not cancelled here.
            entry.Update();
        }

        [Test]
        public void TestCanDeleteSubmission()
        {
			NameValueCollection dataMap = null;
			FormTypeEntry formType = TestFormType;

			Uri formInstanceUri = TestFormType.CreateFormInstance(dataMap);
			formType.SubmitFormInstance(formInstanceUri);

			SubmissionFeed feed = formType.SubmissionFeed;
			SubmissionEntry entry = feed.Entries[0] as SubmissionEntry;

            // The test passes when Delete returns without throwing; nothing is asserted
            // afterwards.
            entry.Delete();
        }

        [Test]
        public void TestCanPaginateSubmissions()
        {
            int numFormEntries = 30;
            Uri[] formInstanceUris = new Uri[numFormEntries];
            for (int i = 0; i < numFormEntries; i++)
            {
                // Doubled braces in the format string produce literal braces, so i = 7 yields
                // "{TestTextBox:submission 7}".
                string data = string.Format("{{TestTextBox:submission {0}}}", i);
                NameValueCollection dataMap = new NameValueCollection();
                dataMap.Add("_data", data);

                Uri formInstanceUri = TestFormType.CreateFormInstance(dataMap);
				TestFormType.SubmitFormInstance(formInstanceUri);
                // The URIs are kept so that every instance can be cancelled after counting.
                formInstanceUris[i] = formInstanceUri;
            }

            int submissionEntryCount = 0;
            // Follows GetNext page by page until it returns null, adding each page's entry count.
            // With 30 submissions and pages of, say, 25, the sum is 25 + 5.
            for (SubmissionFeed feed = TestFormType.SubmissionFeed; feed != null; feed = feed.GetNext())
            {
                submissionEntryCount += feed.Entries.Count;

                foreach (SubmissionEntry submissionEntry in feed.Entries)
                {
                    TraceXml(submissionEntry);
                }
            }

            // Cancelling happens before the assert, so the instances are cleaned up even when the
            // count falls short.
            foreach (Uri uri in formInstanceUris)
            {
                TestFormType.CancelFormInstance(uri);
            }

            // The check is "at least" rather than an exact count, so pages holding extra entries
            // still pass.
            Assert.IsTrue(submissionEntryCount >= numFormEntries);
        }

        [Test]
        public void TestCanGetSubmissionByKeyFieldValue()
        {
			NameValueCollection dataMap = new NameValueCollection();
			dataMap.Add("_data", "{TestTextBox:123}");

			Uri formInstanceUri = TestFormType.CreateFormInstance(dataMap);
			TestFormType.SubmitFormInstance(formInstanceUri);

			// Queries the whole service rather than the form type's own feed.
			SubmissionQuery query = Service.CreateSubmissionQuery();
            // Filters on the key1 field. The assert on Key1 below relies on the TestTextBox value
            // 123 showing up as that key.
            query.Filters.Add("$key1 eq '123'");
            SubmissionFeed feed = Service.Query( query );
            // Exactly one match is required, so any other submission with key1 = '123' would fail
            // this test.
            Assert.IsTrue( feed.Entries.Count == 1 );
            SubmissionEntry entry = feed.Entries[0] as SubmissionEntry;
            Assert.AreEqual(entry.Key1, "123");
        }

        [Test]
        public void TestFormKindAndState()
        {
			NameValueCollection dataMap = new NameValueCollection();
			dataMap.Add("_data", "{TestTextBox:Test Value}");
			Uri formInstanceUri = TestFormType.CreateFormInstance(dataMap);
			TestFormType.SubmitFormInstance(formInstanceUri);

			SubmissionFeed feed = TestFormType.SubmissionFeed;
            SubmissionEntry entry = feed.Entries[0] as SubmissionEntry;
            Assert.IsNotNull( entry );
            // Calling Equals on the literal makes a null Kind fail the assert instead of throwing
            // NullReferenceException.
            Assert.IsTrue( "FORM".Equals( entry.Kind ));
            Assert.IsTrue( "SUBMITTED".Equals( entry.State ));

			TestFormType.CancelFormInstance(formInstanceUri);
        }

        [Test]
        public void TestFlowKindAndState()
        {
			NameValueCollection dataMap = new NameValueCollection();
			dataMap.Add("_data", "{TestTextBox:Test Value}");
			Uri flowInstanceUri = TestFlowType.CreateFormInstance(dataMap);
			TestFlowType.SubmitFormInstance(flowInstanceUri, "finish");

			SubmissionFeed feed = TestFlowType.SubmissionFeed;
            SubmissionEntry entry = feed.Entries[0] as SubmissionEntry;
            Assert.IsNotNull( entry );
            // Flow submissions report "FLOW" as their kind and, after "finish", the same
            // "SUBMITTED" state as forms.
            Assert.IsTrue( "FLOW".Equals( entry.Kind ));
            Assert.IsTrue( "SUBMITTED".Equals( entry.State ));

			TestFlowType.CancelFormInstance(flowInstanceUri);
        }

        [Test]
        public void TestFormTypeLink()
        {
			NameValueCollection dataMap = null;
			Uri formInstanceUri = TestFormType.CreateFormInstance(dataMap);
			TestFormType.SubmitFormInstance(formInstanceUri);

			SubmissionFeed feed = TestFormType.SubmissionFeed;
            SubmissionEntry entry = feed.Entries[0] as SubmissionEntry;
            // AssertLink comes from the base fixture and is given the expected relation
            // "formtype". The next assert requires the URL to contain a "/formtype/" or
            // "/flowtype/" path segment.
            AssertLink(entry.FormTypeLink, "formtype");
            Assert.IsTrue(entry.FormTypeLink.AbsoluteUri.Contains("/formtype/") || entry.FormTypeLink.AbsoluteUri.Contains("/flowtype/"), 
                 "Seems that the FormTypeLink is returning a wrong url: " + entry.FormTypeLink.AbsoluteUri);
        }

        [Test]
        public void TestFormTypeEmbedLink()
        {
			NameValueCollection dataMap = null;
			Uri formInstanceUri = TestFormType.CreateFormInstance(dataMap);
			TestFormType.SubmitFormInstance(formInstanceUri);

			SubmissionFeed feed = TestFormType.SubmissionFeed;
            SubmissionEntry entry = feed.Entries[0] as SubmissionEntry;
            // The embed link is expected to carry the same "formtype" relation as the plain
            // form-type link.
            AssertLink(entry.FormTypeEmbedLink, "formtype");
            Assert.IsTrue(entry.FormTypeEmbedLink.AbsoluteUri.Contains("/formtype/") || entry.FormTypeEmbedLink.AbsoluteUri.Contains("/flowtype/"), 
                "Seems that the FormTypeEmbedLink is returning a wrong url: " + entry.FormTypeEmbedLink.AbsoluteUri);
        }

		[Test]
		public void TestFormTypePopupLink()
		{
			NameValueCollection dataMap = null;
			Uri formInstanceUri = TestFormType.CreateFormInstance(dataMap);
			TestFormType.SubmitFormInstance(formInstanceUri);

			SubmissionFeed feed = TestFormType.SubmissionFeed;
			SubmissionEntry entry = feed.Entries[0] as SubmissionEntry;
			// The popup link uses its own relation, "formtype-popup", but must point under the
			// same path segments.
			AssertLink(entry.FormTypePopupLink, "formtype-popup");
			Assert.IsTrue(entry.FormTypePopupLink.AbsoluteUri.Contains("/formtype/") || entry.FormTypePopupLink.AbsoluteUri.Contains("/flowtype/"), 
				"Seems that the FormTypePopupLink is returning a wrong url: " + entry.FormTypePopupLink.AbsoluteUri);
		}

		[Test]
		public void TestDocumentLinks()
		{
			NameValueCollection dataMap = null;
			Uri formInstanceUri = TestFormType.CreateFormInstance(dataMap);
			TestFormType.SubmitFormInstance(formInstanceUri);

			SubmissionFeed feed = TestFormType.SubmissionFeed;
			SubmissionEntry entry = feed.Entries[0] as SubmissionEntry;

            // With no document links this loop asserts nothing, so the test also passes for an
            // entry that has none.
            foreach (AtomLink link in entry.DocumentLinks)
            {
                AssertLink(link, "document");
                Assert.IsTrue(link.AbsoluteUri.Contains("/formtype/") || link.AbsoluteUri.Contains("/flowtype/"),
                 "Seems that the document link is returning a wrong url: " + link.AbsoluteUri);
            }
		}

		[Test]
		public void TestGetXmlDocuments()
		{
			NameValueCollection dataMap = null;
			Uri formInstanceUri = TestFormType.CreateFormInstance(dataMap);
			TestFormType.SubmitFormInstance(formInstanceUri);

			SubmissionFeed feed = TestFormType.SubmissionFeed;
			SubmissionEntry entry = feed.Entries[0] as SubmissionEntry;
			TraceXml( entry );

			// Requires at least two document links. Each link is then fetched as an XML string
			// that must not be null.
			Assert.IsTrue( entry.DocumentLinks.Count > 1 );
			foreach (AtomLink documentLink in entry.DocumentLinks)
			{
				string xmlInstance = entry.GetXml(documentLink);
				Assert.IsNotNull(xmlInstance);
			}

		}

		[Test]
		public void TestGetXmlMultiByteDocument()
		{
			// Three-byte characters past the 8192-byte read size, so some straddle two reads.
			string xml = "<notes>" + new string('\u20ac', 3000) + "</notes>";
			// Each euro sign is 3 bytes in UTF-8, so the document is 7 + 9000 + 8 = 9015 bytes. If
			// a read starts at the first byte, 8192 bytes hold the 7-byte "<notes>" tag, 2728
			// whole euro signs and one byte of the 2729th.
			FormEntry form = new FormEntryBuilder(TestFormType).Document("notes", new MemoryStream(System.Text.Encoding.UTF8.GetBytes(xml)), "text/xml", "notes.xml").CreateFormEntry();
			SubmissionEntry entry = form.Submit();
			List<string> documents = new List<string>();
			foreach (AtomLink documentLink in entry.DocumentLinks)
				documents.Add(entry.GetXml(documentLink));
			// Passes only if one fetched document equals the original string character for
			// character, so a character split at a read boundary and decoded badly fails it.
			CollectionAssert.Contains(documents, xml);
		}

		[Test]
		public void TestParseMultipartWithLineFeeds()
		{
			// An empty field in a body with LF line ends is kept, and so are the parts after it.
			IList<MultipartContentElement> parts = MultipartContentParser.Parse(
				"--b\nContent-Disposition: form-data; name=\"a\"\n\n--b\nContent-Disposition: form-data; name=\"c\"\n\nx\n--b--\n", "--b");
			// Runs MultipartContentParser.Parse alone, with no server. Part "a" has an empty body,
			// and part "c" follows it with body "x".
			Assert.AreEqual(2, parts.Count);
			// The LF before the closing "--b--" is not part of the payload, so the second part's
			// data is exactly "x".
			Assert.AreEqual("x", parts[1].DataPayload);
		}

		[Test]
        public void TestQuerySubmissionByCategory()
        {
			NameValueCollection dataMap = null;
			Uri formInstanceUri = TestFormType.CreateFormInstance(dataMap);
			TestFormType.SubmitFormInstance(formInstanceUri);

			SubmissionQuery query = Service.CreateSubmissionQuery();
            // Restricts the query to the "FORM" category, combined with the AND operator; the
            // first entry returned must then report kind "FORM".
            QueryCategory cat = new QueryCategory( "FORM", QueryCategoryOperator.AND );
            query.Categories.Add( cat );
            SubmissionFeed feed = Service.Query( query );
            Assert.IsTrue( feed.Entries.Count > 0 );
            SubmissionEntry entry = feed.Entries[0] as SubmissionEntry;
            Assert.AreEqual(entry.Kind, "FORM");
        }

        [Test]
        public void TestQuerySubmission_AuthorByFilter()
        {
			NameValueCollection dataMap = null;
			Uri formInstanceUri = TestFormType.CreateFormInstance(dataMap);
			TestFormType.SubmitFormInstance(formInstanceUri);

			// Keeps only the text before '@' of TEST1_USR, so "a@b" gives "a", which is the form
			// used for author matching.
			string author = TEST1_USR.Split('@')[0];
            SubmissionQuery query = Service.CreateSubmissionQuery();
            query.Filters.Add(String.Format("$author eq '{0}'", author));
            SubmissionFeed feed = Service.Query( query );
            Assert.IsTrue( feed.Entries.Count > 0 );
        }

        [Test]
        public void TestQuerySubmissionByAuthor()
        {
			NameValueCollection dataMap = null;
			Uri formInstanceUri = TestFormType.CreateFormInstance(dataMap);
			TestFormType.SubmitFormInstance(formInstanceUri);

			string author = TEST1_USR.Split('@')[0];
            SubmissionQuery query = Service.CreateSubmissionQuery();
            // Sets the author through the query's Author property instead of a "$author" filter
            // string; the result must still be non-empty.
            query.Author = author;
            SubmissionFeed feed = Service.Query( query );
            Assert.IsTrue( feed.Entries.Count > 0 );
        }

        [Test]
        public void TestQuerySubmissionMaxResults()
        {
			NameValueCollection dataMap = null;
			Uri formInstanceUri = TestFormType.CreateFormInstance(dataMap);
			TestFormType.SubmitFormInstance(formInstanceUri);
			formInstanceUri = TestFormType.CreateFormInstance(dataMap);
			TestFormType.SubmitFormInstance(formInstanceUri);

			SubmissionQuery query = Service.CreateSubmissionQuery();

            SubmissionFeed feed = Service.Query( query );
            // With two submissions and no filter, the unbounded query returns both of them.
            Assert.IsTrue( feed.Entries.Count == 2 );

			SubmissionQuery query2 = Service.CreateSubmissionQuery();
            // A page size of 1 splits the same two submissions into two pages, and GetNext must
            // return the second page with one entry.
            query2.NumberToRetrieve = 1;

            SubmissionFeed feed2 = Service.Query(query2);
            Assert.IsTrue( feed2.Entries.Count == 1 );

            SubmissionFeed nextFeed = feed2.GetNext();
            Assert.IsTrue( nextFeed.Entries.Count == 1 );
        }

        [Test]
        public void TestQuerySubmissionResultPagination()
        {
			NameValueCollection dataMap = null;
			Uri formInstanceUri = TestFormType.CreateFormInstance(dataMap);
			TestFormType.SubmitFormInstance(formInstanceUri);
			formInstanceUri = TestFormType.CreateFormInstance(dataMap);
			TestFormType.SubmitFormInstance(formInstanceUri);
			formInstanceUri = TestFormType.CreateFormInstance(dataMap);
			TestFormType.SubmitFormInstance(formInstanceUri);

			SubmissionQuery query = Service.CreateSubmissionQuery();

            SubmissionFeed feed = Service.Query( query );
            Assert.IsTrue( feed.Entries.Count ==  3);

			SubmissionQuery query2 = Service.CreateSubmissionQuery();
            // Three submissions in pages of two give a page of 2 and then a page of 1.
            query2.NumberToRetrieve = 2;

            SubmissionFeed feed2 = Service.Query( query2 );

            int entryCount = 0;
            int feedCount = 0;

            SubmissionFeed nextFeed = feed2;
            // The loop stops on a null feed or an empty page, whichever comes first, so feedCount
            // counts only non-empty pages.
            while (nextFeed != null && nextFeed.Entries.Count > 0)
            {
                // Adds one per entry, which is the same as adding the page's Count.
                for (int i = 0; i < nextFeed.Entries.Count; i++)
                {
                    entryCount++;
                }
                feedCount++;
                nextFeed = nextFeed.GetNext();
            }

            // The expected values are two non-empty pages and three entries in total.
            Assert.AreEqual(2, feedCount);
            Assert.AreEqual(3, entryCount);
        }


        [Test]
        public void TestQuerySubmission_FormNameByFilter()
        {
			NameValueCollection dataMap = null;
			Uri formInstanceUri = TestFormType.CreateFormInstance(dataMap);
			TestFormType.SubmitFormInstance(formInstanceUri);

			SubmissionQuery query = Service.CreateSubmissionQuery();
            // Matches on the form's name, "Test Form"; at least one submission must come back.
            query.Filters.Add("$name eq 'Test Form'");
            SubmissionFeed feed = Service.Query( query );
            Assert.IsTrue( feed.Entries.Count > 0 );
        }

        [Test]
        public void TestQueryFormSubmission_KeyFieldByFilter()
        {
			NameValueCollection dataMap = new NameValueCollection();
			dataMap.Add("_data", "{TestTextBox:123}");

			Uri formInstanceUri = TestFormType.CreateFormInstance(dataMap);
			TestFormType.SubmitFormInstance(formInstanceUri);

			SubmissionQuery query = Service.CreateSubmissionQuery();
            // The same key1 filter as in TestCanGetSubmissionByKeyFieldValue, checked only for a
            // non-empty result.
            query.Filters.Add("$key1 eq '123'");
            SubmissionFeed feed = Service.Query( query );
            Assert.IsTrue( feed.Entries.Count > 0 );
        }

        [Test]
        public void TestQuerySubmissionOrderResults()
        {
            int numFormEntries = 5;
            Uri[] formInstanceUris = new Uri[numFormEntries];
            for (int i = 0; i < numFormEntries; i++)
            {
				NameValueCollection dataMap = null;
				Uri formInstanceUri = TestFormType.CreateFormInstance(dataMap);
				TestFormType.SubmitFormInstance(formInstanceUri);
                formInstanceUris[i] = formInstanceUri;
            }


			SubmissionQuery query = Service.CreateSubmissionQuery();
            query.Filters.Add("$name eq 'Test Form'");
            // Asks for ascending revision order. The test checks only that at least five entries
            // come back, not their order.
            query.OrderBy = "$revision asc";

            SubmissionFeed feed = Service.Query( query );
            // The result is stored before cancelling so that the instances are cancelled whether
            // or not the assert passes.
            bool testOrderResults = feed.Entries.Count >= numFormEntries;

            foreach (Uri uri in formInstanceUris)
            {
                TestFormType.CancelFormInstance(uri);
            }

            Assert.IsTrue(testOrderResults);
        }

        [Test]
        public void TestQuerySubmissionStartIndex()
        {
			NameValueCollection dataMap = null;
			Uri formInstanceUri = TestFormType.CreateFormInstance(dataMap);
			TestFormType.SubmitFormInstance(formInstanceUri);
			formInstanceUri = TestFormType.CreateFormInstance(dataMap);
			TestFormType.SubmitFormInstance(formInstanceUri);

			SubmissionQuery query = Service.CreateSubmissionQuery();

            SubmissionFeed feed = Service.Query(query);
            Assert.IsTrue( feed.Entries.Count ==  2);

			SubmissionQuery query2 = Service.CreateSubmissionQuery();
            // With two submissions, StartIndex = 2 returns one entry, so the index counts from 1
            // and skips only the first.
            query2.StartIndex = 2;

            SubmissionFeed feed2 = Service.Query(query2);
            Assert.IsTrue(feed2.Entries.Count == 1);

            // Past the end, GetNext still returns a feed, and that feed is empty.
            SubmissionFeed nextFeed = feed2.GetNext();
            Assert.IsTrue(nextFeed.Entries.Count == 0);
        }

        [Test]
        public void TestQuerySubmissionUpdatedMin()
        {
            // Timeline: testMin is five minutes before submission A. testMax falls about five
            // seconds after A and about five seconds before submission B. testFuture is five
            // minutes after B.
            DateTime testMin = DateTime.Now.AddMinutes(-5);

			NameValueCollection dataMap = null;
			Uri formInstanceUri = TestFormType.CreateFormInstance(dataMap);
			TestFormType.SubmitFormInstance(formInstanceUri);

			SubmissionQuery query = Service.CreateSubmissionQuery();

            SubmissionFeed feed = Service.Query( query );
            Assert.IsTrue( feed.Entries.Count == 1 );

            // The two sleeps put five seconds on each side of testMax, so A falls before it and B
            // after it.
            Thread.Sleep(5000);

            DateTime testMax = DateTime.Now;

            Thread.Sleep(5000);

			formInstanceUri = TestFormType.CreateFormInstance(dataMap);
			TestFormType.SubmitFormInstance(formInstanceUri);

            feed = Service.Query( query );
            Assert.IsTrue( feed.Entries.Count == 2 );

            DateTime testFuture = DateTime.Now.AddMinutes(5);

			SubmissionQuery query2 = Service.CreateSubmissionQuery();
            query2.StartDate = testMin;

            SubmissionFeed feed2 = Service.Query( query2 );
            // StartDate = testMin lets both submissions through.
            Assert.IsTrue( feed2.Entries.Count == 2 );

			SubmissionQuery query3 = Service.CreateSubmissionQuery();
            query3.StartDate = testMax;

            SubmissionFeed feed3 = Service.Query( query3 );
            // StartDate = testMax keeps only B, which was made after that moment.
            Assert.IsTrue( feed3.Entries.Count == 1 );

			SubmissionQuery query4 = Service.CreateSubmissionQuery();
            query4.StartDate = testFuture;

            SubmissionFeed feed4 = Service.Query( query4 );
            // A start five minutes ahead matches nothing.
            Assert.IsTrue( feed4.Entries.Count == 0 );
        }

        [Test]
        public void TestQuerySubmissionUpdatedMax()
        {
            DateTime testMin = DateTime.Now.AddMinutes(-5);

			NameValueCollection dataMap = null;
			Uri formInstanceUri = TestFormType.CreateFormInstance(dataMap);
			TestFormType.SubmitFormInstance(formInstanceUri);

			SubmissionQuery query = Service.CreateSubmissionQuery();

            SubmissionFeed feed = Service.Query( query );
            Assert.IsTrue( feed.Entries.Count == 1 );

            Thread.Sleep(5000);

            DateTime testMax = DateTime.Now;

            Thread.Sleep(5000);

			formInstanceUri = TestFormType.CreateFormInstance(dataMap);
			TestFormType.SubmitFormInstance(formInstanceUri);

            feed = Service.Query( query );
            Assert.IsTrue( feed.Entries.Count == 2 );

            DateTime testFuture = DateTime.Now.AddMinutes(5);

			SubmissionQuery query2 = Service.CreateSubmissionQuery();
            // EndDate = testMin falls before both submissions, so nothing is returned.
            query2.EndDate = testMin;

            SubmissionFeed feed2 = Service.Query( query2 );
            Assert.IsTrue( feed2.Entries.Count == 0 );

			SubmissionQuery query3 = Service.CreateSubmissionQuery();
            query3.EndDate = testMax;

            SubmissionFeed feed3 = Service.Query( query3 );
            // EndDate = testMax keeps only A, the submission made before that moment.
            Assert.IsTrue( feed3.Entries.Count == 1 );

			SubmissionQuery query4 = Service.CreateSubmissionQuery();
            query4.EndDate = testFuture;

            SubmissionFeed feed4 = Service.Query( query4 );
            // An end five minutes ahead covers both submissions.
            Assert.IsTrue( feed4.Entries.Count == 2 );
        }

        [Test]
        public void TestQuerySubmissionUpdatedMinMax()
        {
            DateTime testMin = DateTime.Now.AddMinutes(-5);

			NameValueCollection dataMap = null;
			Uri formInstanceUri = TestFormType.CreateFormInstance(dataMap);
			TestFormType.SubmitFormInstance(formInstanceUri);

			SubmissionQuery query = Service.CreateSubmissionQuery();

            SubmissionFeed feed = Service.Query( query );
            Assert.IsTrue( feed.Entries.Count == 1 );

            Thread.Sleep(5000);

            DateTime testMax = DateTime.Now;

            Thread.Sleep(5000);

			formInstanceUri = TestFormType.CreateFormInstance(dataMap);
			TestFormType.SubmitFormInstance(formInstanceUri);

            feed = Service.Query( query );
            Assert.IsTrue( feed.Entries.Count == 2 );

            DateTime testFuture = DateTime.Now.AddMinutes(5);

			SubmissionQuery query2 = Service.CreateSubmissionQuery();
            query2.StartDate = testMin;
            // Start and end both set to testMin give an empty window before A, so nothing matches.
            query2.EndDate = testMin;

            SubmissionFeed feed2 = Service.Query( query2 );
            Assert.IsTrue( feed2.Entries.Count == 0 );

			SubmissionQuery query3 = Service.CreateSubmissionQuery();
            query3.StartDate = testMin;
            query3.EndDate = testFuture;

            SubmissionFeed feed3 = Service.Query( query3 );
            // Counting from A's side, the windows are: [testMin, testFuture] gives 2, [testMin,
            // testMax] gives A only, [testMax, testFuture] gives B only, and [testFuture,
            // testFuture] gives 0.
            Assert.IsTrue( feed3.Entries.Count == 2 );

			SubmissionQuery query4 = Service.CreateSubmissionQuery();
            query4.StartDate = testMin;
            query4.EndDate = testMax;

            SubmissionFeed feed4 = Service.Query( query4 );
            Assert.IsTrue( feed4.Entries.Count == 1 );

			SubmissionQuery query5 = Service.CreateSubmissionQuery();
            query5.StartDate = testMax;
            query5.EndDate = testFuture;

            SubmissionFeed feed5 = Service.Query( query5 );
            Assert.IsTrue( feed5.Entries.Count == 1 );

			SubmissionQuery query6 = Service.CreateSubmissionQuery();
            query6.StartDate = testFuture;
            query6.EndDate = testFuture;

            SubmissionFeed feed6 = Service.Query( query6 );
            Assert.IsTrue( feed6.Entries.Count == 0 );
        }

        [Test]
        public void TestPrintSubmittedFormInstance()
        {
			FormTypeEntry formType = null;
			SubmissionEntry submission = null;

            try
            {
				// Uploads a separate form type for printing and removes it in finally, so the
				// shared TestFormType is left alone.
				formType = TestApplication.FormTypeFeed.UploadAndInsertFormType(Constants.FORMTYPE_ATOM_TEST_ZIP, true);

				using (Stream data = File.Open(Constants.FORMTYPE_ATOM_TEST_XML, FileMode.Open))
                {
					// Builds the form entry from the XML file's stream. The stream stays open
					// through the submit because both sit inside the using block.
					FormEntry entry = formType.CreateFormEntry(data);
					submission = entry.Submit();
					string fileName = CreateFileName();
					using (Stream stream = File.Create(fileName))
						submission.PrintFormInstance(stream);
				}
            }
            finally
            {
				// Deletes the submission before its form type, and each step runs only if its
				// object was created.
				if (submission != null)
                    submission.Delete();
					
				if (formType != null)
					formType.Delete();
            }
        }

        [Test, ExpectedException(typeof(NotSupportedException))]
        public void TestPrintSubmittedFlowInstanceNotSupported()
        {
			NameValueCollection dataMap = new NameValueCollection();
			dataMap.Add("_data", "{TestTextBox:123}");

			FormEntry entry = TestFlowType.CreateFormEntry(dataMap);

            // Replaces the entry with the one its Self property returns before submitting.
            entry = entry.Self;
            SubmissionEntry submission = entry.Submit("finish");

			string filename = CreateFileName();

			using (Stream stream = File.Create(filename))
				submission.PrintFormInstance(stream);
        }

        [Test]
        public void TestSubmissionDocsReturnedOnFormSubmit()
        {
            FormTypeEntry formType = null;

            try
            {
                formType = TestApplication.FormTypeFeed.UploadAndInsertFormType(Constants.TEST_FORM_ZIP, true);

				NameValueCollection dataMap = new NameValueCollection();
				// "_formActionDocs" set to "true" makes SubmitInstance return the form's documents
				// as multipart elements.
				dataMap.Add("_formActionDocs", "true");
				dataMap.Add("_data", "{FirstName:TestA,LastName:TestB}");

				FormEntry entry = formType.CreateFormEntry(dataMap);
                IList<MultipartContentElement> multipartContentResponseElements = entry.SubmitInstance();

                // For this form type the reply has exactly three parts.
                Assert.AreEqual(3, multipartContentResponseElements.Count);

                MultipartContentElement xmlInstanceElement = multipartContentResponseElements[0];
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.LoadXml(xmlInstanceElement.DataPayload);
                // The first part is the XML instance. The fields under its root element appear in
                // the order given in "_data", so FirstName is child 0 and LastName is child 1.
                XmlNode xmlInstanceFirstNameInstance = xmlDocument.DocumentElement.ChildNodes[0];
                Assert.AreEqual(xmlInstanceFirstNameInstance.InnerText, "TestA");
                XmlNode xmlInstanceLastNameInstance = xmlDocument.DocumentElement.ChildNodes[1];
                Assert.AreEqual(xmlInstanceLastNameInstance.InnerText, "TestB");

                // Reads every header and the payload of each part without asserting, so the test
                // fails only if one of these getters throws.
                foreach (MultipartContentElement multipartContentResponseElement in multipartContentResponseElements)
                {
                    string contentDispositionType = multipartContentResponseElement.ContentDispositionType;
                    string name = multipartContentResponseElement.Name;
                    string contentType = multipartContentResponseElement.ContentType;
                    string contentTransferEncoding = multipartContentResponseElement.ContentTransferEncoding;
                    string dataPayload = multipartContentResponseElement.DataPayload;
                }
            }
            finally
            {
                if (formType != null)
                    formType.Delete();
            }
        }

        [Test]
        public void TestSubmissionDocsReturnedOnFormSubmit_14116()
        {
            FormsService fs = null;
            ApplicationEntry application = null;
            try
            {
                // Builds its own service for BASE_URL, with null as the second constructor
                // argument, instead of using the fixture's Service.
                fs = new FormsService(BASE_URL, null);
                string username = TEST1_USR.Split('@')[0];
                IDictionary<string, string> parameters = new Dictionary<string, string>();
                // The "autoLogin" parameter is passed through LoginAs's dictionary argument.
                parameters.Add("autoLogin", "true");

				// Logs in as the name part of TEST1_USR while passing the full address as the
				// second argument.
				fs.LoginAs(username, TEST1_USR, "test1", false, null, null, null, null, parameters);

				Assert.IsNotNull(fs.UserInfo);
				UserEntry user = fs.GetUser(username);
				Assert.IsNotNull(user);
                application = user.ApplicationFeed.UploadAndInsertApplication(Constants.APPLICATION0_14116_APP);
                Assert.IsNotNull(application);

				ApplicationQuery q = fs.CreateApplicationQuery();
				ApplicationFeed af = fs.Query(q);
				ApplicationEntry entry = af.FindByTitle("Application 0");
				// Reaches the form through a fresh application query, finding the application and
				// then the form by exact title; FindByTitle's result is used without a null check.
				FormTypeEntry form = entry.FormTypeFeed.FindByTitle("Test Form");

                NameValueCollection dataMap = new NameValueCollection();
                dataMap.Add("_formActionDocs", "true");
                dataMap.Add("_data", "{FirstName:testFirstName,LastName:testLastName}");

				FormEntry fe = form.CreateFormEntry(dataMap);
                IList<MultipartContentElement> multipartContentResponseElements = fe.SubmitInstance();
                
                // This application's form returns four parts, one more than the form in the
                // previous test.
                Assert.AreEqual(4, multipartContentResponseElements.Count);

                foreach (MultipartContentElement multipartContentResponseElement in multipartContentResponseElements)
                {
                    string contentDispositionType = multipartContentResponseElement.ContentDispositionType;
                    string name = multipartContentResponseElement.Name;
                    string contentType = multipartContentResponseElement.ContentType;
                    string contentTransferEncoding = multipartContentResponseElement.ContentTransferEncoding;
                    string dataPayload = multipartContentResponseElement.DataPayload;
                }
            }
            finally
            {
                // Tears down the application first and then logs out, so that the teardown runs
                // under the logged-in session.
                if (application != null)
					TearDownApplication( application );

				if (fs != null)
				{
					fs.Logout();
				}
            }
        }

        [Test]
        public void TestRepeatedLoginSubmitLogout_5894()
        {
            FormsService fs = null;

            string username1 = TEST1_USR.Split('@')[0];
			string username2 = TEST2_USR.Split('@')[0];

            IDictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("autoLogin", "true");

            try
            {

                ApplicationEntry application = null;

                // One service object is reused for every login and logout in this test.
                fs = new FormsService(BASE_URL, APP_NAME);
                // Logs in as each test user through the admin account and uploads the same
                // application for each, so both users own an "Application 0".
                fs.LoginAs(username1, ADMIN_USR, "admin", false, null, null, null, null, parameters);

				Assert.IsNotNull(fs.UserInfo);
				UserEntry user = fs.GetUser(username1);
				Assert.IsNotNull(user);
                application = user.ApplicationFeed.UploadAndInsertApplication(Constants.APPLICATION0_14116_APP);
				Assert.IsNotNull(application);
				fs.Logout();

				fs.LoginAs(username2, ADMIN_USR, "admin", false, null, null, null, null, parameters);

				Assert.IsNotNull(fs.UserInfo);
				user = fs.GetUser(username2);
				Assert.IsNotNull(user);
				application = user.ApplicationFeed.UploadAndInsertApplication(Constants.APPLICATION0_14116_APP);
				Assert.IsNotNull(application);
				fs.Logout();

                // Runs 21 rounds that alternate by parity: even i, eleven times, uses the first
                // user, and odd i, ten times, uses the second.
                for (int i = 0; i < 21; i++)
                {
                    if (i % 2 == 0)
                    {
						fs.LoginAs(username1, ADMIN_USR, "admin", false, null, null, null, null, parameters);
                    }
                    else
                    {
						fs.LoginAs(username2, ADMIN_USR, "admin", false, null, null, null, null, parameters);
                    }

					ApplicationQuery q = fs.CreateApplicationQuery();
					ApplicationFeed af = fs.Query(q);

					ApplicationEntry entry = af.FindByTitle("Application 0");
					FormTypeEntry form = entry.FormTypeFeed.FindByTitle("Test Form");

                    NameValueCollection dataMap = new NameValueCollection();
                    dataMap.Add("_formActionDocs", "true");
					// The round number goes into both field values, so i = 3 sends
					// "{FirstName:testFirstName3,LastName:testLastName3}".
					dataMap.Add("_data", "{FirstName:testFirstName" + i + ",LastName:testLastName" + i + "}");

					FormEntry fe = form.CreateFormEntry(dataMap);
                    IList<MultipartContentElement> multipartContentResponseElements = fe.SubmitInstance();

                    Assert.AreEqual(4, multipartContentResponseElements.Count);

					foreach (MultipartContentElement multipartContentResponseElement in multipartContentResponseElements)
					{
						string contentDispositionType = multipartContentResponseElement.ContentDispositionType;
						string name = multipartContentResponseElement.Name;
						string contentType = multipartContentResponseElement.ContentType;
						string contentTransferEncoding = multipartContentResponseElement.ContentTransferEncoding;
						string dataPayload = multipartContentResponseElement.DataPayload;
					}

                    // Every round ends in logout, so the next LoginAs always starts from a
                    // logged-out service.
                    fs.Logout();
                }
            }
            
            finally
            {
                // Logs in as each user in turn and removes that user's "Application 0". This runs
                // whether or not the loop above finished.
                fs.LoginAs(username1, ADMIN_USR, "admin", false, null, null, null, null, parameters);
 				ApplicationQuery q1 = fs.CreateApplicationQuery();
				ApplicationFeed af1 = fs.Query(q1);
				ApplicationEntry e1 = af1.FindByTitle("Application 0");
				TearDownApplication(e1);
                fs.Logout();

				fs.LoginAs(username2, ADMIN_USR, "admin", false, null, null, null, null, parameters);
 				ApplicationQuery q2 = fs.CreateApplicationQuery();
				ApplicationFeed af2 = fs.Query(q2);
				ApplicationEntry e2 = af2.FindByTitle("Application 0");
				TearDownApplication(e2);
				fs.Logout();
            }
        }
    }
}
