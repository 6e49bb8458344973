/*
 * Extension fd:type whose value is kept in an id attribute through SimpleIdAttribute.
 * ControlTypeEntry registers the shared factory and exposes the value as TypeId.
 */
using System.Xml;
using Google.GData.Client;

namespace Zaltatra.Forms.Client
{
    public class TypeIdExtension : SimpleIdAttribute
    {
        static private readonly TypeIdExtension factoryInstance = new TypeIdExtension();

        public TypeIdExtension()
            : base("type", "fd", "http://schemas.zaltatra.com/fdata/2008")
        {

        }

        internal static TypeIdExtension FactoryInstance
        {
            get { return factoryInstance; }
        }

        public override IExtensionElementFactory CreateInstance(XmlNode node, AtomFeedParser parser)
        {
            TypeIdExtension ext = new TypeIdExtension();
            // Reads the id attribute, which is the same one the SimpleIdAttribute Value property
            // maps to.
            string id = node.Attributes["id"].Value;

            ext.Value = id;
            return ext;
        }
    }
}
