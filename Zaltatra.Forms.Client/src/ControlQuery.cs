namespace Zaltatra.Forms.Client
{
    /// <summary>
    /// Query for the control feed. A null query URI falls back to FEED_PATH, which is resolved
    /// against the base URI.
    /// </summary>
    public class ControlQuery : BaseQuery
    {
        #region Constructors
        /// <summary>
        /// Constructs a default Forms Control query object. The query
        /// object will use the default feed path which is “Control feed path”.
        ///  </summary>
        ///  <returns>The new Forms Control query object</returns>
        public ControlQuery() { }

        /// <summary>
        /// Constructs a Forms Control query object with the specified
        /// query URI. The query object will use the default feed path which is 
        /// the “Control feed path”.
        ///  </summary>
        ///  <param name='baseUri'>This is the URI to the base feed
        ///  to query against.</param>
        ///  <returns>The new Forms Control query object</returns>
        public ControlQuery(string baseUri) : base(baseUri, FEED_PATH) { }

        /// <summary>
        /// Constructs a Forms Control query object with the specified
        /// base and specific queries.
        ///  </summary>
        ///  <param name='baseUri'>This is the URI to the base feed
        ///  to query against.</param>
        ///  <param name='queryUri'>This is a specific URI to query 
        ///  against. If this URI is null, then the object will use the default 
        ///  feed path.</param>
        ///  <returns>The new Forms Control query object</returns>
        public ControlQuery(string baseUri, string queryUri) : base(baseUri, (queryUri != null ? queryUri : FEED_PATH)) { }
        #endregion

        /// <summary>
        /// PATH to the control feed
        /// </summary>
        public static readonly string FEED_PATH = "api/controls";     
        
        /// <summary>
        /// Returns the feed path.
        /// </summary>
        /// <returns></returns>
        public override string GetFeedPath()
        {
            // Returns the fixed path even when the constructor was given a different query URI.
            return FEED_PATH;
        }
    }
}
