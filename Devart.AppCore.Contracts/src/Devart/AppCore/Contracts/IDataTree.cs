using System.IO;

namespace Devart.AppCore.Contracts
{
  /// <summary>
  /// Specifies the behavior of a data tree.
  /// </summary>
  public interface IDataTree : IDataNode
  {
    /// <summary>
    /// Loads all nodes and items from an XML file.
    /// </summary>
    /// <param name="fileName">The file name.</param>
    /// <exception cref="ArgumentNullException"><paramref name="fileName"/> is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentException"><paramref name="fileName"/> is an empty string ("") or contains invalid path characters.</exception>
    /// <exception cref="DirectoryNotFoundException">The specified path is invalid.</exception>
    /// <exception cref="PathTooLongException">The specified path, file name, or both exceed the system-defined maximum length.</exception>
    /// <exception cref="IOException">An I/O error occurred.</exception>
    /// <exception cref="FileNotFoundException">The file was not found.</exception>
    /// <exception cref="SecurityException">The caller does not have the required permission.</exception>
    /// <exception cref="UnauthorizedAccessException">The caller does not have the required permission.</exception>
    void Load(string fileName);


    /// <summary>
    /// Loads all nodes and items from a stream.
    /// </summary>
    /// <param name="stream">The input stream.</param>
    /// <exception cref="ArgumentNullException"><paramref name="stream"/> is <see langword="null"/>.</exception>
    /// <exception cref="IOException">An I/O error occurred.</exception>
    /// <exception cref="NotSupportedException">The stream does not support reading.</exception>
    void Load(Stream stream);


    /// <summary>
    /// Saves all nodes and items to an XML file.
    /// </summary>
    /// <param name="fileName">The file name.</param>
    /// <exception cref="ArgumentNullException"><paramref name="fileName"/> is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentException"><paramref name="fileName"/> is an empty string ("") or contains invalid path characters.</exception>
    /// <exception cref="DirectoryNotFoundException">The specified path is invalid.</exception>
    /// <exception cref="PathTooLongException">The specified path, file name, or both exceed the system-defined maximum length.</exception>
    /// <exception cref="IOException">An I/O error occurred.</exception>
    /// <exception cref="SecurityException">The caller does not have the required permission.</exception>
    /// <exception cref="UnauthorizedAccessException">The caller does not have the required permission.</exception>
    void Save(string fileName);


    /// <summary>
    /// Saves all nodes and items to a stream.
    /// </summary>
    /// <param name="stream">The output stream.</param>
    /// <exception cref="ArgumentNullException"><paramref name="stream"/> is <see langword="null"/>.</exception>
    /// <exception cref="IOException">An I/O error occurred.</exception>
    /// <exception cref="NotSupportedException">The stream does not support writing.</exception>
    void Save(Stream stream);


    /// <summary>
    /// Gets a subnode of the specified node.
    /// </summary>
    /// <param name="parent">The parent node.</param>
    /// <param name="name">The name of the subnode.</param>
    /// <returns>
    /// The subnode.
    /// </returns>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="parent"/> is <see langword="null"/>
    /// <para>-</para>
    /// <para>or</para>
    /// <para><paramref name="name"/> is <see langword="null"/>.</para>
    /// </exception>
    IDataNode GetNode(IDataNode parent, string name);


    /// <summary>
    /// Checks if the specified parent node has a subnode with a specified name.
    /// </summary>
    /// <param name="parent">The parent node.</param>
    /// <param name="name">The name of the subnode.</param>
    /// <param name="node">An output parameter that will contain the subnode, if this method returns <see langword="true"/>. The value of this parameter is undefined if the method returns <see langword="false"/>.</param>
    /// <returns>
    /// <see langword="true"/>, if a subnode is found; otherwise, <see langword="false"/>.
    /// </returns>
    bool TryGetNode(IDataNode parent, string name, out IDataNode node);
  }
}
