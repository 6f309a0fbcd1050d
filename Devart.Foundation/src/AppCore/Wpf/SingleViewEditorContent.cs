using System;
using Devart.AppCore.Contracts;

namespace Devart.AppCore.Wpf
{
  /// <summary>
  /// Represents content for a docking panel.
  /// </summary>
  internal sealed class SingleViewEditorContent: ISingleViewEditorContent, IDisposable, IServiceProvider
  {
    private IDocumentEditor m_editor = null;
    private IDocumentEditorInfo m_editorInfo = null;
    private IDocument m_document = null;
    private ILockDocumentEdit m_lockHolder = null;
    private IDocumentManager m_documents = null;
    private IShell m_shell = null;
    private IServiceProvider m_serviceProvider = null;
    private SaveAction m_saveActionOnClose;
    
    public SingleViewEditorContent(ILockDocumentEdit lockHolder, IDocumentEditor editor,
      IDocumentEditorInfo editorInfo, IDocumentManager documents, IShell shell)
    {
      if (lockHolder == null)
        throw new ArgumentNullException("lockHolder");
      if (editor == null)
        throw new ArgumentNullException("editor");
      if (editorInfo == null)
        throw new ArgumentNullException("editorInfo");
      // This is checked before the other null checks finish because AttachDocument reads
      // editor.Document and would throw a less clear ArgumentNullException.
      if (editor.Document == null)
        throw new InvalidOperationException("The editor does not refer to a document.");
      if (documents == null)
        throw new ArgumentNullException("documents");
      if (shell == null)
        throw new ArgumentNullException("shell");
      // This may be null when the editor does not provide services; GetService then returns null.
      m_serviceProvider = editor as IServiceProvider;
      m_lockHolder = lockHolder;
      m_editor = editor;
      m_editorInfo = editorInfo;
      // New panels ask before closing. Callers can set Discard to skip the save step in
      // OnClosing.
      SaveActionOnClose = SaveAction.Prompt;
      m_documents = documents;
      m_shell = shell;
      // This must come last: AttachDocument throws if a document is already attached, and handlers
      // may fire as soon as they are subscribed.
      AttachDocument(editor.Document);
    }
    
    /// <summary>
    /// Releases resources allocated by the editor content.
    /// </summary>
    public void Dispose()
    {
      // Handlers are unsubscribed first so the document no longer holds this instance and raises
      // no TitleChanged while the editor is torn down.
      DetachDocument();
      DoDispose(m_editor);
      // The lock holder is released only once, because the field is nulled after release. A second
      // Dispose skips this step.
      if (m_lockHolder != null)
        m_documents.UnlockDocument(m_lockHolder);
      m_lockHolder = null;
      m_editor = null;
      m_editorInfo = null;
    }

    private void AttachDocument(IDocument document)
    {
      if (document == null)
        throw new ArgumentNullException("document");
      if (m_document != null)
        throw new InvalidOperationException("The document is already attached.");
      m_document = document;
      // Every document change below is turned into TitleChanged, because the panel header shows
      // the title, modified mark, icon and tooltip together.
      document.MonikerChanged += new DocumentMonikerChangedHandler(Document_MonikerChanged);
      document.ModifiedChanged += new DocumentDataChangedHandler(Document_DocumentModifiedChanged);
      document.NameChanged += new DocumentNameChangedHandler(Document_NameChanged);
      document.Reloaded += Document_Reloaded;
      document.Saved += new DocumentSavedHandler(Document_Saved);
    }
    
    private void DetachDocument()
    {
      if (m_document != null)
      {
        // Removing a new delegate works because delegate equality compares the target and the
        // method, so it matches the one added in AttachDocument.
        m_document.MonikerChanged -= new DocumentMonikerChangedHandler(Document_MonikerChanged);
        m_document.ModifiedChanged -= new DocumentDataChangedHandler(Document_DocumentModifiedChanged);
        m_document.NameChanged -= new DocumentNameChangedHandler(Document_NameChanged);
        m_document.Reloaded -= Document_Reloaded;
        m_document.Saved -= new DocumentSavedHandler(Document_Saved);
      }
      m_document = null;
    }
    
