using System;
using System.Collections.Generic;
using Google.GData.Client;

namespace Zaltatra.Forms.Client
{
    /// <summary>
    /// An ControlTypeEntry represents an control type in the zaltatra form service
    /// 
    /// See http://code.google.com/apis/gdata/reference.html#Base_Elements
    /// 
    /// </summary>
    public class ControlTypeEntry : BaseEntry<ControlTypeEntry>
    {
        /// <summary>
        /// A static atom category representing a ControlTypeEntry
        /// </summary>
        public static readonly AtomCategory CONTROL_TYPE_CATEGORY =
            new AtomCategory("http://schemas.zaltatra.com/fdata/2008#controltypes", new AtomUri("http://schemas.google.com/g/2005#kind"));

        [Obsolete("This variable will be removed in a future release.  Use CONTROL_TYPE_CATEGORY instead")]
        public static readonly AtomCategory ControlType_CATEGORY =
            new AtomCategory("http://schemas.zaltatra.com/fdata/2008#controltypes", new AtomUri("http://schemas.google.com/g/2005#kind"));

        /// <summary>
        /// The entry URI is this path with the raw id appended, so an id holding query characters
        /// is not encoded.
        /// </summary>
        public static readonly string ENTRY_PATH = "api/controltypes?id=";


        /// <summary>
        /// Default constructor
        /// </summary>
        public ControlTypeEntry() : base()
        {
            // Both the extension factories and default elements are registered, so IsRequired and
            // IsReadOnly can be read before any parse.
            Categories.Add(CONTROL_TYPE_CATEGORY);
            AddExtension(RequiredExtension.FactoryInstance);
            AddExtension(ControlTypeReadOnlyExtension.FactoryInstance);
            AddExtension(TypeIdExtension.FactoryInstance);
            ExtensionElements.Add(new RequiredExtension());
            ExtensionElements.Add(new ControlTypeReadOnlyExtension());
            ExtensionElements.Add(new TypeIdExtension());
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

            // Custom extensions are tried first. The base parser runs only when Util reports the
            // element was not handled.
            if (!Util.ParseAndReplaceExtension(e, parser))
            {
                base.Parse(e, parser);
            }
        }

        /// <summary>
        /// Is this control required to be filled in
        /// </summary>
        public bool IsRequired
        {
            get
            {
                // Compares in lowercase, so "True" and "true" both count as true. A null value
                // would throw at ToLower.
                string val = GetExtensionValue("required", "http://schemas.zaltatra.com/fdata/2008");
                string isRequired = val.ToLower();
                return (isRequired == "true");
            }
            set
            {
                string required = value.ToString().ToLower();
                SetExtensionValue("required", "http://schemas.zaltatra.com/fdata/2008", required);
            }
        }

        /// <summary>
        /// Is this control read only
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                string val = GetExtensionValue("readOnly", "http://schemas.zaltatra.com/fdata/2008");
                string isReadonly = val == null ? null : val.ToLower();
                return (isReadonly == "true");
            }
            set
            {
                string readOnly = value.ToString().ToLower();
                SetExtensionValue("readOnly", "http://schemas.zaltatra.com/fdata/2008", readOnly);
            }
        }

        /// <summary>
        /// Gets the control type's Guid. 
        /// This is also the id extension attribute for this element
        /// </summary>
        public string TypeId
        {
            get { return GetExtensionValue("type", "http://schemas.zaltatra.com/fdata/2008"); }
        }

        /// <summary>
        /// Gets the control type
        /// </summary>
        public string ControlType
        {
            get { return GetTerm("http://schemas.zaltatra.com/fdata/2008#controltype"); }
        }

        public string DisplayType
        {
            get { return GetTerm("http://schemas.zaltatra.com/fdata/2008#displaytype"); }
        }

        /// <summary>
        /// Gets the options on this control type entry
        /// </summary>
        public Dictionary<string, object> State
        {
            get
            {
                return Util.GetJsonDictionary(Content.Content);
            }
        }

        /// <summary>
        /// Gets the link representing the the URI of the parent control type entry
        /// </summary>
        public AtomLink ParentControlTypeLink
        {
            get
            {
                return Links.FindService("parent", "application/atom+xml");
            }
        }
    }

}
