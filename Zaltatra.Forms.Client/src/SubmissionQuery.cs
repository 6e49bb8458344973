using System;
using System.Diagnostics.CodeAnalysis;

using Google.GData.Client;

namespace Zaltatra.Forms.Client
{
    /// <summary>
    /// Query object for a submissions' feed
    /// </summary>
    public class SubmissionQuery : BaseSubmissionQuery
    {
        #region Constants

        #region FEED_PATH
        /// <summary>
        /// API path to get the feed of all submissions
        /// </summary>
        public static readonly string FEED_PATH = "api/submissions";
        #endregion

        /// <summary>
        /// Constructs a submission query.
        /// </summary>
        public SubmissionQuery()
        {
        }

        /// <summary>
        /// Constructs a submission query from the specified Uri and filter.
        /// </summary>
        public SubmissionQuery(string baseUri) : base(baseUri, FEED_PATH)
        {
        }

        /// <summary>
        /// Constructs a submission query from the specified Uri and filter.
        /// </summary>
        public SubmissionQuery(string baseUri, string queryUri) : base(baseUri, (queryUri != null) ? queryUri : FEED_PATH)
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
