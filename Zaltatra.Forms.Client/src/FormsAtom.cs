using System.Collections.Generic;

using System.Xml;

using Google.GData.Client;
using Google.GData.Extensions;

namespace Zaltatra.Forms.Client 
{
    #region FormsExtensionType and Classes

    /// <summary>
    /// Extension for the Zaltatra apikey tag
    /// </summary>
    public class ApiKeyExtension : SimpleAttribute
    {
        /// <summary>
        /// default constructor sets the element name, prefix and namespace
        /// </summary>
        public ApiKeyExtension() : base(FormsConstants.XmlElementApiKey, FormsConstants.Prefix, FormsConstants.NSGForms){ }

        /// <summary>
        /// Factory instance of our extension
        /// </summary>
        internal static ApiKeyExtension FactoryInstance
        {
            // The parser calls CreateInstance on this shared instance whenever it meets a matching
            // node, so it must never hold per-entry state.
            get { return ApiKeyExtension.factoryInstance; }
        }

        /// <summary>
        /// Returns a new extension element with the value read from the node
        /// </summary>
        /// <param name="node">xmlnode with data</param>
        /// <param name="parser">used parser</param>
        /// <returns>ApiKeyExtension</returns>
        public override IExtensionElementFactory CreateInstance(XmlNode node, AtomFeedParser parser)
        {
            // The node must carry a value attribute; if it is absent, Attributes[...] returns null
            // and reading .Value throws a NullReferenceException.
            ApiKeyExtension result = new ApiKeyExtension() {Value = node.Attributes[FormsConstants.XmlAttributeValue].Value};

            return result;
        }

        /// <summary>
        /// singleton used to create an instance of this class on the fly (whenver the feed/entry
        /// contains the right xml nodes, the class will get instantiated
        /// </summary>
        private static readonly ApiKeyExtension factoryInstance = new ApiKeyExtension();
    }

    /// <summary>
    /// Extension for the Zaltatra keys tag holding up to five named keys
    /// </summary>
    public class KeysExtension : SimpleElement
    {
        /// <summary>
        /// default constructor sets the element name, prefix and namespace
        /// </summary>
        public KeysExtension() : base(FormsConstants.XmlElementKeys, FormsConstants.Prefix, FormsConstants.NSGForms) { 
        }

        /// <summary>
        /// Factory instance of our extension
        /// </summary>
        internal static KeysExtension FactoryInstance
        {
            get { return KeysExtension.factoryInstance; }
        }

        /// <summary>
        /// Only key1 to key5 are read; any further key elements in the node are ignored.
        /// </summary>
        public KeyValuePair<string, string> Key1 { get; private set; }
        public KeyValuePair<string, string> Key2 { get; private set; }
        public KeyValuePair<string, string> Key3 { get; private set; }
        public KeyValuePair<string, string> Key4 { get; private set; }
        public KeyValuePair<string, string> Key5 { get; private set; }

