// Stand-in for the Google.GData.Client library (not served by any registry here): the Atom object
// model, written from what the Zaltatra Forms client calls. Feeds and entries are parsed with
// System.Xml and saved back as Atom XML.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Xml;

namespace Google.GData.Client
{
    public class AtomUri
    {
        private readonly string content;

        public AtomUri(string uri)
        {
            content = uri;
        }

        public static implicit operator AtomUri(string uri)
        {
            return uri == null ? null : new AtomUri(uri);
        }

        public static explicit operator Uri(AtomUri uri)
        {
            return new Uri(uri.content, UriKind.RelativeOrAbsolute);
        }

        public static bool operator ==(AtomUri a, AtomUri b)
        {
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(AtomUri a, AtomUri b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            AtomUri other = obj as AtomUri;
            return !ReferenceEquals(other, null) && content == other.content;
        }

        public override int GetHashCode()
        {
            return content == null ? 0 : content.GetHashCode();
        }

        public override string ToString()
        {
            return content;
        }
    }

    public class AtomId
    {
        public AtomId(string id)
        {
            Uri = new AtomUri(id);
        }

        public AtomUri Uri { get; private set; }

        public static bool operator ==(AtomId a, AtomId b)
        {
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(AtomId a, AtomId b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            AtomId other = obj as AtomId;
            return !ReferenceEquals(other, null) && Uri == other.Uri;
        }

        public override int GetHashCode()
        {
            return Uri.GetHashCode();
        }
    }

    public class AtomTextConstruct
    {
        public string Text { get; set; }
    }

    public class AtomCategory
    {
        public AtomCategory(string term) : this(term, null) { }

        public AtomCategory(string term, AtomUri scheme)
        {
            Term = term;
            Scheme = scheme;
        }

        public string Term { get; set; }
        public AtomUri Scheme { get; private set; }
    }

    public class AtomLink
    {
        internal Uri Base;

        public AtomLink(string href)
        {
            HRef = href;
        }

        public AtomLink(string type, string rel)
        {
            Type = type;
            Rel = rel;
        }

        public AtomUri HRef { get; set; }
        public string Rel { get; private set; }
        public string Type { get; private set; }

        /// <summary>HRef resolved against the address the link was read from.</summary>
        public string AbsoluteUri
        {
            get { return AtomBase.Resolve(Base, HRef); }
        }
    }

    public class AtomContent
    {
        internal Uri Base;

        public string Type { get; set; }
        public string Content { get; set; }
        public AtomUri Src { get; set; }

        public string AbsoluteUri
        {
            get { return AtomBase.Resolve(Base, Src); }
        }
    }

    public class AtomLinkCollection : List<AtomLink>
    {
        /// <summary>The first link with that rel whose type matches; a null type matches any.</summary>
        public AtomLink FindService(string rel, string type)
        {
            List<AtomLink> found = FindServiceList(rel, type);
            return found.Count > 0 ? found[0] : null;
        }

        public List<AtomLink> FindServiceList(string rel, string type)
        {
            return FindAll(l => l.Rel == rel && (type == null || l.Type == type));
        }
    }

    public class AtomEntryCollection : Collection<AtomEntry>
    {
        private readonly AtomFeed feed;

        internal AtomEntryCollection(AtomFeed feed)
        {
            this.feed = feed;
        }

        public AtomEntry FindById(AtomId id)
        {
            foreach (AtomEntry entry in this)
                if (entry.Id == id)
                    return entry;
            return null;
        }

        /// <summary>An added entry belongs to the feed, and so to the feed's service.</summary>
        protected override void InsertItem(int index, AtomEntry item)
        {
            item.Feed = feed;
            base.InsertItem(index, item);
        }
    }

    public abstract class AtomBase
    {
        internal const string NSAtom = "http://www.w3.org/2005/Atom";

        private readonly List<IExtensionElementFactory> extensionElements = new List<IExtensionElementFactory>();
        private readonly List<IExtensionElementFactory> extensionFactories = new List<IExtensionElementFactory>();
        private string savedXml;

        /// <summary>The address this object was read from; relative hrefs resolve against it.</summary>
        internal Uri Base;

        public List<IExtensionElementFactory> ExtensionElements
        {
            get { return extensionElements; }
        }

        public List<IExtensionElementFactory> ExtensionFactories
        {
            get { return extensionFactories; }
        }

        public void AddExtension(IExtensionElementFactory factory)
        {
            extensionFactories.Add(factory);
        }

        public IExtensionElementFactory FindExtension(string localName, string ns)
        {
            return extensionElements.Find(e => e.XmlName == localName && e.XmlNameSpace == ns);
        }

