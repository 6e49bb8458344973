using System;
using System.Collections.Generic;
using System.Text;
using System.Collections.Specialized;
using System.IO;
using Google.GData.Client;
using System.Linq;

namespace Zaltatra.Forms.Client
{
    /// <summary>
    /// A convenience class to create instances of forms
    /// </summary>
    public class FormEntryBuilder
    {
        /// <summary>
        /// Gathers media sources, request parameters and data values, then hands them to this form
        /// type entry for creation.
        /// </summary>
        private FormTypeEntry  ftEntry;

        // signature xml
        public static readonly string SOURCE_SIGNATURE =      "ZaltatraSignatures";
        
        // wet-signature image  2011.8.22
        public static readonly string SOURCE_WETSIGNATURE = "_zaltatra-wet-signature";

        public static readonly string SOURCE_ATTACHMENT = "_zaltatra-attachment";

        /// <summary>
        /// Keyed by part name, so adding under an existing key replaces the earlier source. The
        /// signature always uses one fixed key, so at most one is kept.
        /// </summary>
        private Dictionary<string, MediaSource> sourceList = new Dictionary<string, MediaSource>();
        private NameValueCollection paramList = new NameValueCollection();
        private NameValueCollection dataList = new NameValueCollection();

        /// <summary>
        /// Default constructor that takes associated form type entry
        /// </summary>
        /// <param name="ftEntry">Form type entry</param>
        public FormEntryBuilder(FormTypeEntry ftEntry)
        {
            // Throws NullReferenceException rather than ArgumentNullException, and the other
            // argument checks in this class do the same. Callers catching a particular exception
            // type must match this.
            if (null == ftEntry)
                throw new NullReferenceException("Missing FormTypeEntry");

            this.ftEntry = ftEntry;
        }

        /// <summary>
        /// Add digital signature xml file to this instance.
        /// A content type of "application/xml" with parameter "fileName= <XML file name> is 
        /// required for this instance.
        /// This expects that the xml file has been properly formatted with the appropriate 
        /// user login id.  This is provided for special cases.  Normally 
        /// FormEntryBuilder.DigitalSignature(inputStream, contentType, fileName) should be used 
        /// so that the service formats the xml file.
        /// </summary>
        /// <param name="fileName">Path name of the xml file</param>
        /// <param name="contentType">
        /// Default is "application/xml".  Another content type may be valid if the client 
        /// will sign the xml file and a non-xml format is used.
        /// </param>
        /// <returns>A FormEntryBuilder that contains the signature xml as its source.</returns>
        public FormEntryBuilder DigitalSignature(string fileName, string contentType = "application/xml")
        {
            if (null == fileName || 0 == fileName.Length)
                throw new NullReferenceException("missing signature xml file name");

            if (null == contentType || 0 == contentType.Length)
                throw new NullReferenceException("missing content type for signature xml file");

            // The opened file stream is handed to the media source and never closed here, so it
            // stays open until the source or the caller disposes it.
            FileStream fileStream = File.OpenRead(fileName);

            return DigitalSignature(fileStream, contentType, fileName);
        }

        /// <summary>
        /// Add digital signature xml input stream to this instance. 
        /// A content type of "application/xml" with parameter "fileName= <XML file name> is 
        /// required for this instance.
        /// This expects that the xml stream has been properly formatted with the appropriate 
        /// user login id.  This is provided for special cases.  Normally 
        /// FormEntryBuilder.DigitalSignature(inputStream, contentType, fileName) should be used 
        /// so that the service formats the xml file.
        /// </summary>
        /// <param name="inputStream">Input stream for the signature xml</param>
        /// <param name="contentType"> 
        /// Default is "application/xml".  Another content type may be valid if the client 
        /// will sign the xml file is a non-xml format is used.
        /// </param>
        /// <param name="fileName">
        /// The name of the source file.  
        /// </param>
        /// <returns>A FormEntryBuilder that contains the signature xml as its source.</returns>
        public FormEntryBuilder DigitalSignature(Stream inputStream, string contentType, string fileName)
        {
            if (null == inputStream)
                throw new NullReferenceException("missing signature xml input stream");
            if (null == contentType || 0 == contentType.Length)
                throw new NullReferenceException("missing content type for signature xml stream");
            if (null == fileName || 0 == fileName.Length)
                throw new InvalidDataException("invalid file name for signature xml stream");

            // remove any previous signature
            if (sourceList.ContainsKey(SOURCE_SIGNATURE))
                sourceList.Remove(SOURCE_SIGNATURE);

            sourceList.Add(SOURCE_SIGNATURE, new MediaFileSource(inputStream, SOURCE_SIGNATURE, ContentType(contentType, fileName)));

            return this;
        }