        /// <summary>
        /// Returns a new extension element with the keys read from the node
        /// </summary>
        /// <param name="node">xmlnode with data</param>
        /// <param name="parser">used parser</param>
        /// <returns>KeysExtension</returns>
        public override IExtensionElementFactory CreateInstance(XmlNode node, AtomFeedParser parser)
        {
            KeysExtension result = new KeysExtension();
            // The raw inner text is kept as Value, so with child key elements present it is their
            // concatenated text, not a single value.
            result.Value = node.InnerText;
            // InitInstance copies the factory's registered sub-extensions onto the new element
            // before attributes and children are processed; reordering would leave child nodes
            // unrecognised.
            result.InitInstance(this);

            result.ProcessAttributes(node);
            result.ProcessChildNodes(node, parser);

            // XPath needs an explicit prefix-to-namespace mapping; without it the "fd:" prefix in
            // the queries below cannot be resolved and SelectSingleNode throws.
            XmlNamespaceManager manager = new XmlNamespaceManager(node.OwnerDocument.NameTable);
            // The alias is hard-coded as "fd" while the queries are built from
            // FormsConstants.Prefix; both are "fd" now, and changing one without the other breaks
            // every key lookup.
            manager.AddNamespace("fd", FormsConstants.NSGForms);

            // Each key is optional; a missing keyN element leaves that property as
            // default(KeyValuePair), whose Key and Value are both null.
            XmlNode key1node = node.SelectSingleNode(string.Format("{0}:key1", FormsConstants.Prefix), manager);
            if (key1node != null)
            {
                // A present keyN element must have both name and value attributes, otherwise
                // reading .Value throws.
                string name1 = key1node.Attributes["name"].Value;
                string value1 = key1node.Attributes["value"].Value;
                result.Key1 = new KeyValuePair<string, string>(name1, value1);
            }

            XmlNode key2node = node.SelectSingleNode(string.Format("{0}:key2", FormsConstants.Prefix), manager);
            if (key2node != null)
            {
                string name2 = key2node.Attributes["name"].Value;
                string value2 = key2node.Attributes["value"].Value;
                result.Key2 = new KeyValuePair<string, string>(name2, value2);
            }

            XmlNode key3node = node.SelectSingleNode(string.Format("{0}:key3", FormsConstants.Prefix), manager);
            if (key3node != null)
            {
                string name3 = key3node.Attributes["name"].Value;
                string value3 = key3node.Attributes["value"].Value;
                result.Key3= new KeyValuePair<string, string>(name3, value3);
            }

            XmlNode key4node = node.SelectSingleNode(string.Format("{0}:key4", FormsConstants.Prefix), manager);
            if (key4node != null)
            {
                string name4 = key4node.Attributes["name"].Value;
                string value4 = key4node.Attributes["value"].Value;
                result.Key4 = new KeyValuePair<string, string>(name4, value4);
            }

            XmlNode key5node = node.SelectSingleNode(string.Format("{0}:key5", FormsConstants.Prefix), manager);
            if (key5node != null)
            {
                string name5 = key5node.Attributes["name"].Value;
                string value5 = key5node.Attributes["value"].Value;
                result.Key5 = new KeyValuePair<string, string>(name5, value5);
            }

            return result;
        }

        /// <summary>
        /// singleton used to create an instance of this class on the fly (whenver the feed/entry
        /// contains the right xml nodes, the class will get instantiated
        /// </summary>
        private static readonly KeysExtension factoryInstance = new KeysExtension();
    }

    public class ErrorExtension : SimpleAttribute
    {
        /// <summary>
        /// default constructor sets the element name, prefix and namespace
        /// </summary>
        public ErrorExtension() : base(FormsConstants.XmlElementError, FormsConstants.Prefix, FormsConstants.NSGForms){ }

        /// <summary>
        /// Factory instance of our extension
        /// </summary>
        internal static ErrorExtension FactoryInstance
        {
            get { return ErrorExtension.factoryInstance; }
        }

        /// <summary>
        /// Reads the value case-insensitively as "true" or "false"; anything else, including null
        /// or empty, yields false instead of throwing.
        /// </summary>
        public bool ErrorExists
        {
            get
            {
                bool result = false;
                string val = this.Value ?? string.Empty;
                bool.TryParse(val, out result);
                return result;
            }
        }

        /// <summary>
        /// Returns a new extension element with the value read from the node
        /// </summary>
        /// <param name="node">xmlnode with data</param>
        /// <param name="parser">used parser</param>
        /// <returns>ErrorExtension</returns>
        public override IExtensionElementFactory CreateInstance(XmlNode node, AtomFeedParser parser)
        {
            // As with the other attribute extensions, a node without a value attribute throws
            // rather than producing an empty error.
            ErrorExtension result = new ErrorExtension() { Value = node.Attributes[FormsConstants.XmlAttributeValue].Value };

            return result;
        }

        /// <summary>
        /// singleton used to create an instance of this class on the fly (whenver the feed/entry
        /// contains the right xml nodes, the class will get instantiated
        /// </summary>
        private static readonly ErrorExtension factoryInstance = new ErrorExtension();
    }

    public class ErrorDescriptionExtension : SimpleAttribute
    {
        /// <summary>
        /// default constructor sets the element name, prefix and namespace
        /// </summary>
        public ErrorDescriptionExtension() : base(FormsConstants.XmlElementErrorDescription, FormsConstants.Prefix, FormsConstants.NSGForms){ }

