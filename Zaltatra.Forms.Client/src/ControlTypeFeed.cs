using System;
using Google.GData.Client;

namespace Zaltatra.Forms.Client
{
    /// <summary>
    /// Data model for a allowed control the zaltatra service
    /// </summary>
    public class ControlTypeFeed : BaseFeed<ControlTypeFeed, ControlTypeEntry, ControlTypeQuery>
    {
        /// <summary>
        /// The constructor.  See service is not available within this class
        /// </summary>
        public ControlTypeFeed(Uri uriBase, FormsService service) : base(uriBase, service) { }
    }

}
