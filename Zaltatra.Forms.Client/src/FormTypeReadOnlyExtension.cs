/*
 * Extension attribute fd:readOnly for form types, holding a boolean flag as text. A shared factory
 * instance is used for parsing, and IsReadOnly gives a typed view of the value.
 */
using System.Xml;
using Google.GData.Client;
using Google.GData.Extensions;

namespace Zaltatra.Forms.Client
{
    public class FormTypeReadOnlyExtension : SimpleAttribute
    {
        /// <summary>
        /// Shared instance that serves only as the parser factory. Each parsed element becomes a
        /// new object built in CreateInstance.
        /// </summary>
        static private readonly FormTypeReadOnlyExtension factoryInstance = new FormTypeReadOnlyExtension();

        public FormTypeReadOnlyExtension() : this(false) { }

        public FormTypeReadOnlyExtension(bool isReadOnly)
            : base("readOnly", "fd", "http://schemas.zaltatra.com/fdata/2008")
        {
            // bool.ToString writes "True" or "False" with a capital letter.
            Value = isReadOnly.ToString();
        }

        internal static FormTypeReadOnlyExtension FactoryInstance
        {
            get { return factoryInstance; }
        }

        public bool IsReadOnly
        {
            get
            {
                bool b = false;
                // TryParse ignores case and leaves b false for null or non-boolean text, so "true"
                // and "TRUE" both read as true and "1" reads as false.
                bool.TryParse(Value, out b);
                return b;
            }
            set
            {
                Value = value.ToString();
            }
        }

        public override IExtensionElementFactory CreateInstance(XmlNode node, AtomFeedParser parser)
        {
            // The flag may come as an element with a "value" attribute, or as a node holding its
            // own value.
            XmlAttribute value = node.Attributes == null ? null : node.Attributes["value"];
            return new FormTypeReadOnlyExtension
                       {
                           Value = value != null ? value.Value : node.InnerText
                       };
        }
    }
}
