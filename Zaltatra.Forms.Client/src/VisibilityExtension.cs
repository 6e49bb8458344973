/*
 * Extension attribute fd:visibility that maps its text to the Visibility enum. The setter and
 * CreateInstance both store the lowercase enum name. The getter compares against Public, Private,
 * PublicTenant and Custom, and the shared instance serves as the parsing factory.
 */
using System;
using System.Xml;
using Google.GData.Client;
using Google.GData.Extensions;

namespace Zaltatra.Forms.Client
{
    public class VisibilityExtension : SimpleAttribute
    {
        /// <summary>
        /// Shared instance used only as the factory. Its own value is "private", taken from the
        /// default constructor.
        /// </summary>
        static private readonly VisibilityExtension factoryInstance = new VisibilityExtension();

        /// <summary>
        /// default constructor, setting the private value for visibility
        /// </summary>
        public VisibilityExtension() 
            :this(Visibility.Private)
        {

        }

        public VisibilityExtension(Visibility visibility)
            : base("visibility", "fd", "http://schemas.zaltatra.com/fdata/2008")
        {
            VisibilityValue = visibility;
        }

        internal static VisibilityExtension FactoryInstance
        {
            get { return factoryInstance; }
        }

        public Visibility VisibilityValue
        {
            get 
            {
                // The comparison uses lowercase names, so "PublicTenant" or "publictenant" both
                // give PublicTenant. Unrecognised text falls back to Private, the same as the
                // default constructor.
                string val = Value.ToLower();
                if (Visibility.Public.ToString().ToLower() == val)
                {
                    return Visibility.Public;
                }
                else if (Visibility.Private.ToString().ToLower() == val)
                {
                    return Visibility.Private;
                }
                else if (Visibility.PublicTenant.ToString().ToLower() == val)
                {
                    return Visibility.PublicTenant;
                }
                else if (Visibility.Custom.ToString().ToLower() == val)
                {
                    return Visibility.Custom;
                }
                else
                {
                    return Visibility.Private;
                }
            }
            set 
            {
                // For example, PublicTenant is stored as "publictenant", which the getter maps
                // back to the same member.
                Value = value.ToString().ToLower();
            }
        }

        public override IExtensionElementFactory CreateInstance(XmlNode node, AtomFeedParser parser)
        {
            VisibilityExtension ext = new VisibilityExtension();
            // Only the value attribute is read. It is lowercased to match the form the setter
            // writes.
            string val = node.Attributes["value"].Value;
            ext.Value = val.ToLower();
            return ext;
        }
    }

}
