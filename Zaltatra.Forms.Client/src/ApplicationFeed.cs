/*
 * A typed feed of application entries that exposes a feed-level owner id and uploads zip packages
 * as new applications. The three file-based upload methods differ only in the content type they
 * attach (plain zip, or zip with override=true or override=false), and each passes its
 * MediaFileSource to UploadApplication, which creates a blank entry, attaches the media and
 * inserts it through this feed.
 */
using System;
using Google.GData.Client;

namespace Zaltatra.Forms.Client
{
  public class ApplicationFeed : BaseFeed<ApplicationFeed, ApplicationEntry, ApplicationQuery>
  {
    public ApplicationFeed(Uri uriBase, FormsService service)
      : base(uriBase, service)
    {
      // The factory lets parsing recognise the owner element, and the added instance gives
      // GetExtensionValue and SetExtensionValue an element to find even before any parse.
      this.AddExtension(OwnerIdExtension.FactoryInstance);
      ExtensionElements.Add(new OwnerIdExtension());
    }

    #region Properties

    public string OwnerId
    {
      get { return GetExtensionValue("owner", "http://schemas.zaltatra.com/fdata/2008"); }
      set { SetExtensionValue("owner", "http://schemas.zaltatra.com/fdata/2008", value); }
    }

    public UserEntry Owner
    {
      get
      {
        // With no service or an empty owner id this returns null without making a request.
        if (Service == null)
          return null;

        if (String.IsNullOrEmpty(OwnerId))
          return null;

        return FormsService.GetUser(OwnerId);
      }
    }
    #endregion

    #region Operationss
    protected override void HandleExtensionElements(ExtensionElementEventArgs e, AtomFeedParser parser)
    {
      // Elements that Util recognises are replaced in place; anything else falls back to the base
      // handling.
      if (!Util.ParseAndReplaceExtension(e, parser))
        base.HandleExtensionElements(e, parser);
    }

    public ApplicationEntry UploadAndReplaceApplication(string fileName)
    {
      MediaFileSource source = new MediaFileSource(fileName, MEDIA_SOURCE_TYPE + ";override=true");
      return UploadApplication(source);
    }

    public ApplicationEntry UploadAndCopyApplication(string fileName)
    {
      MediaFileSource source = new MediaFileSource(fileName, MEDIA_SOURCE_TYPE + ";override=false");
      return UploadApplication(source);
    }

    public ApplicationEntry UploadAndInsertApplication(string fileName)
    {
      MediaFileSource source = new MediaFileSource(fileName, MEDIA_SOURCE_TYPE);
      return UploadApplication(source);
    }

    public ApplicationEntry UploadApplication(MediaFileSource source)
    {
      ApplicationEntry entry = CreateEntry();
      entry.MediaSource = source;
      // Insert returns the entry as the server stored it, so the local entry is replaced by that
      // result.
      entry = Insert(entry);
      return entry;
    }
    #endregion

    /// <summary>
    /// media type for a , zip file posted to /api/apps in file parameter or multi-part attachment
    /// </summary>
    public static readonly string MEDIA_SOURCE_TYPE = "application/zip";
  }
}
