using Google.GData.Client;

// namespace used for generating custom code
using Zaltatra.Forms.Client;


namespace Zaltatra.Forms.Client
{
    /// <summary>
    /// The extended query class containing Zaltatra Forms specific query parameters
    /// </summary>
    public class FormQuery : BaseQuery
    {
        /// <summary>
        /// Feed relative path
        /// </summary>
        public static readonly string FEED_PATH = "api/forms";

        /// <summary>
        /// Default constructor
        /// </summary>
        public FormQuery()
        { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="baseUri">the uri for the feed</param>
        public FormQuery(string baseUri)
            : base(baseUri, FEED_PATH)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="baseUri">the uri for the feed</param>
        /// <param name="queryUri">a query uri</param>
        public FormQuery(string baseUri, string queryUri)
            : base(baseUri, queryUri != null ? queryUri : FormQuery.FEED_PATH)
        {
        }

        /// <summary>
        /// Returns the relative path for the default feed.
        /// </summary>
        /// <returns>relative path</returns>
        public override string GetFeedPath()
        {
            // Always the default forms feed path, whatever query path the instance was built with.
            return FormQuery.FEED_PATH;
        }
    }
}
