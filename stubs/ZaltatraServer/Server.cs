// The stand-in Zaltatra Forms server: a plain in-memory replacement for the real server, which
// can't be had here, so that the client library's jobs can run. It is not a rebuild of the server: it speaks the protocol the client's own code speaks, answers every
// request from what it was sent and holds, renders no pages and keeps no business rules beyond
// what a client job needs.
//
// Start: mono ZaltatraServer.exe [prefix]   (prefix defaults to http://localhost:8082/)
// Accounts: accounts.xml beside the program (tenants, users, passwords, tenant admins, roles).
//
// Choices of its own, where the client's code leaves them open:
// - Sign-in token: "Authorization: GoogleLogin auth=<token>" as stubs/Google.GData.Client sends
//   it; the session then lives in the cookie ZSESSIONID (Path=/), which raw requests carry.
// - Media uploads: the body is the file, its Content-Type carries the parameters (override,
//   schemaName, rootXSDFile), the Slug header its file name.
// - Packages: an app, form or flow zip holds package.xml at its root: <application name="..."> with
//   <formtype> children, or a lone <formtype name="..." kind="FORM|FLOW">. A form type's children,
//   in form order: <control name="..." type="text|textarea|button|signature|upload|..."
//   key="1..5" section="..."/> (key makes it a submission key, section puts its element in a
//   section element), <document name="..." uri="..."/> (a document type of the form type; a uri
//   that is not absolute marks submissions in error) and, for a flow, <activity name="..."
//   user="..."/> (a submit naming the activity gives that user a task).
// - Uploads: an app zip with override=true replaces the user's app of the same package name, any
//   other app upload adds an app; a form zip replaces the app's form type of the same package name
//   unless override=false, which adds a copy.
// - Documents: a form type has the document types form and default, those its package declares
//   and those copied into it. A submission holds one XML document per document type (root element
//   named for it, the form type's element name for "form"; one child per control in form order),
//   then the files posted at creation that are not named for a document type.
// - Feeds list their entries oldest first, the forms feed newest first; a page that holds
//   entries links to the next page.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

namespace ZaltatraServer
{
    /// <summary>A refused request: answered with its 4xx status.</summary>
    class HttpError : Exception
    {
        public readonly int Status;

        public HttpError(int status, string message) : base(message)
        {
            Status = status;
        }
    }

    /// <summary>One request: its parts already read, and the signed-in user once known.</summary>
    partial class Call
    {
        public HttpListenerContext Context;
        public string Method;
        public NameValueCollection Query;
        public byte[] Body;
        public Tenant Tenant;
        public User User;
        public string Root;

        /// <summary>The parameter's first value: the client may repeat one, as print does.</summary>
        public string Param(string name)
        {
            string[] values = Query.GetValues(name);
            return values == null ? null : values[0];
        }

        public HttpListenerResponse Response
        {
            get { return Context.Response; }
        }

        public string ContentType
        {
            get { return Context.Request.ContentType ?? ""; }
        }
    }

    static partial class Server
    {
        static readonly Dictionary<string, Tenant> tenants = new Dictionary<string, Tenant>();
        static readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        static int counter;

        static string NextId(string prefix)
        {
            return prefix + (++counter);
        }