        [Obsolete("This method is deprecated, please use FormEntryBuilder.DigitalSignature(inputStream, contentType, fileName) instead.")]
        public FormEntryBuilder DigitalSignature(Stream inputStream, string contentType)
        {
            if (null == inputStream)
                throw new NullReferenceException("missing signature xml input stream");
            if (null == contentType || 0 == contentType.Length)
                throw new NullReferenceException("missing content type for signature xml stream");

            // Without a file stream the name stays empty, and ContentType then leaves the filename
            // parameter off.
            string fileName = "";

            FileStream fs = inputStream as FileStream;
            if (null != fs)
            {
                fileName = Path.GetFileName(fs.Name);
            }

            // remove any previous signature
            if (sourceList.ContainsKey(SOURCE_SIGNATURE))
                sourceList.Remove(SOURCE_SIGNATURE);

            sourceList.Add(SOURCE_SIGNATURE, new MediaFileSource(inputStream, SOURCE_SIGNATURE, ContentType(contentType, fileName)));

            return this;
        }

        /// <summary>
        /// Add a WET-SIGNATURE image file to this instance under its unique id.  
        /// A content type of "application/png" with the parameter "fileName= <image file name> is 
        /// required for this instance.  Consumers of the created entry should determine
        /// the image content type based on the file name extension.
        /// </summary>
        /// <param name="id">Unique ID of the wet-signature image</param>
        /// <param name="fileName">The input image file fully-qualified path name</param>
        /// <param name="contentType">
        /// Content type of the input file. Default content type is "image/png".  Consumers of
        /// the created entry can determine the image content type by its file-name.
        /// </param>
        /// <returns>FormEntryBuilder instance that has the wet-signature image as its source.</returns>
        public FormEntryBuilder WetSignature(string id, string fileName, string contentType = "image/png")
        {
           if (null == id || 0 == id.Length)
                throw new NullReferenceException("missing wet-signature id");

            if (null == fileName || 0 == fileName.Length)
                throw new NullReferenceException("missing wet-signature image file name");

            if (null == contentType || 0 == contentType.Length)
                throw new NullReferenceException("missing content type for wet-signature file");

            FileStream fileStream = File.OpenRead(fileName);

            return WetSignature(id, fileStream, contentType, fileName);
        }

        /// <summary>
        /// Add a WET-SIGNATURE image stream to this instance under its unique id.  
        /// A content type of "application/png" with the parameter "fileName= <image file name> is 
        /// required for this instance.  Consumers of the created entry should determine
        /// the image content type based on the file name extension.
        /// </summary>
        /// <param name="id">Unique ID of the wet-signature image</param>
        /// <param name="inputStream">The input image stream</param>
        /// <param name="contentType">
        /// Content type of the input file. Consumers of the created entry should determine the 
        /// image content type based on its type.
        /// </param>
        /// <param name="fileName">
        /// The name of the source file.  
        /// </param>
        /// <returns>FormEntryBuilder instance that has the wet-signature image as its source.</returns>
        public FormEntryBuilder WetSignature(string id, Stream inputStream, string contentType, string fileName)
        {
            if (null == id || 0 == id.Length)
                throw new NullReferenceException("missing wet-signature id");
            if (null == inputStream)
                throw new NullReferenceException("missing wet-signature image input stream");
            if (null == contentType || 0 == contentType.Length)
                throw new NullReferenceException("missing content type for wet-signature stream");
            if (null == fileName || 0 == fileName.Length)
                throw new InvalidDataException("invalid file name for wet-signature stream");

            // id may have "!<formInstanceUniqueId>$<#>" appended for multiple entries of the
            // same wet-signature or clear-signature control.  We need to ignore the !*$# part
            // because this wet-signature entry isn't tied to a form instance at this point.
            if (id.IndexOf("!") > 0)
                id = id.Substring(0,id.IndexOf("!"));

            // Prefixing the id keeps wet-signature keys apart from document part names in the
            // shared source list.
            string sigID = SOURCE_WETSIGNATURE + ":" + id;

            // remove any previous media source with the same id. 
            if (sourceList.ContainsKey(sigID))
                sourceList.Remove(sigID);

            // a content type of "image/png" with the parameter "fileName= <image file name>" is required
            sourceList.Add(sigID, new MediaFileSource(inputStream, sigID, ContentType(contentType, fileName)));

            return this;
        }

