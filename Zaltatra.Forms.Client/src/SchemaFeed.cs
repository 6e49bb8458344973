using System;

using Google.GData.Client;

namespace Zaltatra.Forms.Client
{
	/// <summary>
	/// A SchemaFeed represents zaltatra schemas.
	/// </summary>
	public class SchemaFeed : BaseFeed<SchemaFeed, SchemaEntry, SchemaQuery>
    {
        /// <summary>
        /// Media type of schema sources.
        /// </summary>
        public const string MEDIA_SOURCE_TYPE = "application/xml";

        /// <summary>
        /// Constructs a schema feed.
        /// </summary>
        public SchemaFeed(Uri uriBase, FormsService service) : base(uriBase, service)
		{
            // The feed also carries an owner element, set when the feed is filtered to one
            // application.
            AddExtension(OwnerIdExtension.FactoryInstance);

            ExtensionElements.Add(new OwnerIdExtension());//value is null
		}

        #region Public properties

        #region OwnerId

        /// <summary>
        /// Access to the application that the schema feed's entries belong to.
        /// </summary>
        /// <returns>
        /// Id of the application that owns the entries in the schema feed, or null if
        /// the feed is not filtered by an application.
        /// </returns>
        public string OwnerId
        {
            get
            {
                // Null when the feed is not limited to a single application.
                var value = GetExtensionValue(FormsConstants.XmlElementOwner, FormsConstants.NSGForms);
                return value;
            }
            set
            {
                SetExtensionValue(FormsConstants.XmlElementOwner, FormsConstants.NSGForms, value);
            }
        } 
        #endregion

        public ApplicationEntry Owner
        {
            get
            {
                // As in SchemaEntry, no service or no owner id means null, not an exception.
                if (Service == null)
                    return null;

                string ownerId = OwnerId;

                if (String.IsNullOrEmpty(ownerId))
                    return null;

                // Each read performs a server request.
                return FormsService.GetApplication(ownerId);
            }
        }
		#endregion

		/// <summary>
        /// Creates a new schema of the correct type for the specified application.
		/// </summary>
        /// <param name="owner">The application to create the schema for.</param>
        /// <returns>The new SchemaEntry object.</returns>
		public AtomEntry CreateEntry(ApplicationEntry owner)
		{
			// The new entry is only built locally; it is not sent to the server here.
			SchemaEntry entry = CreateEntry();
            // A null owner throws here; the owner id is the string form of the application's id.
            entry.OwnerId = owner.Id.Uri.ToString();
			return entry;
        }

        /// <summary>
        /// Private helper function for parsing various extension elements.
        /// </summary>
        protected override void HandleExtensionElements(ExtensionElementEventArgs e,
            AtomFeedParser parser)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            // Unknown extension elements fall through to the base feed handler.
            if (!Util.ParseAndReplaceExtension(e, parser))
            {
                base.HandleExtensionElements(e, parser);
            }
        }
	}
}
