// The stand-in Zaltatra Forms server: form and flow types, their control types, and the form type
// pages that make instances and hand out the schema and submitted documents.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Web.Script.Serialization;
using System.Xml;

namespace ZaltatraServer
{
    static partial class Server
    {
        /// <summary>The colour schemes a form type's style may name, beside its owner's uploaded styles.</summary>
        static readonly string[] ColorSchemes = { "Inherit", "Blue", "Green", "Aqua" };
        static readonly string[] Visibilities = { "public", "private", "publictenant", "custom" };
        static readonly string[] DeployStates = { "development", "production" };
        static readonly string[] BaseControlTypes = { "text", "textarea", "button", "signature", "upload", "date", "time", "datetime" };

        static FormType FindFormType(Call call, string id)
        {
            return Find(call.Tenant.FormTypes, t => t.Id == id, "form type " + id);
        }

        static string Page(Call call, FormType type)
        {
            return call.Root + "formtype/" + Uri.EscapeDataString(type.Id);
        }

        static Entry FormTypeEntry(Call call, FormType type)
        {
            string id = Uri.EscapeDataString(type.Id), page = Page(call, type);
            Entry e = NewEntry(call, "formtypes", type.Id, type.Title, type.Updated).Category(type.Kind, NSFData + "#kind")
                .Ext("visibility", "value", type.Visibility).Ext("deploystate", "value", type.DeployState)
                .Ext("owner", "id", type.App.Id).Ext("readOnly", "value", type.ReadOnly)
                .Ext("apikey", "value", call.User.ApiKey).Ext("style", "value", type.Style).Ext("extId", "value", type.ExtId)
                .Link("formtype", "text/html", page + "?mode=use")
                .Link("formtype", "text/javascript", page + "/embed?mode=use")
                .Link("formtype-editor", "text/html", page + "/editor")
                .Link("formtype-editor", "text/javascript", page + "/editor/embed")
                .Link("formtype-popup", "text/html", page + "/popupform")
                .Link("submissions", AtomType, call.Root + "api/submissions?formtype=" + id)
                .Link("submissions", "text/html", page + "/submissions")
                .Link("submissions", "text/javascript", page + "/submissions/embed")
                .Link("doctypes", AtomType, call.Root + "api/doctypes?formtype=" + id)
                .Link("forms", AtomType, call.Root + "api/forms?formtype=" + id)
                .Link("schema", "application/xml", page + "/schema");
            e.Summary = type.Summary;
            if (type.Kind == "FORM")
                e.Link("controltypes", AtomType, call.Root + "api/controltypes?formtype=" + id);
            if (type.Content != null)
            {
                e.ContentSrc = call.Root + "content/formtype/" + id;
                e.ContentType = "application/zip";
            }
            return e;
        }

        /// <summary>
        /// api/formtypes: an application's form and flow types (app parameter, else all of the
        /// caller's), filtered by the FORM or FLOW category. POST adds an entry (a copy when the
        /// entry carries the id of a form type) or uploads a package; PUT updates the entry's
        /// title, kind, visibility, deploy state, read-only flag, element name and style.
        /// </summary>
        static void FormTypes(Call call, List<string> categories)
        {
            App app = call.Param("app") != null ? FindApp(call, call.Param("app")) : null;
            switch (call.Method)
            {
                case "GET":
                    IEnumerable<FormType> types = call.Param("id") != null ? call.Tenant.FormTypes
                        : app != null ? app.FormTypes : call.Tenant.FormTypes.Where(t => t.App.Owner == call.User);
                    ReplyFeed(call, types.Select(t => FormTypeEntry(call, t)).ToList(), categories, app == null ? null : app.Id,
                        app == null ? null : call.Root + "api/formtypes?app=" + Uri.EscapeDataString(app.Id));
                    break;
                case "POST":
                    if (app == null)
                        throw new HttpError(400, "Form types are posted to an application");
                    FormType added = call.ContentType.StartsWith(AtomType) ? NewFormType(call, app) : UploadFormType(call, app);
                    ReplyEntry(call, 201, FormTypeEntry(call, added));
                    break;
                case "PUT":
                    FormType type = FindFormType(call, Require(call, "id"));
                    ApplyEntry(call, type, ReadEntry(call));
                    ReplyEntry(call, 200, FormTypeEntry(call, type));
                    break;
                case "DELETE":
                    RemoveFormType(call.Tenant, FindFormType(call, Require(call, "id")));
                    Reply(call, 200, "text/plain", "");
                    break;
                default:
                    throw NotAllowed(call);
            }
        }

