using System;

using Google.GData.Client;

namespace Zaltatra.Forms.Client
{
    /// <summary>
    /// A TaskFeed represents zaltatra workflow tasks.
    /// </summary>
    public class TaskFeed : BaseSubmissionFeed<TaskFeed, TaskEntry, TaskQuery>
    {

        /// <summary>
        /// Constructs a task feed.
        /// </summary>
        public TaskFeed(Uri uriBase, FormsService service)
            : base(uriBase, service)
        {
        } 

        /// <summary>
        /// Gets the task list link for the task feed.
        /// </summary>
        /// <returns>The task list link for the task feed.</returns>
        public AtomLink TaskListLink
        {
            get
            {
                // Looks for an HTML link, not an Atom one, since it points at a page; null when
                // absent.
                return Links.FindService(FormsConstants.REL_TASKLIST, FormsConstants.LINKTYPE_HTML);
            }
        }

        /// <summary>
        /// Gets the task list embed link for the task feed.
        /// </summary>
        /// <returns>The task list embed link for the task feed.</returns>
        public AtomLink TaskListEmbedLink
        {
            get
            {
                // HTML link for embedding the task list; null when the server omits it.
                return Links.FindService(FormsConstants.REL_TASKLIST_EMBED, FormsConstants.LINKTYPE_HTML);
            }
        }
	}
}
