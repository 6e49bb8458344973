/*
 * Feed of control entries that carries an owner extension naming a form; Owner resolves that id
 * into a FormEntry through the service.
 */
using System;
using Google.GData.Client;
using Google.GData.Extensions;

namespace Zaltatra.Forms.Client
{
    public class ControlFeed : BaseFeed<ControlFeed, ControlEntry, ControlQuery>
    {
        public ControlFeed(Uri uriBase, FormsService service) : base(uriBase, service)
        {
            /// Add ownerextension
            this.AddExtension(OwnerIdExtension.FactoryInstance);
            // Registers the owner extension for parsing and adds an empty instance to the feed's
            // extension elements.
            this.ExtensionElements.Add(new OwnerIdExtension());
        }

        public String OwnerId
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

        public FormEntry Owner
        {
            get
            {
                if (Service == null)
                {
                    return null;
                }
                if (string.IsNullOrEmpty(this.OwnerId))
                {
                    return null;
                }

                // Null when there is no service or no owner id; otherwise each read asks
                // FormsService for the form again.
                return FormsService.GetForm(this.OwnerId);
            }
        }

        /// <summary>
        /// Handles feed extensions.
        /// </summary>
        /// <param name="e"></param>
        /// <param name="parser"></param>
        protected override void HandleExtensionElements(ExtensionElementEventArgs e, AtomFeedParser parser)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            // We handle owner itentificator here
            if (!Util.ParseAndReplaceExtension(e, parser))
            {
                // Reached only for elements that Util.ParseAndReplaceExtension did not handle.
                base.HandleExtensionElements(e, parser);
            }
        }
    }
}
