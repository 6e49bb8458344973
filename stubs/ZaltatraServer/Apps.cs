// The stand-in Zaltatra Forms server: applications (with their scripts and content), schemas,
// document types and styles.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml;

namespace ZaltatraServer
{
    /// <summary>A document type with where it belongs: a schema's, or a form type's.</summary>
    class DocRef
    {
        public DocType Doc;
        public App App;
        public Schema Schema;
        public FormType Type;
    }

    static partial class Server
    {
        static App FindApp(Call call, string id)
        {
            return Find(call.Tenant.Apps, a => a.Id == id, "application " + id);
        }

        static Entry AppEntry(Call call, App app)
        {
            string id = Uri.EscapeDataString(app.Id);
            Entry e = NewEntry(call, "apps", app.Id, app.Title, app.Updated).Ext("owner", "id", app.Owner.Name)
                .Link("formtypes", AtomType, call.Root + "api/formtypes?app=" + id)
                .Link("schemas", AtomType, call.Root + "api/schemas?app=" + id)
                .Link("script", "text/javascript", call.Root + "app/" + id + "/script");
            if (app.Content != null)
            {
                e.ContentSrc = call.Root + "content/app/" + id;
                e.ContentType = "application/zip";
            }
            return e;
        }

        /// <summary>
        /// api/apps: a user's applications (user parameter, else the caller). POST makes one from a
        /// title or uploads a package; PUT renames; DELETE removes it with everything in it.
        /// </summary>
        static void Apps(Call call)
        {
            User owner = call.Param("user") != null ? FindUser(call, call.Param("user")) : call.User;
            switch (call.Method)
            {
                case "GET":
                    IEnumerable<App> apps = call.Param("id") != null ? call.Tenant.Apps : call.Tenant.Apps.Where(a => a.Owner == owner);
                    ReplyFeed(call, apps.Select(a => AppEntry(call, a)).ToList(), null, owner.Name,
                        call.Root + "api/apps?user=" + Uri.EscapeDataString(owner.Name));
                    break;
                case "POST":
                    ReplyEntry(call, 201, AppEntry(call, call.ContentType.StartsWith(AtomType) ? NewApp(call, owner) : UploadApp(call, owner)));
                    break;
                case "PUT":
                    App app = FindApp(call, Require(call, "id"));
                    app.Title = AtomText(ReadEntry(call), "title") ?? app.Title;
                    app.Updated = DateTime.UtcNow;
                    ReplyEntry(call, 200, AppEntry(call, app));
                    break;
                case "DELETE":
                    RemoveApp(call.Tenant, FindApp(call, Require(call, "id")));
                    Reply(call, 200, "text/plain", "");
                    break;
                default:
                    throw NotAllowed(call);
            }
        }

        static App NewApp(Call call, User owner)
        {
            App app = new App { Id = NextId("a"), Owner = owner, Title = AtomText(ReadEntry(call), "title") ?? "" };
            call.Tenant.Apps.Add(app);
            return app;
        }

        /// <summary>
        /// An application package: override=true replaces the caller's application of the same
        /// package name (or adds it); without it, or with override=false, a new one is added.
        /// </summary>
        static App UploadApp(Call call, User owner)
        {
            XmlElement package = ReadPackage(call.Body);
            if (package.Name != "application")
                throw new HttpError(400, "An application package is expected");
            string name = package.GetAttribute("name");
            bool replace = TypeParameters(call.ContentType)["override"] == "true";
            App app = replace ? call.Tenant.Apps.Find(a => a.Owner == owner && a.Package == name) : null;
            if (app == null)
            {
                app = new App { Id = NextId("a"), Owner = owner, Package = replace ? name : null };
                call.Tenant.Apps.Add(app);
            }
            foreach (FormType old in app.FormTypes.ToList())
                RemoveFormType(call.Tenant, old);
            app.Title = name;
            app.Content = call.Body;
            app.Updated = DateTime.UtcNow;
            foreach (XmlElement element in package.GetElementsByTagName("formtype"))
            {
                FormType type = new FormType { Id = NextId("ft"), App = app };
                ReadFormType(type, element, null);
                app.FormTypes.Add(type);
            }
            return app;
        }

