using System;

using Google.GData.Client;

namespace Zaltatra.Forms.Client
{
    /// <summary>
    /// A SchemaEntry represents a zaltatra schema.
    /// </summary>
    public class SchemaEntry : BaseEntry<SchemaEntry>
    {
        #region Constants

        #region ENTRY_PATH
        /// <summary>
        /// API path for creating a schema entry from a schema id.
        /// </summary>
        public static readonly string ENTRY_PATH = "api/schemas?id=";
        #endregion

        #region SCHEMA_CATEGORY
        /// <summary>
        /// Category for schema entries.
        /// </summary>
        public static readonly AtomCategory SCHEMA_CATEGORY =
            new AtomCategory(FormsConstants.Schema, new AtomUri("http://schemas.google.com/g/2005#kind"));
        #endregion

        #region Schema_CATEGORY
        /// <summary>
        /// Category for schema entries.
        /// </summary>
        [Obsolete("This variable will be removed in a future release.  Use SCHEMA_CATEGORY instead")]
        public static readonly AtomCategory Schema_CATEGORY =
            new AtomCategory(FormsConstants.Schema, new AtomUri("http://schemas.google.com/g/2005#kind"));
        #endregion

        #endregion

        /// <summary>
        /// Constructs a schema entry.
        /// </summary>
        public SchemaEntry() : base()
        {
            // The kind category is added here so a new entry sent to the server already carries
            // its schema kind.
            Categories.Add(SCHEMA_CATEGORY);
            // The factory is registered before parsing so an incoming owner element is read into
            // an OwnerIdExtension instead of a generic element.
            AddExtension(OwnerIdExtension.FactoryInstance);

            AddExtension(SystemExtension.FactoryInstance);

            // Placeholder elements with no value give the getters and setters an element to find
            // before any value has been parsed or set.
            ExtensionElements.Add(new OwnerIdExtension());//value is null
            ExtensionElements.Add(new SystemExtension()); //value is null
        }

        #region Public properties

        #region OwnerId
        /// <summary>
        /// Access to the application that the schema belongs to.
        /// </summary>
        /// <returns>
        /// Id of the schema entry owner or null.
        /// </returns>
        public string OwnerId
        {
            get
            {
                // Owners of schemas, styles and submissions share the fdata namespace.
                var value = GetExtensionValue(FormsConstants.XmlElementOwner, FormsConstants.NSGForms);
                return value;
            }
            set
            {
                SetExtensionValue(FormsConstants.XmlElementOwner, FormsConstants.NSGForms, value);
            }
        } 
        #endregion
        /// <summary>
        /// Gets the ApplicationEntry owner of the schema entry
        /// </summary>
        public ApplicationEntry Owner
        {
            get
            {
                // Without a service there is nothing to query, so a detached entry reports no
                // owner rather than failing.
                if (Service == null)
                    return null;

                string ownerId = OwnerId;

                // An empty owner id is treated like a missing one, so no request is made for it.
                if (String.IsNullOrEmpty(ownerId))
                    return null;

                // Each read of this property makes a server request; callers that need it
                // repeatedly should keep the result.
                return FormsService.GetApplication(ownerId);
            }
        }

        /// <summary>
        /// Gets whether this is a system schema
        /// </summary>
        public bool IsSystem
        {
            get
            {
                SystemExtension ext = FindExtension(FormsConstants.XmlElementSystem, FormsConstants.NSGForms) as SystemExtension;
                // A missing system element counts as not system.
                return ext != null && ext.IsSystem;
            }
        }

        public DocumentTypeFeed DocumentTypeFeed
        {
            // Each read fetches the linked feed again from the server.
            get { return this.FormsService.GetLinkedFeed<DocumentTypeFeed, DocumentTypeEntry, DocumentTypeQuery>(DocumentTypeFeedLink); }
        }
	    

        public AtomLink DocumentTypeFeedLink
        {
            // Finds the link with the doctypes relation and Atom media type; the result may be
            // null when the server sends no such link.
            get { return Links.FindService(FormsConstants.FeedDocumentType, FormsConstants.LINKTYPE_ATOM_XML); }
        }
        #endregion

        /// <summary>
        /// Gets the URI used for retrieving a SchemaEntry using the specified id.
        /// </summary>
        /// <param name="id">The schema id to retrieve</param>
        /// <returns>The URI used to retrieve a SchemaEntry using the specified id.</returns>
        public static string GetEntryUri(string id)
        {
            // The id is appended as is, without URL encoding, so an id with reserved characters
            // changes the query string.
            return ENTRY_PATH + id;
        }
        /// <summary>
        /// Gets the URI used for retrieving this schema entry from the server.
        /// </summary>
        /// <returns></returns>
        public override string GetEntryUri()
        {
            // Uses the full id URI of this entry as the id parameter.
            return GetEntryUri(Id.Uri.ToString());
        }

        #region Parse
        /// <summary>
        /// Private helper function for parsing various extension elements.
        /// </summary>
        public override void Parse(ExtensionElementEventArgs e, AtomFeedParser parser)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            // Known extension elements are parsed and replace the placeholder from the
            // constructor; anything else goes to the base parser.
            if (!Util.ParseAndReplaceExtension(e, parser)) 
            {
                base.Parse(e, parser);
            }
        } 
        #endregion
    }
}
