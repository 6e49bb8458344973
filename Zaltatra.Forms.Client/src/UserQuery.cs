using System;
using System.Diagnostics.CodeAnalysis;

using Google.GData.Client;

namespace Zaltatra.Forms.Client
{
    /// <summary>
    /// Query object for a users' feed
    /// </summary>
    public class UserQuery : BaseQuery
    {
        #region Constants

        #region FEED_PATH
        /// <summary>
        /// API path to get the feed of all users
        /// </summary>
        public static readonly string FEED_PATH = "api/users";
        #endregion

        /// <summary>
        /// Constructs a user query.
        /// </summary>
        public UserQuery()
        {
        }

        /// <summary>
        /// Constructs a user query from the specified Uri and filter.
        /// </summary>
        public UserQuery(string baseUri) : base(baseUri, FEED_PATH)
        {
        }

        /// <summary>
        /// Constructs a query from the specified Uri and filter.
        /// </summary>
        public UserQuery(string baseUri, string queryUri) : base(baseUri, (queryUri != null) ? queryUri : FEED_PATH)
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
