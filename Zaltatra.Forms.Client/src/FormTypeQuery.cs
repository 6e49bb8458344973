using Google.GData.Client;

namespace  Zaltatra.Forms.Client
{
    /// <summary>
    /// Entry API customization for setting up a form query.
    /// </summary>
    /// <see cref="FormsService.Query(FormTypeQuery)"/>
    public class FormTypeQuery : BaseQuery
    {
        public static readonly string FEED_PATH = "api/formtypes";

        /// <summary>
        /// Initializes a new <code>FormTypeQuery</code> instance
        /// using the default feed URI.
        /// </summary>
        public FormTypeQuery()
        {
        }

        /// <summary>
        /// Initializes a new <code>FormTypeQuery</code> instance
        /// using a specified base URI.
        /// </summary>
        public FormTypeQuery(string baseUri) : base(baseUri, FEED_PATH) 
        {
        }

        /// <summary>
        /// A null query path falls back to the form types feed path.
        /// </summary>
        public FormTypeQuery(string baseUri, string queryUri) : base(baseUri, queryUri != null ? queryUri : FEED_PATH)
        {
        }

        public override string GetFeedPath()
        {
            return FEED_PATH;
        }
    }
}
