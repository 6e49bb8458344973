/*
 * Extension attribute fd:extId that carries a free-form text value with no default. CreateInstance
 * copies the parsed element's value attribute unchanged into a new instance, and the shared static
 * instance acts as the factory for that parsing.
 */
using System.Xml;
using Google.GData.Client;
using Google.GData.Extensions;

namespace Zaltatra.Forms.Client
{
    public class ExtIdExtension : SimpleAttribute
    {
        static private readonly ExtIdExtension factoryInstance = new ExtIdExtension();

        public ExtIdExtension()
            : base("extId", "fd", "http://schemas.zaltatra.com/fdata/2008")
        {
        }

        internal static ExtIdExtension FactoryInstance
        {
            get { return factoryInstance; }
        }

        public override IExtensionElementFactory CreateInstance(XmlNode node, AtomFeedParser parser)
        {
            return new ExtIdExtension
            {
                Value = node.Attributes["value"].Value
            };
        }
    }
}
