using System;
using System.Diagnostics.CodeAnalysis;

using Google.GData.Client;

namespace Zaltatra.Forms.Client
{
    /// <summary>
    /// Query object for a schemas' feed
    /// </summary>
    public class SchemaQuery : BaseQuery
    {
        #region Constants

        #region FEED_PATH
        /// <summary>
        /// API path to get the feed of all schemas
        /// </summary>
        public static readonly string FEED_PATH = "api/schemas";
        #endregion

        /// <summary>
        /// Constructs a schema query.
        /// </summary>
        public SchemaQuery()
        {
        }

        /// <summary>
        /// Constructs a schema query from the specified Uri and filter.
        /// </summary>
        public SchemaQuery(string baseUri) : base(baseUri, FEED_PATH)
        {
        }

        /// <summary>
        /// Constructs a schema query from the specified Uri and filter.
        /// </summary>
        public SchemaQuery(string baseUri, string queryUri) : base(baseUri, (queryUri != null) ? queryUri : FEED_PATH)
        {
        }
        #endregion

        /// <summary>
        /// The path is relative and is combined with the base URI given to the constructors.
        /// </summary>
        public override string GetFeedPath()
        {
            return FEED_PATH;
        }
    }
}
