using System;

using Google.GData.Client;

namespace Zaltatra.Forms.Client
{
    /// <summary>
    /// A SubmissionEntry represents a zaltatra submission.
    /// </summary>
    public class SubmissionEntry : BaseSubmissionEntry<SubmissionEntry>
    {
        #region ENTRY_PATH
        /// <summary>
        /// API path for creating a submission entry from a submission id.
        /// </summary>
        public static readonly string ENTRY_PATH = "api/submissions?id=";
        #endregion

        /// <summary>
        /// Constructs a submission entry.
        /// </summary>
        public SubmissionEntry() : base()
        {
            // Registering factories lets the parser turn keys, error and error description
            // elements into typed extensions.
            AddExtension(KeysExtension.FactoryInstance);    //value = ".."
            AddExtension(ErrorExtension.FactoryInstance);   //value = true or false
            AddExtension(ErrorDescriptionExtension.FactoryInstance); //value = ".."

            // Empty placeholders so the property lookups find an element before parsing.
            ExtensionElements.Add(new KeysExtension());     //value = null
            ExtensionElements.Add(new ErrorExtension());    //value = null
            ExtensionElements.Add(new ErrorDescriptionExtension());   //value = null
        }

        #region Public properties
        #region ErrorExists
        public bool ErrorExists
        {
            get
            {
                // A missing error element counts as no error.
                ErrorExtension ext = FindExtension(FormsConstants.XmlElementError, FormsConstants.NSGForms) as ErrorExtension;
                return ext != null && ext.ErrorExists;
            }
        } 
        #endregion
        #region ErrorDescription
        public string ErrorDescription
        {
            get
            {
                ErrorDescriptionExtension ext = FindExtension(FormsConstants.XmlElementErrorDescription, FormsConstants.NSGForms) as ErrorDescriptionExtension;
                // Null when the server sent no error description.
                return (ext != null) ? ext.ErrorDescription : null;
            }
        } 
        #endregion
        #endregion

        /// <summary>
        /// Gets the URI used for creating a SubmissionEntry using the specified id.
        /// </summary>
        /// <param name="id">The submission id uri to create</param>
        /// <returns>The URI used to create a SubmissionEntry using the specified id.</returns>
        public static string GetEntryUri(string id)
        {
            // Id appended without encoding.
            return ENTRY_PATH + id;
        }

        /// <summary>
        /// Gets the URI used for updating this submission entry.
        /// </summary>
        /// <returns></returns>
        public override string GetEntryUri()
        {
            return GetEntryUri(Id.Uri.ToString());
        }
	}
}
