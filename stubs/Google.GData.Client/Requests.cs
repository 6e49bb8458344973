// Stand-in for the Google.GData.Client library (not served by any registry here): the request
// layer, written from what the Zaltatra Forms client calls. Requests go out over HttpWebRequest
// with the factory's token, cookies, user agent, keep-alive and proxy.
using System;
using System.IO;
using System.Net;

namespace Google.GData.Client
{
    public enum GDataRequestType { Query, Insert, Update, Delete }

    /// <summary>
    /// This interface declares no members in this stub, so Service.Send casts to GDataGAuthRequest
    /// to set the body and run the request; the library's IGDataRequest itself carries Execute and
    /// the request and response streams.
    /// </summary>
    public interface IGDataRequest
    {
    }

    public class GDataRequestException : Exception
    {
        public GDataRequestException(string message) : base(message) { }

        public GDataRequestException(string message, WebResponse response) : base(message)
        {
            Response = response;
        }

        public WebResponse Response { get; private set; }
    }

    public static class Tracing
    {
        public static void TraceMsg(string msg)
        {
            System.Diagnostics.Trace.WriteLine(msg);
        }
    }

    public abstract class GDataRequestFactory
    {
        private readonly CookieContainer cookies = new CookieContainer();

        public string UserAgent { get; set; }
        /// <summary>
        /// KeepAlive stays true and Proxy stays null here because neither has a setter in this
        /// stub, so EnsureWebRequest never applies a proxy; the library's factory lets callers set
        /// both.
        /// </summary>
        public bool KeepAlive { get; } = true;
        public IWebProxy Proxy { get; }

        /// <summary>Shared by every request of this factory, so the session cookie travels on.</summary>
        public CookieContainer Cookies { get { return cookies; } }

        public abstract IGDataRequest CreateRequest(GDataRequestType type, Uri uriTarget);
    }

    public class GDataGAuthRequestFactory : GDataRequestFactory
    {
        public GDataGAuthRequestFactory(string service, string applicationName)
        {
            UserAgent = applicationName;
        }

        /// <summary>Sent as "Authorization: GoogleLogin auth=token" on every request.</summary>
        public string GAuthToken { get; set; }

        public override IGDataRequest CreateRequest(GDataRequestType type, Uri uriTarget)
        {
            return new GDataGAuthRequest(type, uriTarget, this);
        }
    }

    public class GDataGAuthRequest : IGDataRequest
    {
        private readonly GDataRequestType type;
        private readonly Uri target;
        private readonly GDataGAuthRequestFactory factory;

        protected internal GDataGAuthRequest(GDataRequestType type, Uri uriTarget, GDataGAuthRequestFactory factory)
        {
            this.type = type;
            this.target = uriTarget;
            this.factory = factory;
        }

        protected WebRequest Request { get; private set; }
        protected WebResponse Response { get; private set; }

        private byte[] responseBody;

        /// <summary>Body sent by Execute, with its content type and slug; none for a GET or DELETE.</summary>
        internal byte[] Body;
        internal string ContentType;
        internal string Slug;

        protected void EnsureWebRequest()
        {
            if (Request != null)
                return;
            HttpWebRequest web = (HttpWebRequest)WebRequest.Create(target);
            web.Method = type == GDataRequestType.Query ? "GET" : type == GDataRequestType.Insert ? "POST"
                : type == GDataRequestType.Update ? "PUT" : "DELETE";
            web.AllowAutoRedirect = false;
            web.UserAgent = factory.UserAgent;
            web.KeepAlive = factory.KeepAlive;
            web.CookieContainer = factory.Cookies;
            if (factory.Proxy != null)
                web.Proxy = factory.Proxy;
            if (factory.GAuthToken != null)
                web.Headers[HttpRequestHeader.Authorization] = "GoogleLogin auth=" + factory.GAuthToken;
            Request = web;
        }

        public void Execute()
        {
            EnsureWebRequest();
            if (Body != null)
            {
                Request.ContentType = ContentType;
                if (Slug != null)
                    Request.Headers["Slug"] = Slug;
                Request.ContentLength = Body.Length;
                using (Stream s = Request.GetRequestStream())
                    s.Write(Body, 0, Body.Length);
            }
            try
            {
                Response = Request.GetResponse();
            }
            catch (WebException e)
            {
                Response = e.Response;
                Keep();
                throw new GDataRequestException("Execution of request failed: " + target + " " + e.Message, e.Response);
            }
            Keep();
            int status = (int)((HttpWebResponse)Response).StatusCode;
            if (status < 200 || status > 299)
                throw new GDataRequestException("Execution of request returned " + status + ": " + target, Response);
        }

        /// <summary>Reads the body and closes the response, which keeps its status and headers.</summary>
        private void Keep()
        {
            if (Response == null)
                return;
            MemoryStream copy = new MemoryStream();
            using (Stream s = Response.GetResponseStream())
                s.CopyTo(copy);
            Response.Close();
            responseBody = copy.ToArray();
        }

        /// <summary>The whole response body, read after Execute.</summary>
        internal MemoryStream ReadResponse()
        {
            return new MemoryStream(responseBody);
        }
    }
}
