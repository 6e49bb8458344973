/*
 * Extension fd:owner whose value is kept in an id attribute through SimpleIdAttribute.
 * DocumentTypeEntry and DocumentTypeFeed register the shared factory and read the value as
 * OwnerId.
 */
using System.Xml;
using Google.GData.Client;

namespace Zaltatra.Forms.Client
{
    public class OwnerIdExtension : SimpleIdAttribute
    {
        static private readonly OwnerIdExtension factoryInstance = new OwnerIdExtension();

        public OwnerIdExtension()
            : base("owner", "fd", "http://schemas.zaltatra.com/fdata/2008")
        {

        }

        internal static OwnerIdExtension FactoryInstance
        {
            get { return factoryInstance; }
        }

        public override IExtensionElementFactory CreateInstance(XmlNode node, AtomFeedParser parser)
        {
            OwnerIdExtension ext = new OwnerIdExtension();
            // Reads the id attribute rather than value, because SimpleIdAttribute stores the value
            // there.
            string id = node.Attributes["id"].Value;

            ext.Value = id;
            return ext;
        }
    }
}
