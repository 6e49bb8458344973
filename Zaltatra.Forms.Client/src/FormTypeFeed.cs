using Google.GData.Client;
using Google.GData.Extensions;
using Google.GData.Extensions.MediaRss;

namespace Zaltatra.Forms.Client
{
    /// <summary>
    /// Entry API customization for defining feeds.
    /// </summary>
    public class FormTypeFeed : BaseFeed<FormTypeFeed, FormTypeEntry, FormTypeQuery>
    {
        /// <summary>
        /// Constructs a new FormTypeFeed instance.
        /// </summary>
        public FormTypeFeed(System.Uri uriBase, FormsService service) : base(uriBase, service) {
            AddExtension(OwnerIdExtension.FactoryInstance);
            ExtensionElements.Add(new OwnerIdExtension());
        }

        /// <summary>
        /// Gets the AtomCategory for a flow application.
        /// </summary>
        public static readonly AtomCategory FLOW_CATEGORY = new AtomCategory("FLOW");

        /// <summary>
        /// Gets the AtomCategory for a form application.
        /// </summary>
        public static readonly AtomCategory FORM_CATEGORY = new AtomCategory("FORM");

        /// <summary>
        /// Gets or set the application owner ID.
        /// </summary>
        public string OwnerId
        {
            get
            {
                return GetExtensionValue(FormsConstants.XmlElementOwner, FormsConstants.NSGForms);
            }
            set
            {
                SetExtensionValue(FormsConstants.XmlElementOwner, FormsConstants.NSGForms, value);
            }
        }

        /// <summary>
        /// Gets the owner for this feed.
        /// NOTE: Access to this field REQUIRES that the feed has been retrieved
        /// through FormsService.GetFormTypesForOwner(ApplicationEntry owner) 
        /// to set the Service within this instance, otherwise null is returned.
        /// </summary>
        public ApplicationEntry Owner
        {
            get
            {
                if (Service == null)
                {
                    return null ;
                } else if ( string.IsNullOrEmpty(OwnerId) ) {
                    return null;
                }
                return FormsService.GetApplication(OwnerId);
            }
        }

        /// <summary>
        /// Creates and POST a form type to the server via the MediaSource.
        /// </summary>
        /// <param name="fileName">the file name containing the xdp payload</param>
        /// <returns>newly created FormTypeEntry</returns>
        /// <returns><see cref="FormTypeEntry" /></returns>
        /// <deprecated>Use UploadAndInsertFormType or UploadAndCopyFormType or UploadAndReplaceFormType instead</deprecated>
        [System.Obsolete("This method is deprecated, please use UploadAndInsertFormType/UploadAndCopyFormType/UploadAndReplaceFormType methods instead")]
        public FormTypeEntry UploadFormType(string fileName)
        {
            return UploadFormType(fileName, true);
        }

        /// <param name="fileName">the file name containing the xdp payload</param>
        /// <param name="replace">boolean flag specifying to replace if the
        /// containing the xdp is an existing form type</param>
        /// <returns>newly created FormTypeEntry</returns>
        /// <deprecated>Use UploadAndInsertFormType or UploadAndCopyFormType or UploadAndReplaceFormType instead</deprecated>
        [System.Obsolete("This method is deprecated, please use UploadAndInsertFormType/UploadAndCopyFormType/UploadAndReplaceFormType methods instead")]
        public FormTypeEntry UploadFormType(string fileName, bool replace)
        {
            FormTypeEntry entry = CreateEntry();
            entry.MediaSource =  new MediaFileSource(
                    fileName, ApplicationFeed.MEDIA_SOURCE_TYPE + (!replace ? ";override=false" : ""));
            entry.OwnerId = OwnerId;
           	entry = Insert(entry); 
            return entry;
        }

        /// <summary>
        /// Creates and POST a form type to the server via the MediaSource.
        /// </summary>
        /// <param name="fileName">the file name containing the xdp payload</param>
        /// <param name="isForm">determines if FORM or FLOW being posted</param>
        /// <returns>newly created FormTypeEntry</returns>
        public FormTypeEntry UploadAndInsertFormType(string fileName, bool isForm)
        {
            MediaFileSource source = new MediaFileSource(fileName, ApplicationFeed.MEDIA_SOURCE_TYPE);
            return UploadFormType(source, isForm);
        }

