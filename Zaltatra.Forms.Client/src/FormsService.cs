/*
 * Client for a forms server's Atom API, built on the GData MediaService. A login packs the target
 * user, admin user, flags, roles and custom fields into a single-quoted object literal,
 * base64-encodes it with the instance's client id and the password as the authentication token,
 * then fetches user info and a CSRF key from the tenant's api root. The tenant is the part after
 * '@' in the stored user name, and it scopes BaseUri. BaseUri resolves relative URLs for deletes,
 * typed queries, entry gets, the raw httpGet/httpPost calls and links in parsed feeds, while
 * CreateFeed picks the typed feed class from the request path. Before a login the user name is
 * empty, so Tenant falls back to "d".
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using System.Web;
using System.Web.Script.Serialization;
using Google.GData.Client;
using System.Collections.Specialized;
using System.Collections.Generic;

namespace Zaltatra.Forms.Client
{
    public class FormsService : MediaService
    {
        /**
         * Google Form service name
         */
        public const String GFormsService = "forms";

        /// <summary>
        /// Kept so Logout can build a fresh request factory under the same application name.
        /// </summary>
        private string applicationName;
        /// <summary>
        /// Null until a login; after LoginAs it holds the tenant admin user, which UserName and
        /// Tenant read.
        /// </summary>
        private string username = null;

        private AutoLoginUserInfo userInfo;
        private String csrfSecretKey;
        /// <summary>
        /// Untenanted root, replaced by the constructor; Logout, GetLinkedFeed, GetLinkedEntry and
        /// GetAutoLoginUserInfo resolve against it, whereas BaseUri adds tn/{tenant}/ to it.
        /// </summary>
        private Uri baseUri = new Uri("http://localhost:8082/zaltatra/web/");

        /// <summary>
        /// A new GUID per instance, written in front of every authentication token that
        /// SetUserCredentials builds.
        /// </summary>
        private String clientId = Guid.NewGuid().ToString();
        
        public const string USER_AGENT = "Zaltatra/formsAPI (.Net) 6.3";

        public FormsService(String baseUri, String applicationName) : base(GFormsService, applicationName)
        {
            this.applicationName = applicationName;
            this.baseUri = new Uri(new Uri(baseUri), "/zaltatra/web/");
            // The custom factory is installed before UserAgent is set, because the setter works on
            // whatever factory RequestFactory holds.
            ZaltatraRequestFactory factory = new ZaltatraRequestFactory(this.applicationName);
            this.RequestFactory = factory;
            ((GDataRequestFactory)this.RequestFactory).UserAgent = FormsService.USER_AGENT;
        }

        public sealed override Uri BaseUri
        {
            // Tenant-scoped root that relative entry, feed and request URLs resolve against. For
            // example, user "jo@acme" gives ".../zaltatra/web/tn/acme/".
            get { return new Uri(baseUri, "tn/" + this.Tenant + "/"); }
        }

        /// <summary>
        /// Text after the first '@' of UserName, e.g. "a@b@c" gives "b"; with no '@', or nothing
        /// after it, the tenant is "d".
        /// </summary>
        public string Tenant
        {
            get
            {
                String tenant = null;
                if (UserName.Contains("@"))
                {
                    tenant = UserName.Split('@')[1];
                }
                return tenant != null && tenant.Length > 0 ? tenant : "d";
            }
        }

        public string UserName
        {
            // Never null: empty before any login, which makes Tenant yield "d".
            get { return username != null ? username : ""; }
        }

        /// <summary>
        /// Set by LoginAs from the server's response and cleared by Logout; null before a login.
        /// </summary>
        public AutoLoginUserInfo UserInfo
        {
            get { return userInfo; }
        }

        /// <summary>
        /// Read from a response header during login; null before login or if the header was absent.
        /// </summary>
        public string CsrfSecretKey
        {
            get { return csrfSecretKey; }
        }

        //Copied from Google.GData.Client.Service, added absolute Uri.
        public sealed override void Delete(Uri uriTarget)
        {
            // Relative targets resolve against the tenant-scoped BaseUri, e.g. "api/forms/7" under
            // ".../tn/acme/"; absolute targets pass unchanged.
            if (uriTarget.IsAbsoluteUri == false)
                uriTarget = new Uri(this.BaseUri, uriTarget);
            base.Delete(uriTarget);
        }

        //Copied from Google.GData.Client.Service, added absolute Uri.
        public sealed override void Delete(Uri uriTarget, string eTag)
        {
            // Same resolution as the single-argument overload, then the eTag goes to the base
            // delete.
            if (uriTarget.IsAbsoluteUri == false)
                uriTarget = new Uri(this.BaseUri, uriTarget);
            base.Delete(uriTarget, eTag);
        }

        /// <summary>
        /// Leaves the encoding to the response charset, falling back to UTF-8.
        /// </summary>
        public string httpGet(string url)
        {
            return httpGet(url, null);
        }

        public string httpGet(string url, Encoding encoding)
        {
            // Keep-alive, proxy and the cookie container come from the current request factory, so
            // cookies set during login travel with this raw request.
            GDataRequestFactory gf = RequestFactory as GDataGAuthRequestFactory;
            // The URL goes through Util.StripParameter with the name apikey, then resolves against
            // BaseUri; an absolute URL keeps its own host.
            url = Util.StripParameter(url, "apikey");
            url = new Uri(this.BaseUri, url).AbsoluteUri;
            HttpWebRequest httpWebRequest = (HttpWebRequest) WebRequest.Create(url);
            httpWebRequest.KeepAlive = gf.KeepAlive;
            httpWebRequest.AllowAutoRedirect = true;
            httpWebRequest.UserAgent = FormsService.USER_AGENT;
            if (gf.Proxy != null)
                httpWebRequest.Proxy = gf.Proxy;
            httpWebRequest.CookieContainer = gf.Cookies;
            using HttpWebResponse webResponse = (HttpWebResponse) httpWebRequest.GetResponse();
            // HttpWebRequest already throws on error statuses; this check also rejects other
            // non-200 results, such as 204.
            if (webResponse.StatusCode != HttpStatusCode.OK)
                throw new Exception("Failed to get url " + url);
            // Precedence is the caller's encoding, then the response charset if the platform knows
            // it, then UTF-8. An unknown charset name throws inside GetEncoding; that is traced
            // and UTF-8 is used.
            if (encoding == null)
            {
                try
                {
                    if (webResponse.CharacterSet != null && Encoding.GetEncoding(webResponse.CharacterSet) != null)
                        encoding = Encoding.GetEncoding(webResponse.CharacterSet);
                }
                catch (Exception e)
                {
                    Tracing.TraceMsg("Could not get encoding for " + webResponse.CharacterSet + ": " + e.Message);
                }
                if (encoding == null)
                    encoding = Encoding.UTF8;
            }
            byte[] buffer = new byte[8192];
            // One decoder for the whole body keeps a character split between two reads whole.
            Decoder decoder = encoding.GetDecoder();
            // Sized for one full buffer in the worst case, e.g. 8193 chars for 8192 UTF-8 bytes,
            // so GetChars never runs past it.
            char[] chars = new char[encoding.GetMaxCharCount(buffer.Length)];
            StringBuilder stringBuilder = new StringBuilder();
            Stream responseStream = webResponse.GetResponseStream();
            int count = 0;
            do
            {
                // Read returns 0 only at end of stream, which ends the loop; partial reads are
                // decoded as they arrive.
                count = responseStream.Read(buffer, 0, buffer.Length);
                if (count != 0)
                    stringBuilder.Append(chars, 0, decoder.GetChars(buffer, 0, count, chars, 0));
            } while (count > 0);
            responseStream.Close();
            webResponse.Close();
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Sends only form fields: the null becomes a null sources array, so no file parts are
        /// written.
        /// </summary>
        public string httpPost(string url, NameValueCollection nvc)
        {
            return httpPost(url, nvc, null);
        }

        /// <summary>
        /// Posts the nvc fields, then each source as a file part, in one multipart/form-data body
        /// and returns the Location header. Each source's Data stream is read to its end and
        /// disposed here.
        /// </summary>
        public string httpPost(string url, NameValueCollection nvc, params MediaSource[] sources)
        {
            GDataRequestFactory gf = RequestFactory as GDataGAuthRequestFactory;
            url = Util.StripParameter(url, "apikey");
            url = new Uri(this.BaseUri, url).AbsoluteUri;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.KeepAlive = gf.KeepAlive;
            // Redirects are not followed, so the Location header of a 3xx reply reaches the caller
            // as the result.
            request.AllowAutoRedirect = false;
            request.UserAgent = FormsService.USER_AGENT;
            if (gf.Proxy != null)
                request.Proxy = gf.Proxy;

            request.CookieContainer = gf.Cookies;


            // The boundary is dashes plus the current tick count in hex. Each part is preceded by
            // CRLF, "--", boundary, CRLF, so the body opens with a CRLF, which multipart allows
            // before the first delimiter.
            string boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
            byte[] boundarybytes = System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");
            
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            request.Method = "POST";
            request.KeepAlive = true;
            request.Credentials = System.Net.CredentialCache.DefaultCredentials;
            
            // The whole body is buffered in memory first so ContentLength can be set before the
            // request stream opens.
            MemoryStream ms = new MemoryStream();

            //Write form name/value pairs
            if (nvc != null)
            {
                string formdataTemplate = "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}";
                foreach (string key in nvc.Keys)
                {
                    ms.SetLength(ms.Length + boundarybytes.Length);
                    ms.Write(boundarybytes, 0, boundarybytes.Length);
                    // Each field becomes a part with a Content-Disposition header, a blank line
                    // and the value, all UTF-8; e.g. key "title" with value "A" gives name="title"
                    // followed by A.
                    string formitem = string.Format(formdataTemplate, key, nvc[key]);
                    byte[] formitembytes = System.Text.Encoding.UTF8.GetBytes(formitem);
                    ms.SetLength(ms.Length + formitembytes.Length);
                    ms.Write(formitembytes, 0, formitembytes.Length);
                }
            }

            // Write media sources
            if (sources != null)
            {
                string headerTemplate = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n";
                foreach (MediaSource source in sources)
                {
                    ms.SetLength(ms.Length + boundarybytes.Length);
                    ms.Write(boundarybytes, 0, boundarybytes.Length);
                    // The source's Name serves as both the field name and the filename.
                    string header = string.Format(headerTemplate, source.Name, source.Name, source.ContentType);
                    byte[] headerbytes = System.Text.Encoding.UTF8.GetBytes(header);
                    ms.SetLength(ms.Length + headerbytes.Length);
                    ms.Write(headerbytes, 0, headerbytes.Length);

                    byte[] buffer = new byte[4096];
                    int bytesRead = 0;
                    Stream data = source.Data;
                    while ((bytesRead = data.Read(buffer, 0, buffer.Length)) != 0)
                    {
                        ms.SetLength(ms.Length + bytesRead);
                        ms.Write(buffer, 0, bytesRead);
                    }
                    // The caller's stream is disposed after copying, so it can't be reused.
                    data.Dispose();
                }
            }


            // The closing delimiter ends in "--" and marks the end of all parts.
            byte[] trailer = System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");
            ms.SetLength(ms.Length + trailer.Length);
            ms.Write(trailer, 0, trailer.Length);
            request.ContentLength = ms.Length;

            using (Stream requestStream = request.GetRequestStream())
            {
                // GetBuffer can hold more bytes than were written, so only ms.Length bytes are
                // sent.
                requestStream.Write(ms.GetBuffer(), 0, (int)ms.Length);
            }
            ms.Close();

            WebResponse webResponse = null;
            try
            {
                // The result is the Location header, or null when the response has none. A
                // failure in getting the response is thrown to the caller.
                webResponse = request.GetResponse();
                string resp = webResponse.Headers["Location"];
                return resp;
            }
            catch
            {
                if (webResponse != null)
                {
                    webResponse.Close();
                    webResponse = null;
                }
                throw;
            }
            finally
            {
                if (webResponse != null)
                {
                    webResponse.Close();
                    webResponse = null;
                }
                request = null;
            }

        }


        /// <summary>
        /// Logs in as the admin user itself, with the same name as both login-as and admin user.
        /// </summary>
        public void Login(String user, String pwd)
        {
            LoginAs(user, user, pwd);
        }

        /// <summary>
        /// Delegates with no virtual flag, roles, names, email or custom parameters.
        /// </summary>
        public AutoLoginUserInfo LoginAs(String loginAsUser, String tenantAdminUser, String tenantAdminPwd)
        {
            if(loginAsUser == null)
            {
                throw new GDataRequestException("The user to login as is invalid");
            }
            return LoginAs(loginAsUser, tenantAdminUser, tenantAdminPwd, false, null, null, null, null, null);
        }

        /// <summary>
        /// Builds the credential object literal, authenticates with it and loads the user info for
        /// the admin user's tenant.
        /// </summary>
        public AutoLoginUserInfo LoginAs(String loginAsUser,
                               String tenantAdminUser, String tenantAdminPwd,
                               bool isVirtual, String[] roles, string firstname, string lastname, string email,
                               IDictionary<string, string> customParams)
        {
            if(loginAsUser == null)
            {
                throw new GDataRequestException("The user to login as is invalid");
            }
            
            // Only the part before the first '@' is sent as loginAsUsername, e.g. "jo@acme"
            // becomes "jo".
            if (loginAsUser.Contains("@"))
                loginAsUser = loginAsUser.Split('@')[0];

            // With no optional fields the result, once wrapped in braces below, is
            // {loginAsUsername:'jo',adminUsername:'admin@acme',virtual:false}.
            String extra = "loginAsUsername:" + QuoteValue(loginAsUser) + ",adminUsername:" + QuoteValue(tenantAdminUser) + ",virtual:" + (isVirtual ? "true" : "false");
            if (firstname != null)
                extra += ",firstname:" + QuoteValue(firstname);
            if (lastname != null)
                extra += ",lastname:" + QuoteValue(lastname);
            if (email != null)
                extra += ",email:" + QuoteValue(email);
            // Roles become a list, e.g. ["a","b"] appends ,roles:['a','b']; a null or empty array
            // adds nothing.
            if (roles != null && roles.Length > 0)
            {
                String rolexp = null;
                foreach (String role in roles)
                {
                    if (rolexp == null)
                        rolexp = ",roles:[";
                    else
                        rolexp += ",";
                    rolexp += QuoteValue(role);
                }
                extra += rolexp + "]";
            }
            if (customParams != null)
            {
                // Each custom entry is added with a quoted key, e.g. dept=x appends ,'dept':'x'.
                foreach (string key in customParams.Keys)
                {
                    extra += ("," + QuoteValue(key) + ":" + QuoteValue(customParams[key]));
                }
            }

            extra = "{" + extra + "}";
            // SetUserCredentials stores the literal in username; it is replaced by the admin user
            // next so that Tenant gives the admin's tenant for the user info request.
            SetUserCredentials(extra, tenantAdminPwd);
            username = tenantAdminUser;
            userInfo = GetAutoLoginUserInfo(Tenant);
            return userInfo;
        }

        private static string QuoteValue(string value)
        {
            StringBuilder sb = new StringBuilder("'");
            if (value != null)
            {
                foreach (char c in value)
                {
                    if (c == '\\' || c == '\'' || c == '"' || c < ' ' || c == '\u2028' || c == '\u2029')
                        sb.AppendFormat("\\u{0:x4}", (int)c);
                    else
                        sb.Append(c);
                }
            }
            sb.Append('\'');
            return sb.ToString();
        }

        private void SetUserCredentials(String user, String pwd)
        {
            username = user;
            // The token text is clientId:user:pwd, UTF-8 encoded and then base64; the clientId
            // prefix is present because the field initializer sets it and nothing here clears it.
            string concat = (clientId != null ? clientId + ":" : "") + user + ":" + pwd;
            Byte[] encbuff = Encoding.UTF8.GetBytes(concat);
            string encoded = Convert.ToBase64String(encbuff);
            base.SetAuthenticationToken(encoded);
        }
        

        public void Logout()
        {
            userInfo = null;
            // Posts to the untenanted root, so logout does not depend on the current tenant.
            ZaltatraRequest request = RequestFactory.CreateRequest(GDataRequestType.Insert, new Uri(this.baseUri, "logout")) as ZaltatraRequest;
            try
            {
                request.WebRequest.ContentType = "application/json";
                request.Execute();

                // A non-200 reply is raised with the response attached, after the finally block
                // has run.
                if (request.WebResponse.StatusCode != HttpStatusCode.OK)
                {
                    throw new GDataRequestException("Authentication failed: " + request.WebResponse.StatusCode, request.WebResponse);
                }
            }
            finally
            {
                // A new factory is installed even when the logout call throws. This drops the
                // stored token and cookies either way, and the response is closed.
                if (request.WebResponse != null)
                    request.WebResponse.Close();
                RequestFactory = new ZaltatraRequestFactory(this.applicationName);
            }
        }

        /// <summary>
        /// Returns null for a null link. The href resolves against the untenanted root, not
        /// BaseUri, and the result is null when the query returns something other than an F.
        /// </summary>
        public F GetLinkedFeed<F, E, Q>(AtomLink link)
            where F : BaseFeed<F, E, Q>
            where E : BaseEntry<E>, new()
            where Q : BaseQuery, new()
        {
            if (link == null)
                return null;
            Q query = Activator.CreateInstance<Q>();
            string href = new Uri(this.baseUri, link.HRef.ToString()).ToString();
            query.BaseAddress = href;
            return base.Query(query) as F;
        }

        /// <summary>
        /// Content with a Src is fetched from its absolute URI, otherwise its inline text is used;
        /// null when content is null or neither is set.
        /// </summary>
        public Stream QueryContent(AtomContent content)
        {
            if (content == null)
            {
                return null;
            }
            else if (content.Src != null)
            {
                return base.Query(new Uri(content.AbsoluteUri));
            }
            else if (content.Content != null)
            {
                // Inline content is returned as UTF-8 bytes.
                return new MemoryStream(Encoding.UTF8.GetBytes(content.Content));
            }
            else
            {
                return null;
            }
        }

        #region User
        /// <summary>
        /// Each typed Query in these regions casts the base result to its feed type, giving null if
        /// CreateFeed built a different type.
        /// </summary>
        public UserFeed Query(UserQuery feedQuery)
        {
            return (base.Query(feedQuery) as UserFeed);
        }
        public UserQuery CreateUserQuery()
        {
            return CreateUserQuery(null);
        }
        /// <summary>
        /// The Create*Query overloads base the query on the tenant-scoped BaseUri; the
        /// parameterless ones pass a null uri.
        /// </summary>
        public UserQuery CreateUserQuery(String uri)
        {
            return new UserQuery(this.BaseUri.ToString(), uri);
        }
        #endregion
        #region Application
        public ApplicationFeed Query(ApplicationQuery feedQuery)
        {
            return (base.Query(feedQuery) as ApplicationFeed);
        }
        public ApplicationQuery CreateApplicationQuery()
        {
            return CreateApplicationQuery(null);
        }
        public ApplicationQuery CreateApplicationQuery(String uri)
        {
            return new ApplicationQuery(this.BaseUri.ToString(), uri);
        }
        #endregion
        #region Task
        public TaskFeed Query(TaskQuery feedQuery)
        {
            return (base.Query(feedQuery) as TaskFeed);
        }
        public TaskQuery CreateTaskQuery()
        {
            return CreateTaskQuery(null);
        }
        public TaskQuery CreateTaskQuery(String uri)
        {
            return new TaskQuery(this.BaseUri.ToString(), uri);
        }
        #endregion
        #region Schema
        public SchemaFeed Query(SchemaQuery feedQuery)
        {
            return (base.Query(feedQuery) as SchemaFeed);
        }
        public SchemaQuery CreateSchemaQuery()
        {
            return CreateSchemaQuery(null);
        }
        public SchemaQuery CreateSchemaQuery(String uri)
        {
            return new SchemaQuery(this.BaseUri.ToString(), uri);
        }
        /// <summary>
        /// Style queries have no typed Query overload here but are built on the same tenant root.
        /// </summary>
        public StyleQuery CreateStyleQuery()
        {
            return CreateStyleQuery(null);
        }
        public StyleQuery CreateStyleQuery(String uri)
        {
            return new StyleQuery(this.BaseUri.ToString(), uri);
        }
        #endregion
        #region FormType


        public FormTypeFeed Query(FormTypeQuery feedQuery)
        {
            return (base.Query(feedQuery) as FormTypeFeed);
        }

        public FormTypeQuery CreateFormTypeQuery()
        {
            return CreateFormTypeQuery(null);
        }
        public FormTypeQuery CreateFormTypeQuery(String uri)
        {
            return new FormTypeQuery(this.BaseUri.ToString(), uri);
        }
        #endregion


        #region Form
        public FormFeed Query(FormQuery feedQuery)
        {
            return (base.Query(feedQuery) as FormFeed);
        }

        public FormQuery CreateFormQuery()
        {
            return CreateFormQuery(null);
        }
        public FormQuery CreateFormQuery(String uri)
        {
            return new FormQuery(this.BaseUri.ToString(), uri);
        }
        #endregion

        #region Control
        public ControlFeed Query(ControlQuery feedQuery)
        {
            return (base.Query(feedQuery) as ControlFeed);
        }
        public ControlQuery CreateControlQuery()
        {
            return CreateControlQuery(null);
        }
        public ControlQuery CreateControlQuery(String uri)
        {
            return new ControlQuery(this.BaseUri.ToString(), uri);
        }
        #endregion
        #region Submission
        public SubmissionFeed Query(SubmissionQuery feedQuery)
        {
            return (base.Query(feedQuery) as SubmissionFeed);
        }
        public SubmissionQuery CreateSubmissionQuery()
        {
            return CreateSubmissionQuery(null);
        }
        public SubmissionQuery CreateSubmissionQuery(String uri)
        {
            return new SubmissionQuery(this.BaseUri.ToString(), uri);
        }
        #endregion
        #region ControlType        
        public ControlTypeFeed Query(ControlTypeQuery feedQuery)
        {
            return (base.Query(feedQuery) as ControlTypeFeed);
        }

        public ControlTypeQuery CreateControlTypeQuery()
        {
            return CreateControlTypeQuery(null);
        }
        public ControlTypeQuery CreateControlTypeQuery(String uri)
        {
            return new ControlTypeQuery(this.BaseUri.ToString(), uri);
        }
        #endregion
        #region Document Type

        public DocumentTypeFeed Query(DocumentTypeQuery feedQuery)
        {
            return (base.Query(feedQuery) as DocumentTypeFeed);
        }
        public DocumentTypeQuery CreateDocumentTypeQuery()
        {
            return CreateDocumentTypeQuery(null);
        }
        public DocumentTypeQuery CreateDocumentTypeQuery(String uri)
        {
            return new DocumentTypeQuery(this.BaseUri.ToString(), uri);
        }
        #endregion

        /// <summary>
        /// Unlike the Get* methods below, the href resolves against the untenanted root; absolute
        /// hrefs pass unchanged, and a null link gives null.
        /// </summary>
        public E GetLinkedEntry<E>(AtomLink link) where E : BaseEntry<E>
        {
            if (link == null)
                return default(E);
            string url = new Uri(baseUri, link.HRef.ToString()).ToString();
            return base.Get(url) as E;
        }

        // Entries
        #region User
        /**
         * Get the User given the id.
         */
        public UserEntry GetUser(String id)
        {
            // The relative URI from GetEntryUri resolves against the tenant root, and the cast
            // yields null for another entry type; every Get* method below follows this pattern.
            return base.Get(new Uri(this.BaseUri, UserEntry.GetEntryUri(id)).ToString()) as UserEntry;
        }
        #endregion
        #region Application
        /**
         * Get the Application entry given the id.
         */
        public ApplicationEntry GetApplication(String id)
        {
            return base.Get(new Uri(this.BaseUri, ApplicationEntry.GetEntryUri(id)).ToString()) as ApplicationEntry;
        }
        #endregion
        #region Schema
        /**
         * Get the Schema given the id.
         */
        public SchemaEntry GetSchema(String id)
        {
            return base.Get(new Uri(this.BaseUri, SchemaEntry.GetEntryUri(id)).ToString()) as SchemaEntry;
        }
        #endregion
        #region FormType
        /**
         * Get the Form Type given the id.
         */
        public FormTypeEntry GetFormType(String id)
        {
            return base.Get(new Uri(this.BaseUri, FormTypeEntry.GetEntryUri(id)).ToString()) as FormTypeEntry;
        }
        #endregion
        #region ControlType
        /**
         * Get the ControlType given the id.
         */
        public ControlTypeEntry GetControlType(String id)
        {
            return base.Get(new Uri(this.BaseUri, ControlTypeEntry.GetEntryUri(id)).ToString()) as ControlTypeEntry;
        }
        #endregion
        #region Form
        /**
         * Get the Form given the id.
         */
        public FormEntry GetForm(String id)
        {
            return base.Get(new Uri(this.BaseUri, FormEntry.GetEntryUri(id)).ToString()) as FormEntry;
        }
        #endregion
        #region Control
        /**
         * Get the Control given the id.
         */
        public ControlEntry GetControl(String id)
        {
            return base.Get(new Uri(this.BaseUri, ControlEntry.GetEntryUri(id)).ToString()) as ControlEntry;
        }
        #endregion
        #region Document Type
        /**
         * Get the Document Type given the id.
         */
        public DocumentTypeEntry GetDocumentType(String id)
        {
            return base.Get(new Uri(this.BaseUri, DocumentTypeEntry.GetEntryUri(id)).ToString()) as DocumentTypeEntry;
        }
        #endregion
        #region Submission
        /**
         * Get the Submission given the id.
         */
        public SubmissionEntry GetSubmission(String id)
        {
            return base.Get(new Uri(this.BaseUri, SubmissionEntry.GetEntryUri(id)).ToString()) as SubmissionEntry;
        }
        #endregion
        #region Task
        /**
         * Get the Task given the id.
         */
        public TaskEntry GetTask(String id)
        {
            return base.Get(new Uri(this.BaseUri, TaskEntry.GetEntryUri(id)).ToString()) as TaskEntry;
        }
        #endregion
        #region Style
        /**
         * Get the Style given the id.
         */
        public StyleEntry GetStyle(String id)
        {
            return base.Get(new Uri(this.BaseUri, StyleEntry.GetEntryUri(id)).ToString()) as StyleEntry;
        }
        #endregion
        /**
         * Parse the response, and convert the feed URLs from being relative to
         * being absolute.
         */
        protected sealed override AtomFeed CreateAndParseFeed(Stream inputStream, Uri uriToUse)
        {
            // Links are rewritten after parsing, so callers and GetLinkedFeed/GetLinkedEntry see
            // absolute hrefs.
            AtomFeed feed = base.CreateAndParseFeed(inputStream, uriToUse);
            if (feed != null)
            {
                foreach (AtomLink link in feed.Links)
                {
                    MakeAbsoluteHref(link);
                }
                foreach (AtomEntry entry in feed.Entries)
                {
                    foreach (AtomLink link in entry.Links)
                    {
                        MakeAbsoluteHref(link);
                    }
                }
            }
            return feed;
        }

        /**
         * Convert any non-fully formed URL in a link to be absolute. Currently,
         * this is the base URL + the relative URL. This is only applied to links
         * that are not fully formed.
         */
        private void MakeAbsoluteHref(AtomLink link)
        {
            if (link != null && link.HRef != null)
            {
                string rUri = link.HRef.ToString();
                if (!String.IsNullOrEmpty(rUri))
                {
                    Uri uri = new Uri(rUri, UriKind.RelativeOrAbsolute);
                    String href = uri.ToString();
                    // The lowercase "http" prefix test also matches https. Anything else, e.g.
                    // "api/forms/3", becomes ".../tn/acme/api/forms/3", while an href with a
                    // leading "/" resolves to the host root instead.
                    if (!href.ToLower().StartsWith("http"))
                    {
                        //Modified for Zaltatra server's Atom API.
                        uri = new Uri(this.BaseUri, rUri);
                        link.HRef = uri.ToString();
                    }
                }
            }
        }
        
        /**
         * Factory method to create a typed API feed from a URL.
         */
        protected override AtomFeed CreateFeed(Uri uriToUse)
        {
            if (uriToUse == null)
            {
                throw new ArgumentNullException("uriToUse");
            }
            // This code is somewhat hackish.
            String path = uriToUse.AbsolutePath;
            
            if (path.IndexOf("/api/users") != -1 || path.IndexOf("/api/user") != -1)
            {
                return new UserFeed(uriToUse, this);
            }
            if (path.IndexOf("/api/apps") != -1 || path.IndexOf("/api/app") != -1)
            {
                return new ApplicationFeed(uriToUse, this);
            }
            if (path.IndexOf("/api/formtypes") != -1 || path.IndexOf("/api/formtype") != -1)
            {
                return new FormTypeFeed(uriToUse, this);
            }
            if (path.IndexOf("/api/controltypes") != -1 || path.IndexOf("/api/controltype") != -1)
            {
                return new ControlTypeFeed(uriToUse, this);
            }
            if (path.IndexOf("/api/forms") != -1 || path.IndexOf("/api/form") != -1)
            {
                return new FormFeed(uriToUse, this);
            }
            if (path.IndexOf("/api/controls") != -1 || path.IndexOf("/api/control") != -1)
            {
                return new ControlFeed(uriToUse, this);
            }
            if (path.IndexOf("/api/schemas") != -1 || path.IndexOf("/api/schema") != -1)
            {
                return new SchemaFeed(uriToUse, this);
            }
            if (path.IndexOf("/api/doctypes") != -1 || path.IndexOf("/api/doctype") != -1)
            {
                return new DocumentTypeFeed(uriToUse, this);
            }
            if (path.IndexOf("/api/submissions") != -1 || path.IndexOf("/api/submission") != -1)
            {
                return new SubmissionFeed(uriToUse, this);
            }
            if (path.IndexOf("/api/tasks") != -1 || path.IndexOf("/api/task") != -1)
            {
                return new TaskFeed(uriToUse, this);
            }
            if (path.IndexOf("/api/styles") != -1 || path.IndexOf("/api/style") != -1)
            {
                return new StyleFeed(uriToUse, this);
            }
            // A path matching none of the names cannot be given a typed feed, so feed creation
            // fails.
            throw new ArgumentException("Cannot create feed, uri is unexpected: " + uriToUse);
		}

        protected AutoLoginUserInfo GetAutoLoginUserInfo(String tenantId)
        {
            // Queries the tenant's api root under the untenanted root with the current
            // credentials; a failing Execute propagates, and the response is closed either way.
            ZaltatraRequest request = RequestFactory.CreateRequest(GDataRequestType.Query, new Uri(baseUri, "tn/" + tenantId + "/api")) as ZaltatraRequest;
            try
            {
                request.Execute();
                AutoLoginUserInfo userInfo = new AutoLoginUserInfo(request.WebResponse);
                // The CSRF key is stored as a side effect, so CsrfSecretKey is only set once a
                // login has reached this point.
                this.csrfSecretKey = request.WebResponse.Headers["zaltatra.csrf.secret.key"];
                return userInfo;
            }
            finally
            {
                if (request.WebResponse != null)
                    request.WebResponse.Close();
            }
        }
    }
}
