using System;

using Google.GData.Client;

namespace Zaltatra.Forms.Client
{
    /// <summary>
    /// A UserEntry represents a zaltatra user.
    /// </summary>
    public class UserEntry : BaseEntry<UserEntry>
    {
        #region Constants

        #region ENTRY_PATH
        /// <summary>
        /// API path for creating a user entry from a user id.
        /// </summary>
        public static readonly string ENTRY_PATH = "api/users?id=";
        #endregion

        #region USER_CATEGORY
        /// <summary>
        /// Category for user entries.
        /// </summary>
        public static readonly AtomCategory USER_CATEGORY =
            new AtomCategory(FormsConstants.User, new AtomUri("http://schemas.google.com/g/2005#kind"));
        #endregion

        #region User_CATEGORY
        /// <summary>
        /// Category for user entries.
        /// </summary>
        [Obsolete("This variable will be removed in a future release.  Use USER_CATEGORY instead")]
        public static readonly AtomCategory User_CATEGORY =
            new AtomCategory(FormsConstants.User, new AtomUri("http://schemas.google.com/g/2005#kind"));
        #endregion

        #endregion

        /// <summary>
        /// Constructs a user entry.
        /// </summary>
        public UserEntry()
            : base()
        {
            // User entries carry only the kind category and no owner extension.
            Categories.Add(USER_CATEGORY);
        }

        #region Public properties

        #region Feeds
        /// <summary>
        /// Gets the ApplicationFeed that this user has access to.
        /// </summary>
        /// <returns></returns>
        public ApplicationFeed ApplicationFeed
        {
            // Each read fetches the linked feed again.
            get { return this.FormsService.GetLinkedFeed<ApplicationFeed, ApplicationEntry, ApplicationQuery>(ApplicationFeedLink); }
        }
        /// <summary>
        /// Gets the link to the applications that this user has access to.
        /// </summary>
        /// <returns></returns>
        public AtomLink ApplicationFeedLink
        {
            // The link may be null when the server does not expose applications for this user.
            get { return Links.FindService(FormsConstants.FeedApplication, FormsConstants.LINKTYPE_ATOM_XML); }
        }

        /// <summary>
        /// Gets the TaskFeed for this user
        /// </summary>
        /// <returns></returns>
        public TaskFeed TaskFeed
        {
            get { return this.FormsService.GetLinkedFeed<TaskFeed, TaskEntry, TaskQuery>(TaskFeedLink); }
        }
        /// <summary>
        /// Gets the link to the tasks for this user
        /// </summary>
        /// <returns></returns>
        public AtomLink TaskFeedLink
        {
            get { return Links.FindService(FormsConstants.REL_TASKS, FormsConstants.LINKTYPE_ATOM_XML); }
        }

        /// <summary>
        /// Gets the StyleFeed for this user
        /// </summary>
        /// <returns></returns>
        public StyleFeed StyleFeed
        {
            get { return this.FormsService.GetLinkedFeed<StyleFeed, StyleEntry, StyleQuery>(StyleFeedLink); }
        }
        /// <summary>
        /// Gets the link to the styles for this user
        /// </summary>
        /// <returns></returns>
        public AtomLink StyleFeedLink
        {
            get { return Links.FindService(FormsConstants.FeedStyle, FormsConstants.LINKTYPE_ATOM_XML); }
        } 
        #endregion
        #endregion

        #region GetEntryUri
        /// <summary>
        /// Gets the URI used for retrieving a UserEntry using the specified id.
        /// </summary>
        /// <param name="id">The user id to retrieve</param>
        /// <returns>The URI used to retrieve a UserEntry using the specified id.</returns>
        public static string GetEntryUri(string id)
        {
            // Id appended without encoding.
            return ENTRY_PATH + id;
        }
        /// <summary>
        /// Gets the URI used for retrieving this user entry from the server.
        /// </summary>
        /// <returns></returns>
        public override string GetEntryUri()
        {
            return GetEntryUri(Id.Uri.ToString());
        }
        #endregion
        #region Update
        /// <summary>
        /// Users are read only through this client; updates always throw.
        /// </summary>
        public override AtomEntry Update()
        {
            throw new NotSupportedException(String.Format("{0} updates are not supported.", GetType().Name));
        } 
        #endregion
    }
}
