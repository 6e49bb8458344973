using System;
using System.IO;
using Google.GData.Client;
using Google.GData.Extensions;
using System.Net;

namespace Zaltatra.Forms.Client
{
  /// <summary>
  /// Constructing one tags it with the apps kind category and registers the owner extension, so
  /// OwnerId parses.
  /// </summary>
  public class ApplicationEntry : BaseEntry<ApplicationEntry>
  {
    /// <summary>
    /// Entry category that defines this type of entry.
    /// </summary>
    public static readonly AtomCategory APPLICATION_CATEGORY = new AtomCategory("http://schemas.zaltatra.com/fdata/2008#apps", new AtomUri("http://schemas.google.com/g/2005#kind"));

    /// <summary>
    /// Entry category that defines this type of entry.
    /// </summary>
    [Obsolete("This variable will be removed in a future release.  Use APPLICATION_CATEGORY instead")]
    public static readonly AtomCategory Application_CATEGORY = new AtomCategory("http://schemas.zaltatra.com/fdata/2008#apps", new AtomUri("http://schemas.google.com/g/2005#kind"));

    public static readonly string ENTRY_PATH = "api/apps?id=";

    #region Constructors

    /// <summary>
    /// Constructs a new ApplicationEntry instance with the appropriate category.
    /// </summary>
    public ApplicationEntry()
      : base()
    {
      Categories.Add(APPLICATION_CATEGORY);
      // The factory must be registered before parsing so the owner element is read as an
      // OwnerIdExtension, not kept as a generic node.
      AddExtension(OwnerIdExtension.FactoryInstance);
      ExtensionElements.Add(new OwnerIdExtension());
    }
    #endregion

    #region Properties

    /// <summary>
    /// Gets the application owner id.
    /// </summary>
    public string OwnerId
    {
      get
      {
        return GetExtensionValue("owner", "http://schemas.zaltatra.com/fdata/2008");
      }
    }

    /// <summary>
    /// Gets the application owner.
    /// </summary>
    public UserEntry Owner
    {
      get
      {
        if (Service == null)
          return null;

        if (String.IsNullOrEmpty(OwnerId))
          return null;

        return FormsService.GetUser(OwnerId);
      }
    }

    /// <summary>
    /// Gets the associated form types feed.
    /// </summary>
    public FormTypeFeed FormTypeFeed
    {
      get
      {
        return FormsService.GetLinkedFeed<FormTypeFeed, FormTypeEntry, FormTypeQuery>(FormTypeFeedLink);
      }
    }

    /// <summary>
    /// Gets the "form types" URL link object.
    /// </summary>
    public AtomLink FormTypeFeedLink
    {
      get
      {
        // FindService can return null, and then link.HRef throws a NullReferenceException here.
        AtomLink link = Links.FindService("formtypes", "application/atom+xml");
        FormTypeQuery formtypesQuery = FormsService.CreateFormTypeQuery(link.HRef.ToString());
        formtypesQuery.Categories.Add(new QueryCategory(FormTypeFeed.FORM_CATEGORY));
        // A fresh link is built so the entry's own link keeps its original HRef without the
        // category filter.
        link = new AtomLink(link.Type, link.Rel);
        link.HRef = new AtomUri(formtypesQuery.Uri.ToString());
        return link;
      }
    }

    /// <summary>
    /// Gets the form types feed for Flows.
    /// </summary>
    public FormTypeFeed FlowTypeFeed
    {
      get
      {
        return FormsService.GetLinkedFeed<FormTypeFeed, FormTypeEntry, FormTypeQuery>(FlowTypeFeedLink);
      }
    }

