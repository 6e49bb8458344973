// The stand-in Zaltatra Forms server: accounts, sign-in, sessions, the users feed and the users CSV.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.Script.Serialization;
using System.Xml;

namespace ZaltatraServer
{
    static partial class Server
    {
        const string SessionCookie = "ZSESSIONID";

        static void LoadAccounts(string file)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            foreach (XmlElement t in doc.DocumentElement.GetElementsByTagName("tenant"))
            {
                Tenant tenant = new Tenant { Id = t.GetAttribute("id") };
                foreach (XmlElement u in t.GetElementsByTagName("user"))
                    AddUser(tenant, new User
                    {
                        Name = u.GetAttribute("name"),
                        Password = u.GetAttribute("password"),
                        Admin = u.GetAttribute("admin") == "true",
                        Roles = u.GetAttribute("roles").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList()
                    });
                tenants[tenant.Id] = tenant;
            }
        }

        static void AddUser(Tenant tenant, User user)
        {
            user.ApiKey = Guid.NewGuid().ToString("N");
            tenant.Users[user.Name] = user;
        }

        /// <summary>
        /// GET {tenant}/api: checks the token, starts a session and answers with the signed-in
        /// user's details in the headers that AutoLoginUserInfo reads.
        /// </summary>
        static void Login(Call call)
        {
            User user = UserOfToken(call);
            if (user == null)
                throw new HttpError(401, "Wrong user name or password");
            Session session = new Session
            {
                Id = Guid.NewGuid().ToString("N"),
                Csrf = Guid.NewGuid().ToString("N"),
                User = user,
                Tenant = call.Tenant
            };
            sessions[session.Id] = session;
            var headers = call.Response.Headers;
            call.Response.AppendHeader("Set-Cookie", SessionCookie + "=" + session.Id + "; Path=/");
            headers["apikey.autologin"] = user.ApiKey;
            headers["zaltatra.designer"] = user.Roles.Contains("zaltatra.Designer") ? "true" : "false";
            headers["zaltatra.tenant"] = call.Tenant.Id;
            headers["zaltatra.subject.id"] = user.Name;
            headers["zaltatra.csrf.secret.key"] = session.Csrf;
            Reply(call, 200, "text/plain", "");
        }

        static Session FindSession(Call call)
        {
            System.Net.Cookie cookie = call.Context.Request.Cookies[SessionCookie];
            Session session;
            return cookie != null && sessions.TryGetValue(cookie.Value, out session) ? session : null;
        }

        /// <summary>The user of the session cookie, else of the token, else of the apikey parameter.</summary>
        static User Authenticate(Call call)
        {
            Session session = FindSession(call);
            if (session != null && session.Tenant == call.Tenant)
                return session.User;
            User user = UserOfToken(call);
            if (user == null && call.Param("apikey") != null)
                user = call.Tenant.Users.Values.FirstOrDefault(u => u.ApiKey == call.Param("apikey"));
            return user;
        }

