/*
 * Builds the query string for submission feeds by adding an optional sort column and any number of
 * filters to the path produced by BaseQuery. Callers set OrderBy and Filters. CalculateQuery then
 * appends them after whatever the base class wrote, and Reset clears both along with the base
 * state.
 */
using System;
using System.Collections.Generic;

namespace Zaltatra.Forms.Client
{
    public abstract class BaseSubmissionQuery : BaseQuery
    {
        // orderby
        private string mOrderBy;

        // filters
        private readonly List<string> mFilters = new List<string>();

        static public string FILTER_CMD_STRING = "filter";
        static public string ORDERBY_CMD_STRING = "order-by";

        public BaseSubmissionQuery()
        {
        }
        public BaseSubmissionQuery(string baseUri, string feedPath)
            : base(baseUri, feedPath)
        {
        }

        /// <summary>
        /// Gets or sets the list of filter.  A filter is in the form of '&lt;column&gt;,&lt;operator&gt;,&lt;value&gt;'
        /// </summary>
        public List<string> Filters
        {
            get { return mFilters; }
            // The setter copies the items into the single list the field holds, so a list obtained
            // earlier from the getter stays current.
            set { mFilters.Clear(); mFilters.AddRange(value); }
        }

        /// <summary>
        /// Gets or sets the name of the column to sort the data
        /// </summary>
        public string OrderBy
        {
            get { return mOrderBy; }
            set { mOrderBy = value; }
        }

        protected override void Reset()
        {
            base.Reset();
            mFilters.Clear();
            mOrderBy = null;
        }

        protected override string CalculateQuery(string basePath)
        {
            string newPath = base.CalculateQuery(basePath);

            string instanceQuery = null;

            // The sort comes first, then each filter is joined with '&': OrderBy "name" with
            // filters "a,eq,1" and "b,gt,2" gives order-by=name&filter=a,eq,1&filter=b,gt,2.
            if (mOrderBy != null)
            {
                instanceQuery = ORDERBY_CMD_STRING + "=" + mOrderBy;
            }

            foreach (string filter in this.Filters)
            {
                if (instanceQuery != null)
                    instanceQuery += "&";

                instanceQuery += FILTER_CMD_STRING + "=" + filter;
            }

            // With no sort and no filters, the base path is returned unchanged.
            if (instanceQuery == null)
                return newPath;

            // '?' starts the query string unless the base path already has one, in which case the
            // new pairs follow an '&'.
            if (!newPath.Contains("?")) newPath += "?";
            else newPath += "&";

            return newPath + instanceQuery;
        }
    }
}
