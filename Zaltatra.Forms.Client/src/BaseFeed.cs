using System.Collections.Generic;
using Google.GData.Client;

namespace Zaltatra.Forms.Client
{
  /// <summary>
  /// Generic base for typed feeds; F, E and Q let paging, CreateEntry and enumeration return the
  /// concrete types.
  /// </summary>
  public abstract class BaseFeed<F, E, Q> : AbstractFeed, IEnumerable<E>, System.Collections.IEnumerable where F : BaseFeed<F, E, Q> where E : BaseEntry<E>, new() where Q : BaseQuery, new()
  {
    #region Constructors

    public BaseFeed(System.Uri uriBase, FormsService service)
      : base(uriBase, service)
    {
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the service that was used to retrieve this feed.
    /// </summary>
    public FormsService FormsService
    {
      get
      {
        return Service as FormsService;
      }
    }

    /// <summary>
    /// Gets the "self" URL link object.
    /// </summary>
    public AtomLink SelfLink
    {
      get
      {
        return Links.FindService("self", "application/atom+xml");
      }
    }

    /// <summary>
    /// Gets the "next" URL link object.
    /// </summary>
    public AtomLink NextLink
    {
      get
      {
        return Links.FindService("next", "application/atom+xml");
      }
    }

    /// <summary>
    /// Gets the "prev" URL link object.
    /// </summary>
    public AtomLink PrevLink
    {
      get
      {
        return Links.FindService("previous", "application/atom+xml");
      }
    }

    /// <summary>
    /// Returns the URL that can be used to add new entries.
    /// </summary>
    public virtual AtomLink EntryPostLink
    {
      get
      {
        // The post link is found by the GData post relation URI, not by a short name.
        return Links.FindService("http://schemas.google.com/g/2005#post", "application/atom+xml");

      }
    }

    /// <summary>
    /// Gets the entry at the given index.
    /// </summary>
    public new E this[int index]
    {
      get
      {
        return Entries[index] as E;
      }
    }

    /// <summary>
    /// Creates a new empty (but correctly typed) entry instance.
    /// </summary>
    public E CreateEntry()
    {
      return CreateFeedEntry() as E;
    }

    /// <summary>
    /// Creates a new entry from a given entry.
    /// </summary>
    /// <param name="entry">entry to be used as a template</param>
    /// <returns>a new correctly typed entry instance</returns>
    public E CreateEntry(E entry)
    {
      if (entry == null)
        return CreateFeedEntry() as E;
      
      // ImportFromFeed leaves out the Id, so it is copied over by hand.
      E newEntry = AtomEntry.ImportFromFeed(entry) as E;
      newEntry.Id = entry.Id;
      return newEntry;
    }

    /// <summary>
    /// Creates a new feed entry.
    /// </summary>
    public override AtomEntry CreateFeedEntry()
    {
      return new E();
    }

    #endregion

    #region Public methods
    /// <summary>
    /// Searches the Entries collection for an entry with the given Id (case-sensitive).
    /// </summary>
    public E FindById(AtomId id)
    {
      return Entries.FindById(id) as E;
    }

    /// <summary>
    /// Searches the Entries collection for an entry with the given title (case-sensitive).
    /// </summary>
    public E FindByTitle(string title)
    {
      foreach (E entry in Entries)
        if (entry.Title.Text == title)
          return entry;
      return null;
    }

    /// <summary>
    /// Gets the next feed page.
    /// </summary>
    public F GetNext()
    {
      // Returns null on the last page; callers can loop until the result is null.
      return NextLink != null ? FormsService.GetLinkedFeed<F, E, Q>(NextLink) : null;
    }

    /// <summary>
    /// Gets the prev feed page.
    /// </summary>
    public F GetPrev()
    {
      return PrevLink != null ? FormsService.GetLinkedFeed<F, E, Q>(PrevLink) : null;
    }

    public override string ToString()
    {
      return string.Format("{0} [Id={1}, Title={2}, Count={3}, Updated={4}]", this.GetType().Name,
        Id != null ? Id.Uri : "null", Title.Text, Entries.Count, Updated);
    }
    #endregion

    #region IEnumerable<E> Members
    /// <summary>
    /// returns the list of entries for this collection
    /// </summary>
    IEnumerator<E> IEnumerable<E>.GetEnumerator()
    {
      foreach (AtomEntry entry in Entries)
      {
        // A direct cast, so an entry of another type makes enumeration throw InvalidCastException,
        // where the indexer would return null.
        E typedEntry = (E)entry;
        yield return typedEntry;
      }
    }

    /// <summary>
    /// Returns the entries as a generic enumerator
    /// </summary>
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return Entries.GetEnumerator();
    }
    #endregion

    /// <summary>
    /// Returns the "self" feed. This is not the feed itself, but rather the URL that was used
    /// to request this feed. Requesting this URL should return an identical feed object.
    /// </summary>
    public F Self
    {
      get
      {
        if (base.Self == null)
          return null;

        // The self URL is fetched again, so the result is a new feed object, not this one.
        return FormsService.Query(new FeedQuery(base.Self)) as F;
      }
    }

    protected override bool SkipNode(System.Xml.XmlNode node)
    {
      if (base.SkipNode(node))
        return true;

      if (node.NodeType == System.Xml.XmlNodeType.Attribute &&
          node.Name.StartsWith("xmlns") &&
          string.Compare(node.Value, "http://schemas.zaltatra.com/fdata/2008") == 0)
        return true;
      return false;
    }

    protected override void AddOtherNamespaces(System.Xml.XmlWriter writer)
    {
      base.AddOtherNamespaces(writer);
      Util.EnsureFDataNamespace(writer);
    }

    #region Protected helper methods
    /// <summary>
    /// Helper method for strongly-typed extensions.
    /// </summary>
    protected string GetExtensionValue(string localName, string ns)
    {
      if (string.IsNullOrEmpty(localName))
        throw new System.ArgumentException("localName");

      Google.GData.Extensions.SimpleElement element = FindExtension(localName, ns) as Google.GData.Extensions.SimpleElement;
      if (element != null)
        return element.Value;
      else
        return null;
    }

    /// <summary>
    /// Helper method for strongly-typed extensions.
    /// </summary>
    protected void SetExtensionValue(string localName, string ns, string newValue)
    {
      if (string.IsNullOrEmpty(localName))
        throw new System.ArgumentException("localName");

      // Throws unless the extension was added to ExtensionElements, as the feed constructors do.
      Google.GData.Extensions.SimpleElement element = FindExtension(localName, ns) as Google.GData.Extensions.SimpleElement;
      if (element == null)
        throw new System.InvalidOperationException(
            string.Format("There is no extension registered with local name {0}, namespace {1}", localName, ns));

      element.Value = newValue;
    }
    #endregion
  }
}
