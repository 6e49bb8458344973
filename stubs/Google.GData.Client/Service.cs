// Stand-in for the Google.GData.Client library (not served by any registry here): the service,
// written from what the Zaltatra Forms client calls. Every Atom response is parsed through
// CreateAndParseFeed, so the client's typed feeds and link rewriting apply to all of them.
using System;
using System.IO;
using System.Text;

namespace Google.GData.Client
{
    public class Service
    {
        public Service(string serviceName, string applicationName)
        {
            RequestFactory = new GDataGAuthRequestFactory(serviceName, applicationName);
        }

        public GDataRequestFactory RequestFactory { get; set; }

        public virtual Uri BaseUri
        {
            get { return null; }
        }

        public void SetAuthenticationToken(string token)
        {
            ((GDataGAuthRequestFactory)RequestFactory).GAuthToken = token;
        }

        /// <summary>Sends a request and returns its whole response body.</summary>
        private MemoryStream Send(GDataRequestType type, Uri target, byte[] body = null, string contentType = null, string slug = null)
        {
            GDataGAuthRequest request = (GDataGAuthRequest)RequestFactory.CreateRequest(type, target);
            request.Body = body;
            request.ContentType = contentType;
            request.Slug = slug;
            request.Execute();
            return request.ReadResponse();
        }

        public AtomFeed Query(FeedQuery feedQuery)
        {
            Uri target = feedQuery.Uri;
            return CreateAndParseFeed(Send(GDataRequestType.Query, target), target);
        }

        public Stream Query(Uri queryUri)
        {
            return Send(GDataRequestType.Query, queryUri);
        }

        /// <summary>The entry at that address, or null when the server answers with none.</summary>
        public AtomEntry Get(string entryUri)
        {
            AtomFeed feed = Query(new FeedQuery(entryUri));
            return feed.Entries.Count > 0 ? feed.Entries[0] : null;
        }

        public AtomEntry Insert(AtomFeed feed, AtomEntry entry)
        {
            Uri target = new Uri(feed.PostUri);
            MemoryStream response;
            if (entry.MediaSource != null)
            {
                MemoryStream data = new MemoryStream();
                using (Stream s = entry.MediaSource.Data)
                    s.CopyTo(data);
                response = Send(GDataRequestType.Insert, target, data.ToArray(), entry.MediaSource.ContentType, entry.MediaSource.Name);
            }
            else
            {
                response = Send(GDataRequestType.Insert, target, Encoding.UTF8.GetBytes(entry.ToXmlString()), "application/atom+xml");
            }
            return FirstEntry(CreateAndParseFeed(response, target));
        }

        public TEntry Insert<TEntry>(AtomFeed feed, TEntry entry) where TEntry : AtomEntry
        {
            return Insert(feed, (AtomEntry)entry) as TEntry;
        }

        /// <summary>PUTs the entry to its Atom edit link and returns the server's entry.</summary>
        public AtomEntry Update(AtomEntry entry)
        {
            Uri target = new Uri(entry.EditUri);
            MemoryStream response = Send(GDataRequestType.Update, target, Encoding.UTF8.GetBytes(entry.ToXmlString()), "application/atom+xml");
            return FirstEntry(CreateAndParseFeed(response, target));
        }

        public virtual void Delete(Uri uriTarget)
        {
            Send(GDataRequestType.Delete, uriTarget);
        }

        /// <summary>
        /// The eTag is ignored in this stub, so the delete goes out with no If-Match header and is
        /// unconditional; the library sends the eTag as If-Match.
        /// </summary>
        public virtual void Delete(Uri uriTarget, string eTag)
        {
            Delete(uriTarget);
        }

        private static AtomEntry FirstEntry(AtomFeed feed)
        {
            return feed.Entries.Count > 0 ? feed.Entries[0] : null;
        }

        protected virtual AtomFeed CreateAndParseFeed(Stream inputStream, Uri uriToUse)
        {
            AtomFeed feed = CreateFeed(uriToUse);
            feed.Parse(inputStream, uriToUse);
            return feed;
        }

        protected virtual AtomFeed CreateFeed(Uri uriToUse)
        {
            return new AtomFeed(uriToUse, this);
        }
    }

    public class MediaService : Service
    {
        public MediaService(string serviceName, string applicationName) : base(serviceName, applicationName) { }
    }
}
