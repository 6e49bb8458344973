/*
 * Represents a form as an Atom entry and drives its form-instance operations. The constructor
 * registers dirty, type and owner extensions, whose values are read through IsDirtyInstance,
 * FormTypeId and OwnerId. The Owner and FormType properties turn those ids into entries by asking
 * FormsService on every read. Links found by rel and type lead to the control feed, the use and
 * edit instance addresses and snapshots. Save, Submit, SubmitEdit, Cancel and PrintFormInstance
 * each turn one of those links into a Uri and hand it to Util together with the service. Entries
 * whose kind term is FLOW reject the control feed and printing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Google.GData.Client;
using Google.GData.Extensions;

namespace Zaltatra.Forms.Client
{
    public class FormEntry : BaseEntry<FormEntry>
    {
        /// <summary>
        /// Prefix for an entry address; id 7 gives api/forms?id=7, with no escaping.
        /// </summary>
        public static readonly string ENTRY_PATH = "api/forms?id=";

        public FormEntry()
        {
            /// Add dirtyextension
            this.AddExtension(DirtyExtension.FactoryInstance);
            this.AddExtension(TypeIdExtension.FactoryInstance);
            this.AddExtension(OwnerIdExtension.FactoryInstance);

            this.ExtensionElements.Add(new DirtyExtension());
            this.ExtensionElements.Add(new TypeIdExtension());
            // Each extension is registered for parsing and also added as an empty instance to the
            // entry's extension elements.
            this.ExtensionElements.Add(new OwnerIdExtension());
            
        }

        public bool IsDirtyInstance
        {
            get
            {
                DirtyExtension de = FindExtension(FormsConstants.XmlElementDirty, FormsConstants.NSGForms) as DirtyExtension;
                // A missing dirty extension, or one of another type, counts as not dirty.
                return ((de == null ? false : de.IsDirty));
            }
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

        public ApplicationEntry Owner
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

                // Null without a service or an owner id; otherwise the application is fetched
                // again on each read.
                return FormsService.GetApplication(this.OwnerId);
            }
        }

        public String FormTypeId
        {
            get
            {
                return GetExtensionValue("type", "http://schemas.zaltatra.com/fdata/2008");
            }
        }

        public FormTypeEntry FormType
        {
            get
            {
                if (Service == null)
                {
                    return null;
                }
                if (string.IsNullOrEmpty(this.FormTypeId))
                {
                    return null;
                }
                // Same pattern as Owner, keyed on the type extension's value.
                return FormsService.GetFormType(this.FormTypeId);
            }
        }
        
        public AtomLink FormTypeLink
        {
            // Found by the 'formtype' service link with the Atom content type; unlike
            // ControlFeedLink, it has no flow check.
            get { return Links.FindService("formtype", "application/atom+xml"); }
        }

        public ControlFeed ControlFeed
        {
            get 
            {
                if (this.IsFlow())
                {
                    throw new NotSupportedException("ControlFeed is not supported for Flows.");
                }
                // Fetches the linked feed through the service on every read; flows are refused
                // above, before any lookup.
                return FormsService.GetLinkedFeed<ControlFeed, ControlEntry, ControlQuery>(ControlFeedLink);
            }
        }

        public AtomLink ControlFeedLink
        {
            get 
            {
                if (this.IsFlow())
                {
                    throw new NotSupportedException("ControlFeedLink is not supported for Flows.");
                }
                // The flow check throws before any link search.
                return Links.FindService("controls", "application/atom+xml"); 
            }
        }

        public static string GetEntryUri(string id)
        {
            return ENTRY_PATH + id;
        }

        public override string GetEntryUri()
        {
            return GetEntryUri(this.Id.Uri.ToString());
        }

        /// <summary>
        /// Parse that handles feed extensions.
        /// </summary>
        /// <param name="e"></param>
        /// <param name="parser"></param>
        public override void Parse(ExtensionElementEventArgs e, AtomFeedParser parser)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            // We handle dirty itentificator here
            if (!Util.ParseAndReplaceExtension(e, parser))
            {
                // Only elements that Util.ParseAndReplaceExtension reports as unhandled reach the
                // base parser.
                base.Parse(e, parser);
            }
        }

        public override AtomEntry Update()
        {
            if (this.MediaSource != null)
            {
                // Entries carrying a media source are refused; plain entries go through the base
                // update.
                throw new System.NotSupportedException(String.Format("{0} updates (with media source) are not supported.", this.GetType().Name));
            }

            return base.Update();
        }

        /// <summary>
        /// Returns the link which has the form [use] form instance .
        /// </summary>
        /// <returns>uri for [use] form instance operations</returns>
        public AtomLink GetFormUseLink()
        {
            return GetFormUseLink("text/html");
        }

        /// <summary>
        /// Returns the link of type 'text/html' whose Rel = 'use'.
        /// </summary>
        /// <returns>uri for form instance 'use' operations</returns>
        public AtomLink GetFormUseLink(String linkType)
        {
            // A null linkType fails this test too and throws, so the later null check never sees
            // null.
            if (linkType != "text/html" && linkType != "text/javascript")
            {
                throw new NotSupportedException("Specified link type must be text/html (or text/javascript if embedding)");
            }

            if (Links != null && null != linkType)
            {
                foreach (AtomLink link in Links)
                {
                    // The first link with rel 'use' and a case-insensitively matching type wins;
                    // null is returned when none matches.
                    if (link.Rel == "use" && link.Type != null && link.Type.ToLower() == linkType.ToLower())
                    {
                        return link;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the link which has the form [edit] form instance .
        /// </summary>
        /// <returns>uri for [edit] form instance operations</returns>
        public AtomLink GetFormEditLink()
        {
            return GetFormEditLink("text/html");
        }

        /// <summary>
        /// Returns the link of type 'text/html' and Rel = 'edit'.
        /// </summary>
        /// <returns>uri for form instance 'edit' operations</returns>
        public AtomLink GetFormEditLink(String linkType)
        {
            if (linkType != "text/html" && linkType != "text/javascript")
            {
                throw new NotSupportedException("Specified link type must be text/html (or text/javascript if embedding)");
            }

            if (Links != null && null != linkType)
            {
                foreach (AtomLink link in Links)
                {
                    // Same matching as GetFormUseLink, but for rel 'edit'.
                    if (link.Rel == "edit" && link.Type != null && link.Type.ToLower() == linkType.ToLower())
                    {
                        return link;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the link of the specified type whose Rel = 'snapshot'.
        /// </summary>
        /// <returns>uri for form instance snapshot</returns>
        public AtomLink GetSnapshotLink(String contentType)
        {
            // Unlike the use and edit lookups, any content type is allowed here, and a null type
            // returns null instead of throwing.
            if (Links != null && null != contentType)
            {
                foreach (AtomLink link in Links)
                {
                    if (link.Rel == "snapshot" && link.Type != null && link.Type.ToLower() == contentType.ToLower())
                    {
                        return link;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the a ControlEntry corresponding to the control name specified.
        /// Equivalent to: this.ControlFeed.FindByTitle(controlName)
        /// </summary>
        /// <param name="controlName"></param>
        /// <returns></returns>
        public ControlEntry FindControlEntry(string controlName)
        {
            // Goes through the ControlFeed property, so flows throw NotSupportedException and each
            // call fetches the feed again.
            return this.ControlFeed.FindByTitle(controlName);
        }

        

        #region Methods to invoke FormInstance apis

        /// <summary>
        /// Convenience method calls Util.SaveFormInstance(FormsService, this.GetFormUseLink().AbsoluteUri)
        /// </summary>
        public void Save()
        {
            // The use link's absolute address becomes the Uri passed to Util; RelativeOrAbsolute
            // accepts it whether or not it is absolute.
            AtomLink link = this.GetFormUseLink();
            Uri uri = new Uri(link.AbsoluteUri, UriKind.RelativeOrAbsolute);
            Util.SaveFormInstance(this.FormsService, uri);
        }

        /// <summary>
        /// Convenience method calls Util.SubmitFormInstance(FormsService, this.GetFormUseLink().AbsoluteUri)
        /// </summary>
        public SubmissionEntry Submit()
        {
            // Null means no next activity type is passed along.
            return Submit(null);
        }

        /// <summary>
        /// Convenience method calls Util.SubmitFormInstance(FormsService, this.GetFormUseLink().AbsoluteUri, next-activity-variation)
        /// </summary>
        public SubmissionEntry Submit(string nextActivityTypeId)
        {
            AtomLink link = this.GetFormUseLink();
            Uri uri = new Uri(link.AbsoluteUri, UriKind.RelativeOrAbsolute);
            Util.SubmitFormInstance(this.FormsService, uri, nextActivityTypeId);
            // After submitting, the submission is looked up by the part of this entry's id before
            // the first '!'.
            string submissionId = ExtractSubmissionId();
            return this.FormsService.GetSubmission(submissionId);
        }

        public IList<MultipartContentElement> SubmitInstance()
        {
            // Returns Util's multipart result directly instead of fetching a SubmissionEntry.
            return SubmitInstance(null);
        }

        public IList<MultipartContentElement> SubmitInstance(string nextActivityTypeId)
        {
            AtomLink link = this.GetFormUseLink();
            Uri uri = new Uri(link.AbsoluteUri, UriKind.RelativeOrAbsolute);
            return Util.SubmitFormInstance(this.FormsService, uri, nextActivityTypeId);
        }

        /// <summary>
        /// Convenience method calls Util.SubmitFormEditInstance(FormsService, this.GetFormEditLink().AbsoluteUri, true)
        /// </summary>
        public void SubmitEdit()
        {
            // Finishes the edit by default; SubmitEdit(false) passes false through to Util.
            SubmitEdit(true);
        }

        /// <summary>
        /// Convenience method calls Util.SubmitFormEditInstance(FormsService, this.GetFormEditLink().AbsoluteUri, finish)
        /// </summary>
        public void SubmitEdit(bool finish)
        {
            AtomLink link = this.GetFormEditLink();
            // Uses the edit link, whereas Save, Submit and Cancel use the use link.
            Uri uri = new Uri(link.AbsoluteUri, UriKind.RelativeOrAbsolute);
            Util.SubmitFormEditInstance(this.FormsService, uri, finish);
        }

        /// <summary>
        /// Convenience method calls Util.CancelFormInstance(FormsService, this.GetFormUseLink().AbsoluteUri)
        /// </summary>
        public void Cancel()
        {
            AtomLink link = this.GetFormUseLink();
            Uri uri = new Uri(link.AbsoluteUri, UriKind.RelativeOrAbsolute);
            Util.CancelFormInstance(this.FormsService, uri);
        }

        public void PrintFormInstance(Stream outStream)
        {
            // Flows are refused before any link lookup or request.
            if (this.IsFlow())
            {
                throw new NotSupportedException("Printing Flows is not supported.");
            }

            AtomLink link = this.GetFormUseLink();

            // With no use link, nothing is written to outStream and no exception is raised.
            if (link != null)
            {
                Uri origUri = new Uri(link.AbsoluteUri);
                UriBuilder builder = new UriBuilder(origUri);
                // UriBuilder.Query returns the query with its leading '?' and the setter adds one
                // back, so trimming avoids '??'; '?id=7' becomes 'id=7&print=true&format=pdf'.
                builder.Query = builder.Query.TrimStart('?') + "&print=true&format=pdf";

                Util.PrintFormInstance(this.FormsService, builder.Uri, outStream);
            }
        }

        #endregion Methods to invoke FormInstance apis

        /// <summary>
        /// Returns the submission id of the form.
        /// </summary>
        /// <returns></returns>
        private string ExtractSubmissionId()
        {
            // An id of 'abc!2' gives 'abc'; an id without '!' is returned whole, since Split then
            // yields one part.
            string idStr = this.Id.Uri.ToString();
            string[] parts = idStr.Split('!');
            return parts[0];
        }

        private bool IsFlow()
        {
            string term = GetTerm("http://schemas.zaltatra.com/fdata/2008#kind");

            // Case-sensitive: only the exact term FLOW marks a flow, and a missing term means not
            // a flow.
            if (term != null && "FLOW".Equals(term))
            {
                return true;
            }

            return false;
        }
    }
}