        public IExtensionElementFactory FindExtensionFactory(string localName, string ns)
        {
            return extensionFactories.Find(e => e.XmlName == localName && e.XmlNameSpace == ns);
        }

        /// <summary>Replaces every element of that name and namespace with the one given.</summary>
        public void ReplaceExtension(string localName, string ns, IExtensionElementFactory obj)
        {
            int index = extensionElements.FindIndex(e => e.XmlName == localName && e.XmlNameSpace == ns);
            extensionElements.RemoveAll(e => e.XmlName == localName && e.XmlNameSpace == ns);
            extensionElements.Insert(index < 0 ? extensionElements.Count : index, obj);
        }

        /// <summary>True when the object's XML differs from what was last read, or it was never read.</summary>
        public bool IsDirty()
        {
            // Dirtiness comes from comparing the current XML with the snapshot MarkClean takes at
            // the end of parsing. Any change that alters the saved XML counts, and an object never
            // parsed stays dirty because ToXmlString never returns null. The library instead keeps
            // a dirty flag that property setters raise.
            return savedXml != ToXmlString();
        }

        internal void MarkClean()
        {
            savedXml = ToXmlString();
        }

        public void SaveToXml(Stream stream)
        {
            XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false), CloseOutput = false });
            Save(writer);
            writer.Flush();
        }

        internal string ToXmlString()
        {
            MemoryStream stream = new MemoryStream();
            SaveToXml(stream);
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        internal abstract void Save(XmlWriter writer);

        /// <summary>Asked for each child node of the feed or entry while parsing; true ignores it.</summary>
        protected virtual bool SkipNode(XmlNode node)
        {
            return node.NodeType != XmlNodeType.Element;
        }

        /// <summary>Called on save while the root start tag is still open.</summary>
        protected virtual void AddOtherNamespaces(XmlWriter writer)
        {
        }

        internal void WriteStart(XmlWriter writer, string name)
        {
            writer.WriteStartElement(name, NSAtom);
            AddOtherNamespaces(writer);
        }

        internal void WriteExtensions(XmlWriter writer)
        {
            foreach (IExtensionElementFactory element in extensionElements)
                element.Save(writer);
        }

        internal static string Resolve(Uri baseUri, AtomUri href)
        {
            if (href == null)
                return null;
            Uri uri = new Uri(href.ToString(), UriKind.RelativeOrAbsolute);
            return (uri.IsAbsoluteUri || baseUri == null ? uri : new Uri(baseUri, uri)).ToString();
        }

        internal static void WriteText(XmlWriter writer, string name, string text)
        {
            if (text != null)
                writer.WriteElementString(name, NSAtom, text);
        }

        internal static void WriteDate(XmlWriter writer, string name, DateTime date)
        {
            if (date != DateTime.MinValue)
                WriteText(writer, name, XmlConvert.ToString(date, XmlDateTimeSerializationMode.Utc));
        }

        internal static DateTime ReadDate(XmlNode node)
        {
            return XmlConvert.ToDateTime(node.InnerText, XmlDateTimeSerializationMode.Local);
        }

        internal static string Attribute(XmlNode node, string name)
        {
            XmlAttribute attribute = node.Attributes[name];
            return attribute == null ? null : attribute.Value;
        }
    }

    public class AtomEntry : AtomBase
    {
        private readonly AtomLinkCollection links = new AtomLinkCollection();
        private readonly List<AtomCategory> categories = new List<AtomCategory>();
        private AtomTextConstruct title = new AtomTextConstruct();
        private Service service;

        public AtomId Id { get; set; }

        public AtomTextConstruct Title
        {
            get { return title; }
            set { title = value; }
        }

        public AtomTextConstruct Summary { get; } = new AtomTextConstruct();
        public AtomContent Content { get; } = new AtomContent();
        public DateTime Published { get; private set; }
        public DateTime Updated { get; private set; }
        public MediaSource MediaSource { get; set; }

        public AtomLinkCollection Links
        {
            get { return links; }
        }

        public List<AtomCategory> Categories
        {
            get { return categories; }
        }

        internal AtomFeed Feed { get; set; }

        /// <summary>The service the entry was read with, or that of the feed it was added to.</summary>
        public Service Service
        {
            get { return service ?? (Feed != null ? Feed.Service : null); }
            internal set { service = value; }
        }

        public AtomUri SelfUri
        {
            get
            {
                AtomLink self = links.FindService("self", null);
                return self == null ? null : self.HRef;
            }
        }

