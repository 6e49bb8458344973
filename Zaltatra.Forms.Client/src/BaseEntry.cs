using System;
using Google.GData.Client;
using System.Xml;

namespace Zaltatra.Forms.Client
{
  /// <summary>
  /// Base for typed entries; E is the concrete subclass so Self and UpdateEntry can return it
  /// without a cast at the call site.
  /// </summary>
  public abstract class BaseEntry<E> : AbstractEntry where E : BaseEntry<E>
  {
    /// <summary>
    /// Gets the service that was used to retrieve this entry.
    /// </summary>
    public FormsService FormsService
    {
      get
      {
        // Null when the entry was fetched or created through a service that is not a FormsService.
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
    /// Gets the entry identified by the "self" URL.
    /// </summary>
    public E Self
    {
      get
      {
        if (SelfUri == null)
          return null;

        // GetEntryUri is relative, so it is resolved against the service's base URI before the
        // fetch.
        string uri = new Uri(FormsService.BaseUri, GetEntryUri()).ToString();
        return FormsService.Get(uri) as E;
      }
    }

    public abstract String GetEntryUri();

    public E UpdateEntry()
    {
      return Update() as E;
    }

    /// <summary>
    /// Finds the category that has the specified schema and returns its term value.
    /// </summary>
    public string GetTerm(string scheme)
    {
      foreach (AtomCategory cat in Categories)
        if (cat.Scheme != null &&
            cat.Scheme == scheme)
          return cat.Term;
      return null;
    }

    /// <summary>
    /// Finds the category that has the specified schema and sets a new term value for it.
    /// </summary>
    public void SetTerm(string scheme, string term)
    {
      bool found = false;
      // Every category with a matching scheme gets the new term, not just the first one.
      foreach (AtomCategory cat in Categories)
        if (cat.Scheme != null &&
            cat.Scheme == scheme)
        {
          cat.Term = term;
          found = true;
        }

      // Add a new category if one wasn't found
      if (!found)
        Categories.Add(new AtomCategory(term, scheme));
    }

    public override string ToString()
    {
      return string.Format("{0} [Id={1}, Title={2}, Published={3}, Updated={4}]", this.GetType().Name,
        Id != null ? Id.Uri : "null", Title.Text, Published, Updated);
    }

    protected override bool SkipNode(XmlNode node)
    {
      if (base.SkipNode(node))
        return true;

      // Drops the fdata namespace declaration on parse; AddOtherNamespaces writes it back on save,
      // so it is never emitted twice.
      if (node.NodeType == XmlNodeType.Attribute &&
          node.Name.StartsWith("xmlns") &&
          string.Compare(node.Value, "http://schemas.zaltatra.com/fdata/2008") == 0)
        return true;
      return false;
    }

    protected override void AddOtherNamespaces(XmlWriter writer)
    {
      base.AddOtherNamespaces(writer);
      Util.EnsureFDataNamespace(writer);
    }
  }
}
