using System;
using System.Collections.Generic;
using Google.GData.Extensions;
using Google.GData.Client;
using System.IO;

namespace Zaltatra.Forms.Client
{
  /// <summary>
  /// Submissions are read-only: Update throws here and the submission feed refuses Insert.
  /// </summary>
  public abstract class BaseSubmissionEntry<E> : BaseEntry<E> where E : BaseSubmissionEntry<E>
  {
    /// <summary>An Atom category instance representing submission entries</summary>
    public static readonly AtomCategory SUBMISSION_CATEGORY = new AtomCategory("http://schemas.zaltatra.com/fdata/2008#submissions", new AtomUri("http://schemas.google.com/g/2005#kind"));
    /// <summary>An Atom category instance representing submission entries</summary>
    [Obsolete("This variable will be removed in a future release.  Use SUBMISSION_CATEGORY instead")]
    public static readonly AtomCategory Submission_CATEGORY = new AtomCategory("http://schemas.zaltatra.com/fdata/2008#submissions", new AtomUri("http://schemas.google.com/g/2005#kind"));

    public BaseSubmissionEntry()
      : base()
    {
      Categories.Add(SUBMISSION_CATEGORY);
      AddExtension(KeysExtension.FactoryInstance);
      ExtensionElements.Add(new KeysExtension());

    }

    /// <summary>
    /// Gets the kind of this submission.
    /// </summary>
    public string Kind
    {
      get
      {
        return GetTerm("http://schemas.zaltatra.com/fdata/2008#kind");
      }
    }

    /// <summary>
    /// Gets the state of this submission.
    /// </summary>
    public string State
    {
      get
      {
        return GetTerm("http://schemas.zaltatra.com/fdata/2008#submissionstate");
      }
    }

    /// <summary>
    /// Gets the key1 of this form.
    /// </summary>
    public string Key1
    {
      get
      {
        KeysExtension keys = FindExtension("keys", "http://schemas.zaltatra.com/fdata/2008") as KeysExtension;
        if (keys != null)
          return keys.Key1.Value;
        return null;
      }
    }

    /// <summary>
    /// Gets the key2 of this form.
    /// </summary>
    public string Key2
    {
      get
      {
        KeysExtension keys = FindExtension("keys", "http://schemas.zaltatra.com/fdata/2008") as KeysExtension;
        if (keys != null)
          return keys.Key2.Value;
        return null;
      }
    }

    /// <summary>
    /// Gets the key3 of this form.
    /// </summary>
    public string Key3
    {
      get
      {
        KeysExtension keys = FindExtension("keys", "http://schemas.zaltatra.com/fdata/2008") as KeysExtension;
        if (keys != null)
          return keys.Key3.Value;
        return null;
      }
    }

    /// <summary>
    /// Gets the key4 of this form.
    /// </summary>
    public string Key4
    {
      get
      {
        KeysExtension keys = FindExtension("keys", "http://schemas.zaltatra.com/fdata/2008") as KeysExtension;
        if (keys != null)
          return keys.Key4.Value;
        return null;
      }
    }

    /// <summary>
    /// Gets the key5 of this form.
    /// </summary>
    public string Key5
    {
      get
      {
        KeysExtension keys = FindExtension("keys", "http://schemas.zaltatra.com/fdata/2008") as KeysExtension;
        if (keys != null)
          return keys.Key5.Value;
        return null;
      }
    }

    /// <summary>
    /// Gets the form type link object created when this instance is posted to the server.
    /// </summary>
    public AtomLink FormTypeLink
    {
      get
      {
        return Links.FindService("formtype", "text/html");
      }
    }

    /// <summary>
    /// Gets the form type embed link object created when this instance is posted to the server.
    /// </summary>
    public AtomLink FormTypeEmbedLink
    {
      get
      {
        return Links.FindService("formtype", "text/javascript");
      }
    }

    /// <summary>
    /// Gets the form type popup link object created when this instance is posted to the server.
    /// </summary>
    public AtomLink FormTypePopupLink
    {
      get
      {
        return Links.FindService("formtype-popup", "text/html");
      }
    }

    /// <summary>
    /// Gets the document link objects.
    /// </summary>
    public IList<AtomLink> DocumentLinks
    {
      get
      {
        return Links.FindServiceList("document", "text/xml");
      }
    }

    public override AtomEntry Update()
    {
      throw new System.NotSupportedException(string.Format("{0} updates are not supported.", GetType().Name));
    }

    #region Public methods

    /// <summary>
    /// Parses an extension element, replacing known extensions; other elements are
    /// handled by the base implementation.
    /// </summary>
    public sealed override void Parse(ExtensionElementEventArgs e, AtomFeedParser parser)
    {
      if (e == null)
        throw new ArgumentNullException("e");

      if (!Util.ParseAndReplaceExtension(e, parser))
        base.Parse(e, parser);
    }

    /// <returns>the newly created form</returns>
    public FormEntry CreateFormEntry()
    {
      Uri formUri = CreateFormInstance();
      // The new form's id comes from the URI returned by the create step, and that form is then
      // fetched.
      string formId = Util.ExtractFormId(formUri);
        // return the actual, newly created form.
      return FormsService.GetForm(formId);
    }
    /// <summary>
    /// Creates a new form instance from the form type link of this submission.
    /// </summary>
    /// <returns>the location where the new form resides</returns> 
    public Uri CreateFormInstance()
    {
      // Every optional argument is left empty, so the instance comes only from the form type link.
      return Util.CreateFormInstance(this.FormsService, this.FormTypeLink, null, null, null, null, false, new MediaSource[] { });
    }

    /// <summary>
    /// Prints a new form instance of this submission to the referenced Stream object.
    /// </summary>
    /// <param name="outStream">is the Stream to which the form will be printed.</param>
    public void PrintFormInstance(Stream outStream)
    {
      string kind = GetTerm("http://schemas.zaltatra.com/fdata/2008#kind");

      // A FLOW kind is rejected before any form instance is created on the server.
      if (kind != null && "FLOW".Equals(kind))
      {
        throw new System.NotSupportedException("Printing Flows is not supported.");
      }

      AtomLink formTypeLink = FormTypeLink;

      // With no form type link, nothing is written to outStream and no error is raised.
      if (formTypeLink != null)
      {
        // create the form instance to be printed
        Uri createFormInstanceUri = CreateFormInstance();

        try
        {
          // print the form to the supplied stream
          Util.PrintFormInstance(this.FormsService, createFormInstanceUri, outStream);
        }
        finally
        {
          // cancel the form (the form is current being edited at this point, so we need
          // to cancel it, even when printing failed.
          Util.CancelFormInstance(this.FormsService, createFormInstanceUri);
        }
      }
    }

    public string GetXml(AtomLink docLink)
    {
      return this.FormsService.httpGet(docLink.HRef.ToString(), System.Text.Encoding.UTF8);
    }

    public override string ToString()
    {
      return base.ToString() + string.Format("[State={0}]", State);
    }
    #endregion
  }
}