        /// <summary>The Atom edit link; entries may also carry edit links of other types.</summary>
        internal string EditUri
        {
            get
            {
                AtomLink edit = links.Find(l => l.Rel == "edit" && (l.Type == null || l.Type == "application/atom+xml"));
                if (edit == null)
                    throw new GDataRequestException("The entry has no edit link");
                return edit.AbsoluteUri;
            }
        }

        public virtual AtomEntry Update()
        {
            return Service.Update(this);
        }

        public void Delete()
        {
            Service.Delete(new Uri(EditUri));
        }

        /// <summary>A new entry of the same type holding a copy of this one's contents, but not its Id.</summary>
        public static AtomEntry ImportFromFeed(AtomEntry entry)
        {
            AtomEntry copy = (AtomEntry)Activator.CreateInstance(entry.GetType());
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(entry.ToXmlString());
            copy.ReadFrom(doc.DocumentElement, entry.Base, null);
            copy.Id = null;
            return copy;
        }

        /// <summary>Keeps an extension element no factory claimed, so it is saved again.</summary>
        public virtual void Parse(ExtensionElementEventArgs e, AtomFeedParser parser)
        {
            // Every extension element that reaches this hook is kept as an XmlExtension, and
            // neither ExtensionFactories nor the parser argument is used. The library's
            // AtomEntry.Parse instead matches the node's name and namespace against the factories
            // registered through AddExtension and adds the element the matching factory creates.
            // In this stub, a subclass must override Parse to turn elements into its own types.
            ExtensionElements.Add(new XmlExtension(e.ExtensionElement));
        }

        internal void ReadFrom(XmlNode node, Uri baseUri, AtomFeedParser parser)
        {
            Base = baseUri;
            Content.Base = baseUri;
            categories.Clear();
            foreach (XmlNode child in node.ChildNodes)
            {
                if (SkipNode(child))
                    continue;
                if (child.NamespaceURI != NSAtom)
                {
                    Parse(new ExtensionElementEventArgs(child, this), parser);
                    continue;
                }
                switch (child.LocalName)
                {
                    case "id": Id = new AtomId(child.InnerText); break;
                    case "title": Title.Text = child.InnerText; break;
                    case "summary": Summary.Text = child.InnerText; break;
                    case "published": Published = ReadDate(child); break;
                    case "updated": Updated = ReadDate(child); break;
                    case "content":
                        Content.Type = Attribute(child, "type");
                        Content.Src = Attribute(child, "src");
                        Content.Content = Content.Src == null ? child.InnerText : null;
                        break;
                    case "link":
                        links.Add(new AtomLink(Attribute(child, "type"), Attribute(child, "rel")) { HRef = Attribute(child, "href"), Base = baseUri });
                        break;
                    case "category":
                        categories.Add(new AtomCategory(Attribute(child, "term"), Attribute(child, "scheme")));
                        break;
                }
            }
            MarkClean();
        }

        internal override void Save(XmlWriter writer)
        {
            WriteStart(writer, "entry");
            if (Id != null)
                WriteText(writer, "id", Id.Uri.ToString());
            WriteText(writer, "title", Title.Text ?? "");
            WriteText(writer, "summary", Summary.Text);
            if (Content.Src != null || Content.Content != null)
            {
                writer.WriteStartElement("content", NSAtom);
                if (Content.Type != null)
                    writer.WriteAttributeString("type", Content.Type);
                if (Content.Src != null)
                    writer.WriteAttributeString("src", Content.Src.ToString());
                else
                    writer.WriteString(Content.Content);
                writer.WriteEndElement();
            }
            WriteDate(writer, "published", Published);
            WriteDate(writer, "updated", Updated);
            AtomFeed.WriteLinks(writer, links);
            foreach (AtomCategory category in categories)
            {
                writer.WriteStartElement("category", NSAtom);
                writer.WriteAttributeString("term", category.Term);
                if (category.Scheme != null)
                    writer.WriteAttributeString("scheme", category.Scheme.ToString());
                writer.WriteEndElement();
            }
            WriteExtensions(writer);
            writer.WriteEndElement();
        }
    }

    public abstract class AbstractEntry : AtomEntry
    {
        protected string GetExtensionValue(string localName, string ns)
        {
            Google.GData.Extensions.SimpleElement element = FindExtension(localName, ns) as Google.GData.Extensions.SimpleElement;
            return element == null ? null : element.Value;
        }

        protected void SetExtensionValue(string localName, string ns, string value)
        {
            Google.GData.Extensions.SimpleElement element = FindExtension(localName, ns) as Google.GData.Extensions.SimpleElement;
            if (element == null)
                throw new InvalidOperationException("There is no extension " + localName + " in " + ns);
            element.Value = value;
        }
    }