    /// <summary>
    /// Gets the "formtypes" URL link object for Flows.
    /// </summary>
    public AtomLink FlowTypeFeedLink
    {
      get
      {
        AtomLink link = Links.FindService("formtypes", "application/atom+xml");
        FormTypeQuery formtypesQuery = FormsService.CreateFormTypeQuery(link.HRef.ToString());
        formtypesQuery.Categories.Add(new QueryCategory(FormTypeFeed.FLOW_CATEGORY));
        link = new AtomLink(link.Type, link.Rel);
        link.HRef = new AtomUri(formtypesQuery.Uri.ToString());
        return link;
      }
    }

    /// <summary>
    /// Gets the schema feed associated with this application.
    /// </summary>
    public SchemaFeed SchemaFeed
    {
      get
      {
        AtomLink link = SchemaFeedLink;
        if (link != null)
        {
          SchemaQuery schemaQuery = FormsService.CreateSchemaQuery(link.HRef.ToString());
          return Service.Query(schemaQuery) as SchemaFeed;
        }
        return null;
      }
    }

    /// <summary>
    /// Gets the "schema" URL link object.
    /// </summary>
    public AtomLink SchemaFeedLink
    {
      get
      {
        return Links.FindService("schemas", "application/atom+xml");
      }
    }

    /// <summary>
    /// Gets the "script" URL link object.
    /// </summary>
    private AtomLink ScriptLink
    {
      get
      {
        return Links.FindService("script", null);
      }
    }
    #endregion

    #region Public methods

    /// <returns>the entry's uri to use in posts or updates.
    /// </returns>
    public static string GetEntryUri(string id)
    {
      return ENTRY_PATH + id;
    }

    /// <returns>get the entry's uri to use in posts or updates.
    /// </returns>
    public override string GetEntryUri()
    {
      // Uses the whole Id URI as the id value, so the result is "api/apps?id=" followed by that
      // URI.
      return GetEntryUri(Id.Uri.ToString());
    }

    /// <summary>
    /// <inheritdoc/>
    /// </summary>
    public override void Parse(ExtensionElementEventArgs e, AtomFeedParser parser)
    {
      if (e == null)
        throw new ArgumentNullException("e");

      // Known fdata extensions are replaced by their typed versions; anything else falls through
      // to the default parser.
      if (!Util.ParseAndReplaceExtension(e, parser))
        base.Parse(e, parser);
    }

    /// <summary>
    /// get the script for this entry
    /// </summary>
    /// <returns>returns the associated script</returns>
    public Stream GetScript()
    {
      string uri = ScriptLink.AbsoluteUri;
      // The apikey is taken out of the script link before the request is sent.
      uri = Util.StripParameter(uri, "apikey");
      Stream stream = ((FormsService)Service).Query(new Uri(uri));
      return stream;
    }

    /// <summary>
    /// delete the script for this entry
    /// </summary>
    public void DeleteScript()
    {
      bool bSuccess = false;
      string uri = ScriptLink.AbsoluteUri;
      uri = Util.StripParameter(uri, "apikey");
      // The method override and the edit flag travel as query parameters. For example
      // ".../script?x=1" becomes ".../script?x=1&edit=true&_method=delete".
      uri += (uri.Contains("?") ? "&" : "?") + "edit=true&_method=delete";
      ZaltatraRequest httpReq = Service.RequestFactory.CreateRequest(GDataRequestType.Delete, new Uri(uri)) as ZaltatraRequest;
      try
      {
        httpReq.Execute();
      }
      catch (GDataRequestException)
      {
        // A 302 Found reply counts as success even though Execute raised an exception for it;
        // every other outcome throws below.
        if (httpReq.WebResponse != null &&
            httpReq.WebResponse.StatusCode == HttpStatusCode.Found)
        {
          bSuccess = true;
        }
      }
      finally
      {
        if (httpReq.WebResponse != null)
          httpReq.WebResponse.Close();
      }
      if (!bSuccess)
      {
        throw new GDataRequestException("Could not delete script using: " + uri);
      }
    }