    private void FireTitleChanged()
    {
      if (TitleChanged != null)
        TitleChanged(this, EventArgs.Empty);
    }

    private void Document_Saved(IDocument document)
    {
      FireTitleChanged();
    }

    private void Document_Reloaded(IDocument document)
    {
      FireTitleChanged();
    }
    
    private void Document_NameChanged(IDocument document, string oldValue, string newValue)
    {
      FireTitleChanged();
    }
    
    private void Document_DocumentModifiedChanged(IDocument document, object data)
    {
      FireTitleChanged();
    }

    private void Document_MonikerChanged(IDocument document, string oldValue, string newValue)
    {
      FireTitleChanged();
    }
    
    private static void DoDispose(object value)
    {
      IDisposable disposable = value as IDisposable;
      if (disposable != null)
      {
        // Errors from the editor's Dispose are swallowed so the lock holder below is still
        // released.
        try
        {
          disposable.Dispose();
        }
        catch
        {
          /* just now we need to get rid of Editor */
        }
      }
    }

    public IDocumentEditor Editor
    {
      get { return m_editor; }
    }

    IDocumentEditor ISingleViewEditorContent.Editor
    {
      get { return Editor; }
    }

    /// <summary>
    /// Gets or sets the action to be taken when a user closes the docking panel.
    /// </summary>
    public SaveAction SaveActionOnClose
    {
      get { return m_saveActionOnClose; }
      set { m_saveActionOnClose = value; }
    }
    
    SaveAction ISingleViewEditorContent.SaveActionOnClose
    {
      get { return this.SaveActionOnClose; }
      set { this.SaveActionOnClose = value; }
    }

    /// <summary>
    /// Gets the icon displayed in the panel.
    /// </summary>
    public string Icon
    {
      get { return m_editorInfo.Icon; }
    }

    /// <summary>
    /// Gets a value that determines whether the contained document is modified.
    /// </summary>
    /// <returns><b>true</b> if the contained document is modified; otherwise, <b>false</b>.</returns>
    public bool IsModified
    {
      // After Dispose the editor is null, and this returns false instead of throwing.
      get { return ((m_editor != null) && m_editor.Document.IsModified); }
    }

    public bool IsReadOnly
    {
      get { return false; }
    }
    
    /// <summary>
    /// Gets the title for the contained document.
    /// </summary>
    /// <returns>The title for the contained document.</returns>
    public string Title
    {
      // This throws after Dispose, because DetachDocument nulls m_document.
      get { return m_document.Name; }
    }
    
    /// <summary>
    /// Gets the tool tip for the contained document.
    /// </summary>
    /// <returns>The tool tip for the contained document.</returns>
    public string ToolTip
    {
      get {return m_document.Moniker;}
    }

    /// <summary>
    /// Gets the view for the contained document.
    /// </summary>
    /// <returns>The view for the contained document.</returns>
    public object View
    {
      get { return m_editor.VisualContent; }
    }

    /// <summary>
    /// Invokes this to determine if the docking panel can be closed.
    /// </summary>
    /// <returns><b>true</b> to allow the panel to close; otherwise, <b>false</b>.</returns>
    public bool OnClosing()
    {
      // The editor first commits pending input; a refusal cancels the close before any save prompt
      // appears.
      if (!m_editor.Validate())
        return false;
      // Discard skips the save step entirely. A false result from Close, such as a cancelled
      // prompt, keeps the panel open.
      if (SaveActionOnClose != SaveAction.Discard && m_shell != null)
      {
        if (!m_shell.Close(m_lockHolder.Window, SaveActionOnClose))
          return false;
      }
      return true;
    }

    /// <summary>
    /// Occurs when the title of the contained document changes.
    /// </summary>
    public event EventHandler TitleChanged;
 
    public object GetService(Type serviceType)
    {
      if (m_serviceProvider != null)
        return m_serviceProvider.GetService(serviceType);
      return null;
    }
  }
}
