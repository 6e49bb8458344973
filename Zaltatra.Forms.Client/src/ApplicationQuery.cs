using System;

namespace Zaltatra.Forms.Client
{
    public class ApplicationQuery : BaseQuery
    {
        /// <summary>
        /// Relative path, appended to baseUri to obtain
        /// Query's Uri, for this type of query.
        /// </summary>
        public static readonly String FEED_PATH = "api/apps";

        public ApplicationQuery()
          : base()
        {
        }
        public ApplicationQuery(String baseUri)
          : base(baseUri, FEED_PATH)
        {
        }
        /// <summary>
        /// A null queryUri falls back to the default apps path.
        /// </summary>
        public ApplicationQuery(String baseUri, String queryUri)
          : base(baseUri, queryUri != null ? queryUri : FEED_PATH)
        {
        }

        public override String GetFeedPath()
        {
            return FEED_PATH;     
        }
    }
}
