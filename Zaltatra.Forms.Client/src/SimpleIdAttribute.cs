using Google.GData.Client;
using Google.GData.Extensions;

namespace Zaltatra.Forms.Client
{
    /// <summary>
    /// A shortcut class for derived custom extensions containing an id attribute
    /// </summary>
    public class SimpleIdAttribute : SimpleElement
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">The element's name</param>
        /// <param name="prefix">The element's prefix</param>
        /// <param name="ns">The element's xml ns</param>
        protected SimpleIdAttribute(string name, string prefix, string ns)
            : this(name, prefix, ns, null)
        {

        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">The element's name</param>
        /// <param name="prefix">The element's prefix</param>
        /// <param name="ns">The element's xml ns</param>
        /// <param name="id">The id for this element</param>
        protected SimpleIdAttribute(string name, string prefix, string ns, string id)
            : base(name, prefix, ns)
        {
            // The value lives in an "id" attribute, not in element text, and the Value property
            // reads and writes that attribute.
            Attributes.Add("id", id);
        }

        /// <summary>
        /// Gets the value out of the id attribute
        /// </summary>
        public override string Value
        {
            get { return Attributes["id"] as string; }
            set { Attributes["id"] = value; }
        }
    }

}
