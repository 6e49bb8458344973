// The stand-in Zaltatra Forms server: what it holds in memory (see Server.cs).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace ZaltatraServer
{
    class Tenant
    {
        public string Id;
        public readonly Dictionary<string, User> Users = new Dictionary<string, User>();
        public readonly List<App> Apps = new List<App>();
        public readonly List<Style> Styles = new List<Style>();
        public readonly List<Instance> Instances = new List<Instance>();
        public readonly List<Submission> Submissions = new List<Submission>();
        public readonly List<TaskItem> Tasks = new List<TaskItem>();

        public IEnumerable<FormType> FormTypes
        {
            get
            {
                foreach (App app in Apps)
                    foreach (FormType type in app.FormTypes)
                        yield return type;
            }
        }

        public IEnumerable<Schema> Schemas
        {
            get
            {
                foreach (App app in Apps)
                    foreach (Schema schema in app.Schemas)
                        yield return schema;
            }
        }
    }

    class User
    {
        public string Name, Password, FirstName, LastName, ApiKey;
        public bool Admin;
        public List<string> Roles = new List<string>();
    }

    class Session
    {
        public string Id, Csrf;
        public User User;
        public Tenant Tenant;
    }

    class App
    {
        public string Id, Title, Package, Script;
        public User Owner;
        public byte[] Content;
        public DateTime Updated = DateTime.UtcNow;
        public readonly List<FormType> FormTypes = new List<FormType>();
        public readonly List<Schema> Schemas = new List<Schema>();
    }

    class FormType
    {
        public string Id, Title, Summary, Kind = "FORM", Visibility = "private", DeployState = "development";
        public string ReadOnly = "false", ExtId = "form", Style = "Inherit", Package;
        public App App;
        public byte[] Content;
        public DateTime Updated = DateTime.UtcNow;
        public List<ControlDef> Controls = new List<ControlDef>();
        public List<DocType> DocTypes = new List<DocType>();
        public List<Activity> Activities = new List<Activity>();
        /// <summary>Control types added through the feed rather than by the package.</summary>
        public List<ControlDef> AddedTypes = new List<ControlDef>();
    }

    class ControlDef
    {
        public string Id, Name, Type = "text", Key, Section;
        public bool Required, ReadOnly;
        public Dictionary<string, object> State = new Dictionary<string, object> { { "hidelabel", "false" } };
    }

    class Activity
    {
        public string Name, User;
    }

    class DocType
    {
        public string Id, Title, Name, Uri;
        public bool BuiltIn;
    }

    class Schema
    {
        public string Id, Title, ContentType;
        public App App;
        public byte[] Content;
        public DateTime Updated = DateTime.UtcNow;
        public List<DocType> DocTypes = new List<DocType>();
    }

    class Style
    {
        public string Id, Title, OwnerId;
        public byte[] Content;
        public DateTime Updated = DateTime.UtcNow;
    }

    class Doc
    {
        public string Name, FileName, ContentType;
        public byte[] Data;
    }

    class Instance
    {
        public string Id;
        public FormType Type;
        public User User;
        public bool Edit, Dirty;
        public List<ControlState> Controls = new List<ControlState>();
        public List<Doc> Posted = new List<Doc>();
        /// <summary>The creation parameters that stay on the instance's address.</summary>
        public NameValueCollection Settings = new NameValueCollection();
        public DateTime Updated = DateTime.UtcNow;

        public string FormId
        {
            get { return Id + "!" + Type.App.Id + "!" + User.Name; }
        }
    }

    class ControlState
    {
        public ControlDef Def;
        public List<string> Values = new List<string>();
        public Dictionary<string, object> State;
    }

    class Submission
    {
        public string Id, ErrorDescription;
        public FormType Type;
        public User Author;
        public bool Error;
        public DateTime Updated = DateTime.UtcNow;
        public List<ControlState> Values;
        public List<Doc> Documents = new List<Doc>();
    }

    class TaskItem
    {
        public string Id, State;
        public User User;
        public Instance Instance;
        public DateTime Updated = DateTime.UtcNow;
    }
}