        /// <summary>
        /// Creates and POST a form type to the server via the MediaSource
        /// </summary>
        /// <param name="isForm">determines if FORM or FLOW being posted</param>
        /// <param name="streamIn">stream for the xdp payload</param>
        /// <param name="slugHdrName">the optionally name extracted from the slug header</param>
        /// <returns>newly created FormTypeEntry</returns>
        public FormTypeEntry UploadAndInsertFormType(System.IO.Stream streamIn, bool isForm,
                                                     string slugHdrName = "")
        {
            MediaFileSource source = new MediaFileSource(
                    streamIn, slugHdrName, ApplicationFeed.MEDIA_SOURCE_TYPE);
            return UploadFormType(source, isForm);
        }

        /// <summary>
        /// Create and POST a form type to the server via the MediaSource. Set override=false
        /// </summary>
        /// <param name="fileName">the file name containing the xdp payload</param>
        /// <param name="isForm">determines if FORM or FLOW being posted</param>
        /// <returns>newly created FormTypeEntry</returns>
        public FormTypeEntry UploadAndCopyFormType(string fileName, bool isForm)
        {
            MediaFileSource source = new MediaFileSource(fileName,
                 ApplicationFeed.MEDIA_SOURCE_TYPE + ";override=false");
            return UploadFormType(source, isForm);
        }

        /// <summary>
        /// Creates and POST a form type to the server via the MediaSource. Set override=false
        /// </summary>
        /// <param name="isForm">determines if FORM or FLOW being posted</param>
        /// <param name="streamIn">stream for the xdp payload</param>
        /// <param name="slugHdrName">the optionally name extracted from the slug header</param>
        /// <returns>newly created FormTypeEntry</returns>
        public FormTypeEntry UploadAndCopyFormType(System.IO.Stream streamIn, bool isForm,
                                                   string slugHdrName = "")
        {
            MediaFileSource source = new MediaFileSource(
                    streamIn, slugHdrName, ApplicationFeed.MEDIA_SOURCE_TYPE + ";override=false");
            return UploadFormType(source, isForm);
        }

        /// <summary>
        /// Creates and POST a form type to the server via the MediaSource. Sets override=true.
        /// </summary>
        /// <param name="fileName">the file name containing the xdp payload</param>
        /// <param name="isForm">determines if FORM or FLOW being posted</param>
        /// <returns>newly created FormTypeEntry</returns>
        public FormTypeEntry UploadAndReplaceFormType(string fileName, bool isForm)
        {
            MediaFileSource source = new MediaFileSource(fileName,
                 ApplicationFeed.MEDIA_SOURCE_TYPE + ";override=true");
            return UploadFormType(source, isForm);
        }

        /// <summary>
        /// Creates and POST a uploaded form type to the server via the MediaSource. Sets override=true.
        /// </summary>
        /// <param name="isForm">determines if FORM or FLOW being posted</param>
        /// <param name="streamIn">stream for the xdp payload</param>
        /// <param name="slugHdrName">the optionally name extracted from the slug header</param>
        /// <returns>newly created FormTypeEntry</returns>
        public FormTypeEntry UploadAndReplaceFormType(System.IO.Stream streamIn, bool isForm,
                                                      string slugHdrName = "")
        {
            MediaFileSource source = new MediaFileSource(
                    streamIn, slugHdrName, ApplicationFeed.MEDIA_SOURCE_TYPE + ";override=true");
            return UploadFormType(source, isForm);
        }

        public FormTypeEntry UploadFormType(MediaFileSource source, bool isForm)
        {
            FormTypeEntry entry = CreateEntry();
            // Sets the kind before insert, so the server receives FORM or FLOW along with the
            // uploaded payload.
            entry.Kind = (isForm) ? FormTypeFeed.FORM_CATEGORY.Term : FormTypeFeed.FLOW_CATEGORY.Term;
            entry.MediaSource = source;
            // The new form type takes this feed's owner id.
            entry.OwnerId = OwnerId;

            entry = Insert(entry);
            return entry;
        }

        protected override void HandleExtensionElements(ExtensionElementEventArgs e, AtomFeedParser parser)
        {
            if (e == null)
            {
                throw new System.ArgumentNullException("e");
            }
            // Private extensions at feed level are handled by the shared helper before falling
            // back to the base parser.
            if (! Util.ParseAndReplaceExtension(e, parser)) {
                base.HandleExtensionElements(e, parser);
            }
        }

        public override TEntry Insert<TEntry>(TEntry newEntry)
        {
            try
            {
                // If the base insert rejects the entry with an ArgumentException, the insert is
                // retried directly through the service; with no service, null is returned.
                return base.Insert(newEntry);
            }
            catch (System.ArgumentException)
            {
                AtomEntry entry = null;
                if (Service != null)
                {
                    entry = Service.Insert(this, newEntry);
                }
                return entry as TEntry;
            }
        }
    }
}
