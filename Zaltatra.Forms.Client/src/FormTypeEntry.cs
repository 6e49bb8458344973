using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using Google.GData.Client;
using Google.GData.Extensions;

namespace Zaltatra.Forms.Client
{
    /// <summary>
    /// Entry API customization class for defining entries.
    /// </summary>
    public class FormTypeEntry : BaseEntry<FormTypeEntry>
    {
        public static readonly string ENTRY_PATH = "api/formtypes?id=";

        /// <summary>
        /// Constructs a new FormTypeEntry instance.
        /// </summary>
        public FormTypeEntry() {
            // Each extension factory is registered so the parser can turn matching elements into
            // typed objects; the empty instances below make the lookups find an element before any
            // feed has been parsed.
            AddExtension(VisibilityExtension.FactoryInstance);
            AddExtension(DeployStateExtension.FactoryInstance);
            AddExtension(OwnerIdExtension.FactoryInstance);
            AddExtension(FormTypeReadOnlyExtension.FactoryInstance);
            AddExtension(ApiKeyExtension.FactoryInstance);
            AddExtension(StyleExtension.FactoryInstance);
            AddExtension(ExtIdExtension.FactoryInstance);
            ExtensionElements.Add(new VisibilityExtension());
            ExtensionElements.Add(new DeployStateExtension());
            ExtensionElements.Add(new OwnerIdExtension());
            ExtensionElements.Add(new FormTypeReadOnlyExtension());
            ExtensionElements.Add(new ApiKeyExtension());
            ExtensionElements.Add(new StyleExtension());
            ExtensionElements.Add(new ExtIdExtension());
        }

        /// <summary>
        /// Gets or sets the FormType kind.
        /// </summary>
        public string Kind {
            get
            {
                // When the entry carries no kind category, it is treated as a form rather than a
                // flow.
                string term = GetTerm("http://schemas.zaltatra.com/fdata/2008#kind");
                return (term != null) ? term : FormTypeFeed.FORM_CATEGORY.Term;
            }
            set
            {
                // Only the FORM and FLOW terms are accepted; anything else, including null, throws
                // before the category is touched.
                if (FormTypeFeed.FORM_CATEGORY.Term != value && FormTypeFeed.FLOW_CATEGORY.Term != value)
                {
                    throw new ArgumentException("Invalid kind: either FLOW or FORM");
                }
                SetTerm("http://schemas.zaltatra.com/fdata/2008#kind", value);
            }
        }

        /// <summary>
        /// Gets or sets the accessibility level.
        /// </summary>
        /// <see cref="Visibility"/>
        public Visibility Visibility
        {
            get
            {
                // With no visibility element present the entry reads as Private.
                VisibilityExtension ext = FindExtension("visibility", FormsConstants.NSGForms) as VisibilityExtension;
                return (ext != null) ? ext.VisibilityValue : Visibility.Private;
            }
            set
            {
                // A newly created extension is never added to ExtensionElements, so setting the
                // value on an entry without the element does not change what is serialized.
                VisibilityExtension ext = FindExtension("visibility", FormsConstants.NSGForms) as VisibilityExtension;
                if (ext == null)
                {
                    ext = new VisibilityExtension();
                }
                ext.VisibilityValue = value;
            }
        }

        /// <summary>
        /// Gets or sets whether the form is in development or production.
        /// </summary>
        public DeployState DeployState
        {
            get
            {
                // With no deploy state element present the entry reads as Development.
                DeployStateExtension ext = FindExtension("deploystate", FormsConstants.NSGForms) as DeployStateExtension;
                return (ext != null) ? ext.DeployStateValue : DeployState.Development;
            }
            set
            {
                // As with Visibility, a new extension made here is not attached to the entry.
                DeployStateExtension ext = FindExtension("deploystate", FormsConstants.NSGForms) as DeployStateExtension;
                if (ext == null)
                {
                    ext = new DeployStateExtension();
                }
                ext.DeployStateValue = value;
            }
        }

        /// <summary>
        /// Get or set the form style.
        /// </summary>
        public string Style
        {
            get
            {
                return GetExtensionValue(FormsConstants.XmlElementStyle, FormsConstants.NSGForms);
            }
            set
            {
                SetExtensionValue(FormsConstants.XmlElementStyle, FormsConstants.NSGForms, value);
            }
        }
        
        /// <summary>
        /// Gets or set the element name.  Used for internationalization.
        /// </summary>
        public string ElementName { 
            get
            {
                return GetExtensionValue(FormsConstants.XmlElementExtId, FormsConstants.NSGForms);
            }
            set
            {
                SetExtensionValue(FormsConstants.XmlElementExtId, FormsConstants.NSGForms, value);
            }
        }

