/*
 * GData extension attribute fd:readOnly that holds a boolean flag as text. A shared factory
 * instance is used for parsing, and IsReadOnly gives a typed view of the value.
 */
using System.Xml;
using Google.GData.Client;
using Google.GData.Extensions;

namespace Zaltatra.Forms.Client
{
    public class ControlTypeReadOnlyExtension : SimpleAttribute
    {
        /// <summary>
        /// ControlTypeEntry passes this shared instance to AddExtension so the parser can call
        /// CreateInstance. Parsed data goes into new objects, not into this one.
        /// </summary>
        static private readonly ControlTypeReadOnlyExtension factoryInstance = new ControlTypeReadOnlyExtension();

        public ControlTypeReadOnlyExtension() : this(false) { }

        public ControlTypeReadOnlyExtension(bool isReadOnly)
            : base("readOnly", "fd", "http://schemas.zaltatra.com/fdata/2008")
        {
            // bool.ToString writes "True" or "False" with a capital letter.
            Value = isReadOnly.ToString();
        }

        internal static ControlTypeReadOnlyExtension FactoryInstance
        {
            get { return factoryInstance; }
        }

        public bool IsReadOnly
        {
            get
            {
                bool b = false;
                // TryParse ignores case and leaves b false for null or non-boolean text, so "TRUE"
                // reads as true and "yes" as false.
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
            return new ControlTypeReadOnlyExtension
                       {
                           Value = value != null ? value.Value : node.InnerText
                       };
        }
    }
}