        static void RemoveApp(Tenant tenant, App app)
        {
            foreach (FormType type in app.FormTypes.ToList())
                RemoveFormType(tenant, type);
            tenant.Styles.RemoveAll(s => s.OwnerId == app.Id);
            tenant.Apps.Remove(app);
        }

        /// <summary>{tenant}/app/{id}/script: GET reads it, a multipart POST sets it, DELETE removes it.</summary>
        static void Script(Call call, App app)
        {
            string self = call.Root + "app/" + Uri.EscapeDataString(app.Id) + "/script";
            if (call.Method == "GET")
            {
                Reply(call, 200, "text/javascript", app.Script ?? "");
                return;
            }
            if (call.Method == "DELETE" || call.Param("_method") == "delete")
            {
                app.Script = null;
            }
            else if (call.Method == "POST")
            {
                Doc file = ReadParts(call).Find(p => p.FileName != null);
                if (file == null)
                    throw new HttpError(400, "No script file part");
                app.Script = Encoding.UTF8.GetString(file.Data);
            }
            else
            {
                throw NotAllowed(call);
            }
            Redirect(call, self);
        }

        /// <summary>{tenant}/content/{kind}/{id}: the stored package, schema or style.</summary>
        static void Content(Call call, string kind, string id)
        {
            byte[] data = null;
            string type = "application/zip";
            if (kind == "app")
                data = FindApp(call, id).Content;
            else if (kind == "formtype")
                data = FindFormType(call, id).Content;
            else if (kind == "schema")
            {
                Schema schema = FindSchema(call, id);
                data = schema.Content;
                type = schema.ContentType;
            }
            else if (kind == "style")
            {
                data = FindStyle(call, id).Content;
                type = "text/plain";
            }
            if (data == null)
                throw new HttpError(404, "No content for " + kind + " " + id);
            Reply(call, 200, type, data);
        }

        static Schema FindSchema(Call call, string id)
        {
            return Find(call.Tenant.Schemas, s => s.Id == id, "schema " + id);
        }

        static Entry SchemaEntry(Call call, Schema schema)
        {
            Entry e = NewEntry(call, "schemas", schema.Id, schema.Title, schema.Updated)
                .Ext("owner", "id", schema.App.Id).Ext("system", "value", "false")
                .Link("doctypes", AtomType, call.Root + "api/doctypes?schema=" + Uri.EscapeDataString(schema.Id));
            e.ContentSrc = call.Root + "content/schema/" + Uri.EscapeDataString(schema.Id);
            e.ContentType = schema.ContentType;
            return e;
        }

        /// <summary>
        /// api/schemas: an application's schemas (app parameter, else all of the caller's). POST
        /// uploads an XSD, or a zip of XSDs whose root file is named by rootXSDFile; each global
        /// element of the root XSD becomes a document type titled {targetNamespace}#{element}.
        /// </summary>
        static void Schemas(Call call)
        {
            App app = call.Param("app") != null ? FindApp(call, call.Param("app")) : null;
            switch (call.Method)
            {
                case "GET":
                    IEnumerable<Schema> schemas = call.Param("id") != null ? call.Tenant.Schemas
                        : app != null ? app.Schemas : call.Tenant.Schemas.Where(s => s.App.Owner == call.User);
                    ReplyFeed(call, schemas.Select(s => SchemaEntry(call, s)).ToList(), null, app == null ? null : app.Id,
                        app == null ? null : call.Root + "api/schemas?app=" + Uri.EscapeDataString(app.Id));
                    break;
                case "POST":
                    if (app == null)
                        throw new HttpError(400, "Schemas are posted to an application");
                    ReplyEntry(call, 201, SchemaEntry(call, UploadSchema(call, app)));
                    break;
                case "PUT":
                    Schema schema = FindSchema(call, Require(call, "id"));
                    schema.Title = AtomText(ReadEntry(call), "title") ?? schema.Title;
                    schema.Updated = DateTime.UtcNow;
                    ReplyEntry(call, 200, SchemaEntry(call, schema));
                    break;
                case "DELETE":
                    Schema gone = FindSchema(call, Require(call, "id"));
                    gone.App.Schemas.Remove(gone);
                    Reply(call, 200, "text/plain", "");
                    break;
                default:
                    throw NotAllowed(call);
            }
        }

