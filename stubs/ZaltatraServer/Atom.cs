// The stand-in Zaltatra Forms server: Atom feeds and entries, and the query rules every feed
// shares (categories, author, filter, updated-min/max, order-by, start-index, max-results).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;

namespace ZaltatraServer
{
    /// <summary>One Atom entry as the server describes it.</summary>
    class Entry
    {
        public string Id, Title, Summary, Author, FormName, ContentSrc, ContentType, ContentText;
        public DateTime Updated = DateTime.UtcNow;
        public readonly List<string[]> Categories = new List<string[]>();
        public readonly List<string[]> Links = new List<string[]>();
        /// <summary>fd: elements as name, attribute, value.</summary>
        public readonly List<string[]> Extensions = new List<string[]>();
        /// <summary>Submission keys as key name, control name, value.</summary>
        public readonly List<string[]> Keys = new List<string[]>();

        public Entry Category(string term, string scheme)
        {
            Categories.Add(new[] { term, scheme });
            return this;
        }

        public Entry Link(string rel, string type, string href)
        {
            Links.Add(new[] { rel, type, href });
            return this;
        }

        public Entry Ext(string name, string attribute, string value)
        {
            Extensions.Add(new[] { name, attribute, value });
            return this;
        }
    }

    static partial class Server
    {
        const string NSAtom = "http://www.w3.org/2005/Atom";
        const string NSFData = "http://schemas.zaltatra.com/fdata/2008";
        const string KindScheme = "http://schemas.google.com/g/2005#kind";
        const string PostRel = "http://schemas.google.com/g/2005#post";
        const string AtomType = "application/atom+xml";
        const int PageSize = 25;

        /// <summary>An entry with the kind category of its feed and its self and edit links.</summary>
        static Entry NewEntry(Call call, string collection, string id, string title, DateTime updated)
        {
            Entry entry = new Entry { Id = id, Title = title, Updated = updated };
            entry.Category(NSFData + "#" + collection, KindScheme);
            string href = call.Root + "api/" + collection + "?id=" + Uri.EscapeDataString(id);
            return entry.Link("self", AtomType, href).Link("edit", AtomType, href);
        }

        static void WriteEntry(XmlWriter w, Entry e)
        {
            w.WriteStartElement("entry", NSAtom);
            w.WriteElementString("id", NSAtom, e.Id);
            w.WriteElementString("title", NSAtom, e.Title ?? "");
            if (e.Summary != null)
                w.WriteElementString("summary", NSAtom, e.Summary);
            w.WriteElementString("updated", NSAtom, XmlConvert.ToString(e.Updated, XmlDateTimeSerializationMode.Utc));
            if (e.Author != null)
            {
                w.WriteStartElement("author", NSAtom);
                w.WriteElementString("name", NSAtom, e.Author);
                w.WriteEndElement();
            }
            if (e.ContentSrc != null || e.ContentText != null)
            {
                w.WriteStartElement("content", NSAtom);
                if (e.ContentType != null)
                    w.WriteAttributeString("type", e.ContentType);
                if (e.ContentSrc != null)
                    w.WriteAttributeString("src", e.ContentSrc);
                else
                    w.WriteString(e.ContentText);
                w.WriteEndElement();
            }
            foreach (string[] c in e.Categories)
            {
                w.WriteStartElement("category", NSAtom);
                w.WriteAttributeString("term", c[0]);
                w.WriteAttributeString("scheme", c[1]);
                w.WriteEndElement();
            }
            WriteLinks(w, e.Links);
            foreach (string[] x in e.Extensions)
            {
                w.WriteStartElement("fd", x[0], NSFData);
                w.WriteAttributeString(x[1], x[2] ?? "");
                w.WriteEndElement();
            }
            if (e.Keys.Count > 0)
            {
                w.WriteStartElement("fd", "keys", NSFData);
                foreach (string[] k in e.Keys)
                {
                    w.WriteStartElement("fd", k[0], NSFData);
                    w.WriteAttributeString("name", k[1]);
                    w.WriteAttributeString("value", k[2]);
                    w.WriteEndElement();
                }
                w.WriteEndElement();
            }
            w.WriteEndElement();
        }

        static void WriteLinks(XmlWriter w, IEnumerable<string[]> links)
        {
            foreach (string[] l in links)
            {
                w.WriteStartElement("link", NSAtom);
                w.WriteAttributeString("rel", l[0]);
                if (l[1] != null)
                    w.WriteAttributeString("type", l[1]);
                w.WriteAttributeString("href", l[2]);
                w.WriteEndElement();
            }
        }

