// The stand-in Zaltatra Forms server: multipart/form-data requests and answers, and the packages
// read from uploaded zips.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace ZaltatraServer
{
    static partial class Server
    {
        /// <summary>The parts of a multipart/form-data body; fields have no file name.</summary>
        static List<Doc> ReadParts(Call call)
        {
            List<Doc> parts = new List<Doc>();
            string boundary = TypeParameters(call.ContentType)["boundary"];
            if (!call.ContentType.StartsWith("multipart/form-data") || boundary == null)
                return parts;
            byte[] body = call.Body;
            byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            int pos = IndexOf(body, delimiter, 0);
            while (pos >= 0)
            {
                int start = pos + delimiter.Length;
                if (start + 1 < body.Length && body[start] == '-' && body[start + 1] == '-')
                    break;
                int headersEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
                int next = IndexOf(body, delimiter, start);
                if (headersEnd < 0 || next < 0)
                    throw new HttpError(400, "Cannot read the multipart body");
                Doc part = new Doc();
                foreach (string line in Encoding.UTF8.GetString(body, start, headersEnd - start).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (line.StartsWith("Content-Disposition:", StringComparison.OrdinalIgnoreCase))
                    {
                        part.Name = Quoted(line, "name");
                        part.FileName = Quoted(line, "filename");
                    }
                    else if (line.StartsWith("Content-Type:", StringComparison.OrdinalIgnoreCase))
                    {
                        part.ContentType = line.Substring(13).Trim();
                    }
                }
                int dataStart = headersEnd + 4, dataEnd = next - 2;
                part.Data = body.Skip(dataStart).Take(Math.Max(0, dataEnd - dataStart)).ToArray();
                parts.Add(part);
                pos = next;
            }
            return parts;
        }

        static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = from; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                    j++;
                if (j == pattern.Length)
                    return i;
            }
            return -1;
        }

        static string Quoted(string header, string name)
        {
            Match m = Regex.Match(header, "[;\\s]" + name + "=\"([^\"]*)\"", RegexOptions.IgnoreCase);
            return m.Success ? m.Groups[1].Value : null;
        }

        /// <summary>Answers multipart/form-data, one part per document; files that are not text go base64.</summary>
        static void ReplyParts(Call call, List<Doc> docs)
        {
            string boundary = "zaltatra" + Guid.NewGuid().ToString("N");
            StringBuilder body = new StringBuilder();
            foreach (Doc doc in docs)
            {
                bool text = doc.ContentType.StartsWith("text/") || doc.ContentType.Contains("xml");
                body.Append("--").Append(boundary).Append("\r\n");
                body.AppendFormat("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\n", doc.Name, doc.FileName);
                body.AppendFormat("Content-Type: {0}\r\n", doc.ContentType);
                if (!text)
                    body.Append("Content-Transfer-Encoding: base64\r\n");
                body.Append("\r\n").Append(text ? Encoding.UTF8.GetString(doc.Data) : Convert.ToBase64String(doc.Data)).Append("\r\n");
            }
            body.Append("--").Append(boundary).Append("--\r\n");
            Reply(call, 200, "multipart/form-data; boundary=" + boundary, body.ToString());
        }

        /// <summary>The package.xml root of an uploaded zip.</summary>
        static XmlElement ReadPackage(byte[] zip)
        {
            try
            {
                using (ZipArchive archive = new ZipArchive(new MemoryStream(zip)))
                {
                    ZipArchiveEntry entry = archive.GetEntry("package.xml");
                    if (entry == null)
                        throw new HttpError(400, "The zip holds no package.xml");
                    XmlDocument doc = new XmlDocument();
                    using (Stream s = entry.Open())
                        doc.Load(s);
                    return doc.DocumentElement;
                }
            }
            catch (InvalidDataException e)
            {
                throw new HttpError(400, "Cannot read the zip: " + e.Message);
            }
            catch (XmlException e)
            {
                throw new HttpError(400, "Cannot read package.xml: " + e.Message);
            }
        }

        /// <summary>Fills a form type from a &lt;formtype&gt; package element.</summary>
        static void ReadFormType(FormType type, XmlElement element, byte[] content)
        {
            type.Title = type.Package = element.GetAttribute("name");
            type.Kind = element.GetAttribute("kind") == "FLOW" ? "FLOW" : "FORM";
            type.Content = content;
            type.Updated = DateTime.UtcNow;
            type.Controls.Clear();
            type.Activities.Clear();
            type.DocTypes.Clear();
            AddDocType(type, "form", null, true);
            AddDocType(type, "default", null, true);
            foreach (XmlElement child in element.ChildNodes.OfType<XmlElement>())
            {
                string name = child.GetAttribute("name");
                if (child.Name == "control")
                    type.Controls.Add(new ControlDef
                    {
                        Id = name + "!" + type.Id,
                        Name = name,
                        Type = child.HasAttribute("type") ? child.GetAttribute("type") : "text",
                        Key = child.HasAttribute("key") ? child.GetAttribute("key") : null,
                        Section = child.HasAttribute("section") ? child.GetAttribute("section") : null,
                        Required = child.GetAttribute("required") == "true",
                        ReadOnly = child.GetAttribute("readonly") == "true"
                    });
                else if (child.Name == "document")
                    AddDocType(type, name, child.HasAttribute("uri") ? child.GetAttribute("uri") : null, false);
                else if (child.Name == "activity")
                    type.Activities.Add(new Activity { Name = name, User = child.GetAttribute("user") });
            }
        }

        static DocType AddDocType(FormType type, string name, string uri, bool builtIn)
        {
            DocType doc = new DocType
            {
                Id = NextId("dt"),
                Name = name,
                Title = "http://www.zaltatra.com/schemas/" + type.Id + "#" + name,
                Uri = uri,
                BuiltIn = builtIn
            };
            type.DocTypes.Add(doc);
            return doc;
        }
    }
}
