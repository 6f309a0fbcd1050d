/*
 * Connects an AzureBackupProjDocument to the AzureBackupWizard view that the host shows for it.
 * The constructor checks both arguments and builds the wizard from the service provider. The
 * document and the wizard are exposed through public members, and the explicit IDocumentEditor
 * members forward to them. Disposing clears the wizard's command bindings and drops every
 * reference.
 */
using System;
using Devart.AppCore.Contracts;
using Devart.AppCore.Wpf;
namespace Devart.SqlAzureBackup.Document.Editor
{
	public sealed class AzureBackupProjEditor : IDocumentEditor, IDisposable
	{
        IServiceProvider site;
        AzureBackupProjDocument document;
        AzureBackupWizard visualContent;

        /// <summary>
        /// Both arguments must be non-null. The wizard is created here, once per editor, from the
        /// same site the editor keeps.
        /// </summary>
        internal AzureBackupProjEditor(AzureBackupProjDocument document, IServiceProvider site)
        {
            if (site == null) throw new ArgumentNullException("site");
            if (document == null) throw new ArgumentNullException("document");

            this.site = site;
            this.document = document;
            this.visualContent = new AzureBackupWizard(site);
        }

        /// <summary>
        /// An empty string is returned as the editor identifier. The explicit interface member
        /// below returns the same value.
        /// </summary>
        public string EditorID
        {
            get { return string.Empty; }
        }

        string IDocumentEditor.EditorID
        {
            get { return this.EditorID; }
        }

        public IDocument Document
        {
            get { return this.document; }
        }

        IDocument IDocumentEditor.Document
        {
            get { return this.Document; }
        }

        public object VisualContent
        {
            get { return this.visualContent; }
        }

        object IDocumentEditor.VisualContent
        {
            get { return this.VisualContent; }
        }

        /// <summary>
        /// The wizard checks its own pages, so the editor has nothing more to validate.
        /// </summary>
        public bool Validate()
        {
            return true;
        }

        /// <summary>
        /// Always true, so the host may dock this editor's window.
        /// </summary>
        public bool IsDockableWindow
        {
            get { return true; }
        }


        /// <summary>
        /// The wizard's command bindings are cleared before its reference is dropped. After this
        /// call, Document and VisualContent return null.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (document != null)
                document = null;
            if (visualContent != null)
            {
                visualContent.CommandBindings.Clear();
                visualContent = null;
            }
            site = null;
        }

	}
}
