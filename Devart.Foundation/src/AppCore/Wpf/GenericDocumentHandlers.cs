using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Devart.AppCore.Contracts;

namespace Devart.AppCore.Wpf
{
  /// <summary>
  /// Suggests one editor for one document type; registered for each editor declared in the
  /// "Editors" node.
  /// </summary>
  internal sealed class GenericDocumentEditorSelector : IDocumentEditorSelector
  {
    private readonly string documentType;
    private readonly string editorID;

    internal GenericDocumentEditorSelector(string documentType, string editorID)
    {
      if (string.IsNullOrEmpty(documentType))
        throw new ArgumentNullException("documentType");
      if (string.IsNullOrEmpty(editorID))
        throw new ArgumentNullException("editorID");
      this.documentType = documentType;
      this.editorID = editorID;
    }

    /// <summary>
    /// The moniker is not used: only the document type decides.
    /// </summary>
    public IList<EditorInfo> QueryEditors(string documentType, string documentMoniker)
    {
      if (!string.Equals(documentType, this.documentType, StringComparison.Ordinal))
        return null;
      return new EditorInfo[] { new EditorInfo(this.editorID, 0) };
    }
  }

  /// <summary>
  /// Detects one document type from monikers that match a regular expression (for example a file
  /// extension pattern).
  /// </summary>
  internal sealed class GenericDocumentTypeDetector : IDocumentTypeDetector
  {
    private readonly string documentType;
    private readonly Regex pattern;

    internal GenericDocumentTypeDetector(string documentType, string pattern, bool ignoreCase)
    {
      if (string.IsNullOrEmpty(documentType))
        throw new ArgumentNullException("documentType");
      if (string.IsNullOrEmpty(pattern))
        throw new ArgumentNullException("pattern");
      this.documentType = documentType;
      this.pattern = new Regex(pattern, ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None);
    }

    public IList<string> DetectDocumentTypes(string moniker)
    {
      if (string.IsNullOrEmpty(moniker) || !this.pattern.IsMatch(moniker))
        return null;
      return new string[] { this.documentType };
    }
  }
}