    /// <summary>
    /// replace existing script with a script contained in a file. If the script does not exist, a new one is created.
    /// </summary>
    /// <param name="fileName">the file name containing the script</param>
    public void SetScript(string fileName)
    {
      bool bSuccess = false;

      string uri = ScriptLink.AbsoluteUri;
      uri = Util.StripParameter(uri, "apikey");
      uri += (uri.Contains("?") ? "&" : "?") + "edit=true&_method=post";
      using FileStream stream = new FileStream(fileName, FileMode.Open);
      MediaFileSource media = new MediaFileSource(stream, "script-file", "application/signature; zaltatra-signature=true");

      // The cast gives null if the factory is not a GDataGAuthRequestFactory, and then reading
      // f.KeepAlive throws.
      GDataRequestFactory f = Service.RequestFactory as GDataGAuthRequestFactory;
      // Building an HttpWebRequest manually
      Uri postUri = new Uri(uri);
      System.Net.HttpWebRequest httpReq = (HttpWebRequest)System.Net.WebRequest.Create(postUri);
      httpReq.KeepAlive = f.KeepAlive;
      // Redirects are not followed, because the 302 itself is the success signal checked below.
      httpReq.AllowAutoRedirect = false;
      httpReq.UserAgent = "Zaltatra/formsAPI (.Net) 6.3";
      if (f.Proxy != null)
        httpReq.Proxy = f.Proxy;
      httpReq.CookieContainer = f.Cookies;
      // Define a boundary separator
      string boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
      byte[] boundaryBytes = System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");

      httpReq.ContentType = "multipart/form-data; boundary=" + boundary;
      httpReq.Method = "POST";
      httpReq.KeepAlive = true;
      httpReq.Credentials = System.Net.CredentialCache.DefaultCredentials;

      // Write request data into a temp buffer
      MemoryStream requestData = new MemoryStream();

      // Write file content
      // Define the form data
      string formdataTemplate = "Content-Disposition: form-data; name=\"{0}\"; " +
          "filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n";

      // Each SetLength grows the stream by exactly the number of bytes the following Write adds.
      requestData.SetLength(boundaryBytes.Length);
      requestData.Write(boundaryBytes, 0, boundaryBytes.Length);

      string header = string.Format(formdataTemplate, media.Name, media.Name, media.ContentType);
      byte[] headerbytes = System.Text.Encoding.UTF8.GetBytes(header);
      requestData.SetLength(requestData.Length + headerbytes.Length);
      requestData.Write(headerbytes, 0, headerbytes.Length);

      byte[] buffer = new byte[4096];
      int bytesRead = 0;
      Stream fileStream = media.Data;
      while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) != 0)
      {
        requestData.SetLength(requestData.Length + bytesRead);
        requestData.Write(buffer, 0, bytesRead);
      }
      fileStream.Dispose();

      // Write footer
      byte[] footer = System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");
      requestData.SetLength(requestData.Length + footer.Length);
      requestData.Write(footer, 0, footer.Length);

      // Write request data to the request stream
      httpReq.ContentLength = requestData.Length;
      using (Stream reqStream = httpReq.GetRequestStream())
      {
        // GetBuffer can be larger than the data, so only Length bytes are sent.
        reqStream.Write(requestData.GetBuffer(), 0, (int)requestData.Length);
      }
      requestData.Close();

