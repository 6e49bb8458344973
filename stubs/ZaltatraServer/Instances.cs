// The stand-in Zaltatra Forms server: form and flow instances and their controls, save, submit,
// cancel, edit and print, and the submissions and tasks they leave.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.Script.Serialization;
using System.Xml;

namespace ZaltatraServer
{
    static partial class Server
    {
        const string StateScheme = NSFData + "#submissionstate";

        /// <summary>{tenant}/app/{app}/u/{user}/form|flow/{id}: the address ExtractFormId reads.</summary>
        static string InstancePath(Call call, Instance instance)
        {
            return call.Root + "app/" + Uri.EscapeDataString(instance.Type.App.Id) + "/u/" + Uri.EscapeDataString(instance.User.Name)
                + (instance.Type.Kind == "FLOW" ? "/flow/" : "/form/") + Uri.EscapeDataString(instance.Id);
        }

        static string InstanceUrl(Call call, Instance instance)
        {
            StringBuilder url = new StringBuilder(InstancePath(call, instance)).Append(instance.Edit ? "?mode=edit" : "?mode=use");
            foreach (string key in instance.Settings.AllKeys)
                url.Append('&').Append(key).Append('=').Append(Uri.EscapeDataString(instance.Settings[key]));
            return url.ToString();
        }

        /// <summary>
        /// An instance's address: GET is its page, /state or /current/state its state; POST /save
        /// saves it, /control/{name} updates a control; POST on the instance itself prints
        /// (print=true), ends an edit (actionType), submits or cancels (formAction) or saves a flow
        /// (nextActivityTypeId=save).
        /// </summary>
        static void InstancePage(Call call, string[] rest)
        {
            Instance instance = call.Tenant.Instances.Find(i => i.Id == rest[5]);
            string[] sub = rest.Skip(6).ToArray();
            if (instance == null && call.Param("formAction") == "Cancel")
            {
                // A submitted instance is already over, so cancelling it has nothing left to do.
                Reply(call, 200, "text/plain", "");
                return;
            }
            if (instance == null)
                throw new HttpError(404, "No form instance " + rest[5]);
            string path = string.Join("/", sub);
            if (call.Method == "GET" && path == "")
                Reply(call, 200, "text/html", "<html><head><title>" + System.Web.HttpUtility.HtmlEncode(instance.Type.Title) + "</title></head><body></body></html>");
            else if (call.Method == "GET" && (path == "state" || path == "current/state"))
                Reply(call, 200, "application/json", new JavaScriptSerializer().Serialize(new Dictionary<string, object>
                {
                    { "dirty", instance.Dirty },
                    { "controls", instance.Controls.ToDictionary(c => c.Def.Name, c => (object)c.Values) }
                }));
            else if (call.Method != "POST")
                throw NotAllowed(call);
            else if (path == "save" || path == "" && call.Param("nextActivityTypeId") == "save" && call.Param("formAction") == null)
                Save(call, instance);
            else if (sub.Length == 2 && sub[0] == "control")
                UpdateControl(call, instance, sub[1]);
            else if (path != "")
                throw new HttpError(404, "Not found: " + path);
            else if (call.Param("print") == "true")
                Reply(call, 200, "application/pdf", Pdf(instance.Type.Title, instance.Controls));
            else if (call.Param("actionType") != null)
                EndEdit(call, instance, call.Param("actionType"));
            else if (call.Param("formAction") == "Submit")
                Submit(call, instance, call.Param("nextActivityTypeId") ?? "finish");
            else if (call.Param("formAction") == "Cancel")
            {
                RemoveInstance(call.Tenant, instance);
                Reply(call, 200, "text/plain", "");
            }
            else
                throw new HttpError(400, "Nothing to do for this request");
        }

        static void RemoveInstance(Tenant tenant, Instance instance)
        {
            tenant.Instances.Remove(instance);
            tenant.Tasks.RemoveAll(t => t.Instance == instance);
        }

        /// <summary>Saving gives the caller a SAVED task for the instance, once.</summary>
        static void Save(Call call, Instance instance)
        {
            TaskItem task = call.Tenant.Tasks.Find(t => t.Instance == instance && t.User == call.User && t.State == "SAVED");
            if (task == null)
            {
                task = new TaskItem { Id = NextId("t"), User = call.User, Instance = instance, State = "SAVED" };
                call.Tenant.Tasks.Add(task);
            }
            task.Updated = DateTime.UtcNow;
            Reply(call, 200, "text/plain", "");
        }