        static FormType NewFormType(Call call, App app)
        {
            XmlElement entry = ReadEntry(call);
            FormType type = new FormType { Id = NextId("ft"), App = app };
            string sourceId = AtomText(entry, "id");
            if (sourceId != null)
            {
                FormType source = FindFormType(call, sourceId);
                type.Kind = source.Kind;
                type.Content = source.Content;
                type.Visibility = source.Visibility;
                type.DeployState = source.DeployState;
                type.ReadOnly = source.ReadOnly;
                type.ExtId = source.ExtId;
                type.Style = source.Style;
                type.Activities = source.Activities.ToList();
                type.Controls = source.Controls.Select(c => new ControlDef
                {
                    Id = c.Name + "!" + type.Id, Name = c.Name, Type = c.Type, Key = c.Key, Section = c.Section,
                    Required = c.Required, ReadOnly = c.ReadOnly, State = new Dictionary<string, object>(c.State)
                }).ToList();
                foreach (DocType doc in source.DocTypes)
                    AddDocType(type, doc.Name, doc.Uri, doc.BuiltIn).Title = doc.Title;
            }
            else
            {
                AddDocType(type, "form", null, true);
                AddDocType(type, "default", null, true);
            }
            ApplyEntry(call, type, entry);
            app.FormTypes.Add(type);
            return type;
        }

        /// <summary>A form or flow package: replaces the form type of the same package name unless override=false.</summary>
        static FormType UploadFormType(Call call, App app)
        {
            XmlElement package = ReadPackage(call.Body);
            if (package.Name != "formtype")
                throw new HttpError(400, "A form or flow package is expected");
            bool copy = TypeParameters(call.ContentType)["override"] == "false";
            FormType type = copy ? null : app.FormTypes.Find(t => t.Package == package.GetAttribute("name"));
            if (type == null)
            {
                type = new FormType { Id = NextId("ft"), App = app };
                app.FormTypes.Add(type);
            }
            ReadFormType(type, package, call.Body);
            if (copy)
                type.Package = null;
            return type;
        }

        static void ApplyEntry(Call call, FormType type, XmlElement entry)
        {
            type.Title = AtomText(entry, "title") ?? type.Title ?? "";
            type.Summary = AtomText(entry, "summary") ?? type.Summary;
            string kind = Term(entry, NSFData + "#kind");
            if (kind != null)
                type.Kind = kind == "FLOW" ? "FLOW" : "FORM";
            type.Visibility = Checked(FDataValue(entry, "visibility"), Visibilities, "visibility") ?? type.Visibility;
            type.DeployState = Checked(FDataValue(entry, "deploystate"), DeployStates, "deploy state") ?? type.DeployState;
            string readOnly = FDataValue(entry, "readOnly");
            if (readOnly != null)
                type.ReadOnly = readOnly.ToLower() == "true" ? "true" : "false";
            type.ExtId = FDataValue(entry, "extId") ?? type.ExtId;
            string style = FDataValue(entry, "style") ?? "Inherit";
            bool uploaded = call.Tenant.Styles.Any(s => s.Title == style && (s.OwnerId == type.App.Id || s.OwnerId == type.App.Owner.Name));
            if (!ColorSchemes.Contains(style) && !uploaded)
                throw new HttpError(400, "No style or colour scheme " + style);
            type.Style = style;
            type.Updated = DateTime.UtcNow;
        }

        static string Checked(string value, string[] allowed, string what)
        {
            if (value != null && !allowed.Contains(value))
                throw new HttpError(400, "No " + what + " " + value);
            return value;
        }