      HttpWebResponse webResponse = httpReq.GetResponse() as HttpWebResponse;
      try
      {
        // Only a 302 Found counts as success; a 200 still leads to the exception below.
        if (webResponse != null &&
            webResponse.StatusCode == HttpStatusCode.Found)
        {
          bSuccess = true;
        }
      }
      finally
      {
        if (webResponse != null) webResponse.Dispose();
      }
      if (!bSuccess)
      {
        throw new GDataRequestException("Could not upload script using: " + postUri + " for file: " + fileName);
      }
    }

    /// <summary>
    /// Convenience method to setup a schema in Zaltatra that is packaged as a .zip file.  
    /// This function handles opening and closing the stream for the user.
    /// 
    /// This function mirrors the command line interface for zip files.
    /// </summary>
    /// <param name="fileName">name of the zip file to be uploaded.</param>
    /// <param name="rootXSDFileName">base name of the file within the zip file that represents the root of the schema. 
    /// If no file name is given (null or empty strings are equivalent), the root is expected to be in the base of the 
    /// zip file ("the top level") with the same base name and an extension of ".xsd". If the root file name is specified
    /// here, it is expected to be in the base of the zip file ("the top level").
    /// </param>
    /// <param name="schemaName">name to be given to the schema in Zaltatra. If no name is specified 
    /// (null or empty strings are equivalent), the name defaults to the base file name with any .zip 
    /// extension removed.</param>
    /// <returns>Returns the schema entry that was uploaded.</returns>
    public SchemaEntry SetupSchemaZip(string fileName, string rootXSDFileName = null, string schemaName = null)
    {
      if (fileName == null || fileName.Length == 0)
      {
        throw new InvalidDataException("invalid file name for schema zip file");
      }
      // When no schema name is given, the file's base name is used. For example "orders.zip" gives
      // "orders".
      string schemaNameStr = (schemaName == null || schemaName.Length == 0) ? Path.GetFileNameWithoutExtension(fileName) : schemaName;
      System.Text.StringBuilder contentType = new System.Text.StringBuilder("application/zip");
      if (rootXSDFileName != null && rootXSDFileName.Length > 0)
      {
        // Parameters are carried inside the content type string and are URL-encoded, so a ';' or
        // '=' in a name cannot break the parameter list.
        contentType.Append(";rootXSDFile=");
        // encode to UTF-8
        contentType.Append(System.Web.HttpUtility.UrlEncode(rootXSDFileName, System.Text.Encoding.UTF8));
      }
      contentType.Append(";schemaName=");
      contentType.Append(System.Web.HttpUtility.UrlEncode(schemaNameStr, System.Text.Encoding.UTF8));
      
      MediaFileSource media = new MediaFileSource(fileName, contentType.ToString());
      
      return SetUpSchema(media, schemaNameStr);
    }

    /// <summary>
    /// setup a schema in zaltatra from an xsd file
    /// </summary>
    /// <param name="fileName">xsd file</param>
    /// <param name="schemaName">schema name to be used. If the schema name is empty or null, the schema file name is used</param>
    public SchemaEntry SetUpSchema(string fileName, string schemaName = null)
    {
      if (fileName == null || fileName.Length == 0)
      {
        throw new InvalidDataException("invalid file name for schema file");
      }
      string schemaNameStr = (schemaName == null || schemaName.Length == 0) ? Path.GetFileNameWithoutExtension(fileName) : schemaName;
      string contentType = "application/xml;schemaName=" +
        System.Web.HttpUtility.UrlEncode(schemaNameStr, System.Text.Encoding.UTF8);
      MediaFileSource media = new MediaFileSource(fileName, contentType);
      return SetUpSchema(media, schemaNameStr);
    }

    /// <summary>
    /// setup a schema in zaltatra from a Media object
    /// </summary>
    /// <param name="source">Media object</param>
    /// <param name="schemaName">schema name to be used</param>
    public SchemaEntry SetUpSchema(MediaSource source, string schemaName)
    {
      // Null or empty names are rejected here, even though the file-based overloads fill in a
      // default first.
      if (schemaName == null || schemaName.Length == 0)
      {
        throw new InvalidDataException("invalid schema name");
      }
      // SchemaFeed is null when the entry has no "schemas" link, and then CreateEntry throws.
      SchemaFeed schemaFeed = SchemaFeed;
      SchemaEntry entry = schemaFeed.CreateEntry();
      entry.Title.Text = schemaName;
      entry.MediaSource = source;
      entry = schemaFeed.Insert(entry);
      return entry;
    }
    #endregion
  }
}
