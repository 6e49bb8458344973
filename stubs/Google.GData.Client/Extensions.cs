// Stand-in for the Google.GData.Client library (not served by any registry here): the extension
// element machinery, written from what the Zaltatra Forms client calls. Elements outside the Atom
// namespace reach the feed's or entry's hook, where the client's factories replace its placeholders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Google.GData.Client;

namespace Google.GData.Client
{
    public interface IExtensionElementFactory
    {
        string XmlName { get; }
        string XmlNameSpace { get; }
        IExtensionElementFactory CreateInstance(XmlNode node, AtomFeedParser parser);
        void Save(XmlWriter writer);
    }

    public class ExtensionElementEventArgs : EventArgs
    {
        internal ExtensionElementEventArgs(XmlNode node, AtomBase owner)
        {
            ExtensionElement = node;
            Base = owner;
        }

        public XmlNode ExtensionElement { get; private set; }
        public AtomBase Base { get; private set; }
        public bool DiscardEntry { get; set; }
    }

    /// <summary>Handed through to the extension factories while a response is parsed.</summary>
    public class AtomFeedParser
    {
    }

    /// <summary>Base of the client's table of names.</summary>
    public class GDataParserNameTable
    {
    }

    /// <summary>An extension element no factory claimed, kept as read and saved again.</summary>
    internal class XmlExtension : IExtensionElementFactory
    {
        private readonly XmlNode node;

        internal XmlExtension(XmlNode node)
        {
            this.node = node;
        }

        public string XmlName { get { return node.LocalName; } }
        public string XmlNameSpace { get { return node.NamespaceURI; } }

        public IExtensionElementFactory CreateInstance(XmlNode node, AtomFeedParser parser)
        {
            return new XmlExtension(node);
        }

        public void Save(XmlWriter writer)
        {
            node.WriteTo(writer);
        }
    }
}

namespace Google.GData.Extensions
{
    /// <summary>An element with a name, namespace, attributes and text.</summary>
    public class SimpleElement : IExtensionElementFactory
    {
        private readonly string name;
        private readonly string prefix;
        private readonly string ns;
        private readonly SortedList attributes = new SortedList();
        private readonly List<XmlNode> childNodes = new List<XmlNode>();
        private string value;

        protected SimpleElement(string name, string prefix, string ns)
        {
            this.name = name;
            this.prefix = prefix;
            this.ns = ns;
        }

        public string XmlName { get { return name; } }
        public string XmlNameSpace { get { return ns; } }

        public SortedList Attributes
        {
            get { return attributes; }
        }

        /// <summary>The element's text.</summary>
        public virtual string Value
        {
            get { return value; }
            set { this.value = value; }
        }

        /// <summary>A new element of this kind, read from the node's attributes and children.</summary>
        public virtual IExtensionElementFactory CreateInstance(XmlNode node, AtomFeedParser parser)
        {
            SimpleElement result = (SimpleElement)Activator.CreateInstance(GetType());
            result.InitInstance(this);
            result.ProcessAttributes(node);
            result.ProcessChildNodes(node, parser);
            return result;
        }

        /// <summary>Takes the factory's attributes as defaults for those the node does not carry.</summary>
        protected void InitInstance(SimpleElement factory)
        {
            foreach (DictionaryEntry attribute in factory.attributes)
                if (!attributes.ContainsKey(attribute.Key))
                    attributes[attribute.Key] = attribute.Value;
        }

        protected void ProcessAttributes(XmlNode node)
        {
            foreach (XmlAttribute attribute in node.Attributes)
                if (attribute.Prefix != "xmlns" && attribute.Name != "xmlns")
                    attributes[attribute.LocalName] = attribute.Value;
        }

        protected void ProcessChildNodes(XmlNode node, AtomFeedParser parser)
        {
            childNodes.Clear();
            foreach (XmlNode child in node.ChildNodes)
                if (child.NodeType == XmlNodeType.Element)
                    childNodes.Add(child);
            if (childNodes.Count == 0)
                value = node.InnerText;
        }

        /// <summary>Writes the attributes that have a value, then the children or the text.</summary>
        public void Save(XmlWriter writer)
        {
            writer.WriteStartElement(prefix, name, ns);
            foreach (DictionaryEntry attribute in attributes)
                if (attribute.Value != null)
                    writer.WriteAttributeString((string)attribute.Key, attribute.Value.ToString());
            foreach (XmlNode child in childNodes)
                child.WriteTo(writer);
            if (childNodes.Count == 0 && value != null)
                writer.WriteString(value);
            writer.WriteEndElement();
        }
    }

    /// <summary>An element whose value is its "value" attribute.</summary>
    public class SimpleAttribute : SimpleElement
    {
        public SimpleAttribute(string name, string prefix, string ns) : base(name, prefix, ns) { }

        public override string Value
        {
            get { return Attributes["value"] as string; }
            set { Attributes["value"] = value; }
        }
    }
}

namespace Google.GData.Extensions.MediaRss
{
    /// <summary>The client imports this namespace; it uses nothing from it.</summary>
    internal static class MediaRssNamespace
    {
    }
}