        static void RemoveFormType(Tenant tenant, FormType type)
        {
            type.App.FormTypes.Remove(type);
            tenant.Instances.RemoveAll(i => i.Type == type);
            tenant.Submissions.RemoveAll(s => s.Type == type);
            tenant.Tasks.RemoveAll(t => t.Instance.Type == type);
        }

        /// <summary>
        /// api/controltypes: a form type's control types, one per control of its package and those
        /// added by POST (formtype parameter; without it, those of all the caller's form types). Each
        /// links to its built-in parent type. Control types are not updated or deleted.
        /// </summary>
        static void ControlTypes(Call call)
        {
            FormType type = call.Param("formtype") != null ? FindFormType(call, call.Param("formtype")) : null;
            if (type != null && type.Kind == "FLOW")
                throw new HttpError(400, "Flows have no control types");
            switch (call.Method)
            {
                case "GET":
                    IEnumerable<FormType> types = type != null ? new[] { type }
                        : call.Param("id") != null ? call.Tenant.FormTypes
                        : call.Tenant.FormTypes.Where(t => t.App.Owner == call.User && t.Kind == "FORM");
                    List<Entry> entries = types.SelectMany(t => t.Controls.Concat(t.AddedTypes).Select(c => ControlTypeEntry(call, t, c))).ToList();
                    if (call.Param("id") != null)
                        entries.AddRange(BaseControlTypes.Select(b => NewEntry(call, "controltypes", b, b, DateTime.UtcNow)
                            .Category(b, NSFData + "#controltype").Ext("required", "value", "false").Ext("readOnly", "value", "false")));
                    ReplyFeed(call, entries, null, null,
                        type == null ? null : call.Root + "api/controltypes?formtype=" + Uri.EscapeDataString(type.Id));
                    break;
                case "POST":
                    if (type == null)
                        throw new HttpError(400, "Control types are posted to a form type");
                    XmlElement entry = ReadEntry(call);
                    string name = AtomText(entry, "title");
                    if (string.IsNullOrEmpty(name))
                        throw new HttpError(400, "A control type needs a title");
                    ControlDef added = new ControlDef { Id = name + "!" + type.Id, Name = name, Type = Term(entry, NSFData + "#controltype") ?? "text" };
                    type.AddedTypes.Add(added);
                    ReplyEntry(call, 201, ControlTypeEntry(call, type, added));
                    break;
                default:
                    throw NotAllowed(call);
            }
        }

        static Entry ControlTypeEntry(Call call, FormType type, ControlDef c)
        {
            Entry e = NewEntry(call, "controltypes", c.Id, c.Name, type.Updated).Category(c.Type, NSFData + "#controltype")
                .Ext("required", "value", c.Required ? "true" : "false").Ext("readOnly", "value", c.ReadOnly ? "true" : "false")
                .Ext("type", "id", c.Type).Link("parent", AtomType, call.Root + "api/controltypes?id=" + Uri.EscapeDataString(c.Type));
            e.ContentText = new JavaScriptSerializer().Serialize(c.State);
            return e;
        }

        /// <summary>
        /// {tenant}/formtype/{id}[/embed]: POST makes an instance and redirects to it;
        /// /schema is the form type's XSD; /submission/{id}/document/{n} a submitted document.
        /// </summary>
        static void FormTypePage(Call call, string[] rest)
        {
            FormType type = FindFormType(call, rest[1]);
            string[] sub = rest.Skip(2).ToArray();
            if (call.Method == "POST" && (sub.Length == 0 || sub.Length == 1 && sub[0] == "embed"))
                CreateInstance(call, type);
            else if (call.Method == "GET" && sub.Length == 1 && sub[0] == "schema")
                Reply(call, 200, "application/xml", SchemaOf(type));
            else if (call.Method == "GET" && sub.Length == 4 && sub[0] == "submission" && sub[2] == "document")
            {
                Submission submission = FindSubmission(call, sub[1]);
                int index;
                if (!int.TryParse(sub[3], out index) || index < 0 || index >= submission.Documents.Count)
                    throw new HttpError(404, "No document " + sub[3]);
                Doc doc = submission.Documents[index];
                Reply(call, 200, doc.ContentType, doc.Data);
            }
            else
                throw new HttpError(404, "Not found: " + call.Context.Request.Url.AbsolutePath);
        }

