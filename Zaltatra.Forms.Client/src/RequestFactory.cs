/*
 * Plugs into the GData client so that every request the service creates is a ZaltatraRequest. That
 * request hands callers the raw HttpWebRequest before sending and the HttpWebResponse afterwards.
 * The factory passes "forms" as the service name to the GAuth base.
 */
using System;
using Google.GData.Client;

namespace Zaltatra.Forms.Client
{
    public class ZaltatraRequestFactory : GDataGAuthRequestFactory
    {
        public ZaltatraRequestFactory(string applicationName)
            : base("forms", applicationName)
        {
        }

        public override IGDataRequest CreateRequest(GDataRequestType type, Uri uriTarget)
        {
            // Overridden so every request from this factory is a ZaltatraRequest, exposing the
            // underlying web request and response.
            return new ZaltatraRequest(type, uriTarget, this);
        }
    }

    public class ZaltatraRequest : GDataGAuthRequest
    {
        internal ZaltatraRequest(GDataRequestType type, Uri uriTarget, GDataGAuthRequestFactory factory)
            : base(type, uriTarget, factory)
        {

        }

        public System.Net.HttpWebRequest WebRequest
        {
            get
            {
                // Builds the underlying request if needed before its method is inspected and it is
                // returned.
                EnsureWebRequest();
                // Each read of this property on a POST resets ContentLength to 0, declaring an
                // empty body.
                if (this.Request.Method.Equals("POST", StringComparison.OrdinalIgnoreCase))
                {
                    this.Request.ContentLength = 0;
                }
                return this.Request as System.Net.HttpWebRequest;
            }
        }

        public System.Net.HttpWebResponse WebResponse
        {
            get
            {
                // The as-cast yields null when Response is null or is not an HTTP response.
                return this.Response as System.Net.HttpWebResponse;
            }
        }
    }
}