    public class AtomFeed : AtomBase
    {
        private readonly AtomLinkCollection links = new AtomLinkCollection();
        private readonly AtomEntryCollection entries;
        private readonly Uri uriBase;

        public AtomFeed(Uri uriBase, Service service)
        {
            this.uriBase = uriBase;
            Service = service;
            entries = new AtomEntryCollection(this);
        }

        public Service Service { get; private set; }
        public AtomId Id { get; private set; }
        public AtomTextConstruct Title { get; } = new AtomTextConstruct();
        public DateTime Updated { get; private set; }

        public AtomLinkCollection Links
        {
            get { return links; }
        }

        public AtomEntryCollection Entries
        {
            get { return entries; }
        }

        /// <summary>The href of the feed's self link, or null.</summary>
        public string Self
        {
            get
            {
                AtomLink self = links.FindService("self", null);
                return self == null ? null : self.AbsoluteUri;
            }
        }

        /// <summary>True for a feed that has no post link to insert through.</summary>
        public bool ReadOnly
        {
            get { return links.FindService("http://schemas.google.com/g/2005#post", null) == null; }
        }

        internal string PostUri
        {
            get
            {
                AtomLink post = links.FindService("http://schemas.google.com/g/2005#post", null);
                return post != null ? post.AbsoluteUri : uriBase.ToString();
            }
        }

        public virtual AtomEntry CreateFeedEntry()
        {
            return new AtomEntry();
        }

        public virtual TEntry Insert<TEntry>(TEntry newEntry) where TEntry : AtomEntry
        {
            return Service.Insert(this, newEntry);
        }

        /// <summary>Keeps a feed-level extension element no factory claimed.</summary>
        protected virtual void HandleExtensionElements(ExtensionElementEventArgs e, AtomFeedParser parser)
        {
            // As with AtomEntry.Parse, this stub keeps each feed-level extension element as an
            // XmlExtension without asking ExtensionFactories. The library's
            // AtomFeed.HandleExtensionElements instead lets a matching registered factory create
            // the element.
            ExtensionElements.Add(new XmlExtension(e.ExtensionElement));
        }

        /// <summary>Reads a feed, or a lone entry as a feed of one, made by CreateFeedEntry.</summary>
        internal void Parse(Stream stream, Uri uri)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(stream);
            AtomFeedParser parser = new AtomFeedParser();
            Base = uri;
            XmlElement root = doc.DocumentElement;
            if (root.LocalName == "entry")
            {
                AddEntry(root, uri, parser);
                return;
            }
            foreach (XmlNode child in root.ChildNodes)
            {
                if (SkipNode(child))
                    continue;
                if (child.NamespaceURI != NSAtom)
                {
                    HandleExtensionElements(new ExtensionElementEventArgs(child, this), parser);
                    continue;
                }
                switch (child.LocalName)
                {
                    case "id": Id = new AtomId(child.InnerText); break;
                    case "title": Title.Text = child.InnerText; break;
                    case "updated": Updated = ReadDate(child); break;
                    case "link":
                        links.Add(new AtomLink(Attribute(child, "type"), Attribute(child, "rel")) { HRef = Attribute(child, "href"), Base = uri });
                        break;
                    case "entry": AddEntry(child, uri, parser); break;
                }
            }
            MarkClean();
        }

        private void AddEntry(XmlNode node, Uri uri, AtomFeedParser parser)
        {
            AtomEntry entry = CreateFeedEntry();
            entry.ReadFrom(node, uri, parser);
            entry.Service = Service;
            entries.Add(entry);
        }

        internal static void WriteLinks(XmlWriter writer, List<AtomLink> links)
        {
            foreach (AtomLink link in links)
            {
                writer.WriteStartElement("link", NSAtom);
                if (link.Rel != null)
                    writer.WriteAttributeString("rel", link.Rel);
                if (link.Type != null)
                    writer.WriteAttributeString("type", link.Type);
                if (link.HRef != null)
                    writer.WriteAttributeString("href", link.HRef.ToString());
                writer.WriteEndElement();
            }
        }

        internal override void Save(XmlWriter writer)
        {
            WriteStart(writer, "feed");
            if (Id != null)
                WriteText(writer, "id", Id.Uri.ToString());
            WriteText(writer, "title", Title.Text ?? "");
            WriteDate(writer, "updated", Updated);
            WriteLinks(writer, links);
            WriteExtensions(writer);
            foreach (AtomEntry entry in entries)
                entry.Save(writer);
            writer.WriteEndElement();
        }
    }

    public abstract class AbstractFeed : AtomFeed
    {
        protected AbstractFeed(Uri uriBase, Service service) : base(uriBase, service) { }
    }
}