        [Obsolete("This method is deprecated, please use FormEntryBuilder.WetSignature(id, inputStream, contentType, fileName) instead.")]
        public FormEntryBuilder WetSignature(string id, Stream inputStream, string contentType)
        {
            if (null == id || 0 == id.Length)
                throw new NullReferenceException("missing wet-signature id");
            if (null == inputStream)
                throw new NullReferenceException("missing wet-signature image input stream");
            if (null == contentType || 0 == contentType.Length)
                throw new NullReferenceException("missing content type for wet-signature stream");

            // id may have "!<formInstanceUniqueId>$<#>" appended for multiple entries of the
            // same wet-signature or clear-signature control.  We need to ignore the !*$# part
            // because this wet-signature entry isn't tied to a form instance at this point.
            if (id.IndexOf("!") > 0)
                id = id.Substring(0,id.IndexOf("!"));

            string sigID = SOURCE_WETSIGNATURE + ":" + id;

            string fileName = "";

            FileStream fs = inputStream as FileStream;
            if (null != fs)
            {
                fileName = Path.GetFileName(fs.Name);
            }

            // remove any previous media source with the same id. 
            if (sourceList.ContainsKey(sigID))
                sourceList.Remove(sigID);

            // a content type of "image/png" with the parameter "fileName= <image file name>" is required
            sourceList.Add(sigID, new MediaFileSource(inputStream, sigID, ContentType(contentType, fileName)));

            return this;
        }

        /// <summary>
        /// Add a document file to this instance under its unique part-name with content-type 
        /// of application/xml by default.  This can be used to attach the XML file into any
        /// form part.  
        /// The fileName is no longer required to be in the content type.
        /// Note: Use attachment to upload files/blobs for data mapping happening in zaltatra.
        /// </summary>
        /// <param name="partName">unique name of the document</param>
        /// <param name="fileName">document file fully-qualified path name</param>
        /// <param name="contentType">Content-type of the input file</param>
        /// <returns>A FormEntryBuilder that has the document file as one of its resources</returns>
        public FormEntryBuilder Document(string partName, string fileName, string contentType = "application/xml")
        {

            if (null == partName || 0 == partName.Length)
                throw new NullReferenceException("missing part name for document");

            if (null == fileName || 0 == fileName.Length)
                throw new NullReferenceException("missing document file name");

            if (null == contentType || 0 == contentType.Length)
                throw new NullReferenceException("missing content type for document file");

            FileStream fileStream = File.OpenRead(fileName);

            return Document(partName, fileStream, contentType, fileName);
        }

        /// <summary>
        /// Add a document input stream to this instance under its unique part-name.  
        /// The fileName is no longer required to be in the content type.
        /// Note: Use attachment to upload files/blobs for data mapping happening in zaltatra.
        /// </summary>
        /// <param name="partName">unique name of the document</param>
        /// <param name="inputStream">The input stream to the service</param>
        /// <param name="contentType">The content type of the beginning of the stream</param>
        /// <param name="fileName">
        /// The name of the source file.  
        /// </param>
        /// <returns>A FormEntryBuilder that has the document file as one of its resources</returns>
        public FormEntryBuilder Document(string partName, Stream inputStream, string contentType, string fileName)
        {
            if (null == partName || 0 == partName.Length)
                throw new NullReferenceException("missing part name for document");
            if (null == inputStream)
                throw new NullReferenceException("missing document input stream");
            if (null == contentType || 0 == contentType.Length)
                throw new NullReferenceException("missing content type for document stream");
            if (null == fileName || 0 == fileName.Length)
                throw new InvalidDataException("invalid file name for document stream");

            // Remove it if it is already in the list
            if (sourceList.ContainsKey(partName))
                sourceList.Remove(partName);

            // "fileName" is deprecated but its needed for now 
            sourceList.Add(partName, new MediaFileSource(inputStream, partName, ContentType(contentType, fileName)));

            return this;
        }

