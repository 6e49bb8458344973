using System;
using Google.GData.Client;

namespace Zaltatra.Forms.Client
{
    /// <summary>
    /// This is a DocumentTypeEntry.  The API has not been finalized
    /// </summary>
    public class DocumentTypeEntry : BaseEntry<DocumentTypeEntry>
    {
        /// <summary>
        /// Container for a standard document type category.
        /// </summary>
        public static readonly AtomCategory DOCUMENT_TYPE_CATEGORY =
            new AtomCategory("http://schemas.zaltatra.com/fdata/2008#doctypes", new AtomUri("http://schemas.google.com/g/2005#kind"));

        [Obsolete("This variable will be removed in a future release.  Use DOCUMENT_TYPE_CATEGORY instead")]
        public static readonly AtomCategory DocumentType_CATEGORY =
            new AtomCategory("http://schemas.zaltatra.com/fdata/2008#doctypes", new AtomUri("http://schemas.google.com/g/2005#kind"));

        public static readonly string ENTRY_PATH = "api/doctypes?id=";

        /// <summary>
        /// Default constructor
        /// </summary>
        public DocumentTypeEntry()
            : base()
        {
            // The owner extension is registered and added up front so OwnerId has an element to
            // read and write.
            Categories.Add(DOCUMENT_TYPE_CATEGORY);
            AddExtension(OwnerIdExtension.FactoryInstance);
            ExtensionElements.Add(new OwnerIdExtension());

        }

        /// <summary>
        /// Gets or sets the guid representing the account that this
        /// document type belongs to.  This is the underlying extension
        /// attribute on the element
        /// </summary>
        public string OwnerId
        {
            get
            {
                return GetExtensionValue("owner", "http://schemas.zaltatra.com/fdata/2008");
            }
            set
            {
                SetExtensionValue("owner", "http://schemas.zaltatra.com/fdata/2008", value);
            }
        }

        /// <summary>
        /// Gets the app entry referred to by OwnerId. 
        /// </summary>
        public ApplicationEntry Owner
        {
            get
            {
                // Returns null when no service is attached or no owner id is set. The lookup
                // itself goes through FormsService.GetApplication.
                if (null == Service)
                {
                    return null;
                }
                if (string.IsNullOrEmpty(OwnerId))
                {
                    return null;
                }
                else
                {
                    return FormsService.GetApplication(OwnerId);
                }
            }
        }

        public static string GetEntryUri(string id)
        {
            return (ENTRY_PATH + id);
        }

        /// <summary>
        /// Convenience function to get the entry URI of this entry.
        /// </summary>
        /// <returns>The Uri to GET the entry, PUT updates, or DELETE the entry</returns>
        public override string GetEntryUri()
        {
            return GetEntryUri(Id.Uri.ToString());
        }

        public override void Parse(ExtensionElementEventArgs e, AtomFeedParser parser)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            if (!Util.ParseAndReplaceExtension(e, parser))
            {
                base.Parse(e, parser);
            }
        }

        /// <summary>
        /// Document types are read-only through this client, so every update throws.
        /// </summary>
        public override AtomEntry Update()
        {
            throw new NotSupportedException(string.Format(
                "{0} updates are not supported.", GetType().Name));
        }

    }
}
