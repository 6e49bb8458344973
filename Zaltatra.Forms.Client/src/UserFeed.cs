/*
 * Holds the client feed of user entries. The feed refuses generic inserts and exposes links for
 * entry posting, CSV download and CSV upload. GetUsersCsv queries the CSV link through the feed's
 * service and returns the response stream. UploadUsersCsv builds a multipart/form-data body in
 * memory, made of the CSV file part, then the notification e-mail field, then the closing
 * delimiter. It posts that body with a request from Util.CreateWebRequest and raises an exception
 * unless the server answers 200 OK.
 */
using System;
using System.Globalization;
using System.Net;
using System.IO;
using System.Text;

using Google.GData.Client;

namespace Zaltatra.Forms.Client
{
    /// <summary>
    /// A UserFeed represents zaltatra users.
    /// </summary>
    public class UserFeed : BaseFeed<UserFeed, UserEntry, UserQuery>
    {
        #region Constructor
        /// <summary>
        /// Constructs a user feed.
        /// </summary>
        public UserFeed(Uri uriBase, FormsService service)
            : base(uriBase, service)
        {
        } 
        #endregion

        #region Insert
        /// <summary>
        /// Every insert through this feed throws NotSupportedException, whatever the entry type.
        /// </summary>
        public override TEntry Insert<TEntry>(TEntry newEntry)
        {
            throw new NotSupportedException(String.Format("{0} inserts are not supported.", GetType().Name));
        } 
        #endregion

        #region EntryPostLink
        /// <summary>
        /// Gets the entry post link for the user feed.
        /// </summary>
        /// <returns>The entry post link for the user feed.</returns>
        public override AtomLink EntryPostLink
        {
            get
            {
                // The post link is found among the feed's own links by rel "post" with the Atom
                // XML type.
                return Links.FindService("post", FormsConstants.LINKTYPE_ATOM_XML);
            }
        } 
        #endregion

        public AtomLink FeedPostCsvLink
        {
            get
            {
                // This link's multipart type matches the form-data body that UploadUsersCsv
                // builds.
                return Links.FindService(FormsConstants.REL_USERS_CSV_POST, FormsConstants.LINKTYPE_MULTIPART);
            }
        }

        public AtomLink FeedCsvLink
        {
            get
            {
                return Links.FindService(FormsConstants.REL_USERS_CSV, FormsConstants.LINKTYPE_CSV);
            }
        }

        /// <summary>
        /// The response stream is returned unread, and closing it is left to the caller.
        /// </summary>
        public Stream GetUsersCsv()
        {
            //Get the link and strip out the apikey - it is the authKey and will be added if needed
            string linkUri = FeedCsvLink.AbsoluteUri;
            linkUri = Util.StripParameter(linkUri, FormsConstants.APIKeyParameter);

            Stream csv = Service.Query( new Uri(linkUri));
            return csv;
        }

        /// <summary>
        /// The whole body is assembled in a MemoryStream first, so its exact length is known before
        /// the request stream is opened.
        /// </summary>
        public void UploadUsersCsv(Stream usersCsvData, string notificationEmailAddress)
        {
            if (usersCsvData == null)
                throw new ArgumentNullException("usersCsvData");

            HttpWebRequest req = null;
            //Get the link and strip out the apikey - it is the authKey and will be added if needed
            string linkUri = FeedPostCsvLink.AbsoluteUri;
            // Only the stripped URI is requested; the unstripped linkUri appears in the failure
            // message.
            string csvLinkUri = Util.StripParameter(linkUri, FormsConstants.APIKeyParameter);

            req = Util.CreateWebRequest(FormsService, csvLinkUri, "POST");
                        
            MemoryStream ms = new MemoryStream();
            // The boundary is FormsConstants.Boundary plus the current tick count in lowercase hex
            // (for example, ticks 255 give the suffix "ff"), so it varies per call.
            string boundary = FormsConstants.Boundary + DateTime.Now.Ticks.ToString("x", CultureInfo.InvariantCulture);

            // Each part opens with CRLF, "--", the boundary and CRLF.
            byte[] beginBoundary = Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");
            
            req.ContentType = "multipart/form-data; boundary=" + boundary;

            const string paramTemplate =
               "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}";
            
            const string fileHeaderTemplate =
               "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n";

            // write boundary start
            ms.SetLength(ms.Length + beginBoundary.Length);
            ms.Write(beginBoundary, 0, beginBoundary.Length);

            // do the file header.
            string formitem = string.Format(fileHeaderTemplate, "usersFile", "usersFile", FormsConstants.LINKTYPE_CSV);
            byte[] formitembytes = Encoding.UTF8.GetBytes(formitem);

            ms.SetLength(ms.Length + formitembytes.Length);
            ms.Write(formitembytes, 0, formitembytes.Length);
            
            int read;
            byte[] buffer = new byte[4096];

            // write the filedata
            while ((read = usersCsvData.Read(buffer, 0, buffer.Length)) != 0)
            {
                ms.SetLength(ms.Length + read);
                ms.Write(buffer, 0, read);
            }

            // do notificationEmailAddress
            string notificationEmailAddressVal = notificationEmailAddress == null ? "" : notificationEmailAddress;

            // write boundary start
            ms.SetLength(ms.Length + beginBoundary.Length);
            ms.Write(beginBoundary, 0, beginBoundary.Length);

            // A null address is sent as an empty value, so the field is always present.
            formitem = String.Format(paramTemplate, FormsConstants.NotificationEmailAddress, notificationEmailAddressVal);
            formitembytes = Encoding.UTF8.GetBytes(formitem);

            ms.SetLength(ms.Length + formitembytes.Length);
            ms.Write(formitembytes, 0, formitembytes.Length);
            
            // write the trailer
            byte[] trailer = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");
            ms.SetLength(ms.Length + trailer.Length);
            ms.Write(trailer, 0, trailer.Length);
            
            // ContentLength is set before GetRequestStream, using the in-memory total.
            req.ContentLength = ms.Length;
            using (Stream s = req.GetRequestStream())
            {
                // GetBuffer can return an array longer than the data, so only ms.Length bytes are
                // written.
                s.Write(ms.GetBuffer(), 0, (int) ms.Length);
            }
            ms.Close();

            HttpWebResponse res = null;
            try
            {
                res = (HttpWebResponse)req.GetResponse();
                // Any status other than 200 OK becomes an exception.
                if (res.StatusCode != HttpStatusCode.OK)
                    throw new Exception("Could not upload users CSV data using: " + linkUri);            	
            }
            catch (Exception ex)
            {
                // Failures, including those thrown by GetResponse, go to trace output before being
                // rethrown.
                System.Diagnostics.Trace.WriteLine(ex);
                throw ex;
            }
            finally
            {
                if (res != null)
                {
                    // The response is closed on both the success path and the failure path.
                    res.Close();
                }
            }
        }
     }
}
