/*
 * Extension attribute fd:deploystate that maps its text to the DeployState enum. The setter and
 * CreateInstance both store the lowercase enum name. The shared instance serves as the factory for
 * parsing.
 */
using System;
using System.Xml;
using Google.GData.Client;
using Google.GData.Extensions;

namespace Zaltatra.Forms.Client
{
    public class DeployStateExtension : SimpleAttribute
    {
        static private readonly DeployStateExtension factoryInstance = new DeployStateExtension();

        /// <summary>
        /// default constructor, setting the development value for deployment state
        /// </summary>
        public DeployStateExtension() 
            : this(DeployState.Development)
        {

        }

        public DeployStateExtension(DeployState state)
            : base("deploystate", "fd", "http://schemas.zaltatra.com/fdata/2008")
        {
            DeployStateValue = state;
        }

        internal static DeployStateExtension FactoryInstance
        {
            get { return factoryInstance; }
        }

        public DeployState DeployStateValue
        {
            get
            {
                // The comparison uses lowercase names, so "Production" and "PRODUCTION" both give
                // Production. Any other text falls back to Development, the same as the default
                // constructor.
                string val = Value.ToLower();
                if (DeployState.Development.ToString().ToLower() == val)
                {
                    return DeployState.Development;
                }
                else if (DeployState.Production.ToString().ToLower() == val)
                {
                    return DeployState.Production;
                }
                else
                {
                    return DeployState.Development;
                }
            }
            set
            {
                // Stored as the lowercase enum name, for example "production", which is the same
                // form CreateInstance writes.
                Value = value.ToString().ToLower();
            }
        }

        public override IExtensionElementFactory CreateInstance(XmlNode node, AtomFeedParser parser)
        {
            DeployStateExtension ext = new DeployStateExtension();
            // Only the element's value attribute is read. It is lowercased to match the form the
            // setter writes.
            string val = node.Attributes["value"].Value;
            ext.Value = val.ToLower();
            return ext;
        }
    }

}