        /// <summary>
        /// Reads the token base64("clientId:user:password"), where user is a user name or the
        /// login-as map {loginAsUsername:'..',adminUsername:'..',virtual:..,...}. The password is
        /// the admin's; signing in as another user takes a tenant admin, and a virtual user who does
        /// not exist yet is made from the map.
        /// </summary>
        static User UserOfToken(Call call)
        {
            string header = call.Context.Request.Headers["Authorization"] ?? "";
            const string scheme = "GoogleLogin auth=";
            if (!header.StartsWith(scheme))
                return null;
            string text;
            try
            {
                text = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(scheme.Length)));
            }
            catch (FormatException)
            {
                return null;
            }
            int first = text.IndexOf(':'), last = text.LastIndexOf(':');
            if (first < 0 || last <= first)
                return null;
            string name = text.Substring(first + 1, last - first - 1), password = text.Substring(last + 1);
            Dictionary<string, object> map = name.StartsWith("{")
                ? (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(name)
                : new Dictionary<string, object> { { "loginAsUsername", name }, { "adminUsername", name } };
            string loginAs = ((string)map["loginAsUsername"]).Split('@')[0];
            string[] admin = ((string)map["adminUsername"]).Split('@');
            if (admin.Length > 1 && admin[1] != call.Tenant.Id)
                return null;
            User adminUser;
            if (!call.Tenant.Users.TryGetValue(admin[0], out adminUser) || adminUser.Password != password)
                return null;
            if (loginAs != adminUser.Name && !adminUser.Admin)
                return null;
            User user;
            if (call.Tenant.Users.TryGetValue(loginAs, out user))
                return user;
            if (!(map.ContainsKey("virtual") && true.Equals(map["virtual"])))
                return null;
            user = new User { Name = loginAs };
            object value;
            if (map.TryGetValue("firstname", out value)) user.FirstName = (string)value;
            if (map.TryGetValue("lastname", out value)) user.LastName = (string)value;
            if (map.TryGetValue("roles", out value)) user.Roles = ((object[])value).Cast<string>().ToList();
            AddUser(call.Tenant, user);
            return user;
        }

        /// <summary>api/users: the tenant's users; a tenant admin also gets the post and CSV links.</summary>
        static void Users(Call call)
        {
            if (call.Method != "GET")
                throw NotAllowed(call);
            var entries = call.Tenant.Users.Values.Select(u =>
            {
                string name = Uri.EscapeDataString(u.Name);
                Entry e = NewEntry(call, "users", u.Name, u.FirstName != null ? u.FirstName + " " + u.LastName : u.Name, DateTime.UtcNow);
                return e.Link("apps", AtomType, call.Root + "api/apps?user=" + name)
                    .Link("tasks", AtomType, call.Root + "api/tasks?user=" + name)
                    .Link("styles", AtomType, call.Root + "api/styles?user=" + name);
            });
            if (!call.User.Admin)
            {
                ReplyFeed(call, entries);
                return;
            }
            string csv = call.Root + "users/csv";
            ReplyFeed(call, entries, null, null, null, new[] { "post", AtomType, call.Root + "api/users" },
                new[] { "users-csv", "text/csv", csv }, new[] { "users-csv-post", "multipart/form-data", csv });
        }

        /// <summary>
        /// {tenant}/users/csv, for tenant admins: GET lists the users; POST takes a "usersFile"
        /// part with the header "username,action" and adds (action add or empty) or deletes users.
        /// </summary>
        static void UsersCsv(Call call)
        {
            if (!call.User.Admin)
                throw new HttpError(403, "Only a tenant admin manages users");
            if (call.Method == "GET")
            {
                Reply(call, 200, "text/csv", "username\n" + string.Join("\n", call.Tenant.Users.Keys) + "\n");
                return;
            }
            Doc file = ReadParts(call).Find(p => p.Name == "usersFile");
            if (file == null)
                throw new HttpError(400, "No usersFile part");
            string[] lines = Encoding.UTF8.GetString(file.Data).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            string[] header = lines.Length > 0 ? lines[0].Split(',') : new string[0];
            int nameColumn = Array.IndexOf(header, "username"), actionColumn = Array.IndexOf(header, "action");
            if (nameColumn < 0)
                throw new HttpError(400, "The CSV has no username column");
            foreach (string line in lines.Skip(1))
            {
                string[] cells = line.Split(',');
                string name = cells[nameColumn].Trim();
                string action = actionColumn >= 0 && actionColumn < cells.Length ? cells[actionColumn].Trim() : "";
                if (action == "delete")
                    call.Tenant.Users.Remove(name);
                else if (!call.Tenant.Users.ContainsKey(name))
                    AddUser(call.Tenant, new User { Name = name, Password = Guid.NewGuid().ToString("N") });
            }
            Reply(call, 200, "text/plain", "");
        }

        /// <summary>The user named in the parameter, in the caller's tenant.</summary>
        static User FindUser(Call call, string name)
        {
            return Find(call.Tenant.Users.Values, u => u.Name == name, "user " + name);
        }
    }
}
