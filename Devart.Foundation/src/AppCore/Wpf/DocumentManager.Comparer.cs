using System;
using Devart.AppCore.Contracts;
using System.IO;

namespace Devart.AppCore.Wpf {

	internal sealed class FilePathEqualityComparer : IMonikerEqualityComparer {

		public static readonly FilePathEqualityComparer Instance = new FilePathEqualityComparer();

		private FilePathEqualityComparer() {
		}

		/// <summary>
		/// A new document's moniker, and the moniker searched for it, are compared as they stand,
		/// not as full paths, because a new document's moniker may not be a real path.
		/// Path.GetFullPath throws on a malformed path.
		/// </summary>
		public bool AreEqual(IDocument document, string documentTitle, string documentMoniker, string moniker) {
			if(!document.IsNew) {
				documentMoniker = Path.GetFullPath(documentMoniker);
				moniker = Path.GetFullPath(moniker);
			}
			return String.Equals(documentMoniker, moniker, StringComparison.CurrentCultureIgnoreCase);
		}
	}
}
