using System;

using Google.GData.Client;

namespace Zaltatra.Forms.Client
{
    /// <summary>
    /// A TaskEntry represents a zaltatra workflow task.
    /// </summary>
    public class TaskEntry : BaseSubmissionEntry<TaskEntry>
    {
        #region ENTRY_PATH
        /// <summary>
        /// API path for creating a task entry from a task id.
        /// </summary>
        public static readonly string ENTRY_PATH = "api/tasks?id=";
        #endregion

        /// <summary>
        /// Constructs a task entry.
        /// </summary>
        public TaskEntry() : base()
        {
        }

        #region GetEntryUri
        /// <summary>
        /// Gets the URI used for creating a TaskEntry using the specified id.
        /// </summary>
        /// <param name="id">The task id uri to create</param>
        /// <returns>The URI used to create a TaskEntry using the specified id.</returns>
        public static string GetEntryUri(string id)
        {
            // Id appended without encoding.
            return ENTRY_PATH + id;
        }
        /// <summary>
        /// Gets the URI used for updating this task entry.
        /// </summary>
        /// <returns></returns>
        public override string GetEntryUri()
        {
            // Tasks share the submission base type but use their own tasks endpoint.
            return GetEntryUri(Id.Uri.ToString());
        }
        #endregion
    }
}