        [Obsolete("This method is deprecated, please use FormEntryBuilder.Document(partName, inputStream, contentType, fileName) instead.")]
        public FormEntryBuilder Document(string partName, Stream inputStream, string contentType)
        {
            if (null == partName || 0 == partName.Length)
                throw new NullReferenceException("missing part name for document");
            if (null == inputStream)
                throw new NullReferenceException("missing document input stream");
            if (null == contentType || 0 == contentType.Length)
                throw new NullReferenceException("missing content type for document stream");

            string fileName = "";

            // try to get the filename from this content type
            FileStream fs = inputStream as FileStream;
            if (null != fs)
            {
                fileName = Path.GetFileName(fs.Name);
            }

            // Remove it if it is already in the list
            if (sourceList.ContainsKey(partName))
                sourceList.Remove(partName);

            // "fileName" is deprecated but its needed for now 
            sourceList.Add(partName, new MediaFileSource(inputStream, partName, ContentType(contentType, fileName)));

            return this;
        }

        /// <summary>
        /// Add a attachment/blob to this instance under its unique id and content-type 
        /// of application/xml by default.
        /// This can be used to attach any file to this form entry, however it is recommended to use 
        /// Document() for XML or XML-Schema files.
        /// Content-Type may contain any as this method will setup a part in a Multi-Part type request.
        /// Note: Use attachment to upload files/blobs for data mapping happening in zaltatra.
        /// </summary>
        /// <param name="id">unique name of the attachment in this form</param>
        /// <param name="fileName">attachment file fully-qualified path name</param>
        /// <param name="contentType">Content-type of the input file</param>
        /// <returns>A FormEntryBuilder that has the attachment file as one of its resources</returns>
        public FormEntryBuilder Attachment(string id, string fileName, string contentType = "application/xml")
        {

            if (null == id || 0 == id.Length)
                throw new NullReferenceException("missing id for attachment");

            if (null == fileName || 0 == fileName.Length)
                throw new NullReferenceException("missing attachment file name");

            if (null == contentType || 0 == contentType.Length)
                throw new NullReferenceException("missing content type for attachment file");

            FileStream fileStream = File.OpenRead(fileName);

            return Attachment(id, fileStream, contentType, fileName);
        }

        /// <summary>
        /// Add a attachment/blob input stream to this instance under its unique id.  Content-Type
        /// may contain any as this method will setup a part in a Multi-Part type request.
        /// Note: Use attachment to upload files/blobs for data mapping happening in zaltatra.
        /// </summary>
        /// <param name="id">unique name of the attachment in this form</param>
        /// <param name="inputStream">the input stream to the service</param>
        /// <param name="contentType">the content type of the beginning of the stream</param>
        /// <param name="fileName">The name of the source file.  </param>
        /// <returns>A FormEntryBuilder that has the attachment file as one of its resources</returns>
        public FormEntryBuilder Attachment(string id, Stream inputStream, string contentType, string fileName)
        {
            if (null == id || 0 == id.Length)
                throw new NullReferenceException("missing id for attachment");
            if (null == inputStream)
                throw new NullReferenceException("missing document input stream");
            if (null == contentType || 0 == contentType.Length)
                throw new InvalidDataException("missing content type for attachment stream");
            if (null == fileName || 0 == fileName.Length)
                throw new InvalidDataException("missing file name for attachment stream");

            // The key is the id with the file name without its directory, so one id can hold
            // several files, and only the same file under the same id replaces an earlier one.
            // The id goes into the media source name.
            string shortFileName = Path.GetFileName(fileName);
            if (null == shortFileName || 0 == shortFileName.Length)
                throw new InvalidDataException("invalid file name for attachment stream");

            // id may have "!<formInstanceUniqueId>$<#" which will have to be parsed on the server
            string attId = SOURCE_ATTACHMENT + ":" + id;
            string key = attId + ":" + shortFileName;

            // Remove it if it is already in the list
            if (sourceList.ContainsKey(key))
                sourceList.Remove(key);

            try
            {
                // Rewinds a stream that was read or written before, so the upload starts at byte
                // zero.
                inputStream.Position = 0;
            }
            catch (Exception)
            {
                // ignore errors if the input stream is unseekable
            }

            sourceList.Add(key, new MediaFileSource(inputStream, attId, ContentType(contentType, shortFileName)));

            return this;
        }

