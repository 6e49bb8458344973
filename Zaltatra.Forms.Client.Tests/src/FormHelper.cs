/*
 * Test helpers that drive a forms service over HTTP. CreateFormInstance folds caller parameters
 * into a link's query through CreateLink and BuildQueryString, then POSTs to that URL and returns
 * the redirect target as the new form's address. SavePdf and SaveXml write fetched or given
 * content into the user's personal folder under a name taken from the current tick count.
 * CancelFormInstance posts the form's own URL back with a cancel action added to its query.
 */
using System;
using System.Net;
using System.Xml;
using NUnit.Framework;
using System.Text;
using System.Collections.Generic;
using Google.GData.Client;
using System.IO;

namespace Zaltatra.Forms.Client.Tests
{
    [TestFixture]
    public static class FormHelper
    {
        /// <summary>
        /// The caller's linkParams dictionary is changed in place: _accept may be added, and _data
        /// and apikey may be removed. Only a 301 or 302 response counts as success, and its
        /// Location header must hold an absolute URL for the Uri constructor to accept it.
        /// </summary>
        public static Uri CreateFormInstance(Uri baseUri, AtomLink atomLink, Dictionary<string, object> linkParams, List<MediaSource> documents, CookieCollection cookies, string authHeader, bool embed, bool noApiKey) {
            if(linkParams == null )
                linkParams = new Dictionary<string, object>();
            // With embed, the JavaScript type is asked for twice: once in the query here, and once
            // in the Accept header below.
            if(embed) {
                linkParams["_accept"] = "text/javascript";
            }
            if(linkParams.ContainsKey("_data")){
                linkParams.Remove("_data");
            }
            if (noApiKey && linkParams.ContainsKey("apikey")) {
                linkParams.Remove("apikey");
            }
            
            // CreateLink puts the parameters ahead of the link's own query values, so a value
            // passed in here wins over one with the same name in the link.
            AtomLink link = CreateLink(atomLink, linkParams);
            if (noApiKey) {
                // StripParameter runs again on the built href because removing apikey from
                // linkParams leaves an apikey that is already in the link's own query.
                link.HRef = new AtomUri(Util.StripParameter(link.HRef.ToString(), "apikey"));
            }
            
            // A relative href is resolved against baseUri, and an absolute href replaces it.
            Uri url =  new Uri(baseUri, link.HRef.ToString());
            
            string instantiateUrl = url.ToString();
            HttpWebRequest request = WebRequest.Create(instantiateUrl) as HttpWebRequest;
            request.Method = "POST";
            // Redirects are not followed, so the 301 or 302 and its Location header reach the
            // checks below and are not replaced by the target page.
            request.AllowAutoRedirect = false;
            request.ContentType = "application/x-www-form-urlencoded";
            request.UserAgent = "Zaltatra/formsAPI (.Net) 6.3";
            // The POST has no body. Its parameters travel only in the query string.
            request.ContentLength = 0;
            
            if (!String.IsNullOrEmpty(authHeader)) {
                request.Headers["Authorization"] = authHeader;
            }
            
            if(cookies !=null && cookies.Count > 0) {
                // A fresh request has no CookieContainer, so one is set before the cookies go in.
                request.CookieContainer = new CookieContainer();
                request.CookieContainer.Add(cookies);
            }
            
            if(embed) {
                request.Headers["Accept"] = "text/javascript";
            }
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) {
                int code = ((int)response.StatusCode);
                if(code != 301 && code != 302) {
                    throw new Exception("Could not instantiate form; got wrong status: " + code);
                }

                string location = response.GetResponseHeader("Location");
                if (location == null) {
                    throw new Exception("Could not instantiate form: no form url in location header");
                }
                return new Uri(location);
            }
        }
        public static void SavePdf(Uri formUri) {
            // The response is copied in 4096-byte chunks until Read returns 0, so content of any
            // length ends up in the MemoryStream.
            byte[] responseBuffer = new byte[4096];

            String strippedUrl = Util.StripParameter(formUri.ToString(), "apikey");
            WebRequest request = WebRequest.Create(strippedUrl);
            using (WebResponse response = request.GetResponse())
            {
                using (Stream responseStream = response.GetResponseStream())
                {
                    byte[] content;
                    using (MemoryStream byteStream = new MemoryStream())
                    {
                        int read = 0;
                        do
                        {
                            read = responseStream.Read(responseBuffer, 0, responseBuffer.Length);
                            byteStream.Write(responseBuffer, 0, read);
                        } while (read != 0);

                        content = byteStream.ToArray();
                    }

                    // The file name is the current DateTime.Now.Ticks, for example
                    // 638000000000000000.pdf in the Personal folder.
                    string fileName = String.Format(@"{0}{1}{2}.pdf", Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), Path.DirectorySeparatorChar, DateTime.Now.Ticks);
                    File.WriteAllBytes(fileName, content);
                }
            }
        }
        public static void SaveXml(String xml) {
            XmlDocument doc = new XmlDocument();
            // LoadXml throws on text that is not well-formed, so nothing is written for bad input.
            doc.LoadXml(xml);
            string path = string.Format(@"{0}{1}{2}.xml", Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), Path.DirectorySeparatorChar, DateTime.Now.Ticks);
            doc.Save(path);
        }
        public static void CancelFormInstance(FormsService service, Uri formUri) {
            UriBuilder builder = new UriBuilder(formUri);
            // UriBuilder.Query returns the query with its leading '?', and the setter adds one.
            // Trimming here avoids a doubled '?'. Example: ?a=1 becomes a=1&formAction=Cancel, and
            // an empty query becomes formAction=Cancel.
            string query = builder.Query.TrimStart('?');
            builder.Query = query.Length > 0 ? query + "&formAction=Cancel" : "formAction=Cancel";
            service.httpPost(builder.ToString(), null);
        }
        
        /// <summary>
        /// Copies the link with linkParams added to its query. A parameter in linkParams overrides
        /// one of the same name in the link, and only the first value of each repeated query
        /// parameter is kept.
        /// </summary>
        private static AtomLink CreateLink(AtomLink atomLink, Dictionary<string, object> linkParams) {
            AtomLink link = null;
            if(atomLink != null) {
                // The copy keeps Type and Rel only, and gets HRef only when the builder's query is
                // not null.
                link = new AtomLink(atomLink.Type, atomLink.Rel);

                string url = atomLink.HRef.ToString();

                // The query is read from the absolute form of the link, but the replacement below
                // is made in the href text.
                UriBuilder builder = new UriBuilder(atomLink.AbsoluteUri);
                string queryString = builder.Query;
                if(queryString != null) {
                    if(queryString.StartsWith("?")) {
                        queryString = queryString.Substring(1);
                    }

                    Dictionary<string,Object> nameValuePairs = new Dictionary<string, object>(linkParams);

                    string[] elems = queryString.Split(new char[]{'&'}, StringSplitOptions.RemoveEmptyEntries);
                    foreach(string elem in elems){
                        // Splits at the first '=' only, so values that contain '=' stay whole. A
                        // parameter with no '=' gets an empty value.
                        string[] param = elem.Split(new char[]{'='}, 2);
                        string name = param[0];
                        string val = param.Length > 1 ? param[1] : "";
                        if (!nameValuePairs.ContainsKey(name)) {
                            nameValuePairs[name] = val;
                        }
                    }

                    // The original query text is replaced inside the href string, and a link with no
                    // query gets one. Example: a=1&b=2&a=3 becomes a=1&b=2.
                    string newHref = queryString.Length > 0 ? url.Replace(queryString, BuildQueryString(nameValuePairs)) : url + "?" + BuildQueryString(nameValuePairs);
                    // TrimEnd drops the dangling '?' left when the link has no query and no
                    // parameters. Example: /forms/x becomes /forms/x? and then /forms/x.
                    link.HRef = new AtomUri(newHref.TrimEnd('?'));
               }
           }
           return link;
        }

        private static string BuildQueryString(Dictionary<string, Object> linkParams){
            StringBuilder qstr = new StringBuilder();
            if (linkParams.Count > 0)
            {
                foreach (KeyValuePair<string, Object> kvp in linkParams)
                {
                    // Keys and values are written with ToString and are not URL-encoded. A
                    // trailing '&' follows each pair and is cut off after the loop, so {a:1, b:2}
                    // gives a=1&b=2 and an empty dictionary gives "".
                    qstr.AppendFormat("{0}={1}&", kvp.Key, kvp.Value);
                }
                qstr.Length -= 1;
            }
            return qstr.ToString();
        }
    }
}
