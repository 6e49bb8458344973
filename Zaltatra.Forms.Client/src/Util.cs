using System;
using System.Net;
using System.IO;
using System.Text;
using System.Xml;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;
using Google.GData.Client;
using Google.GData.Extensions;
// namespace used for generating custom code
using Zaltatra.Forms.Client;
using System.Web.Script.Serialization;

namespace Zaltatra.Forms.Client
{
    public static class Util
    {
        /// <summary>
        /// Returns the XML string representation of AtomBase entry or feed
        /// </summary>
        /// <param name="atomBase"></param>
        /// <returns></returns>
        public static string ToXml(this AtomBase atomBase)
        {
            MemoryStream stream = new MemoryStream();
            atomBase.SaveToXml(stream);
            stream.Position = 0;
            StreamReader sr = new StreamReader(stream);
            return sr.ReadToEnd();
        }

        /// <summary>
        /// Creates a web form instance
        /// </summary>
        /// <param name="service">FormsService</param>
        /// <param name="atomLink">The AtomUri value for the Web Form</param>
        /// <param name="linkParams">Optional parameters to set</param>
        /// <param name="docStream">Optional doc stream</param>
        /// <param name="paramName"></param>
        /// <param name="contentType"></param>
        /// <param name="embed">Whether is form in embed mode or not</param>
        /// <param name="sources">Optional sources</param>
        /// <returns>Form instance uri</returns>
        public static Uri CreateFormInstance(FormsService service, AtomLink atomLink, NameValueCollection linkParams = null, Stream docStream = null, string paramName = null, string contentType = null, bool embed = false, params MediaSource[] sources)
        {
            if (service == null)
            {
                throw new ArgumentNullException("service");
            }

            if (atomLink == null)
            {
                throw new ArgumentNullException("atomLink");
            }
            if (embed)
            {
                if (linkParams == null)
                {
                    linkParams = new NameValueCollection();
                }
                linkParams.Add("_accept", "text/javascript");
            }
            string url = atomLink.AbsoluteUri;
            // The apikey query parameter is removed from the link before any other parameters are
            // merged, so it is never sent in the request URL.
            atomLink.HRef = StripParameter(url, "apikey");
            if (linkParams != null && linkParams.Count > 0)
            {
                // SetParameters returns a new AtomLink that holds only a merged query; the link
                // passed in is left with just the apikey removed.
                atomLink = SetParameters(atomLink, linkParams);
            }
            HttpWebRequest webRequest = CreateWebRequest(service, atomLink.AbsoluteUri, "POST");

            if (embed)
            {
                webRequest.Accept = "text/javascript";
            }

            MemoryStream postData = new MemoryStream();
            // The boundary is built from the current tick count in hex, so each request gets its
            // own boundary. Body parts must not contain this exact string.
            string boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
            byte[] seperator = Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");

            webRequest.ContentType = "multipart/form-data; boundary=" + boundary;

            string formatStr = "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}";
            string formatStr2 = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n";

            string formString;
            byte[] formBuffer;
            byte[] header;

            if (linkParams != null)
            {
                // NormalizeParameters runs after SetParameters has already copied these values
                // into the URL, so any _method or _browserdocs it adds appear only in the body.
                linkParams = NormalizeParameters(linkParams);
                // NameValueCollection returns the values of a repeated key joined by commas, so a
                // duplicated key is sent as one part with a comma-separated value.
                foreach (string key in linkParams.Keys)
                {
                    // Each part begins with CRLF, then "--boundary", then CRLF. The terminator
                    // written at the end adds a trailing "--" to the same boundary.
                    postData.SetLength(postData.Length + seperator.Length);
                    postData.Write(seperator, 0, seperator.Length);

                    formString = string.Format(formatStr, key, linkParams[key]);
                    formBuffer = Encoding.UTF8.GetBytes(formString);
                    postData.SetLength(postData.Length + formBuffer.Length);
                    postData.Write(formBuffer, 0, formBuffer.Length);
                }
            }

            if (docStream != null)
            {
                // Without an explicit type, the document part is labelled "text/xml" and sent
                // under the field name "form".
                if (contentType == null)
                {
                    contentType = "text/xml";
                }
                if (paramName == null)
                {
                    paramName = "form";
                }
                // Add stream to body
                postData.SetLength(postData.Length + seperator.Length);
                postData.Write(seperator, 0, seperator.Length);

                // The parameter name is used as both the field name and the filename of the
                // document part.
                string htmlHeader = string.Format(formatStr2, paramName, paramName, contentType);
                header = Encoding.UTF8.GetBytes(htmlHeader);
                postData.SetLength(postData.Length + header.Length);
                postData.Write(header, 0, header.Length);

                byte[] tmpData = new byte[4096];
                int tmpLength = 0;
                // The document stream is read from its current position to the end. It is not
                // disposed here, so the caller still owns it.
                while ((tmpLength = docStream.Read(tmpData, 0, tmpData.Length)) != 0)
                {
                    postData.SetLength(postData.Length + tmpLength);
                    postData.Write(tmpData, 0, tmpLength);
                }
            }

            // Add media to body
            if (sources != null && sources.Length > 0)
            {
                foreach (MediaSource source in sources)
                {
                    if (source == null)
                    {
                        continue;
                    }

                    postData.SetLength(postData.Length + seperator.Length);
                    postData.Write(seperator, 0, seperator.Length);

                    string imageHeader = string.Format(formatStr2, source.Name, source.Name, source.ContentType);
                    byte[] imageHeaderBuffer = Encoding.UTF8.GetBytes(imageHeader);
                    postData.SetLength(postData.Length + imageHeaderBuffer.Length);
                    postData.Write(imageHeaderBuffer, 0, imageHeaderBuffer.Length);

                    byte[] tmpData = new byte[4096];
                    int tmpLength = 0;
                    Stream dataStream = source.Data;
                    // Unlike docStream, each media source stream is disposed once it has been
                    // copied, and a null entry is skipped without writing a part.
                    while ((tmpLength = dataStream.Read(tmpData, 0, tmpData.Length)) != 0)
                    {
                        postData.SetLength(postData.Length + tmpLength);
                        postData.Write(tmpData, 0, tmpLength);
                    }
                    dataStream.Dispose();
                }
            }

            // Terminate postData
            byte[] terminate = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");
            postData.SetLength(postData.Length + terminate.Length);
            postData.Write(terminate, 0, terminate.Length);

            // The whole body is held in memory first so that ContentLength is exact before the
            // request stream is opened.
            webRequest.ContentLength = postData.Length;
            using (Stream stream = webRequest.GetRequestStream())
            {
                // GetBuffer can return a buffer longer than the data written, so only the first
                // Length bytes are sent.
                stream.Write(postData.GetBuffer(), 0, (int)postData.Length);
            }
            postData.Close();
            
            WebResponse webResponse = null;
            try
            {
                webResponse = webRequest.GetResponse();
                // The new instance URI is taken from the Location header. Auto-redirect is turned
                // off in CreateWebRequest, so a redirect response comes back here with that header
                // intact.
                if (webResponse.Headers["Location"] != null && webResponse.Headers["Location"].Length > 0)
                {
                    return new Uri(webResponse.Headers["Location"]);
                }
                return null;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex);
                throw;
            }
            finally
            {
                if (webResponse != null)
                {
                    webResponse.Close();
                }
            }
        }