        /// <summary>
        /// Gets or set the owner ID.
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
        /// Gets the owner for this prototype.
        /// NOTE: Access to this field REQUIRES that the prototype has been retrieved
        /// either through the FormsService.GetForms, FormsService.GetForm etc. 
        /// to set the Service within this instance, otherwise null is returned.
        /// </summary>
        public ApplicationEntry Owner
        {
            get
            {
                // Requires a Service, which only an entry retrieved through the service has, and a
                // non-empty owner id; otherwise null is returned without a request.
                if (Service == null)
                {
                    return null;
                }
                else if (string.IsNullOrEmpty(OwnerId))
                {
                    return null;
                }
                return FormsService.GetApplication(OwnerId);
            }
        }

        /// <summary>
        /// Gets or set Read Only flag.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                // A missing readOnly value can come back as null, which reads as false.
                string value = GetExtensionValue("readOnly", FormsConstants.NSGForms);
                string norm = value == null ? null : value.ToLower();
                return norm == "true";
            }
            set
            {
                // Stores "true" or "false" in lower case so the getter's comparison matches.
                string lower = value.ToString().ToLower();
                SetExtensionValue("readOnly", FormsConstants.NSGForms, lower);
            }
        }

        /// <summary>
        /// Gets ApiKey.
        /// </summary>
        public string ApiKey { 
            get
            {
                return GetExtensionValue(FormsConstants.XmlElementApiKey, FormsConstants.NSGForms);
            }
        }

        /// <summary>
        /// Gets =the associated ControlTypeFeed.  
        /// </summary>
        public ControlTypeFeed ControlTypeFeed
        {
            get
            {
                // Flows have no control types, so both the feed and its link refuse a FLOW kind.
                if (FormTypeFeed.FLOW_CATEGORY.Term.Equals(Kind))
                {
                    throw new NotSupportedException("ControlTypeFeed is not supported for Flows");
                }
                return FormsService.GetLinkedFeed<ControlTypeFeed, ControlTypeEntry, ControlTypeQuery>(ControlTypeFeedLink);
            }
        }

        public AtomLink ControlTypeFeedLink
        {
            get
            {
                if (FormTypeFeed.FLOW_CATEGORY.Term.Equals(Kind))
                {
                    throw new NotSupportedException("ControlTypeFeedLink is not supported for Flows");
                }
                return Links.FindService(FormsConstants.REL_CONTROLTYPES, FormsConstants.LINKTYPE_ATOM_XML);
            }
        }

        /// <summary>
        /// Gets the associated DocumentTypeFeed.  
        /// </summary>
        public DocumentTypeFeed DocumentTypeFeed
        {
            get
            {
                return FormsService.GetLinkedFeed<DocumentTypeFeed, DocumentTypeEntry, DocumentTypeQuery>(DocumentTypeFeedLink);
            }
        }

        public AtomLink DocumentTypeFeedLink
        {
            get
            {
                return Links.FindService(FormsConstants.FeedDocumentType, FormsConstants.LINKTYPE_ATOM_XML);
            }
        }

        /// <summary>
        /// Gets the associated FormFeed.  
        /// </summary>
        public FormFeed FormFeed
        {
            get
            {
                return FormsService.GetLinkedFeed<FormFeed, FormEntry, FormQuery>(FormFeedLink);
            }
        }

        public AtomLink FormFeedLink
        {
            get
            {
                return Links.FindService(FormsConstants.FeedForm, FormsConstants.LINKTYPE_ATOM_XML);
            }
        }

        /// <summary>
        /// Gets the associated SubmissionFeed.  
        /// </summary>
        public SubmissionFeed SubmissionFeed
        {
            get
            {
                return FormsService.GetLinkedFeed<SubmissionFeed, SubmissionEntry, SubmissionQuery>(SubmissionFeedLink);
            }
        }

        public AtomLink SubmissionFeedLink
        {
            get
            {
                return Links.FindService(FormsConstants.REL_SUBMISSIONS, FormsConstants.LINKTYPE_ATOM_XML);
            }
        }

        public AtomLink SubmissionsLink
        {
            get
            {
                return Links.FindService(FormsConstants.REL_SUBMISSIONS, FormsConstants.LINKTYPE_HTML);
            }
        }

        public AtomLink SubmissionsEmbedLink
        {
            get
            {
                return Links.FindService(FormsConstants.REL_SUBMISSIONS, FormsConstants.LINKTYPE_JAVASCRIPT);
            }
        }

        /// <summary>
        /// Gets the FormTypeLink.  
        /// </summary>
        public AtomLink FormTypeLink
        {
            get
            {
                return Links.FindService(FormsConstants.REL_FORMTYPE, FormsConstants.LINKTYPE_HTML);
            }
        }

        /// <summary>
        /// Gets the schema xml string for the FormTypeEntry.
        /// </summary>
        public string FormTypeSchema {
            get
            {
                // Needs a schema link and a FormsService behind the entry; either missing makes
                // this throw.
                return ((FormsService)Service).httpGet(FormTypeSchemaLink.HRef.ToString());
            }
        }

        /// <summary>
        /// Gets the SchemaLink.  
        /// </summary>
        public AtomLink FormTypeSchemaLink
        {
            get
            {
                return Links.FindService(FormsConstants.REL_SCHEMA, "application/xml");
            }
        }

        /// <summary>
        /// Gets the FormTypeEmbedLink.
        /// </summary>
        public AtomLink FormTypeEmbedLink
        {
            get
            {
                return Links.FindService(FormsConstants.REL_FORMTYPE, FormsConstants.LINKTYPE_JAVASCRIPT);
            }
        }

        /// <summary>
        /// Gets the FormTypeEditorLink.  
        /// </summary>
        public AtomLink FormTypeEditorLink
        {
            get
            {
                return Links.FindService("formtype-editor", FormsConstants.LINKTYPE_HTML);
            }
        }

        /// <summary>
        /// Gets the FormTypeEditorEmbedLink.
        /// </summary>
        public AtomLink FormTypeEditorEmbedLink
        {
            get
            {
                return Links.FindService("formtype-editor", FormsConstants.LINKTYPE_JAVASCRIPT);
            }
        }

        /// <summary>
        /// Gets the FormTypePopupLink.
        /// </summary>
        public AtomLink FormTypePopupLink
        {
            get
            {
                return Links.FindService("formtype-popup", FormsConstants.LINKTYPE_HTML);
            }
        }

        public static string GetEntryUri(string id)
        {
            return ENTRY_PATH + id;
        }

        public override string GetEntryUri()
        {
            // Builds the query path from the full Id URI, for example "api/formtypes?id=" followed
            // by that URI.
            return GetEntryUri(Id.Uri.ToString());
        }

        public AtomLink GetSnapshotLink(string contentType)
        {
            if (Links != null && contentType != null)
            {
                foreach (AtomLink link in Links)
                {
                    // Matches the content type without regard to case; links without a type are
                    // skipped.
                    if (link.Rel == FormsConstants.REL_SNAPSHOT && link.Type != null && link.Type.ToLower() == contentType.ToLower())
                    {
                        return link;
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Parses a specific extension element.
        /// Overloaded here to add parsing support for private extensions.
        /// </summary>
        /// <param name="e">the extension element to parse</param>
        /// <param name="parser">the AtomFeedParser in progress</param>
        public override void Parse(ExtensionElementEventArgs e, AtomFeedParser parser)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            // Private extensions are parsed and replaced by the helper first; only elements it
            // does not recognise fall through to the base parser.
            if (!Util.ParseAndReplaceExtension(e, parser))
            {
                base.Parse(e, parser);
            }
        }

        /// <summary>
        /// Returns this object's representation as a string.
        /// </summary>
        /// <returns><see cref="string" /></returns>
        public override string ToString()
        {
            return string.Format("{0} [Id={1}, Title={2}, Published={3}, Updated={4}, Kind={5}]",
                                 GetType().Name, Id != null ? Id.Uri : "null", Title.Text, Published, Updated, Kind);
        }

        /// <summary>
        /// Updates a form prototype's descriptor.
        /// </summary>
        /// <returns>The updated prototype's descriptor.</returns>
        /// <see cref="FormsService.Update"/>
        public override AtomEntry Update() {
            // Metadata-only update; content replacement goes through the upload methods on the
            // feed.
            if (MediaSource != null) {
                throw new NotSupportedException(string.Format("{0} updates (with media source) are not supported.", GetType().Name));
            }
            return base.Update();
        }

        /// <summary>
        /// Creates a form for editing this form type.
        /// </summary>
        public FormEntry CreateEditingFormEntry()
        {
            return CreateEditingFormEntry(null);
        }

        /// <summary>
        /// Creates a form for editing this form type.
        /// </summary>
        /// <param name="linkParams">Name value collection of the link params.</param>
        public FormEntry CreateEditingFormEntry(NameValueCollection linkParams)
        {

            // Without a form feed link there is no feed to read the edit form back from, so
            // nothing is created.
            if (FormFeedLink == null || FormFeedLink.AbsoluteUri == null)
            {
                return null;
            }

            if (linkParams == null) { 
                linkParams = new NameValueCollection();
            }
            // Removing any earlier edit value first keeps exactly one edit=true in the parameters,
            // since Add would otherwise append a second value.
            if (linkParams[FormsConstants.EditParameter] != null)
            {
                linkParams.Remove(FormsConstants.EditParameter);
            }

            linkParams.Add(FormsConstants.EditParameter,"true");
            Uri returnFormUri = CreateFormInstance(linkParams);
            string editFormId = Util.ExtractFormId(returnFormUri);
            string queryUri = FormFeedLink.AbsoluteUri;
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"\?");
            // Replaces only the first "?" so the edit path segment lands between the feed path and
            // its query, for example ".../forms?x=1" becomes ".../forms/-/EDIT|FORM?x=1".
            string editFeedUri = regex.Replace(queryUri, "/-/EDIT|FORM?", 1);
            FormFeed feed = FormsService.GetLinkedFeed<FormFeed, FormEntry, FormQuery>(new AtomLink(editFeedUri));
            if (feed != null && feed.Entries != null && feed.Entries.Count > 0) {
                // Takes the first entry as the editing form; an empty feed gives null.
                return feed.Entries[0] as FormEntry;
            }
            return null;
        }

        public FormEntry CreateFormEntry()
        {
            NameValueCollection paramList = null;
            return CreateFormEntry(paramList);
        }

        /// <summary>
        /// Creates a form from this form type.
        /// </summary>
        /// <param name="linkParams">Name value collection of the link params.</param>
        public FormEntry CreateFormEntry(NameValueCollection linkParams)
        {
            return CreateFormEntry(linkParams, (MediaSource[])null);
        }

        public FormEntry CreateFormEntry(NameValueCollection linkParams,
            params MediaSource[] sources)
        {
            Uri formInstanceUri = CreateFormInstance(linkParams, sources);
            // The instance URI is fetched and its state read before the entry lookup, so the form
            // exists on the server when GetForm runs.
            FormsService.httpGet(formInstanceUri.ToString());

            Util.GetInstanceState(FormsService, formInstanceUri);
            string entryId = Util.ExtractFormId(formInstanceUri);

            FormEntry entry = FormsService.GetForm(entryId);
            return entry;
        }

        /// <summary>
        /// Creates and POSTS a document to the form type's MediaContent link to seed a form.
        /// and then returns the created form media content link.
        /// </summary>
        /// <param name="docStream">the stream containing the xdp payload</param>
        /// <returns><see cref="FormEntry" /> representing the newly created form</returns>
        public FormEntry CreateFormEntry(Stream docStream)
        {
            return CreateFormEntry(null,docStream);
        }

        /// <summary>
        /// Creates a form from this form type, seeded with a document.
        /// </summary>
        public FormEntry CreateFormEntry(NameValueCollection linkParams, Stream docStream)
        {
            Uri formInstanceUri = CreateFormInstance(linkParams, docStream, null, null);
            FormsService.httpGet(formInstanceUri.ToString());

            Util.GetInstanceState(FormsService, formInstanceUri);
            string entryId = Util.ExtractFormId(formInstanceUri);

            FormEntry entry = FormsService.GetForm(entryId);
            return entry;
        }

        /// <summary>
        /// Creates a form from this form type using the given service.
        /// </summary>
        public FormEntry CreateFormEntry(FormsService service, NameValueCollection paramList, params MediaSource[] sources)
        {
            if (service == null)
            {
                return null;
            }
            // Only the API key from the service's user info goes into the link parameters; the
            // caller's parameters are normalized and passed separately.
            NameValueCollection linkParams = new NameValueCollection();
            AutoLoginUserInfo userInfo = service.UserInfo;
            if (userInfo != null && userInfo.ApiKey != null)
            {
                linkParams.Add(FormsConstants.APIKeyParameter, userInfo.ApiKey);
            }
            Uri formInstanceUri = Util.CreateFormInstance(service, GetFormTypeLink(linkParams), Util.NormalizeParameters(paramList), null, null, null, false, sources);
            service.httpGet(formInstanceUri.ToString());

            Util.GetInstanceState(service, formInstanceUri);
            string entryId = Util.ExtractFormId(formInstanceUri);
            return service.GetForm(entryId);
        }


        /// <summary>
        /// Creates a new form instance for this ProtoType
        /// and then returns the form media content link.
        /// </summary>
        /// <param name="linkParams">Name value collection of the link params.</param>
        /// <returns>the instance Uri</returns>
        public Uri CreateFormInstance(NameValueCollection linkParams)
        {
            return CreateFormInstance(linkParams, (Stream)null, null, null);
        }
        /// <summary>
        /// Creates and POSTS a document to the form type's MediaContent link to seed a form,
        /// and then returns the form media content link.
        /// </summary>
        /// <param name="docStream">the stream containing the xdp payload</param>
        /// <returns>the instance Uri</returns>
        public Uri CreateFormInstance(Stream docStream)
        {
            return CreateFormInstance(null, docStream, null, null);
        }

        public Uri CreateFormInstance(Stream docStream, string paramName, string contentType)
        {
            return CreateFormInstance(null, docStream, paramName, contentType);
        }

        public Uri CreateFormInstance(NameValueCollection linkParams, Stream docStream, string paramName, string contentType)
        {
            return Util.CreateFormInstance(FormsService, FormTypeLink, linkParams, docStream, paramName, contentType, false);
        }

        public Uri CreateFormInstance(NameValueCollection linkParams, params MediaSource[] sources)
        {
            return Util.CreateFormInstance(FormsService, FormTypeLink, linkParams, null, null, null, false, sources);
        }

        /// <summary>
        /// Same as CreateFormInstance but asks for the embeddable variant.
        /// </summary>
        public Uri CreateFormInstanceEmbed(NameValueCollection linkParams, params MediaSource[] sources)
        {
            return Util.CreateFormInstance(FormsService, FormTypeLink, linkParams, null, null, null, true, sources);
        }

        public void PrintFormInstance(Uri formInstanceUri, Stream outStream)
        {
            if (FormTypeFeed.FLOW_CATEGORY.Term.Equals(Kind))
            {
                throw new NotSupportedException("Printing Flows is not supported.");
            }
            Util.PrintFormInstance(FormsService, formInstanceUri, outStream);
        }

        public void SubmitFormInstance(Uri formInstanceUri)
        {
            Util.SubmitFormInstance(FormsService, formInstanceUri);
        }

        public void SubmitFormInstance(Uri formInstanceUri, string nextActivityTypeId)
        {
            Util.SubmitFormInstance(FormsService, formInstanceUri, nextActivityTypeId);
        }

        public void CancelFormInstance(Uri formInstanceUri)
        {
            Util.CancelFormInstance(FormsService, formInstanceUri);
        }

        public HttpWebRequest CreateWebRequest(string uri, string method)
        {
            if (method == null) {
                method = "GET";
            }

            // The API key is removed from the query before the request is built, and the relative
            // URI is resolved against the service's base URI.
            uri = Util.StripParameter(uri, FormsConstants.APIKeyParameter);
            uri = new Uri(((FormsService)Service).BaseUri,uri).AbsoluteUri;
            GDataRequestFactory factory = Service.RequestFactory as GDataGAuthRequestFactory;
            HttpWebRequest webRequest = (HttpWebRequest) WebRequest.Create(uri);
            // The factory must be a GData GAuth request factory; any other type leaves it null and
            // this line throws.
            webRequest.KeepAlive = factory.KeepAlive;
            // Redirects are not followed, so callers see redirect responses themselves.
            webRequest.AllowAutoRedirect = false;
            webRequest.UserAgent = "Zaltatra/formsAPI (.Net) 6.3";
            webRequest.CookieContainer = factory.Cookies;
            
            if (factory.Proxy != null)
            {
                webRequest.Proxy = factory.Proxy;
            }
            // This overrides the factory KeepAlive value set above, so requests always keep the
            // connection alive.
            webRequest.KeepAlive = true;
            webRequest.Method = method;
            webRequest.Credentials = CredentialCache.DefaultCredentials;

            return webRequest;
        }

        /// <summary>
        /// Gets the prototype id.
        /// </summary>
        public AtomId GetPrototypeId() {
            return Id;
        }

        /// <summary>
        /// Sets the prototype id.
        /// </summary>
        public void SetPrototypeId(AtomId value) {
            Id = value;
        }

        public AtomLink GetFormTypeLink(NameValueCollection linkParams) {
            
            AtomLink returnLink = Links.FindService(FormsConstants.REL_FORMTYPE, FormsConstants.LINKTYPE_HTML);

            // The resize parameter is rewritten into a GET method override and a "_resize" value;
            // the caller's collection is changed in place.
            if (linkParams != null && linkParams.Get(FormsConstants.ResizeParameter) != null) {
                linkParams.Add("_method", "get");
                linkParams.Add("_resize", linkParams.Get(FormsConstants.ResizeParameter));
                linkParams.Remove(FormsConstants.ResizeParameter);
            }

            return Util.SetParameters(returnLink, Util.NormalizeParameters(linkParams));
        }
    }
}