        /// <summary>
        /// POST ?_method=put&amp;state={json}: with _valueUpdate=true the state's "value" list sets
        /// the control's values, otherwise its keys go into the control's state. Marks the instance dirty.
        /// </summary>
        static void UpdateControl(Call call, Instance instance, string name)
        {
            ControlState control = instance.Controls.Find(c => c.Def.Name == name);
            if (control == null)
                throw new HttpError(404, "No control " + name);
            if (call.Param("_method") != "put")
                throw NotAllowed(call);
            Dictionary<string, object> state;
            try
            {
                state = (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(Require(call, "state"));
            }
            catch (Exception e) when (e is ArgumentException || e is InvalidCastException)
            {
                throw new HttpError(400, "Cannot read the state: " + e.Message);
            }
            state.Remove("csrf_secret_key");
            if (call.Param("_valueUpdate") == "true")
            {
                object value;
                state.TryGetValue("value", out value);
                control.Values = value is object[] ? ((object[])value).Select(v => Convert.ToString(v)).ToList()
                    : value == null ? new List<string>() : new List<string> { Convert.ToString(value) };
            }
            else
                foreach (var pair in state)
                    control.State[pair.Key] = pair.Value;
            instance.Dirty = true;
            instance.Updated = DateTime.UtcNow;
            Reply(call, 200, "application/json", ControlJson(control));
        }

        static string ControlJson(ControlState control)
        {
            Dictionary<string, object> json = new Dictionary<string, object>(control.State);
            json["values"] = control.Values;
            return new JavaScriptSerializer().Serialize(json);
        }

        /// <summary>Commit Changes keeps the edited control states in the form type; both end the edit.</summary>
        static void EndEdit(Call call, Instance instance, string action)
        {
            if (!instance.Edit)
                throw new HttpError(400, "The instance is not being edited");
            if (action == "Commit Changes")
                foreach (ControlState control in instance.Controls)
                    control.Def.State = new Dictionary<string, object>(control.State);
            else if (action != "Cancel Changes")
                throw new HttpError(400, "No action " + action);
            RemoveInstance(call.Tenant, instance);
            Reply(call, 200, "text/plain", "");
        }

        /// <summary>
        /// Submitting a flow to one of its activities gives that activity's user a task; finishing
        /// a form or flow makes its submission and ends the instance. With _formActionDocs=true the
        /// answer is the submission's documents, one part each.
        /// </summary>
        static void Submit(Call call, Instance instance, string next)
        {
            FormType type = instance.Type;
            if (type.Kind == "FLOW" && next != "finish")
            {
                Activity activity = type.Activities.Find(a => a.Name == next);
                if (activity == null)
                    throw new HttpError(400, "The flow has no activity " + next);
                call.Tenant.Tasks.RemoveAll(t => t.Instance == instance);
                call.Tenant.Tasks.Add(new TaskItem { Id = NextId("t"), User = FindUser(call, activity.User), Instance = instance, State = "PENDING" });
                Reply(call, 200, "text/plain", "");
                return;
            }
            call.Tenant.Tasks.RemoveAll(t => t.Instance == instance);
            Submission submission = new Submission
            {
                Id = instance.Id,
                Type = type,
                Author = call.User,
                Values = instance.Controls.Select(c => new ControlState { Def = c.Def, Values = c.Values.ToList() }).ToList()
            };
            foreach (DocType doc in type.DocTypes)
            {
                submission.Documents.Add(new Doc
                {
                    Name = doc.Name,
                    FileName = doc.Name + ".xml",
                    ContentType = "text/xml",
                    Data = DocumentXml(doc.Name == "form" ? type.ExtId : doc.Name, submission.Values)
                });
                if (doc.Uri != null && !Uri.IsWellFormedUriString(doc.Uri, UriKind.Absolute))
                {
                    submission.Error = true;
                    submission.ErrorDescription = "The document " + doc.Name + " cannot be sent to " + doc.Uri;
                }
            }
            submission.Documents.AddRange(instance.Posted);
            call.Tenant.Submissions.RemoveAll(s => s.Id == submission.Id);
            call.Tenant.Submissions.Add(submission);
            RemoveInstance(call.Tenant, instance);
            if (instance.Settings["_formActionDocs"] == "true")
                ReplyParts(call, submission.Documents);
            else
                Reply(call, 200, "text/plain", "");
        }

        /// <summary>The root element holding one element per control value, in form order, sections nested.</summary>
        static byte[] DocumentXml(string root, List<ControlState> controls)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement top = (XmlElement)doc.AppendChild(doc.CreateElement(XmlConvert.EncodeLocalName(root)));
            foreach (ControlState control in controls)
            {
                XmlElement parent = top;
                if (control.Def.Section != null)
                {
                    string section = XmlConvert.EncodeLocalName(control.Def.Section);
                    parent = top[section] ?? (XmlElement)top.AppendChild(doc.CreateElement(section));
                }
                foreach (string value in control.Values.DefaultIfEmpty(""))
                    parent.AppendChild(doc.CreateElement(XmlConvert.EncodeLocalName(control.Def.Name))).InnerText = value;
            }
            return Encoding.UTF8.GetBytes(doc.OuterXml);
        }

