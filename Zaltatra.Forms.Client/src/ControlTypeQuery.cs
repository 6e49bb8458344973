/*
 * Query for the control types feed at api/controltypes. A null queryUri falls back to FEED_PATH,
 * and GetFeedPath returns FEED_PATH in every case.
 */
using Google.GData.Client;

namespace Zaltatra.Forms.Client
{
    public class ControlTypeQuery : BaseQuery
    {
        public static readonly string FEED_PATH = "api/controltypes";

        public ControlTypeQuery() { }
        public ControlTypeQuery(string baseUri) : base(baseUri, FEED_PATH) { }
        public ControlTypeQuery(string baseUri, string queryUri) : base(baseUri, queryUri != null ? queryUri : FEED_PATH) { }

        public override string GetFeedPath()
        {
            return FEED_PATH;
        }

    }

}
