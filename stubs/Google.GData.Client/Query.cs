// Stand-in for the Google.GData.Client library (not served by any registry here): feed queries and
// media sources, written from what the Zaltatra Forms client calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace Google.GData.Client
{
    public enum QueryCategoryOperator { AND }

    public class QueryCategory
    {
        public QueryCategory(AtomCategory category)
        {
            Category = category;
        }

        public QueryCategory(string term, QueryCategoryOperator op) : this(new AtomCategory(term)) { }

        public AtomCategory Category { get; private set; }
    }

    public class FeedQuery
    {
        private readonly List<QueryCategory> categories = new List<QueryCategory>();

        public FeedQuery() { }

        public FeedQuery(string baseUri)
        {
            BaseAddress = baseUri;
        }

        /// <summary>The feed address; it may already carry a query string.</summary>
        public string BaseAddress { get; set; }

        /// <summary>Raw "k=v&amp;k2=v2" text appended to the query string.</summary>
        public string ExtraParameters { get; set; }

        public List<QueryCategory> Categories
        {
            get { return categories; }
        }

        public string Author { get; set; }
        public int NumberToRetrieve { get; set; }
        public int StartIndex { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }

        public Uri Uri
        {
            get { return new Uri(CalculateQuery(BaseAddress)); }
        }

        /// <summary>Clears the filters this query adds.</summary>
        protected virtual void Reset()
        {
            categories.Clear();
            Author = ExtraParameters = null;
            NumberToRetrieve = StartIndex = 0;
            StartDate = EndDate = DateTime.MinValue;
        }

        /// <summary>The base path with the categories as "/-/A/B" and the parameters in its query string.</summary>
        protected virtual string CalculateQuery(string basePath)
        {
            int q = basePath.IndexOf('?');
            StringBuilder path = new StringBuilder(q < 0 ? basePath : basePath.Substring(0, q));
            if (categories.Count > 0)
            {
                path.Append("/-");
                foreach (QueryCategory category in categories)
                    path.Append("/").Append(Uri.EscapeDataString(category.Category.Term));
            }
            List<string> parameters = new List<string>();
            if (q >= 0 && q < basePath.Length - 1)
                parameters.Add(basePath.Substring(q + 1));
            if (Author != null)
                parameters.Add("author=" + Uri.EscapeDataString(Author));
            if (NumberToRetrieve > 0)
                parameters.Add("max-results=" + NumberToRetrieve);
            if (StartIndex > 0)
                parameters.Add("start-index=" + StartIndex);
            if (StartDate != DateTime.MinValue)
                parameters.Add("updated-min=" + Uri.EscapeDataString(XmlConvert.ToString(StartDate, XmlDateTimeSerializationMode.Utc)));
            if (EndDate != DateTime.MinValue)
                parameters.Add("updated-max=" + Uri.EscapeDataString(XmlConvert.ToString(EndDate, XmlDateTimeSerializationMode.Utc)));
            if (!string.IsNullOrEmpty(ExtraParameters))
                parameters.Add(ExtraParameters);
            if (parameters.Count > 0)
                path.Append("?").Append(string.Join("&", parameters));
            return path.ToString();
        }
    }

    public abstract class MediaSource
    {
        private readonly Stream data;

        protected MediaSource(Stream data, string name, string contentType)
        {
            this.data = data;
            Name = name;
            ContentType = contentType;
        }

        public string Name { get; private set; }

        /// <summary>Sent as given, with its parameters (override, schemaName, rootXSDFile).</summary>
        public string ContentType { get; private set; }

        public virtual Stream Data
        {
            get { return data; }
        }
    }

    public class MediaFileSource : MediaSource
    {
        private readonly string fileName;

        // The file is opened only when its data is read for sending, so a source that is never
        // sent holds no open file.
        public MediaFileSource(string fileName, string contentType)
            : base(null, Path.GetFileName(fileName), contentType)
        {
            this.fileName = fileName;
        }

        public MediaFileSource(Stream data, string name, string contentType) : base(data, name, contentType) { }

        public override Stream Data
        {
            get { return fileName != null ? File.OpenRead(fileName) : base.Data; }
        }
    }
}