        static byte[] Xml(Action<XmlWriter> write)
        {
            MemoryStream stream = new MemoryStream();
            using (XmlWriter w = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                write(w);
            return stream.ToArray();
        }

        /// <summary>Answers a single entry, as inserts and updates do.</summary>
        static void ReplyEntry(Call call, int status, Entry entry)
        {
            Reply(call, status, AtomType, Xml(w => WriteEntry(w, entry)));
        }

        /// <summary>
        /// Answers a feed of the entries the query selects. owner goes into fd:owner, post is the
        /// address new entries are posted to (none for a read-only feed), extra are further links.
        /// </summary>
        static void ReplyFeed(Call call, IEnumerable<Entry> all, List<string> categories = null, string owner = null,
            string post = null, params string[][] extra)
        {
            List<Entry> entries = Select(call, all, categories ?? new List<string>());
            int start = Math.Max(1, Number(call, "start-index", 1));
            int max = Number(call, "max-results", PageSize);
            List<Entry> page = entries.Skip(start - 1).Take(max).ToList();
            Uri self = call.Context.Request.Url;
            List<string[]> links = new List<string[]> { new[] { "self", AtomType, self.ToString() } };
            if (post != null)
                links.Add(new[] { PostRel, AtomType, post });
            links.AddRange(extra);
            if (page.Count > 0)
            {
                var query = HttpUtility.ParseQueryString(self.Query);
                query["start-index"] = (start + page.Count).ToString();
                links.Add(new[] { "next", AtomType, self.GetLeftPart(UriPartial.Path) + "?" + query });
            }
            Reply(call, 200, AtomType, Xml(w =>
            {
                w.WriteStartElement("feed", NSAtom);
                w.WriteAttributeString("xmlns", "fd", null, NSFData);
                w.WriteElementString("id", NSAtom, self.ToString());
                w.WriteElementString("title", NSAtom, self.AbsolutePath);
                w.WriteElementString("updated", NSAtom, XmlConvert.ToString(DateTime.UtcNow, XmlDateTimeSerializationMode.Utc));
                WriteLinks(w, links);
                if (owner != null)
                {
                    w.WriteStartElement("fd", "owner", NSFData);
                    w.WriteAttributeString("id", owner);
                    w.WriteEndElement();
                }
                foreach (Entry e in page)
                    WriteEntry(w, e);
                w.WriteEndElement();
            }));
        }

        static int Number(Call call, string name, int fallback)
        {
            int value;
            return int.TryParse(call.Param(name), out value) ? value : fallback;
        }

        /// <summary>
        /// The entries that match: every category path segment (terms joined by "|" are
        /// alternatives), id, author, each "$field eq 'value'" filter and the updated bounds,
        /// in the order order-by asks for.
        /// </summary>
        static List<Entry> Select(Call call, IEnumerable<Entry> all, List<string> categories)
        {
            IEnumerable<Entry> result = all;
            foreach (string segment in categories)
            {
                string[] terms = segment.Split('|');
                result = result.Where(e => e.Categories.Any(c => terms.Contains(c[0])));
            }
            if (call.Param("id") != null)
                result = result.Where(e => e.Id == call.Param("id"));
            if (call.Param("author") != null)
                result = result.Where(e => e.Author == call.Param("author"));
            foreach (string filter in call.Query.GetValues("filter") ?? new string[0])
            {
                Match m = Regex.Match(filter, @"^\s*\$(\w+)\s+eq\s+'(.*)'\s*$");
                if (!m.Success)
                    throw new HttpError(400, "Cannot read filter " + filter);
                string field = m.Groups[1].Value, value = m.Groups[2].Value;
                if (field == "author")
                    result = result.Where(e => e.Author == value);
                else if (field == "name")
                    result = result.Where(e => e.FormName == value);
                else if (Regex.IsMatch(field, "^key[1-5]$"))
                    result = result.Where(e => e.Keys.Any(k => k[0] == field && k[2] == value));
                else
                    throw new HttpError(400, "Cannot filter on " + field);
            }
            if (call.Param("updated-min") != null)
            {
                DateTime min = Date(call.Param("updated-min"));
                result = result.Where(e => e.Updated >= min);
            }
            if (call.Param("updated-max") != null)
            {
                DateTime max = Date(call.Param("updated-max"));
                result = result.Where(e => e.Updated < max);
            }
            string order = call.Param("order-by");
            if (order != null)
            {
                string[] words = order.Split(' ');
                if (words[0] != "$revision" && words[0] != "$updated")
                    throw new HttpError(400, "Cannot order by " + words[0]);
                bool descending = words.Length > 1 && words[1].StartsWith("desc");
                result = descending ? result.OrderByDescending(e => e.Updated) : result.OrderBy(e => e.Updated);
            }
            return result.ToList();
        }

        static DateTime Date(string text)
        {
            try
            {
                return XmlConvert.ToDateTime(text, XmlDateTimeSerializationMode.Utc);
            }
            catch (FormatException)
            {
                throw new HttpError(400, "Cannot read date " + text);
            }
        }

        /// <summary>The Atom entry a client posted or put.</summary>
        static XmlElement ReadEntry(Call call)
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(new MemoryStream(call.Body));
            }
            catch (XmlException e)
            {
                throw new HttpError(400, "Cannot read the entry: " + e.Message);
            }
            if (doc.DocumentElement.LocalName != "entry" || doc.DocumentElement.NamespaceURI != NSAtom)
                throw new HttpError(400, "An Atom entry is expected");
            return doc.DocumentElement;
        }

        /// <summary>The text of an Atom child element of the entry, or null.</summary>
        static string AtomText(XmlElement entry, string name)
        {
            XmlNode node = entry.SelectSingleNode("*[local-name()='" + name + "' and namespace-uri()='" + NSAtom + "']");
            return node == null ? null : node.InnerText;
        }

        /// <summary>The named attribute of an fd: element of the entry: null when absent or empty.</summary>
        static string FDataValue(XmlElement entry, string name, string attribute = "value")
        {
            XmlElement node = entry.SelectSingleNode("*[local-name()='" + name + "' and namespace-uri()='" + NSFData + "']") as XmlElement;
            string value = node == null ? null : node.GetAttribute(attribute);
            return string.IsNullOrEmpty(value) ? null : value;
        }

        /// <summary>The term of the entry's category in the given scheme, or null.</summary>
        static string Term(XmlElement entry, string scheme)
        {
            foreach (XmlElement c in entry.GetElementsByTagName("category", NSAtom))
                if (c.GetAttribute("scheme") == scheme)
                    return c.GetAttribute("term");
            return null;
        }
    }
}