        static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://localhost:8082/";
            LoadAccounts(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "accounts.xml"));
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Zaltatra Forms stand-in listening on " + prefix);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                Serve(context);
            }
        }

        static void Serve(HttpListenerContext context)
        {
            Call call = new Call { Context = context, Method = context.Request.HttpMethod };
            try
            {
                MemoryStream body = new MemoryStream();
                context.Request.InputStream.CopyTo(body);
                call.Body = body.ToArray();
                call.Query = HttpUtility.ParseQueryString(context.Request.Url.Query);
                Route(call);
            }
            catch (HttpError e)
            {
                Reply(call, e.Status, "text/plain", e.Message);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(context.Request.Url + ": " + e);
                Reply(call, 500, "text/plain", e.Message);
            }
            Console.WriteLine(call.Method + " " + context.Request.Url + " " + context.Response.StatusCode);
            try
            {
                context.Response.Close();
            }
            catch (Exception)
            {
                // The client went away before the answer was sent.
            }
        }

        static void Route(Call call)
        {
            string path = call.Context.Request.Url.AbsolutePath;
            if (path.StartsWith("/zaltatra/heartbeat"))
            {
                Reply(call, 200, "text/plain", "OK");
                return;
            }
            if (path == "/zaltatra/web/logout")
            {
                Session session = FindSession(call);
                if (session != null)
                    sessions.Remove(session.Id);
                Reply(call, 200, "application/json", "{}");
                return;
            }
            const string tenantRoot = "/zaltatra/web/tn/";
            if (!path.StartsWith(tenantRoot))
                throw new HttpError(404, "Not found: " + path);
            string[] parts = path.Substring(tenantRoot.Length).Split('/');
            if (!tenants.TryGetValue(parts[0], out call.Tenant))
                throw new HttpError(404, "No tenant " + parts[0]);
            Uri url = call.Context.Request.Url;
            call.Root = url.Scheme + "://" + url.Authority + tenantRoot + call.Tenant.Id + "/";
            string[] rest = parts.Skip(1).Select(p => Uri.UnescapeDataString(p)).ToArray();
            if (rest.Length == 1 && rest[0] == "api")
            {
                Login(call);
                return;
            }
            call.User = Authenticate(call);
            if (call.User == null)
                throw new HttpError(401, "Sign in first");
            if (rest[0] == "api" && rest.Length > 1)
                Api(call, rest);
            else if (rest[0] == "formtype" && rest.Length > 1)
                FormTypePage(call, rest);
            else if (rest[0] == "app" && rest.Length == 3 && rest[2] == "script")
                Script(call, FindApp(call, rest[1]));
            else if (rest[0] == "app" && rest.Length >= 6)
                InstancePage(call, rest);
            else if (rest[0] == "content" && rest.Length == 3)
                Content(call, rest[1], rest[2]);
            else if (rest[0] == "users" && rest.Length == 2 && rest[1] == "csv")
                UsersCsv(call);
            else
                throw new HttpError(404, "Not found: " + path);
        }

        /// <summary>api/{collection}[/-/{categories}]: the Atom feeds and entries.</summary>
        static void Api(Call call, string[] rest)
        {
            string collection = rest[1];
            List<string> categories = new List<string>();
            if (rest.Length > 3 && rest[2] == "-")
                categories.AddRange(rest.Skip(3));
            switch (collection)
            {
                case "users": Users(call); break;
                case "apps": Apps(call); break;
                case "schemas": Schemas(call); break;
                case "doctypes": DocTypes(call); break;
                case "styles": Styles(call); break;
                case "formtypes": FormTypes(call, categories); break;
                case "controltypes": ControlTypes(call); break;
                case "forms": Forms(call, categories); break;
                case "controls": Controls(call); break;
                case "submissions": Submissions(call, categories); break;
                case "tasks": Tasks(call); break;
                default: throw new HttpError(404, "No feed " + collection);
            }
        }

        static void Reply(Call call, int status, string contentType, string text)
        {
            Reply(call, status, contentType, Encoding.UTF8.GetBytes(text ?? ""));
        }

        static void Reply(Call call, int status, string contentType, byte[] data)
        {
            HttpListenerResponse response = call.Response;
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = data.Length;
            response.OutputStream.Write(data, 0, data.Length);
        }

        static void Redirect(Call call, string location)
        {
            call.Response.RedirectLocation = location;
            Reply(call, 302, "text/plain", "");
        }

        /// <summary>The first item that matches, or Not Found.</summary>
        static T Find<T>(IEnumerable<T> items, Func<T, bool> match, string what) where T : class
        {
            T item = items.FirstOrDefault(match);
            if (item == null)
                throw new HttpError(404, "No " + what);
            return item;
        }

        /// <summary>Refuses a method the feed does not take.</summary>
        static HttpError NotAllowed(Call call)
        {
            return new HttpError(405, call.Method + " is not supported here");
        }

        static string Require(Call call, string name)
        {
            string value = call.Param(name);
            if (string.IsNullOrEmpty(value))
                throw new HttpError(400, "Missing parameter " + name);
            return value;
        }

        /// <summary>The parameters of a Content-Type header such as "application/zip;override=true".</summary>
        static NameValueCollection TypeParameters(string contentType)
        {
            NameValueCollection result = new NameValueCollection();
            foreach (string part in contentType.Split(';').Skip(1))
            {
                string[] pair = part.Split(new[] { '=' }, 2);
                if (pair.Length == 2)
                    result[pair[0].Trim()] = HttpUtility.UrlDecode(pair[1].Trim());
            }
            return result;
        }

        /// <summary>The uploaded file's name, from the Slug header.</summary>
        static string Slug(Call call)
        {
            return Path.GetFileName(call.Context.Request.Headers["Slug"] ?? "");
        }
    }
}