        /// <summary>
        /// Save form instance
        /// </summary>
        /// <param name="service">FormService</param>
        /// <param name="formInstanceUri">Uri of form instance</param>
        public static void SaveFormInstance(FormsService service, Uri formInstanceUri)
        {
            string url = formInstanceUri.ToString();
            url = StripParameter(url, "apikey");

            // A relative instance URI is resolved against the service base URI. The same pattern
            // is repeated in the other instance operations.
            Uri newUri = new Uri(url, UriKind.RelativeOrAbsolute);
            if (!newUri.IsAbsoluteUri)
            {
                newUri = new Uri(service.BaseUri, url);
            }
            string sep = "&";
            if (!newUri.AbsoluteUri.Contains("?"))
            {
                sep = "?";
            }
            // Flow instances are saved with a nextActivityTypeId query parameter. Other instances
            // get "/save" appended to the path, so a path /x/form/1 becomes /x/form/1/save.
            if (newUri.AbsolutePath.Contains("flow"))
            {
                formInstanceUri = new Uri(string.Format("{0}{1}nextActivityTypeId=save", newUri.AbsoluteUri, sep));
            }
            else
            {
                UriBuilder builder = new UriBuilder(newUri);                
                builder.Path += "/save";                
                formInstanceUri = builder.Uri;
            }
            var webRequest = CreateWebRequest(service, formInstanceUri.AbsoluteUri, "POST");
            ExecuteWebRequest(webRequest);
        }

