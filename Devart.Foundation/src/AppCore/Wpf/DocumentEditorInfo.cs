/*
 * Holds the identity, icon and logical view of a document editor, exposing each value through
 * public properties and through explicit IDocumentEditorInfo members that forward to them. The
 * display names for the editor and its logical view are looked up by key in the optional string
 * resource manager the first time they are read.
 */
using System;
using Devart.AppCore.Contracts;

namespace Devart.AppCore.Wpf {

	public class DocumentEditorInfo : IDocumentEditorInfo {

		// Fields

		private string logicalView;
		private string editorID;
		private string factoryID;
		/// <summary>
		/// Not set by the constructor; Name fills it from nameKey on first read, and null means not
		/// yet resolved.
		/// </summary>
		private string name;
		private string nameKey;
		private string icon;
		private string logicalViewKey;
		private IStringResourceManager stringResourceManager;
		private string logicalViewName;

		// Constructors

		public DocumentEditorInfo(string editorID, string factoryID, string nameKey, string icon, string logicalView, string logicalViewKey, IStringResourceManager resourceManager) {
			// A null resourceManager is accepted, in which case both display names fall back to
			// their keys.
			this.stringResourceManager = resourceManager;
			this.editorID = editorID;
			this.factoryID = factoryID;
			this.nameKey = nameKey;
			this.icon = icon;
			this.logicalView = logicalView;
			this.logicalViewKey = logicalViewKey;
		}

		// Methods

		private string GetResourceString(string key) {
			string value = null;
			if(stringResourceManager != null)
				value = stringResourceManager.GetByKey(key);
			// Covers both a missing manager and an unknown key. For example, key "X" unresolved
			// yields "X", and a null key yields an empty string, so the result is never null.
			if(value == null)
				value = key ?? String.Empty;
			return value;
		}

		// Properties

		public string EditorID {
			get {
				return editorID;
			}
		}

		/// <summary>
		/// Each explicit interface member forwards to its public counterpart.
		/// </summary>
		string IDocumentEditorInfo.EditorID {
			get {
				return EditorID;
			}
		}

		public string FactoryID {
			get {
				return factoryID;
			}
		}

		string IDocumentEditorInfo.FactoryID {
			get {
				return FactoryID;
			}
		}

		/// <summary>
		/// Gets the document editor display name.
		/// </summary>
		public string Name {
			// Resolved once and cached. A later change of culture in the resource manager is not
			// reflected.
			get {
				if (name == null)
					name = GetResourceString(nameKey);
				return name;
			}
		}
        string IDocumentEditorInfo.Name
        {
            get {
					return Name;
				}
        }

		/// <summary>
		/// Gets the document editor display icon.
		/// </summary>
		public string Icon {
			get {
				return icon;
			}
		}

		string IDocumentEditorInfo.Icon {
			get {
				return Icon;
			}
		}

		public string LogicalView {
			get {
				return logicalView;
			}
		}

		string IDocumentEditorInfo.LogicalView {
			get {
				return LogicalView;
			}
		}

		public string LogicalViewName {
			get {
				// Cached on first read, like Name.
				if (logicalViewName == null)
					logicalViewName = GetResourceString(logicalViewKey);
				return logicalViewName;
			}
		}

		string IDocumentEditorInfo.LogicalViewName {
			get {
				return LogicalViewName;
			}
		}
	}
}
