using System;

using Google.GData.Client;

namespace Zaltatra.Forms.Client
{
    /// <summary>
    /// A SubmissionFeed represents zaltatra submissions.
    /// </summary>
    public class SubmissionFeed : BaseSubmissionFeed<SubmissionFeed, SubmissionEntry, SubmissionQuery>
    {
        /// <summary>
        /// Constructs a submission feed.
        /// </summary>
        public SubmissionFeed(Uri uriBase, FormsService service)
            : base(uriBase, service)
        {
            // The owner of a submission feed is a form type, not an application.
            AddExtension(OwnerIdExtension.FactoryInstance);

            ExtensionElements.Add(new OwnerIdExtension());//value is null
        }

        #region Public properties
        #region OwnerId
        /// <summary>
        /// Access to the formType that the submission belongs to.
        /// </summary>
        /// <returns>
        /// Id of the form type owner or null.
        /// </returns>
        public string OwnerId
        {
            get
            {
                // Null when the feed is not filtered to a single form type.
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
        /// Gets the FormTypeEntry owner of the submission feed
        /// </summary>
        public FormTypeEntry Owner
        {
            get
            {
                // Null for a detached feed or empty owner id; otherwise a server request per read.
                if (Service == null)
                    return null;

                string ownerId = OwnerId;

                if (String.IsNullOrEmpty(ownerId))
                    return null;

                return FormsService.GetFormType(ownerId);
            }
        } 
        #endregion

        /// <summary>
        /// Private helper function for parsing various extension elements.
        /// </summary>
        protected override void HandleExtensionElements(ExtensionElementEventArgs e,
            AtomFeedParser parser)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            // Known extensions are replaced; others go to the base submission feed.
            if (!Util.ParseAndReplaceExtension(e, parser))
            {
                base.HandleExtensionElements(e, parser);
            }
        }
	}
}