        /// <summary>A one-page PDF listing the control values.</summary>
        static byte[] Pdf(string title, List<ControlState> controls)
        {
            StringBuilder text = new StringBuilder("BT /F1 12 Tf 72 720 Td 16 TL");
            foreach (string line in new[] { title }.Concat(controls.Select(c => c.Def.Name + ": " + string.Join(", ", c.Values))))
            {
                string safe = new string(line.Select(ch => ch < 32 || ch > 126 ? '?' : ch).ToArray());
                text.Append(" (").Append(safe.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") Tj T*");
            }
            text.Append(" ET");
            string[] objects =
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
                "<< /Length " + text.Length + " >>\nstream\n" + text + "\nendstream",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"
            };
            StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
            List<int> offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets)
                pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }

        static Entry FormEntry(Call call, Instance instance)
        {
            FormType type = instance.Type;
            Entry e = NewEntry(call, "forms", instance.FormId, type.Title, instance.Updated).Category(type.Kind, NSFData + "#kind")
                .Ext("dirty", "value", instance.Dirty ? "true" : "false").Ext("type", "id", type.Id).Ext("owner", "id", type.App.Id)
                .Link("formtype", AtomType, call.Root + "api/formtypes?id=" + Uri.EscapeDataString(type.Id))
                .Link(instance.Edit ? "edit" : "use", "text/html", InstanceUrl(call, instance));
            if (instance.Edit)
                e.Category("EDIT", NSFData + "#mode");
            if (type.Kind == "FORM")
                e.Link("controls", AtomType, call.Root + "api/controls?form=" + Uri.EscapeDataString(instance.FormId));
            return e;
        }

        /// <summary>api/forms: a form type's instances (formtype parameter, else the caller's), newest first; editing ones carry the EDIT category.</summary>
        static void Forms(Call call, List<string> categories)
        {
            FormType type = call.Param("formtype") != null ? FindFormType(call, call.Param("formtype")) : null;
            if (call.Method == "GET")
            {
                IEnumerable<Instance> instances = call.Param("id") != null ? call.Tenant.Instances
                    : type != null ? call.Tenant.Instances.Where(i => i.Type == type) : call.Tenant.Instances.Where(i => i.User == call.User);
                ReplyFeed(call, instances.Reverse().Select(i => FormEntry(call, i)).ToList(), categories, type == null ? null : type.Id);
            }
            else if (call.Method == "DELETE")
            {
                Instance instance = call.Tenant.Instances.Find(i => i.FormId == Require(call, "id"));
                if (instance == null)
                    throw new HttpError(404, "No form " + call.Param("id"));
                RemoveInstance(call.Tenant, instance);
                Reply(call, 200, "text/plain", "");
            }
            else
                throw NotAllowed(call);
        }

        static Entry ControlEntry(Call call, Instance instance, ControlState control)
        {
            Entry e = NewEntry(call, "controls", instance.Id + ":" + control.Def.Name, control.Def.Name, instance.Updated)
                .Category(control.Def.Type, NSFData + "#controltype")
                .Link(instance.Edit ? "edit" : "use", "text/html",
                    InstancePath(call, instance) + "/control/" + Uri.EscapeDataString(control.Def.Name) + (instance.Edit ? "?mode=edit" : "?mode=use"));
            e.Summary = control.Def.Name;
            e.ContentText = ControlJson(control);
            return e;
        }

        /// <summary>
        /// api/controls: a form's controls (form parameter). A control id names one control of a
        /// live instance, so one that is gone is Not Found; DELETE removes it from its instance.
        /// </summary>
        static void Controls(Call call)
        {
            if (call.Param("id") != null)
            {
                string[] id = call.Param("id").Split(new[] { ':' }, 2);
                Instance instance = call.Tenant.Instances.Find(i => i.Id == id[0]);
                ControlState control = instance == null || id.Length < 2 ? null : instance.Controls.Find(c => c.Def.Name == id[1]);
                if (control == null)
                    throw new HttpError(404, "No control " + call.Param("id"));
                if (call.Method == "DELETE")
                {
                    instance.Controls.Remove(control);
                    Reply(call, 200, "text/plain", "");
                }
                else if (call.Method == "GET")
                    ReplyFeed(call, new[] { ControlEntry(call, instance, control) }, null, instance.FormId);
                else
                    throw NotAllowed(call);
                return;
            }
            if (call.Method != "GET")
                throw NotAllowed(call);
            Instance form = call.Tenant.Instances.Find(i => i.FormId == Require(call, "form"));
            if (form == null)
                throw new HttpError(404, "No form " + call.Param("form"));
            ReplyFeed(call, form.Controls.Select(c => ControlEntry(call, form, c)).ToList(), null, form.FormId);
        }

        static Submission FindSubmission(Call call, string id)
        {
            return Find(call.Tenant.Submissions, s => s.Id == id, "submission " + id);
        }

        /// <summary>The key1..key5 elements: the values of the controls the package marks as keys.</summary>
        static void AddKeys(Entry e, List<ControlState> controls)
        {
            foreach (ControlState c in controls.Where(c => c.Def.Key != null))
                e.Keys.Add(new[] { "key" + c.Def.Key, c.Def.Name, string.Join(", ", c.Values) });
        }

        static Entry SubmissionEntry(Call call, Submission submission)
        {
            string page = Page(call, submission.Type), query = "?submission=" + Uri.EscapeDataString(submission.Id);
            Entry e = NewEntry(call, "submissions", submission.Id, submission.Type.Title, submission.Updated)
                .Category(submission.Type.Kind, NSFData + "#kind").Category("SUBMITTED", StateScheme)
                .Ext("error", "value", submission.Error ? "true" : "false")
                .Link("formtype", "text/html", page + query)
                .Link("formtype", "text/javascript", page + "/embed" + query)
                .Link("formtype-popup", "text/html", page + "/popupform" + query);
            if (submission.ErrorDescription != null)
                e.Ext("errorDescription", "value", submission.ErrorDescription);
            e.Author = submission.Author.Name;
            e.FormName = submission.Type.Title;
            AddKeys(e, submission.Values);
            for (int i = 0; i < submission.Documents.Count; i++)
                e.Link("document", submission.Documents[i].ContentType.Split(';')[0],
                    page + "/submission/" + Uri.EscapeDataString(submission.Id) + "/document/" + i);
            return e;
        }

        /// <summary>api/submissions: a form type's submissions (formtype parameter, else those the caller made or owns).</summary>
        static void Submissions(Call call, List<string> categories)
        {
            FormType type = call.Param("formtype") != null ? FindFormType(call, call.Param("formtype")) : null;
            if (call.Method == "GET")
            {
                IEnumerable<Submission> submissions = call.Param("id") != null ? call.Tenant.Submissions
                    : type != null ? call.Tenant.Submissions.Where(s => s.Type == type)
                    : call.Tenant.Submissions.Where(s => s.Author == call.User || s.Type.App.Owner == call.User);
                ReplyFeed(call, submissions.Select(s => SubmissionEntry(call, s)).ToList(), categories, type == null ? null : type.Id);
            }
            else if (call.Method == "DELETE")
            {
                call.Tenant.Submissions.Remove(FindSubmission(call, Require(call, "id")));
                Reply(call, 200, "text/plain", "");
            }
            else
                throw NotAllowed(call);
        }

        static TaskItem FindTask(Call call, string id)
        {
            return Find(call.Tenant.Tasks, t => t.Id == id, "task " + id);
        }

        static Entry TaskEntry(Call call, TaskItem task)
        {
            FormType type = task.Instance.Type;
            Entry e = NewEntry(call, "tasks", task.Id, type.Title, task.Updated)
                .Category(type.Kind, NSFData + "#kind").Category(task.State, StateScheme)
                .Link("formtype", "text/html", Page(call, type) + "?task=" + Uri.EscapeDataString(task.Id));
            e.Author = task.Instance.User.Name;
            e.FormName = type.Title;
            AddKeys(e, task.Instance.Controls);
            return e;
        }

        /// <summary>api/tasks: a user's tasks (user parameter, else the caller's).</summary>
        static void Tasks(Call call)
        {
            User user = call.Param("user") != null ? FindUser(call, call.Param("user")) : call.User;
            if (call.Method == "GET")
            {
                IEnumerable<TaskItem> tasks = call.Param("id") != null ? call.Tenant.Tasks : call.Tenant.Tasks.Where(t => t.User == user);
                ReplyFeed(call, tasks.Select(t => TaskEntry(call, t)).ToList(), null, null, null,
                    new[] { "task-list", "text/html", call.Root + "tasks" }, new[] { "task-list-embed", "text/html", call.Root + "tasks?embed=true" });
            }
            else if (call.Method == "DELETE")
            {
                call.Tenant.Tasks.Remove(FindTask(call, Require(call, "id")));
                Reply(call, 200, "text/plain", "");
            }
            else
                throw NotAllowed(call);
        }
    }
}