        static Schema UploadSchema(Call call, App app)
        {
            var parameters = TypeParameters(call.ContentType);
            string slug = Path.GetFileNameWithoutExtension(Slug(call));
            Schema schema = new Schema
            {
                Id = NextId("sc"),
                App = app,
                Title = parameters["schemaName"] ?? slug,
                Content = call.Body,
                ContentType = call.ContentType.Split(';')[0]
            };
            byte[] xsd = call.Body;
            if (schema.ContentType == "application/zip")
            {
                string root = parameters["rootXSDFile"] ?? slug + ".xsd";
                using (ZipArchive zip = new ZipArchive(new MemoryStream(call.Body)))
                {
                    ZipArchiveEntry entry = zip.GetEntry(root);
                    if (entry == null)
                        throw new HttpError(400, "The zip holds no " + root);
                    MemoryStream data = new MemoryStream();
                    using (Stream s = entry.Open())
                        s.CopyTo(data);
                    xsd = data.ToArray();
                }
            }
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(new MemoryStream(xsd));
            }
            catch (XmlException e)
            {
                throw new HttpError(400, "Cannot read the schema: " + e.Message);
            }
            string ns = doc.DocumentElement.GetAttribute("targetNamespace");
            foreach (XmlElement element in doc.DocumentElement.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == "element"))
            {
                string name = element.GetAttribute("name");
                schema.DocTypes.Add(new DocType { Id = NextId("dt"), Name = name, Title = ns + "#" + name });
            }
            app.Schemas.Add(schema);
            return schema;
        }

        static IEnumerable<DocRef> AllDocTypes(Tenant tenant)
        {
            foreach (Schema schema in tenant.Schemas)
                foreach (DocType doc in schema.DocTypes)
                    yield return new DocRef { Doc = doc, App = schema.App, Schema = schema };
            foreach (FormType type in tenant.FormTypes)
                foreach (DocType doc in type.DocTypes)
                    yield return new DocRef { Doc = doc, App = type.App, Type = type };
        }

        /// <summary>
        /// api/doctypes: a schema's or a form type's document types. POST copies the document type
        /// whose id the entry carries into the form type; DELETE takes only those copied or declared,
        /// never a schema's or the built-in form and default ones.
        /// </summary>
        static void DocTypes(Call call)
        {
            FormType type = call.Param("formtype") != null ? FindFormType(call, call.Param("formtype")) : null;
            switch (call.Method)
            {
                case "GET":
                    IEnumerable<DocRef> docs = AllDocTypes(call.Tenant);
                    string owner = null;
                    if (call.Param("schema") != null)
                    {
                        Schema schema = FindSchema(call, call.Param("schema"));
                        docs = docs.Where(d => d.Schema == schema);
                        owner = schema.App.Id;
                    }
                    else if (type != null)
                    {
                        docs = docs.Where(d => d.Type == type);
                        owner = type.App.Id;
                    }
                    else if (call.Param("id") == null)
                    {
                        docs = docs.Where(d => d.App.Owner == call.User);
                    }
                    ReplyFeed(call, docs.Select(d => DocTypeEntry(call, d)).ToList(), null, owner,
                        type == null ? null : call.Root + "api/doctypes?formtype=" + Uri.EscapeDataString(type.Id));
                    break;
                case "POST":
                    if (type == null)
                        throw new HttpError(400, "Document types are posted to a form type");
                    XmlElement entry = ReadEntry(call);
                    DocRef source = AllDocTypes(call.Tenant).FirstOrDefault(d => d.Doc.Id == AtomText(entry, "id"));
                    if (source == null)
                        throw new HttpError(400, "The entry names no document type to copy");
                    DocType copy = new DocType { Id = NextId("dt"), Name = source.Doc.Name, Title = source.Doc.Title };
                    type.DocTypes.Add(copy);
                    ReplyEntry(call, 201, DocTypeEntry(call, new DocRef { Doc = copy, App = type.App, Type = type }));
                    break;
                case "DELETE":
                    DocRef gone = AllDocTypes(call.Tenant).FirstOrDefault(d => d.Doc.Id == Require(call, "id"));
                    if (gone == null)
                        throw new HttpError(404, "No document type " + call.Param("id"));
                    if (gone.Schema != null || gone.Doc.BuiltIn)
                        throw new HttpError(403, "The document type " + gone.Doc.Title + " cannot be deleted");
                    gone.Type.DocTypes.Remove(gone.Doc);
                    Reply(call, 200, "text/plain", "");
                    break;
                default:
                    throw NotAllowed(call);
            }
        }

        static Entry DocTypeEntry(Call call, DocRef d)
        {
            return NewEntry(call, "doctypes", d.Doc.Id, d.Doc.Title, d.App.Updated).Ext("owner", "id", d.App.Id);
        }

        static Style FindStyle(Call call, string id)
        {
            return Find(call.Tenant.Styles, s => s.Id == id, "style " + id);
        }

        /// <summary>
        /// api/styles: the styles of a user or an application (user or app parameter; without one,
        /// the caller's and those of the caller's applications). POST uploads a style file, titled
        /// by its file name; override=true replaces the owner's style of that title.
        /// </summary>
        static void Styles(Call call)
        {
            string owner = call.Param("app") != null ? FindApp(call, call.Param("app")).Id
                : call.Param("user") != null ? FindUser(call, call.Param("user")).Name : null;
            switch (call.Method)
            {
                case "GET":
                    IEnumerable<Style> styles = call.Param("id") != null ? call.Tenant.Styles
                        : owner != null ? call.Tenant.Styles.Where(s => s.OwnerId == owner)
                        : call.Tenant.Styles.Where(s => s.OwnerId == call.User.Name || call.Tenant.Apps.Any(a => a.Id == s.OwnerId && a.Owner == call.User));
                    string post = owner == null ? null : call.Root + "api/styles?" + (call.Param("app") != null ? "app=" : "user=") + Uri.EscapeDataString(owner);
                    ReplyFeed(call, styles.Select(s => StyleEntry(call, s)).ToList(), null, owner, post);
                    break;
                case "POST":
                    owner = owner ?? call.User.Name;
                    string title = Path.GetFileNameWithoutExtension(Slug(call));
                    Style style = TypeParameters(call.ContentType)["override"] == "true"
                        ? call.Tenant.Styles.Find(s => s.OwnerId == owner && s.Title == title) : null;
                    if (style == null)
                    {
                        style = new Style { Id = NextId("st"), OwnerId = owner, Title = title };
                        call.Tenant.Styles.Add(style);
                    }
                    style.Content = call.Body;
                    style.Updated = DateTime.UtcNow;
                    ReplyEntry(call, 201, StyleEntry(call, style));
                    break;
                case "DELETE":
                    call.Tenant.Styles.Remove(FindStyle(call, Require(call, "id")));
                    Reply(call, 200, "text/plain", "");
                    break;
                default:
                    throw NotAllowed(call);
            }
        }

        static Entry StyleEntry(Call call, Style style)
        {
            Entry e = NewEntry(call, "styles", style.Id, style.Title, style.Updated).Ext("owner", "id", style.OwnerId);
            e.ContentSrc = call.Root + "content/style/" + Uri.EscapeDataString(style.Id);
            e.ContentType = "text/plain";
            return e;
        }
    }
}
