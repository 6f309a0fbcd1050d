using System.Collections.Generic;

namespace Devart.AppCore.Contracts
{
  /// <summary>
  /// Specifies the behavior of an entity that represents a file document.
  /// </summary>
  public interface IFileDocument : IDocument
  {
    /// <summary>
    /// Gets the current file format.
    /// </summary>
    FileFormat CurrentFormat { get; }


    /// <summary>
    /// Gets the list of all document file formats.
    /// </summary>
    IList<FileFormat> SupportedFileFormats { get; }


    /// <summary>
    /// Loads the document from a file.
    /// </summary>
    /// <param name="filePath">The path to a file from which to load the document.</param>
    /// <param name="openFormatParams">Parameters that should be supplied to the format while opening a document.</param>
    void LoadFile(string filePath, Dictionary<string, object> openFormatParams);


    /// <summary>
    /// Saves the document to a file using the given file format.
    /// </summary>
    /// <param name="filePath">The path to a file to which to save the document.</param>
    /// <param name="fileFormatName">The name of a file format.</param>
    /// <param name="saveFormatParams">Parameters that should be supplied to the format while saving a document.</param>
    void SaveAs(string filePath, string fileFormatName, Dictionary<string, object> saveFormatParams);
  }
}
