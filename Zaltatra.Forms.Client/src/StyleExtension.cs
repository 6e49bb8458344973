/*
 * Extension attribute fd:style that holds a style scheme name. Constructed instances default to
 * "Inherit", while parsed instances take the element's value attribute. The shared instance serves
 * as the factory for parsing.
 */
using Google.GData.Client;
using System.Xml;
using Google.GData.Extensions;

namespace Zaltatra.Forms.Client
{
    public class StyleExtension : SimpleAttribute
    {
        public static readonly string STYLE_SCHEME_DFLT = "Inherit";

        static private readonly StyleExtension factoryInstance = new StyleExtension();

        /// <summary>
        /// default constructor, setting the default style
        /// </summary>
        public StyleExtension() 
            : this(STYLE_SCHEME_DFLT)
        {

        }

        public StyleExtension(string colorSchemeIn)
            : base("style", "fd", "http://schemas.zaltatra.com/fdata/2008")
        {
            // A null or empty name becomes "Inherit", so a constructed instance always has a
            // non-empty value.
            if (colorSchemeIn == null || colorSchemeIn.Length == 0)
            {
                colorSchemeIn = STYLE_SCHEME_DFLT;
            }
            Value = colorSchemeIn;
        }

        internal static StyleExtension FactoryInstance
        {
            get { return factoryInstance; }
        }

        public override IExtensionElementFactory CreateInstance(XmlNode node, AtomFeedParser parser)
        {
            // Parsing skips the constructor's default and takes the value attribute as it is, so
            // an empty attribute stays empty.
            return new StyleExtension
            {
                Value = node.Attributes["value"].Value
            };

        }
    }

}