        /// <summary>
        /// Adds data key-value pair to _data JSON formatted string that is sent to create the 
        /// form instance.
        /// </summary>
        /// <param name="name">Key name</param>
        /// <param name="value">Value</param>
        /// <returns>Returns this instance</returns>
        public FormEntryBuilder Data(string name, string value)
        {
            // NameValueCollection joins repeated names into one comma-separated value, so adding
            // the same name twice gives "a,b" in the data string.
            dataList.Add(name, value);
            return this;
        }
        /// <summary>
        /// Add HTTP parameter in the form instance request URI
        /// </summary>
        /// <param name="name">Key name</param>
        /// <param name="value">Value</param>
        /// <returns>Returns this instance</returns>
        public FormEntryBuilder Parameter(string name, string value)
        {
            paramList.Add(name, value);
            return this;
        }
        /// <summary>
        /// Set form actions and connnector response delivery true or false
        /// </summary>
        /// <param name="value">Indicate whether form actions and connector responses are returned as attachments</param>
        /// <returns>Returns this instance</returns>
        public FormEntryBuilder FormActionDocs(bool value)
        {
            // Lowercases to "true" or "false", because bool.ToString gives "True" or "False".
            return Parameter("_formActionDocs", value.ToString().ToLower()); 
        }

        /// <summary>
        /// Create a form instance (or process instance, which in essence is a form instance)
        /// </summary>
        /// <returns>Returns the URI to the newly created form instance (or process instance)</returns>
        public Uri CreateFormInstance()
        {
            // build the _data parameter from the data list
            if (dataList.Count > 0)
            {
                // Set replaces any "_data" value of an earlier call, so calling a create method
                // twice on one builder still sends one data string.
                string dataString = this.BuildDataString(dataList);
                if (dataString.Length > 0)
                {
                    paramList.Set("_data", dataString);
                }
            }

            return ftEntry.CreateFormInstance(paramList, sourceList.Values.ToArray());
        }
        /// <summary>
        /// A version of the service usage method. Multiple documents and signature 
        /// files may be provided through 'GET'.
        /// This method may throw a ConstraintViolenceException if the form instance has validation errors.
        /// </summary>
        /// <returns>The created FormEntry</returns>
        public FormEntry CreateFormEntry()
        {
            // build the _data parameter from the data list
            if (dataList.Count > 0)
            {
                string dataString = this.BuildDataString(dataList);
                if (dataString.Length > 0)
                {
                    paramList.Set("_data", dataString);
                }
            }

            return ftEntry.CreateFormEntry(paramList, sourceList.Values.ToArray());
        }
        /// <summary>
        /// A version of the service usage method. Multiple documents and signature 
        /// files may be provided through 'GET'.
        /// </summary>
        /// <param name="service">The service to use to create the form entry</param>
        /// <returns>The created FormEntry</returns>
        public FormEntry CreateFormEntry(FormsService service)
        {
            // build the _data parameter from the data list
            if (dataList.Count > 0)
            {
                string dataString = this.BuildDataString(dataList);
                if (dataString.Length > 0)
                {
                    paramList.Set("_data", dataString);
                }
            }

            return ftEntry.CreateFormEntry(service, paramList, sourceList.Values.ToArray());
        }

        /// <summary>
        /// This adds the filename parameter to the content type if the filename is available
        /// </summary>
        /// <param name="contentType">The content type, typically of the form mime/type</param>
        /// <param name="filename">The file name associated with this media source</param>
        /// <returns>The content type with the filename appended</returns>
        private string ContentType(string contentType, string filename)
        {
            // Example: ("image/png", "s.png") gives "image/png; filename=s.png". A null or empty
            // name returns the type unchanged.
            if (filename != null && filename.Length > 0)
            {
                return contentType + "; filename=" + filename;
            }
            return contentType;
        }

        /// <summary>
        /// Builds the proper format for _data param from data list
        /// </summary>
        /// <param name="dataParams">data params to build _data string</param>
        /// <returns>Properly formatted string for _data param</returns>
        private string BuildDataString(NameValueCollection dataParams)
        {
            // Example: a=1 and b=x give "{a:1,b:x}". Names and values are not quoted or escaped,
            // so the result is not strict JSON.
            StringBuilder data = new StringBuilder();

            if (dataParams.Count > 0)
            {
                data.Append("{");
                foreach (string name in dataParams.AllKeys)
                {
                    data.AppendFormat("{0}:{1},", name, dataParams[name]);
                }
                // This trim is safe only because the loop adds at least one "name:value," when
                // Count is above zero.
                data.Length--;  // remove extra last comma
                data.Append("}");
            }

            return data.ToString();
        }
    }
}