        /// <summary>
        /// Factory instance of our extension
        /// </summary>
        internal static ErrorDescriptionExtension FactoryInstance
        {
            get { return ErrorDescriptionExtension.factoryInstance; }
        }

        public string ErrorDescription
        {
            // Null when the node has not been read, since the value is passed through unchanged.
            get { return this.Value; }
        }

        /// <summary>
        /// Returns a new extension element with the value read from the node
        /// </summary>
        /// <param name="node">xmlnode with data</param>
        /// <param name="parser">used parser</param>
        /// <returns>ErrorDescriptionExtension</returns>
        public override IExtensionElementFactory CreateInstance(XmlNode node, AtomFeedParser parser)
        {
            ErrorDescriptionExtension result = new ErrorDescriptionExtension() { Value = node.Attributes[FormsConstants.XmlAttributeValue].Value };

            return result;
        }

        /// <summary>
        /// singleton used to create an instance of this class on the fly (whenver the feed/entry
        /// contains the right xml nodes, the class will get instantiated
        /// </summary>
        private static readonly ErrorDescriptionExtension factoryInstance = new ErrorDescriptionExtension();
    }


    /// <summary>
    /// Extension for the Zaltatra system tag
    /// </summary>
    public class SystemExtension : SimpleAttribute
    {
        /// <summary>
        /// default constructor sets the element name, prefix and namespace
        /// </summary>
        public SystemExtension() : base(FormsConstants.XmlElementSystem, FormsConstants.Prefix, FormsConstants.NSGForms){ }

        /// <summary>
        /// Factory instance of our extension
        /// </summary>
        internal static SystemExtension FactoryInstance
        {
            get { return SystemExtension.factoryInstance; }
        }

        /// <summary>
        /// Same parsing as ErrorExists: only a literal true (any case) counts, so "1" or "yes"
        /// gives false.
        /// </summary>
        public bool IsSystem
        {
            get 
            {
                bool result = false;
                string val = this.Value ?? string.Empty;
                bool.TryParse(val, out result);
                return result; 
            }
        }

        /// <summary>
        /// Returns a new extension element with the value read from the node
        /// </summary>
        /// <param name="node">xmlnode with data</param>
        /// <param name="parser">used parser</param>
        /// <returns>SystemExtension</returns>
        public override IExtensionElementFactory CreateInstance(XmlNode node, AtomFeedParser parser)
        {
            SystemExtension result = new SystemExtension() { Value = node.Attributes[FormsConstants.XmlAttributeValue].Value };

            return result;
        }

        /// <summary>
        /// singleton used to create an instance of this class on the fly (whenver the feed/entry
        /// contains the right xml nodes, the class will get instantiated
        /// </summary>
        private static readonly SystemExtension factoryInstance = new SystemExtension();
    }

    public class DirtyExtension : SimpleAttribute
    {
        /// <summary>
        /// default constructor sets the element name, prefix and namespace
        /// </summary>
        public DirtyExtension() : base(FormsConstants.XmlElementDirty, FormsConstants.Prefix, FormsConstants.NSGForms) { }

        /// <summary>
        /// Factory instance of our extension
        /// </summary>
        internal static DirtyExtension FactoryInstance
        {
            get { return DirtyExtension.factoryInstance; }
        }

