/*
 * Extension attribute fd:required that holds a boolean flag as text. ControlTypeEntry registers
 * the shared factory and reads the text through GetExtensionValue in IsRequired.
 */
using System.Xml;
using Google.GData.Client;
using Google.GData.Extensions;

namespace Zaltatra.Forms.Client
{
    public class RequiredExtension : SimpleAttribute
    {
        static private readonly RequiredExtension factoryInstance = new RequiredExtension();

        public RequiredExtension() : this(false) { }

        public RequiredExtension(bool isRequired)
            : base("required", "fd", "http://schemas.zaltatra.com/fdata/2008")
        {
            // The value is written as "True" or "False". ControlTypeEntry.IsRequired lowercases it
            // before comparing, and the getter here parses without regard to case, so both accept
            // it.
            Value = isRequired.ToString();
        }

        internal static RequiredExtension FactoryInstance
        {
            get { return factoryInstance; }
        }

        public bool IsRequired
        {
            get
            {
                bool b = false;
                // Any text that does not parse as a boolean reads as false.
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
            return new RequiredExtension
                       {
                           Value = node.Attributes["value"].Value
                       };
        }
    }
}
