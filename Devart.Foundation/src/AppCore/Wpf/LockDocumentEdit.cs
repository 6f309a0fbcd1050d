/*
 * Wraps a document editor and the window that hosts it, and brings that window forward on request.
 * The editor is fixed at construction, while the window is assigned once afterwards by code in the
 * same assembly, and Activate needs both to be present. Unlock does nothing and CanUnlock always
 * reports true, so this lock never blocks anything. Dispose drops both references, after which
 * Activate throws.
 */
using System;
using Devart.AppCore.Contracts;
using Devart.Foundation;

namespace Devart.AppCore.Wpf
{
  sealed class LockDocumentEdit : ILockDocumentEdit, IDisposable
  {
    /// <summary>
    /// Never null from construction until Dispose clears it.
    /// </summary>
    private IDocumentEditor m_editor;
    private IWindow m_window;
    /// <summary>
    /// May be null, in which case no diagnostics are written.
    /// </summary>
    private ITracer m_fineTracer;

    public LockDocumentEdit(IDocumentEditor editor, ITracer fineTracer)
    {
      if (editor == null)
        throw new ArgumentNullException("editor");
      m_editor = editor;
      m_fineTracer = fineTracer;
    }

    public IDocumentEditor Editor
    {
      get { return m_editor; }
    }

    IDocumentEditor ILockDocumentEdit.Editor
    {
      get { return Editor; }
    }

    public IWindow Window
    {
      get { return m_window; }
      // The window can be set only once: a second assignment throws, so the window tied to this
      // editor cannot be replaced.
      internal set
      {
        if (value == null)
          throw new ArgumentNullException("value");
        if (m_window != null)
          throw new InvalidOperationException("The window is already defined.");
        m_window = value;
      }
    }

    IWindow ILockDocumentEdit.Window
    {
      get { return Window; }
    }

    public bool CanUnlock()
    {
      return true;
    }

    public void Unlock()
    {
    }

    public void Activate()
    {
      if (m_window == null)
        throw new InvalidOperationException("The window is not defined.");
      if (m_window.GetContent() == null)
        throw new InvalidOperationException("The window does not have a content.");

      // Content is checked in order: single-view content is simply shown, multi-view content first
      // gets this editor as its active view, and any other content is shown with only a verbose
      // trace.
      ISingleViewEditorContent singleView = m_window.GetContent() as ISingleViewEditorContent;
      if (singleView != null)
      {
        m_window.Show();
        return;
      }

      IMultiViewEditorContent multiView = m_window.GetContent() as IMultiViewEditorContent;
      if (multiView != null)
      {
        multiView.ActiveView = m_editor;
        m_window.Show();
        return;
      }

      // The level is checked first so the format arguments are not built when verbose tracing is
      // off.
      if (m_fineTracer != null && m_fineTracer.Level >= Devart.Foundation.TraceLevel.Verbose)
        m_fineTracer.LogVerboseFormat("The window content has unknown derivation. The window will be activated, but focusing on the editor is not guaranteed. (EditorType={0}; DocumentType={1}; ContentType={2})", m_editor.EditorID, m_editor.Document.Type, m_window.GetContent().GetType().FullName);
      m_window.Show();
    }

    public void Dispose()
    {
      m_editor = null;
      m_window = null;
    }
  }
}
