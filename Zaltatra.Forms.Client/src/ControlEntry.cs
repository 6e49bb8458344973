/*
 * Wraps one control of a form as an Atom entry, exposing its name, type and display data and
 * reading its current state and values from JSON held in the entry content. The getters parse
 * Content.Content through Util.GetJsonDictionary on every call, so they reflect whatever content
 * the entry holds at that moment. The setters send changes through Util using either the 'use' or
 * the 'edit' link of type text/html. They then copy Self's content back into Content so that later
 * getter calls parse it. The link lookups are shared by these setters and by Click.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Google.GData.Client;
using Google.GData.Extensions;

namespace Zaltatra.Forms.Client
{
    public class ControlEntry : BaseEntry<ControlEntry>
    {
        /// <summary>
        /// Prefix for an entry address; GetEntryUri appends the id unescaped, so id 42 gives
        /// api/controls?id=42.
        /// </summary>
        public static readonly string ENTRY_PATH = "api/controls?id=";

        public ControlEntry()
        {
        }

        /// <summary>
        /// Returns the title of the control which is the name of the control.
        /// </summary>
        public string ControlName
        {
            get
            {
                return this.Title.Text;
            }
        }

        public string ControlType
        {
            get
            {
                return GetTerm("http://schemas.zaltatra.com/fdata/2008#controltype");
            }
        }

        public string DisplayName
        {
            get
            {
                return this.Summary.Text;
            }
        }

        public string DisplayType
        {
            get
            {
                return GetTerm("http://schemas.zaltatra.com/fdata/2008#displaytype");
            }
        }

        public Dictionary<String, Object> State
        {
            get
            {
                // Parsed from the entry content on every read; changes are sent by assigning
                // State.
                return Util.GetJsonDictionary(Content.Content);
            }
            set
            {
                // Goes through the edit link, unlike the Value and Values setters, which use the
                // use link; the content copy below keeps the getters in step with Self.
                Util.UpdateControlState(FormsService, this.GetControlEditLink(), value);
                this.Content.Content = this.Self.Content.Content;
            }
        }

        public string Value
        {
            get
            {
                // Builds on Values, so a missing 'values' key and an empty list both give null
                // rather than an empty string.
                List<String> values = this.Values;
                if (values == null || values.Count == 0)
                {
                    return null;
                }
                
                StringBuilder sb = new StringBuilder();
                values.ForEach(
                    delegate(string item)
                    {
                        sb.AppendFormat("{0}, ", item);
                    }
                );
                // Each item is followed by ', ', so the last two characters are dropped: values a
                // and b build 'a, b, ' and return 'a, b'.
                sb.Length = sb.Length - 2;

                return sb.ToString();
            }
            set
            {
                Util.UpdateControlValue(FormsService, this.GetControlUseLink(), value);
                this.Content.Content = this.Self.Content.Content;
            }
        }

        public List<String> Values
        {
            get
            {
                IDictionary<String, Object> dict = Util.GetJsonDictionary(Content.Content);
                if (dict != null && dict.ContainsKey("values"))
                {
                    Object raw = dict["values"];
                    // The string test must come before the IEnumerable test, since a string is
                    // itself enumerable and would otherwise be split into one entry per character.
                    if (raw is String)
                    {
                        return new List<string>() { raw as string };
                    }
                    else if(raw is IEnumerable)
                    {
                        IEnumerable ienum = raw as IEnumerable;
                        List<string> stringvalues = new List<string>();
                        foreach (Object obj in ienum)
                        {
                            // Every element is turned into text with ToString, so numeric or
                            // boolean elements come back as their string forms.
                            stringvalues.Add(obj.ToString());
                        }
                        return stringvalues;
                    }
                    else
                    {
                        // Types that are neither text nor enumerable end here with an exception
                        // naming the type.
                        throw new Exception(String.Format("Cannot process values object having type {0}", raw.GetType()));
                    }
                    
                }
                // Null when the content yields no dictionary or the dictionary has no 'values'
                // key.
                return null;
            }
            set
            {
                Util.UpdateControlValues(FormsService, this.GetControlUseLink(), value);
                this.Content.Content = this.Self.Content.Content;
            }
        }

        public static string GetEntryUri(string id)
        {
            return ENTRY_PATH + id;
        }

        public override string GetEntryUri()
        {
            // Passes the full string form of the Atom id as the id value.
            return GetEntryUri(this.Id.Uri.ToString());
        }

        /// <summary>
        /// Parse method that handles extension.
        /// </summary>
        /// <param name="e"></param>
        /// <param name="parser"></param>
        public override void Parse(ExtensionElementEventArgs e, AtomFeedParser parser)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            // Util gets first chance at each extension element; only elements it reports as
            // unhandled fall through to the base parser.
            if (!Util.ParseAndReplaceExtension(e, parser))
            {
                base.Parse(e, parser);
            }
        }

        /// <summary>
        /// Returns the link whose Rel string is 'use'.
        /// </summary>
        /// <returns></returns>
        public AtomLink GetControlUseLink()
        {
            return GetControlUseLink("text/html");
        }

        public AtomLink GetControlUseLink(String linkType)
        {
            // Only the two types are accepted; a null linkType also fails this test and throws, so
            // the null check below never sees null.
            if (linkType != "text/html" && linkType != "text/javascript")
            {
                throw new NotSupportedException("Specified link type must be text/html (or text/javascript if embedding)");
            }

            if (Links != null && null != linkType)
            {
                foreach (AtomLink link in Links)
                {
                    // Rel must match exactly while Type is compared case-insensitively; the first
                    // matching link wins, and null is returned when none matches.
                    if (link.Rel == "use" && link.Type != null && link.Type.ToLower() == linkType.ToLower())
                    {
                        return link;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Return the link whose Rel string is 'edit'.
        /// </summary>
        /// <returns></returns>
        public AtomLink GetControlEditLink()
        {
            return GetControlEditLink("text/html");
        }

        public AtomLink GetControlEditLink(String linkType)
        {
            // Same rules as GetControlUseLink, but looking for rel 'edit'.
            if (linkType != "text/html" && linkType != "text/javascript")
            {
                throw new NotSupportedException("Specified link type must be text/html (or text/javascript if embedding)");
            }

            if (Links != null && null != linkType)
            {
                foreach (AtomLink link in Links)
                {
                    if (link.Rel == "edit" && link.Type != null && link.Type.ToLower() == linkType.ToLower())
                    {
                        return link;
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// Convenience method that invokes click on the control.
        /// Equivalent to Util.ClickControl(FormsService, this.GetControlUseLink())
        /// </summary>
        public void Click()
        {
            AtomLink useLink = this.GetControlUseLink();
            if (useLink == null)
            {
                // Checked here so that a control without a use link fails with a clear message
                // before Util is called.
                throw new Exception("UseLink is null");
            }
            Util.ClickControl(FormsService, useLink);
        }

        public void SetValueInEditMode(string newValue)
        {
            if (this.GetControlEditLink() == null)
            {
                throw new Exception("ControlEditLink is null");
            }
            // Unlike the Value setter, which goes through the use link, this writes through the
            // edit link; the content is then refreshed from Self.
            Util.UpdateControlValue(FormsService, this.GetControlEditLink(), newValue);
            this.Content.Content = this.Self.Content.Content;
        }

        public void SetValuesInEditMode(List<String> newValues)
        {
            if (this.GetControlEditLink() == null)
            {
                throw new Exception("ControlEditLink is null");
            }
            // List variant of SetValueInEditMode, with the same link and refresh steps.
            Util.UpdateControlValues(FormsService, this.GetControlEditLink(), newValues);
            this.Content.Content = this.Self.Content.Content;
        }
    }
}
