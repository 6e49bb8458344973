using Google.GData.Client;

namespace Zaltatra.Forms.Client
{
    /// <summary>
    /// Query for the document types feed
    /// </summary>
    public class DocumentTypeQuery : BaseQuery
    {
        public static readonly string FEED_PATH = "api/doctypes";

        /// <summary>
        /// Default constructor
        /// </summary>
        public DocumentTypeQuery() { }

        /// <summary>
        /// Constructor to initialize a query with the base uri
        /// </summary>
        public DocumentTypeQuery(string baseUri) : base(baseUri, FEED_PATH) { }

        /// <summary>
        /// Constructor to initialize a query with the base uri and queryUri
        /// </summary>
        public DocumentTypeQuery(string baseUri, string queryUri) : base(baseUri, queryUri != null ? queryUri : FEED_PATH) { }

        public override string GetFeedPath()
        {
            return FEED_PATH;
        }

    }

}