        /// <summary>An XSD with the form type's element holding one string element per control.</summary>
        static byte[] SchemaOf(FormType type)
        {
            const string xs = "http://www.w3.org/2001/XMLSchema";
            return Xml(w =>
            {
                w.WriteStartElement("xs", "schema", xs);
                w.WriteAttributeString("targetNamespace", "http://www.zaltatra.com/schemas/" + type.Id);
                w.WriteStartElement("element", xs);
                w.WriteAttributeString("name", XmlConvert.EncodeLocalName(type.ExtId));
                w.WriteStartElement("complexType", xs);
                w.WriteStartElement("sequence", xs);
                foreach (ControlDef c in type.Controls)
                {
                    w.WriteStartElement("element", xs);
                    w.WriteAttributeString("name", XmlConvert.EncodeLocalName(c.Name));
                    w.WriteAttributeString("type", "xs:string");
                    w.WriteAttributeString("minOccurs", "0");
                    w.WriteEndElement();
                }
                w.WriteEndElement();
                w.WriteEndElement();
                w.WriteEndElement();
                w.WriteEndElement();
            });
        }

        /// <summary>
        /// Makes an instance of the form type and redirects to it. Its controls start empty, then
        /// take the values of a submission or task named in the parameters, the elements of posted
        /// XML files whose names are control names, and _data ({name:value,...}). With task, the
        /// task's instance is reopened instead.
        /// </summary>
        static void CreateInstance(Call call, FormType type)
        {
            List<Doc> parts = ReadParts(call);
            NameValueCollection p = new NameValueCollection(call.Query);
            foreach (Doc field in parts.Where(d => d.FileName == null))
                p[field.Name] = Encoding.UTF8.GetString(field.Data);
            if (p["task"] != null)
            {
                Redirect(call, InstanceUrl(call, FindTask(call, p["task"]).Instance) + "&apikey=" + call.User.ApiKey);
                return;
            }
            Instance instance = new Instance { Id = NextId("i"), Type = type, User = call.User, Edit = p["edit"] == "true" };
            instance.Controls = type.Controls.Select(c => new ControlState { Def = c, State = new Dictionary<string, object>(c.State) }).ToList();
            if (p["submission"] != null)
                foreach (ControlState value in FindSubmission(call, p["submission"]).Values)
                    SetValues(instance, value.Def.Name, value.Values);
            foreach (Doc file in parts.Where(d => d.FileName != null))
            {
                Prefill(instance, file.Data);
                if (!type.DocTypes.Any(d => d.Name == file.Name))
                    instance.Posted.Add(file);
            }
            if (p["_data"] != null)
                foreach (string pair in p["_data"].Trim('{', '}').Split(','))
                {
                    string[] nameValue = pair.Split(new[] { ':' }, 2);
                    if (nameValue.Length == 2)
                        SetValues(instance, nameValue[0].Trim(), new List<string> { nameValue[1].Trim().Trim('\'', '"') });
                }
            foreach (string setting in new[] { "_formActionDocs", "_formActionUrl", "_docActionUrl" })
                if (p[setting] != null)
                    instance.Settings[setting] = p[setting];
            call.Tenant.Instances.Add(instance);
            Redirect(call, InstanceUrl(call, instance) + "&apikey=" + call.User.ApiKey);
        }

        static void SetValues(Instance instance, string name, List<string> values)
        {
            ControlState control = instance.Controls.Find(c => c.Def.Name == name);
            if (control != null)
                control.Values = values.ToList();
        }

        /// <summary>Each element of an XML file that holds only text sets the control of its name.</summary>
        static void Prefill(Instance instance, byte[] data)
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(new System.IO.MemoryStream(data));
            }
            catch (XmlException)
            {
                return;
            }
            foreach (XmlElement element in doc.GetElementsByTagName("*"))
                if (!element.HasChildNodes || element.ChildNodes.OfType<XmlElement>().Count() == 0)
                    SetValues(instance, element.LocalName, new List<string> { element.InnerText });
        }
    }
}
