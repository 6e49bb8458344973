using System;
using System.Linq;
using System.Xml.Serialization;

using Google.GData.Client;

// namespace used for generating custom code
using Zaltatra.Forms.Client;


namespace Zaltatra.Forms.Client
{
    /// <summary>
    /// The extended feed class containing Zaltatra Forms specific feed
    /// </summary>
    public class FormFeed : BaseFeed<FormFeed, FormEntry, FormQuery>
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="uriBase"></param>
        /// <param name="service"></param>
        public FormFeed(Uri uriBase, FormsService service)
            : base(uriBase, service)
        {
            // The owner extension is registered and an instance is added up front, so OwnerId can
            // be read and set before any owner element has been parsed.
            AddExtension(OwnerIdExtension.FactoryInstance);
            ExtensionElements.Add(new OwnerIdExtension());
        }

        /// <summary>
        /// Gets or sets the owner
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
        /// Gets the Owner entry
        /// </summary>
        public FormTypeEntry Owner
        {
            get
            {
                if (Service == null)
                {
                    return null;
                }

                if (String.IsNullOrEmpty(OwnerId))
                {
                    return null;
                }
                // The owner entry is fetched from the service each time this property is read. It
                // is null when there is no service or no owner id.
                return this.FormsService.GetFormType(OwnerId);
            }
        }

        /// <summary>
        /// Parses extension element
        /// </summary>
        /// <param name="e">parameters from events in the atom parsers that can be used to get anything from an xml node to an extension factory.</param>
        /// <param name="parser">the parser</param>
        protected override void HandleExtensionElements(ExtensionElementEventArgs e, AtomFeedParser parser)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            // Extensions with a registered factory replace the existing element. Only those the
            // helper does not handle go to the default GData handling.
            if (!Util.ParseAndReplaceExtension(e, parser))
            {
                base.HandleExtensionElements(e, parser);
            }
        }
    }
}