        /// <summary>
        /// Print form instance
        /// </summary>
        /// <param name="service">FormService</param>
        /// <param name="formInstanceUri">Uri of form instance</param>
        public static void PrintFormInstance(FormsService service, Uri formInstanceUri, Stream outStream)
        {
            string url = formInstanceUri.ToString();
            url = StripParameter(url, "apikey");

            Uri newUri = new Uri(url, UriKind.RelativeOrAbsolute);
            if (!newUri.IsAbsoluteUri)
            {
                newUri = new Uri(service.BaseUri, url);
            }

            string sep = "&";
            if (!newUri.AbsoluteUri.Contains("?"))
            {
                sep = "?";
            }
            formInstanceUri = new Uri(newUri.AbsoluteUri + sep + "print=true&format=pdf");
            var webRequest = CreateWebRequest(service, formInstanceUri.AbsoluteUri, "POST");
            // Only a 200 response is copied to outStream. Any other success status leaves
            // outStream untouched, and the stream is not rewound or closed here.
            using (var response = webRequest.GetResponse() as System.Net.HttpWebResponse)
            {
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    Stream responseStream = response.GetResponseStream();

                    Byte[] buffer = new Byte[8192];
                    int bytesRead = 0;
                    do
                    {
                        bytesRead = responseStream.Read(buffer, 0, buffer.Length);

                        if (bytesRead != 0)
                        {
                            outStream.Write(buffer, 0, bytesRead);
                        }
                    } while (bytesRead > 0);
                }
            }
        }

        /// <summary>
        /// Submit form instance
        /// </summary>
        /// <param name="service">FormService</param>
        /// <param name="formInstanceUri">Uri of form instance</param>
        public static IList<MultipartContentElement> SubmitFormInstance(FormsService service, Uri formInstanceUri)
        {
            return SubmitFormInstance(service, formInstanceUri, null);
        }

        /// <summary>
        /// Submit form instance
        /// </summary>
        /// <param name="service">FormService</param>
        /// <param name="formInstanceUri">Uri of form instance</param>
        /// <param name="nextActivityType">The activity type of the form at the end of submit. If not specified, the form will finish.</param>
        public static IList<MultipartContentElement> SubmitFormInstance(FormsService service, Uri formInstanceUri, string nextActivityType)
        {
            string url = formInstanceUri.ToString();
            url = StripParameter(url, "apikey");

            Uri newUri = new Uri(url, UriKind.RelativeOrAbsolute);
            if (!newUri.IsAbsoluteUri)
            {
                newUri = new Uri(service.BaseUri, url);
            }

            string sep = "&";
            if (!newUri.AbsoluteUri.Contains("?"))
            {
                sep = "?";
            }

            // A null or empty activity type becomes "finish", so submitting without one completes
            // the form.
            if (string.IsNullOrEmpty(nextActivityType))
            {
                nextActivityType = "finish";
            }

            formInstanceUri = new Uri(string.Format("{0}{1}formAction=Submit&nextActivityTypeId={2}", newUri.AbsoluteUri, sep, nextActivityType));
            var webRequest = CreateWebRequest(service, formInstanceUri.AbsoluteUri, "POST");
            return ExecuteWebRequestReturnRespValues(webRequest);
        }


        /// <summary>
        /// Submit form edit instance
        /// </summary>
        /// <param name="service">FormService</param>
        /// <param name="formInstanceUri">Uri of form instance</param>
        public static void SubmitFormEditInstance(FormsService service, Uri formInstanceUri)
        {
            SubmitFormEditInstance(service, formInstanceUri, true);
        }


        /// <summary>
        /// Submit form edit instance
        /// </summary>
        /// <param name="service">FormService</param>
        /// <param name="formInstanceUri">Uri of form instance</param>
        /// <param name="finish">bool flag</param>
        public static void SubmitFormEditInstance(FormsService service, Uri formInstanceUri, bool finish)
        {
            string url = formInstanceUri.ToString();
            url = StripParameter(url, "apikey");

            Uri newUri = new Uri(url, UriKind.RelativeOrAbsolute);
            if (!newUri.IsAbsoluteUri)
            {
                newUri = new Uri(service.BaseUri, url);
            }

            string sep = "&";
            if (!newUri.AbsoluteUri.Contains("?"))
            {
                sep = "?";
            }
            // true commits the edit and false discards it. Both are sent to the same URI,
            // differing only in actionType.
            string actionType = finish ? "Commit Changes" : "Cancel Changes";
            formInstanceUri = new Uri(string.Format("{0}{1}actionType={2}", newUri.AbsoluteUri, sep, actionType));
            var webRequest = CreateWebRequest(service, formInstanceUri.AbsoluteUri, "POST");
            ExecuteWebRequest(webRequest);
        }

        /// <summary>
        /// Cancels a form instance
        /// </summary>
        /// <param name="service">FormService</param>
        /// <param name="formInstanceUri">Uri of form instance</param>
        public static void CancelFormInstance(FormsService service, Uri formInstanceUri)
        {
            string url = formInstanceUri.ToString();
            url = StripParameter(url, "apikey");

            Uri newUri = new Uri(url, UriKind.RelativeOrAbsolute);
            if (!newUri.IsAbsoluteUri)
            {
                newUri = new Uri(service.BaseUri, url);
            }

            string sep = "&";
            if (!newUri.AbsoluteUri.Contains("?"))
            {
                sep = "?";
            }

            formInstanceUri = new Uri(string.Format("{0}{1}formAction=Cancel&nextActivityTypeId=dispose", newUri.AbsoluteUri, sep));
            var webRequest = CreateWebRequest(service, formInstanceUri.AbsoluteUri, "POST");
            ExecuteWebRequest(webRequest);
        }

        /// <summary>
        /// Writes the fd namespace declaration on the writer if it's not defined before
        /// </summary>
        /// <param name="writer"></param>
        /// <returns></returns>
        internal static string EnsureFDataNamespace(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // The prefix returned is the one in scope before any declaration. It is null whenever
            // this call itself writes the "fd" declaration.
            string prefix = writer.LookupPrefix("http://schemas.zaltatra.com/fdata/2008");
            if (prefix == null)
            {
                writer.WriteAttributeString("xmlns", "fd", null, "http://schemas.zaltatra.com/fdata/2008");
            }
            return prefix;
        }

        /// <summary>
        /// Parses extension element
        /// </summary>
        /// <param name="e">parameters from events in the atom parsers that can be used to get anything from an xml node to an extension factory.</param>
        /// <param name="parser">the parser</param>
        /// <returns></returns>
        internal static bool ParseAndReplaceExtension(ExtensionElementEventArgs e, AtomFeedParser parser)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            AtomBase target = e.Base;
            XmlNode node = e.ExtensionElement;
            // An extension is replaced only if the target has a registered factory for this
            // element's name and namespace. Otherwise DiscardEntry is left as it was, so the
            // caller can fall back to default handling.
            if (target.ExtensionFactories != null && target.ExtensionFactories.Count > 0)
            {
                IExtensionElementFactory factory = target.FindExtensionFactory(node.LocalName, node.NamespaceURI);
                if (factory != null)
                {
                    IExtensionElementFactory element = factory.CreateInstance(node, parser);
                    target.ReplaceExtension(element.XmlName, element.XmlNameSpace, element);
                    e.DiscardEntry = true;
                }
            }
            return e.DiscardEntry;
        }

        /// <summary>
        /// Extracts a unique form identifier from a form instance uri.
        /// </summary>
        /// <param name="instanceUri"></param>
        /// <returns></returns>
        internal static string ExtractFormId(Uri instanceUri)
        {
            // A "form" path segment takes precedence over "flow", and "u" over "user". For
            // example, /app/a1/u/u7/form/f3 yields "f3!a1!u7".
            string formId = ExtractPathValue(instanceUri, "form");
            if (formId == null)
            {
                formId = ExtractPathValue(instanceUri, "flow");
            }
            string appId = ExtractPathValue(instanceUri, "app");
            string userId = ExtractPathValue(instanceUri, "u");
            if (userId == null)
            {
                userId = ExtractPathValue(instanceUri, "user");
            }
            if (formId == null)
            {
                throw new Exception(string.Format("Could not extract form id from {0}", instanceUri));
            }
            if (appId == null)
            {
                throw new Exception(string.Format("Could not extract app id from {0}", instanceUri));
            }
            if (userId == null)
            {
                throw new Exception(string.Format("Could not extract user id from {0}", instanceUri));
            }
            return string.Format("{0}!{1}!{2}", formId, appId, userId);
        }

        /// <summary>
        /// Perform get current state for a form instance
        /// </summary>
        /// <param name="service">FormService</param>
        /// <param name="instanceUri">Uri of form instance</param>
        internal static string GetInstanceState(FormsService service, Uri instanceUri)
        {
            string url = instanceUri.ToString();
            url = StripParameter(url, "apikey");

            Uri newUri = new Uri(url, UriKind.RelativeOrAbsolute);
            if (!newUri.IsAbsoluteUri)
            {
                newUri = new Uri(service.BaseUri, url);
            }

            // The state path is chosen from the whole URI text, so "flow" anywhere in it selects
            // "/current/state". The save operation checks only the path.
            string path = newUri.AbsoluteUri.Contains("flow") ? "/current/state" : "/state";
            UriBuilder builder = new UriBuilder(newUri.AbsoluteUri);
            builder.Path = builder.Path + path;
            instanceUri = builder.Uri;

            var webRequest = CreateWebRequest(service, instanceUri.AbsoluteUri, "GET");
            return ExecuteWebRequest(webRequest);
        }

        /// <summary>
        /// Update control value for button controls
        /// </summary>
        /// <param name="service">FormService</param>
        /// <param name="atomLink">Link to the control</param>
        /// <returns>The state of the control in json string format</returns>
        internal static string ClickControl(FormsService service, AtomLink atomLink)
        {
            string state = "{'clicked':'true'}";
            string url = atomLink.AbsoluteUri;
            atomLink.HRef = StripParameter(url, "apikey");

            Uri newUri = new Uri(atomLink.AbsoluteUri);
            string sep = "&";
            if (!newUri.AbsoluteUri.Contains("?"))
            {
                sep = "?";
            }
            // The state JSON goes into the URI without URL encoding.
            newUri = new Uri(string.Format("{0}{1}_method=put&state={2}", newUri.AbsoluteUri, sep, state));

            var webRequest = CreateWebRequest(service, newUri.AbsoluteUri, "POST");
            return ExecuteWebRequest(webRequest);
        }


        /// <summary>
        /// Update control value for the specified link. The Resource hidden field has to be set prior
        /// to invoking this method.
        /// </summary>
        /// <param name="service">FormService</param>
        /// <param name="atomLink">Link to the control</param>
        /// <param name="value">New value</param>
        /// <returns>The state of the control in json string format</returns>
        internal static string UpdateControlValue(FormsService service, AtomLink atomLink, string value)
        {
            return UpdateControlValues(service, atomLink, new List<string>{value});
        }

        /// <summary>
        /// Update control value for the specified link. The Resource hidden field has to be set prior
        /// to invoking this method.
        /// </summary>
        /// <param name="service">FormService</param>
        /// <param name="atomLink">Link to the control</param>
        /// <param name="values">New value(s) for the control</param>
        /// <returns>The state of the control in json string format</returns>
        internal static string UpdateControlValues(FormsService service, AtomLink atomLink, List<string> values)
        {
            if (atomLink == null)
            {
                throw new ArgumentNullException("atomLink");
            }

            string url = atomLink.AbsoluteUri;
            atomLink.HRef = StripParameter(url, "apikey");

            Uri newUri = new Uri(atomLink.AbsoluteUri);
            string sep = "&";
            if (!newUri.AbsoluteUri.Contains("?"))
            {
                sep = "?";
            }
            // With no values, an empty value array is still sent together with the CSRF key.
            string state = "{\"csrf_secret_key\":\"" + service.CsrfSecretKey + "\",\"value\":[]}";
            if (values != null && values.Count > 0)
            {
                StringBuilder buf = new StringBuilder();
                foreach (string v in values)
                {
                    // Each value is written as a JSON string, with its quotes and backslashes
                    // escaped.
                    buf.AppendFormat("{0},", GetJsonString(v));
                }
                // Removes the comma left after the last value; the list is known to be non-empty
                // here.
                buf.Length -= 1;
                state = string.Format("{{\"csrf_secret_key\":\"{0}\",\"value\":[{1}]}}",service.CsrfSecretKey, buf);
            }
            // This state is URL-encoded, as in UpdateControlState, whereas ClickControl inserts its
            // fixed JSON into the URI unencoded.
            string encodedStr = HttpUtility.UrlEncode(state, Encoding.UTF8);
            newUri = new Uri(string.Format("{0}{1}_method=put&_valueUpdate=true&state={2}", newUri.AbsoluteUri, sep, encodedStr));
            
            var webRequest = CreateWebRequest(service, newUri.AbsoluteUri, "POST");
            return ExecuteWebRequest(webRequest);
        }


        /// <summary>
        /// Update control value for the specified link. The Resource hidden field has to be set prior
        /// to invoking this method.
        /// </summary>
        /// <param name="service">FormService</param>
        /// <param name="atomLink">Link to the control</param>
        /// <param name="state">
        /// New value for the control. State can be:
        /// 1. Any bindable value (string)
        ///     "holyday"
        /// 2. Single or multi select
        ///     {'value':['x']}
        ///     {'value':['x','y']}
        /// 3. Payment control
        ///     { 
        ///       'amount':'5.5',
        ///       'type':'card',
        ///       'currency':'USD',
        ///       'rest-uri':'authorize/1',
        ///       'value':'Success'
        ///     }
        /// 4. Captcha control
        ///     { 'captchaText':'1234' }
        /// 5. File control
        ///     { 'discard_file':false }
        /// 6. Signature value update
        ///     {
        ///        'svalue' :'linetrace_data_encoded_as_string',
        ///        'stimestampValue' :'new Date().getTime()',
        ///        'srelSize' :'canvasSize'
        ///     }
        /// 7. grid dynamic row selection
        ///     {"row":0}
        /// 8. slider rating control:
        ///     {"value":"4","select":true}
        /// </param>
        /// <returns>The state of the control in json string format</returns>
        internal static string UpdateControlState(FormsService service, AtomLink atomLink, Dictionary<string, object> state)
        {
            if (atomLink == null)
            {
                throw new ArgumentNullException("atomLink");
            }

            string url = atomLink.AbsoluteUri;
            atomLink.HRef = StripParameter(url, "apikey");
            Uri newUri = new Uri(atomLink.AbsoluteUri);
            string sep = "&";
            if (!newUri.AbsoluteUri.Contains("?"))
            {
                sep = "?";
            }
            // The CSRF key is added to the caller's dictionary, which therefore changes. Add
            // throws if the dictionary already holds "csrf_secret_key".
            state.Add("csrf_secret_key", service.CsrfSecretKey);
            string stateJson = GetJsonString(state);
            string encodedStr = HttpUtility.UrlEncode(stateJson, Encoding.UTF8);
            newUri = new Uri(string.Format("{0}{1}edit=true&_method=put&state={2}", newUri.AbsoluteUri, sep, encodedStr));
            
            var webRequest = CreateWebRequest(service, newUri.AbsoluteUri, "POST");
            return ExecuteWebRequest(webRequest);
        }

        /// <summary>
        /// Converts the json string into a Dictionary. Useful when building the state to update a control.
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        internal static Dictionary<string,object> GetJsonDictionary(string state)
        {
            if (string.IsNullOrEmpty(state))
            {
                return (null);
            }
            var ser = new JavaScriptSerializer();
            return ser.Deserialize<Dictionary<string, object>>(state);
        }

        /// <summary>
        /// Serializes an object into json.
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        internal static string GetJsonString(object state)
        {
            if (state == null)
            {
                return (null);
            }
            var ser = new JavaScriptSerializer();
            return ser.Serialize(state);
        }

        /// <summary>
        /// Strips a given parameter from the query string of the url
        /// </summary>
        /// <param name="url"></param>
        /// <param name="parameterName"></param>
        /// <returns></returns>
        internal static string StripParameter(string url, string parameterName)
        {
            if (string.IsNullOrEmpty(url))
            {
                return url;
            }
            if (string.IsNullOrEmpty(parameterName))
            {
                return url;
            }
            int index = url.IndexOf('?');
            if (index < 0)
            {
                return url;
            }
            string qs = url.Substring(index + 1);
            string[] parts = qs.Split('&');
            Dictionary<string, object> dict = new Dictionary<string, object>();
            for (int i = 0; i < parts.Length; i++)
            {
                // Each part is split only at its first "=", so values that contain "=" are kept
                // whole. A part with no "=" keeps its key and gets an empty value.
                string[] keypair = parts[i].Split(new char[] { '=' }, 2);
                if (keypair.Length > 0)
                {
                    string key = keypair[0];
                    string value = string.Empty;
                    if (keypair.Length > 1)
                    {
                        value = keypair[1];
                    }
                    if (!parameterName.Equals(key))
                    {
                        // Dictionary.Add throws when the same key appears twice in the query
                        // string.
                        dict.Add(key, value);
                    }
                }
            }
            // If the stripped parameter was the only one, the "?" is dropped as well. For example,
            // "a?apikey=k" becomes "a".
            if (dict.Count == 0)
            {
                return url.Substring(0, index);
            }
            // Kept values are already URL-encoded in the URL, so they are written back unchanged.
            return url.Substring(0, index + 1) + GetQueryParameters(dict, false);
        }

        /// <summary>
        /// Generates the encoded query/post data containing the specified parameters
        /// </summary>
        /// <param name="parameters">the dictionary of parameters</param>
        /// <param name="encode">indicates whether the individual parameters need to be uri encoded</param>
        /// <returns>the query/post data with the parameters encoded</returns>
        internal static string GetQueryParameters(Dictionary<string, object> parameters, bool encode)
        {
            StringBuilder sb = new StringBuilder();
            if (parameters != null)
            {
                foreach (KeyValuePair<string, object> entry in parameters)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append("&");
                    }
                    string value = GetParameterValue(entry.Value, encode);
                    sb.AppendFormat("{0}={1}", entry.Key, value);
                }
            }
            return (sb.ToString());
        }

        /// <summary>
        /// Extracts the value of the path element that comes after the element given
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="pathElementName"></param>
        /// <returns></returns>
        internal static string ExtractPathValue(Uri uri, string pathElementName)
        {
            if (uri == null)
            {
                throw new ArgumentNullException("uri");
            }
            UriBuilder builder = new UriBuilder(uri);
            string path = builder.Path;
            string[] parts = path.Split('/');
            bool found = false;
            // The segment after the first match is returned. A match in the last segment returns
            // null, and "/form/" followed by an empty segment returns an empty string.
            foreach (string value in parts)
            {
                if (found)
                {
                    return value;
                }
                if (value == pathElementName)
                {
                    found = true;
                }
            }
            return null;
        }

        /// <summary>
        /// Creates the HttpWebRequest for the given uri and method
        /// </summary>
        /// <param name="service">Forms service</param>
        /// <param name="uri">the uri</param>
        /// <param name="method">method, e.g GET, POST</param>
        /// <returns>HttpWebRequest created</returns>
        internal static HttpWebRequest CreateWebRequest(FormsService service, string uri, string method)
        {
            if (method == null)
            {
                method = "GET";
            }
            Uri newUri = new Uri(uri, UriKind.RelativeOrAbsolute);
            if (!newUri.IsAbsoluteUri)
            {
                newUri = new Uri(service.BaseUri, uri);
            }

            // The service's request factory must be a GDataGAuthRequestFactory. Otherwise the cast
            // yields null and reading Cookies throws.
            GDataRequestFactory factory = service.RequestFactory as GDataGAuthRequestFactory;

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(newUri.AbsoluteUri);
            request.Credentials = CredentialCache.DefaultCredentials;
            request.CookieContainer = factory.Cookies;
            request.KeepAlive = factory.KeepAlive;
            request.UserAgent = "Zaltatra/formsAPI (.Net) 6.3";
            // Redirects are not followed, so callers see 302 and 303 responses directly; the
            // Execute methods below accept those as success.
            request.AllowAutoRedirect = false;
            request.Method = method;
            if (method.Equals("POST", StringComparison.OrdinalIgnoreCase))
            {
                // A POST made through this helper has an empty body unless the caller sets its own
                // length and writes one, as CreateFormInstance does.
                request.ContentLength = 0;
            }
            if (factory.Proxy != null)
            {
                request.Proxy = factory.Proxy;
            }
            return request;
        }

        /// <summary>
        /// Executes the webrequest and returns the response
        /// </summary>
        /// <param name="webRequest"></param>
        private static string ExecuteWebRequest(HttpWebRequest webRequest)
        {
            using (var response = webRequest.GetResponse() as System.Net.HttpWebResponse)
            {
                // Any status other than 200, 302 or 303 that GetResponse returns instead of
                // throwing is turned into a generic exception that carries the status.
                if ((response.StatusCode != HttpStatusCode.OK && response.StatusCode != HttpStatusCode.Found &&
                    response.StatusCode != HttpStatusCode.SeeOther))
                {
                    throw new Exception(string.Format("Error executing web request, response was {0} ({1})",
                        response.StatusCode, response.StatusDescription));
                }

                Stream stream = response.GetResponseStream();

                using (StreamReader reader = new StreamReader(stream))
                {
                    string ret = reader.ReadToEnd();
                    System.Diagnostics.Trace.WriteLine(ret);
                    return ret;
                }
            }
        }

        /// <summary>
        /// Executes the webrequest and returns the response
        /// </summary>
        /// <param name="webRequest"></param>
        private static IList<MultipartContentElement> ExecuteWebRequestReturnRespValues(HttpWebRequest webRequest)
        {
            using (var response = webRequest.GetResponse() as System.Net.HttpWebResponse)
            {
                if ((response.StatusCode != HttpStatusCode.OK && response.StatusCode != HttpStatusCode.Found &&
                    response.StatusCode != HttpStatusCode.SeeOther))
                {
                    throw new Exception(string.Format("Error executing web request, response was {0} ({1})",
                        response.StatusCode, response.StatusDescription));
                }

                Stream stream = response.GetResponseStream();

                if (response.ContentType.Contains("multipart/form-data"))
                {

                    using (StreamReader reader = new StreamReader(stream))
                    {
                        string ret = reader.ReadToEnd();
                        System.Diagnostics.Trace.WriteLine(ret);
                        // The boundary is taken from the second parameter of the Content-Type
                        // header, with "--" added in front. This expects a header like
                        // "multipart/form-data; boundary=X".
                        string[] contentTypeParts = response.ContentType.Split(';');
                        string[] boundaryParameter = contentTypeParts[1].Split(new char[] { '=' }, 2);
                        string boundary = "--" + boundaryParameter[1];

                        return MultipartContentParser.Parse(ret, boundary);
                    }
                }
                // A response that is not multipart yields null instead of an empty list.
                return null;
            }
        }

        /// <summary>
        /// Gets the uri-encoded paremeter value. Some types of values, e.g.  a dictionary
        /// are are re-formatted into a special format
        /// </summary>
        /// <param name="parameterValue">the value to encode</param>
        /// <param name="encode">indicates whether the individual parameters need to be uri encoded</param>
        /// <returns></returns>
        private static string GetParameterValue(object parameterValue, bool encode)
        {
            if (parameterValue == null)
            {
                // A null value becomes an empty string after "key=" when formatted. Any type other
                // than string or dictionary is written as an empty string.
                return (null);
            }
            if (parameterValue is string)
            {
                string strValue = (string)parameterValue;
                if (!encode)
                {
                    return strValue;
                }
                return HttpUtility.UrlEncode(strValue,Encoding.UTF8);
            }
            if (parameterValue is Dictionary<string, object>)
            {
                return GenerateData((Dictionary<string, object>)parameterValue);
            }
            return string.Empty;
        }

        /// <summary>
        /// Generates data from name value collection
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private static string GenerateData(Dictionary<string, object> data)
        {
            if (data == null || data.Count == 0)
            {
                return null;
            }
            StringBuilder sb = new StringBuilder();
            // Produces a parenthesised list. For example, {a:"x", b:[1,"y"]} becomes
            // (a:'x',b:!(1,'y')).
            sb.Append('(');
            bool start = true;
            foreach (KeyValuePair<string, object> entry in data)
            {
                if (!start)
                {
                    sb.Append(',');
                }

                sb.Append(entry.Key);
                sb.Append(':');

                if (entry.Value != null && entry.Value.GetType().IsArray)
                {
                    bool first = true;
                    // Only object[] arrays can be cast here; an array of a value type such as
                    // int[] throws InvalidCastException.
                    object[] values = (object[])entry.Value;
                    sb.Append("!(");
                    foreach (object value in values)
                    {
                        if (!first)
                        {
                            sb.Append(",");
                        }
                        if (value is string)
                        {
                            sb.Append('\'');
                        }
                        if (value != null)
                        {
                            sb.Append(value.ToString());
                        }
                        if (value is string)
                        {
                            sb.Append('\'');
                        }
                        first = false;
                    }
                    sb.Append("!)");
                }
                else
                {
                    if (entry.Value is string)
                    {
                        sb.Append('\'');
                    }
                    if (entry.Value != null)
                    {
                        sb.Append(entry.Value.ToString());
                    }
                    if (entry.Value is string)
                    {
                        sb.Append('\'');
                    }
                }
                start = false;
            }
            sb.Append(')');
            return sb.ToString();
        }

        /// <summary>
        /// Normalize the _method and _browserdocs parameters for the webRequest
        /// </summary>
        internal static NameValueCollection NormalizeParameters(NameValueCollection linkParams)
        {
            if (linkParams != null)
            {
                // The defaults are added only when an onInit or onSubmit parameter is present, and
                // existing values are never overwritten.
                if (linkParams.Get("onInit") != null ||
                    linkParams.Get("onSubmit") != null)
                {
                    if (linkParams.Get("_method") == null)
                    {
                        linkParams.Add("_method", "get");
                    }
                    if (linkParams.Get("_browserdocs") == null)
                    {
                        linkParams.Add("_browserdocs", Boolean.TrueString);
                    }
                }
            }
            return linkParams;
        }

        /// <summary>
        /// Builds the query string out of the parameters
        /// </summary>
        /// <param name="linkParams"></param>
        /// <param name="encode"></param>
        /// <returns></returns>
        private static string BuildQueryString(NameValueCollection linkParams, bool encode)
        {
            StringBuilder builder = new StringBuilder();
            if (linkParams.Count > 0)
            {
                foreach (string key in linkParams.AllKeys)
                {

                    builder.AppendFormat("{0}={1}&", key, encode ? HttpUtility.UrlEncode(linkParams[key], Encoding.UTF8) : linkParams[key]);
                }
                // Remove the extra &
                builder.Length = builder.Length - 1;
            }

            return builder.ToString();
        }

        /// <summary>
        /// Replaces parmeters for the query string in the AtomLink
        /// </summary>
        /// <param name="atomLink">the atom link</param>
        /// <param name="linkParams">parameters to set</param>
        /// <returns></returns>
        internal static AtomLink SetParameters(AtomLink atomLink, NameValueCollection linkParams)
        {
            if (atomLink == null)
            {
                return null;
            }
            if (linkParams == null || linkParams.Count == 0)
            {
                return atomLink;
            }

            // Clone collection of parameters 
            NameValueCollection mergedParams = new NameValueCollection(linkParams);

            AtomLink newLink = new AtomLink(atomLink.Type, atomLink.Rel);
            var url = atomLink.HRef.ToString();
            UriBuilder builder = new UriBuilder(atomLink.AbsoluteUri);
            string query = builder.Query;
            if (query != null)
            {
                if (query.StartsWith("?"))
                {
                    query = query.Substring(1);
                }
                // Add any parameters in the query that were not being sent
                string[] parameters = query.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string param in parameters)
                {
                    // A query part with no "=" gets an empty value. Link values are decoded here,
                    // because BuildQueryString encodes every value once.
                    string[] pair = param.Split(new char[] { '=' }, 2);
                    string name = pair[0];
                    string value = pair.Length > 1 ? HttpUtility.UrlDecode(pair[1], Encoding.UTF8) : string.Empty;
                    // A parameter passed by the caller overrides one of the same name already in
                    // the link. Link parameters the caller did not pass are kept.
                    if (mergedParams.Get(name) == null)
                    {
                        mergedParams[name] = value;
                    }
                }
                if (mergedParams.Count > 0)
                {
                    // The old query text is replaced wherever it occurs in the href string; a link
                    // with no query gets one. The returned link has only Rel, Type and HRef.
                    string newSpec = query.Length > 0 ? url.Replace(query, BuildQueryString(mergedParams, true)) : url + "?" + BuildQueryString(mergedParams, true);
                    newLink.HRef = new AtomUri(newSpec);
                }
            }

            return newLink;
        }
    }
}