        /// <summary>
        /// Same parsing as ErrorExists: only a literal true (any case) counts; missing or malformed
        /// values give false.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                bool result = false;
                string val = this.Value ?? string.Empty;
                bool.TryParse(val, out result);
                return result;
            }
        }

        /// <summary>
        /// Returns a new extension element with the value read from the node
        /// </summary>
        /// <param name="node">xmlnode with data</param>
        /// <param name="parser">used parser</param>
        /// <returns>DirtyExtension</returns>
        public override IExtensionElementFactory CreateInstance(XmlNode node, AtomFeedParser parser)
        {
            DirtyExtension result = new DirtyExtension() { Value = node.Attributes[FormsConstants.XmlAttributeValue].Value };

            return result;
        }

        /// <summary>
        /// singleton used to create an instance of this class on the fly (whenver the feed/entry
        /// contains the right xml nodes, the class will get instantiated
        /// </summary>
        private static readonly DirtyExtension factoryInstance = new DirtyExtension();
    }

    #endregion FormsExtensionType and Classes

    /// <summary>
    /// Central place for constants
    /// </summary>
    public class FormsConstants : GDataParserNameTable
    {
        #region Link Node constants

        public const string LINKTYPE_JAVASCRIPT = "text/javascript";
        public const string LINKTYPE_HTML = "text/html";
        public const string LINKTYPE_XML = "text/xml";
        public const string LINKTYPE_ATOM_XML = "application/atom+xml";
        public const string LINKTYPE_CSV = "text/csv";
        public const string LINKTYPE_MULTIPART = "multipart/form-data";

        #endregion Link Node constants

        #region Schema constants

        public const string ZALTATRA_SCHEMA = "http://schemas.zaltatra.com/fdata/2008";
        public const string ZALTATRA_SCHEMA_ALIAS = "fd";

        // form and flow
        public const string ZALTATRA_KIND_SCHEME = "http://schemas.zaltatra.com/fdata/2008#kind";
        public const string SCHEME_KIND_FORM = "FORM";
        public const string SCHEME_KIND_FLOW = "FLOW";

        // form or flows state (form and flow)
        public const string ZALTATRA_STATE_SCHEME = "http://schemas.zaltatra.com/fdata/2008#submissionstate";
        public const string SCHEME_STATE_SAVED = "SAVED";
        public const string SCHEMA_STATE_PENDING = "PENDING";
        public const string SCHEMA_STATE_SUBMITTED = "SUBMITTED";

        public const string ZALTATRA_CONTROL_TYPE_SCHEME = "http://schemas.zaltatra.com/fdata/2008#controltype";
        // formtype diplay options
        public const string ZALTATRA_DISPLAY_TYPE_SCHEME = "http://schemas.zaltatra.com/fdata/2008#displaytype";

        // link types
        public const string REL_SUBMISSIONS = "submissions";
        public const string REL_SNAPSHOT = "snapshot";
        public const string REL_TASKS = "tasks";
        public const string REL_TASKLIST = "task-list";
        public const string REL_TASKLIST_EMBED = "task-list-embed";
        public const string REL_SCHEMA = "schema";
        public const string REL_DOCUMENT = "document";
        public const string REL_FORMTYPE = "formtype";
        public const string REL_CONTROLTYPES = "controltypes";
        public const string REL_PARENTCONTROLTYPE = "parent";    // formtype and controltype to understand hierarchy
        public const string REL_USE = "use";
        public const string REL_EDIT = "edit";                  // formtype and controltype have an edit to save changes
        public const string REL_CONTROLS = "controls";
        public const string REL_FORMTYPE_EDITOR = "formtype-editor";
        public const string REL_FORMTYPE_POPUP = "formtype-popup";

        public const string REL_USERS_CSV = "users-csv";
        public const string REL_USERS_CSV_POST = "users-csv-post";

        #endregion Schema constants

        #region Scheme Names

        public const string FeedUser = "users";
        public const string FeedApplication = "apps";
        public const string FeedSchema = "schemas";
        public const string FeedFormType = "formtypes";
        public const string FeedControlType = "controltypes";
        public const string FeedForm = "forms";
        public const string FeedControl = "controls";
        public const string FeedDocumentType = "doctypes";
        public const string FeedSubmission = "submissions";
        public const string FeedTask = "tasks";
        public const string FeedStyle = "styles";

        internal const string EntryUser = "user";
        internal const string EntryApplication = "app";
        internal const string EntrySchema = "schema";
        internal const string EntryFormType = "formtype";
        internal const string EntryControlType = "controltype";
        internal const string EntryForm = "form";
        internal const string EntryControl = "control";
        internal const string EntryDocumentType = "doctype";
        internal const string EntrySubmission = "submission";
        internal const string EntryTask = "task";
        internal const string EntryStyle = "style";
        internal const string EntryScript = "script";

        #endregion Scheme Names

        #region Namespaces & Schemes

        /// <summary>
        /// Must stay equal to ZALTATRA_SCHEMA; the extensions register under this namespace and
        /// parsing only matches elements in it.
        /// </summary>
        public const string NSGForms = "http://schemas.zaltatra.com/fdata/2008";
        public const string NSGFormsExtended = "http://schemas.zaltatra.com/fdata/2008/extended";
        public const string NSGFormsPrefix = "http://schemas.zaltatra.com/fdata/2008#";
        /// <summary>
        /// Used both as the element prefix for the extensions and to build the XPath queries in
        /// KeysExtension.
        /// </summary>
        public const string Prefix = "fd";
        public const string ExtendedPrefix = "fdx";

        // Relation , used for batch processing
        public const string UserRel = "http://schemas.zaltatra.com/fdata/2008#users";
        public const string ApplicationRel = "http://schemas.zaltatra.com/fdata/2008#apps";
        public const string SchemaRel = "http://schemas.zaltatra.com/fdata/2008#schemas";
        /// <summary>
        /// FormType, ControlType and DocumentType relations share the schemas relation, unlike the
        /// kind schemes below which each have their own fragment.
        /// </summary>
        public const string FormTypeRel = "http://schemas.zaltatra.com/fdata/2008#schemas";
        public const string ControlTypeRel = "http://schemas.zaltatra.com/fdata/2008#schemas";
        public const string DocumentTypeRel = "http://schemas.zaltatra.com/fdata/2008#schemas";
        public const string SubmissionTypeRel = "http://schemas.zaltatra.com/fdata/2008#submissions";
        public const string TaskTypeRel = "http://schemas.zaltatra.com/fdata/2008#tasks";
        public const string StyleTypeRel = "http://schemas.zaltatra.com/fdata/2008#styles";


        // these are the schemas for the kind tags
        public const string User = "http://schemas.zaltatra.com/fdata/2008#users";
        public const string Application = "http://schemas.zaltatra.com/fdata/2008#apps";
        public const string Schema = "http://schemas.zaltatra.com/fdata/2008#schemas";
        public const string FormType = "http://schemas.zaltatra.com/fdata/2008#formtypes";
        public const string ControlType = "http://schemas.zaltatra.com/fdata/2008#controltypes";
        public const string DocumentType = "http://schemas.zaltatra.com/fdata/2008#doctypes";
        public const string Submission = "http://schemas.zaltatra.com/fdata/2008#submissions";
        public const string Task = "http://schemas.zaltatra.com/fdata/2008#tasks";
        public const string Style = "http://schemas.zaltatra.com/fdata/2008#styles";

        #endregion Namespaces & Schemes

        #region constants for the xml elements
        public const string XmlAttributeName = "name";
        public const string XmlAttributeValue = "value";

        public const string XmlElementVisibility = "visibility";
        public const string XmlElementDeployState = "deploystate";
        public const string XmlElementStyle = "style";
        public const string XmlElementType = "type";
        public const string XmlElementOwner = "owner";
        public const string XmlElementExtId = "extId";
        public const string XmlElementFormTypeReadOnly = "readOnly";
        /// <summary>
        /// Form types and control types use the same element name.
        /// </summary>
        public const string XmlElementControlTypeReadOnly = "readOnly";
        public const string XmlElementRequired = "required";

        public const string XmlElementApiKey = "apikey";
        public const string XmlElementError = "error";
        public const string XmlElementErrorDescription = "errorDescription";
        public const string XmlElementSystem = "system";
        public const string XmlElementDirty = "dirty";
        public const string XmlElementKeys = "keys";
        public const string XmlElementKey1 = "key1";
        public const string XmlElementKey2 = "key2";
        public const string XmlElementKey3 = "key3";
        public const string XmlElementKey4 = "key4";
        public const string XmlElementKey5 = "key5";
        #endregion

        #region Request parameters
        public const string APIKeyParameter = "apikey";
        public const string EditParameter = "edit";
        public const string ResizeParameter = "resize";
        public const string NotificationEmailAddress = "notificationEmailAddress";
        /// <summary>
        /// Start of the multipart boundaries; the clock ticks in hex follow it.
        /// </summary>
        public const string Boundary = "---------------------------";
        #endregion

        /// <summary>
        /// Default constructor
        /// </summary>
        public FormsConstants()
        {
        }
    }
}
