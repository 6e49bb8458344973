using System;
using Google.GData.Client;

namespace Zaltatra.Forms.Client
{
  /// <summary>
    /// GDataRequestType.Query request query.
    /// This class extends from FeedQuery for GData queries.
    /// </summary>
  public abstract class BaseQuery : FeedQuery
  {
    public BaseQuery()
      : base()
    {
    }

    protected BaseQuery(string baseUri, string feedPath)
      : base(RemoveQuery(baseUri, feedPath))
    {
      // The feed path's query string is kept in ExtraParameters, while the base URI gets only the
      // path. For example "api/apps?id=5" gives the path "api/apps" and the extra parameters
      // "id=5".
      if (feedPath.IndexOf('?') >= 0)
        ExtraParameters = feedPath.Split('?')[1];
    }

    public abstract String GetFeedPath();

    public void AddCategory(AtomCategory atomCategory)
    {
      Categories.Add(new QueryCategory(atomCategory));
    }

    #region Private methods

    /// <summary>
    /// Combines the base URI with the feed path, leaving out the feed path's query string.
    /// </summary>
    private static string RemoveQuery(string baseUri, string feedPath)
    {
      // Strip query if present
      feedPath = feedPath.Split('?')[0];

      // With no base URI, feedPath has to be an absolute URI or the Uri constructor throws.
      if (baseUri != null)
        return new Uri(new Uri(baseUri), feedPath).ToString();
      else
        return new Uri(feedPath).ToString();
    }
    #endregion
  }
}
