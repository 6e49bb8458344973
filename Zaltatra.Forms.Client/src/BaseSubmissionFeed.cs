/*
 * A base for typed submission feeds that can be read and paged but not added to.
 */
using Google.GData.Client;

using System;

namespace Zaltatra.Forms.Client
{
  public abstract class BaseSubmissionFeed<F, E, Q> : BaseFeed<F, E, Q> where F : BaseSubmissionFeed<F, E, Q> where E : BaseSubmissionEntry<E>, new() where Q : BaseSubmissionQuery, new()
  {
    public BaseSubmissionFeed(Uri uriBase, FormsService service)
      : base(uriBase, service)
    {
    }

    /// <summary>
    /// Every insert throws, naming the concrete feed type.
    /// </summary>
    public override TEntry Insert<TEntry>(TEntry newEntry)
    {
      throw new System.NotSupportedException(string.Format("{0} inserts are not supported.", GetType().Name));
    }
  }
}
