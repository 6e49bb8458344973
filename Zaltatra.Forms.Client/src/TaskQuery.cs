using System;
using System.Diagnostics.CodeAnalysis;

using Google.GData.Client;

namespace Zaltatra.Forms.Client
{
    /// <summary>
    /// Query object for a tasks' feed
    /// </summary>
    public class TaskQuery : BaseSubmissionQuery
    {
        #region Constants

        #region FEED_PATH
        /// <summary>
        /// API path to get the feed of all tasks
        /// </summary>
        public static readonly string FEED_PATH = "api/tasks";
        #endregion

        /// <summary>
        /// Constructs a task query.
        /// </summary>
        public TaskQuery()
        {
        }

        /// <summary>
        /// Constructs a task query from the specified Uri and filter.
        /// </summary>
        public TaskQuery(string baseUri) : base(baseUri, FEED_PATH)
        {
        }

        /// <summary>
        /// Constructs a task query from the specified Uri and filter.
        /// </summary>
        public TaskQuery(string baseUri, string queryUri) : base(baseUri, (queryUri != null) ? queryUri : FEED_PATH)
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
