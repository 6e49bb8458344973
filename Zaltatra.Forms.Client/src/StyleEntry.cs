using System;
using System.Diagnostics.CodeAnalysis;

using Google.GData.Client;

namespace Zaltatra.Forms.Client
{
    /// <summary>
    /// A StyleEntry represents a zaltatra style.
    /// </summary>
    public class StyleEntry : BaseEntry<StyleEntry>
    {
        #region Constants

        #region ENTRY_PATH
        /// <summary>
        /// API path for creating a style entry from a style id.
        /// </summary>
        public static readonly string ENTRY_PATH = "api/styles?id=";
        #endregion

        #region STYLE_CATEGORY
        /// <summary>
        /// Category for style entries.
        /// </summary>
        public static readonly AtomCategory STYLE_CATEGORY =
            new AtomCategory(FormsConstants.Style, new AtomUri("http://schemas.google.com/g/2005#kind"));
	    #endregion
        #endregion

        /// <summary>
        /// Constructs a style entry.
        /// </summary>
        public StyleEntry()
            : base()
        {
            // The style kind category marks the entry type for the server.
            Categories.Add(STYLE_CATEGORY);
            AddExtension(OwnerIdExtension.FactoryInstance);

            // Placeholder owner element so OwnerId can be set before any parse.
            ExtensionElements.Add(new OwnerIdExtension());//value is null
        }

        #region Public properties

        #region OwnerId
        /// <summary>
        /// Access to the application or user that the style belongs to.
        /// </summary>
        /// <returns>
        /// Id of the style entry owner or null.
        /// </returns>
        public string OwnerId
        {
            get
            {
                // Style owners use the fdata namespace, as schemas and submissions do.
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

        /// <summary>
        /// Gets the URI used for retrieving a StyleEntry using the specified id.
        /// </summary>
        /// <param name="id">The style id to retrieve</param>
        /// <returns>The URI used to retrieve a StyleEntry using the specified id.</returns>
        public static string GetEntryUri(string id)
        {
            // The id is concatenated without encoding.
            return ENTRY_PATH + id;
        }
        /// <summary>
        /// Gets the URI used for retrieving this style entry from the server.
        /// </summary>
        /// <returns></returns>
        public override string GetEntryUri()
        {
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

            // Known extensions replace the constructor placeholders; others are parsed by the base
            // class.
            if (!Util.ParseAndReplaceExtension(e, parser)) 
            {
                base.Parse(e, parser);
            }
        } 
        #endregion
        #region Update
        /// <summary>
        /// Styles cannot be updated in place; they are replaced by uploading a file through the
        /// style feed.
        /// </summary>
        public override AtomEntry Update()
        {
            throw new NotSupportedException(String.Format("{0} updates are not supported.", GetType().Name));
        } 
        #endregion

        /// <summary>
        /// Gets the owner of this style entry
        /// </summary>
        /// <typeparam name="TOwner">The type of owner</typeparam>
        /// <returns>An entry of the specified type of the owner of this style entry or null</returns>
        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter")]
        public TOwner GetOwner<TOwner>()
            where TOwner : AbstractEntry
        {
            // Returns null for a detached entry or one without an owner id.
            if (Service == null)
                return default(TOwner);

            string ownerId = OwnerId;

            if (String.IsNullOrEmpty(ownerId))
                return default(TOwner);

            // Only UserEntry and ApplicationEntry are valid owners; the type argument decides
            // which lookup runs, and any other type throws ArgumentException.
            if (typeof(UserEntry) == typeof(TOwner))
                return (FormsService.GetUser(ownerId) as TOwner);
            else if (typeof(ApplicationEntry) == typeof(TOwner))
                return (FormsService.GetApplication(ownerId) as TOwner);
            else
                throw new ArgumentException(String.Format("{0} is an invalid owner type for Style entry.", typeof(TOwner).Name));
        }
    }
}
