using System;
using System.Diagnostics.CodeAnalysis;

using Google.GData.Client;

namespace Zaltatra.Forms.Client
{
    /// <summary>
    /// Query object for a styles' feed
    /// </summary>
    public class StyleQuery : BaseQuery
    {
        #region Constants

        #region FEED_PATH
        /// <summary>
        /// API path to get the feed of all styles
        /// </summary>
        public static readonly string FEED_PATH = "api/styles";
        #endregion

        /// <summary>
        /// Constructs a style query.
        /// </summary>
        public StyleQuery()
        {
        }

        /// <summary>
        /// Constructs a style query from the specified Uri and filter.
        /// </summary>
        public StyleQuery(string baseUri)
            : base(baseUri, FEED_PATH)
        {
        }

        /// <summary>
        /// Constructs a query from the specified Uri and filter.
        /// </summary>
        public StyleQuery(string baseUri, string queryUri)
            : base(baseUri, (queryUri != null) ? queryUri : FEED_PATH)
        {
        }
        #endregion

        /// <summary>
        /// Relative path joined to the base URI.
        /// </summary>
        public override string GetFeedPath()
        {
            return FEED_PATH;
        }
    }
}
