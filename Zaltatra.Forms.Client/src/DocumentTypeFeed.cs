using System;
using Google.GData.Client;

namespace Zaltatra.Forms.Client
{
    /// <summary>
    /// Data model for the document types of the zaltatra service
    /// </summary>
    public class DocumentTypeFeed : BaseFeed<DocumentTypeFeed, DocumentTypeEntry, DocumentTypeQuery>
    {
        /// <summary>
        /// The constructor.  See service is not available within this class
        /// </summary>
        public DocumentTypeFeed(Uri uriBase, FormsService service)
            : base(uriBase, service)
        {
            // The feed carries its own owner element, separate from the entries' owner elements.
            AddExtension(OwnerIdExtension.FactoryInstance);
            ExtensionElements.Add(new OwnerIdExtension());
        }

        /// <summary>
        /// Gets or sets the guid representing the account that these
        /// document types belong to.  This is the underlying extension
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

        /// <summary>
        /// Handle any of the zaltatra custom extension parsing
        /// </summary>
        /// <param name="e">The event data</param>
        /// <param name="parser">The atom feed parser handling the entries in this feed</param>
        protected override void HandleExtensionElements(ExtensionElementEventArgs e, AtomFeedParser parser)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            // Zaltatra extensions are handled here first. Other elements go on to the GData base
            // handling.
            if (!Util.ParseAndReplaceExtension(e, parser))
            {
                base.HandleExtensionElements(e, parser);
            }
        }
    }
}
