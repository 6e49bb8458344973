using System;

using Google.GData.Client;


namespace Zaltatra.Forms.Client
{
    /// <summary>
    /// A StyleFeed represents a zaltatra styles.
    /// </summary>
    public class StyleFeed : BaseFeed<StyleFeed, StyleEntry, StyleQuery>
    {
        #region Constructor
        /// <summary>
        /// Constructs a style feed.
        /// </summary>
        public StyleFeed(Uri uriBase, FormsService service)
            : base(uriBase, service)
		{
            // Feed-level owner element, placeholder until parsed or set.
            AddExtension(OwnerIdExtension.FactoryInstance);

            ExtensionElements.Add(new OwnerIdExtension());//value is null
		}


        #endregion

        #region Public properties

        #region OwnerId
        /// <summary>
        /// Access to the application or user that the style feed's entries belong to.
        /// </summary>
        /// <returns>
        /// Id of the application that owns the entries in the style feed, or null if
        /// the feed is not filtered by an application.
        /// </returns>
        public string OwnerId
        {
            get
            {
                // Null when the feed is not filtered to one owner.
                var value = GetExtensionValue(FormsConstants.XmlElementOwner, FormsConstants.NSGForms);
                return value;
            }
            set
            {
                SetExtensionValue(FormsConstants.XmlElementOwner, FormsConstants.NSGForms, value);
            }
        } 
        #endregion
        #endregion

        #region GetOwner
        /// <summary>
        /// Gets the owner of the style entries in this feed.
        /// </summary>
        /// <typeparam name="TOwner">The type of owner</typeparam>
        /// <returns>An entry of the specified type of the owner of the style entries in this feed or null</returns>
        public TOwner GetOwner<TOwner>()
            where TOwner : AbstractEntry
        {
            // A feed with no service or no owner id returns null for either owner type.
            if (Service == null)
                return default(TOwner);

            string ownerId = OwnerId;

            if (String.IsNullOrEmpty(ownerId))
                return default(TOwner);

            // The caller must know whether the owner is a user or an application; asking for the
            // wrong one still queries with the same id and the cast yields null.
            if (typeof(UserEntry) == typeof(TOwner))
                return (FormsService.GetUser(ownerId) as TOwner);
            else if (typeof(ApplicationEntry) == typeof(TOwner))
                return (FormsService.GetApplication(ownerId) as TOwner);
            else
                throw new ArgumentException(String.Format("{0} is an invalid owner type for Style feed.", typeof(TOwner).Name));
        } 
        #endregion

        #region Insert
        /// <summary>
        /// Inserts a new entry into this feed
        /// </summary>
        /// <param name="newEntry">The entry template to insert</param>
        /// <returns>The new instance of the inserted entry within this feed or null</returns>
        public override TEntry Insert<TEntry>(TEntry newEntry)
        {
            // Plain inserts are blocked because a style must come with its file content;
            // UploadStyle calls base.Insert directly to get past this override.
            throw new NotSupportedException(
                String.Format("{0} It is not possible to insert a new, empty style. Insert a file or MediaFileSource containing an existing style instead.", GetType().Name)
                );
        } 
        #endregion

        /// <summary>
        /// Private helper function for parsing various extension elements.
        /// </summary>
        protected override void HandleExtensionElements(ExtensionElementEventArgs e,
            AtomFeedParser parser)
        {
            // Unlike the other feeds, a null argument here is passed on to the helper unchecked.
            if (!Util.ParseAndReplaceExtension(e, parser))
            {
                base.HandleExtensionElements(e, parser);
            }
        }

        /// <summary>
        /// Uploads a style and inserts it into the feed.  
        /// Replaces a style having the same name if it exists.
        /// </summary>
        /// <param name="fileName">name of the style file on local file system</param>
        /// <returns>new entry or null</returns>
        public StyleEntry UploadStyle(string fileName)
        {
            // The default replaces an existing style of the same name.
            return UploadStyle(fileName, true);
        }

        /// <summary>
        /// Uploads a style and inserts it into the feed.  
        /// </summary>
        /// <param name="fileName">name of the style file on local file system</param>
        /// <param name="replace">indicates if style should be replaced if it exists or not</param>
        /// <returns>new entry or null</returns>
        public StyleEntry UploadStyle(string fileName, bool replace)
        {
            // The replace flag travels as an override parameter inside the content type string, so
            // the server reads it from the media type, for example
            // "text/plain;charset=utf-8;override=true".
            var mfs = new MediaFileSource(fileName, "text/plain;charset=utf-8;override=" + (replace ? "true" : "false"));
            return UploadStyle(mfs);
        }
		       

        /// <summary>
        /// Uploads a style and inserts it into the feed.  
        /// </summary>
        /// <param name="source">the source containing the style to upload, or null</param>
        /// <returns>new entry or null</returns>
        public StyleEntry UploadStyle(MediaFileSource source)
        {
            // The entry takes the feed's owner, so the style is stored under the same application
            // or user the feed belongs to.
            var styleEntry = CreateEntry();
            styleEntry.MediaSource = source;
            styleEntry.OwnerId = this.OwnerId;
            
            // Calls the base Insert because this class's own Insert always throws.
            styleEntry = base.Insert(styleEntry); 
            return styleEntry;
        }
	}
}
