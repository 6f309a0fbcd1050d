using System;
using System.Collections.Generic;

namespace Devart.AppCore.Contracts
{
  /// <summary>
  /// Specifies the behavior of a data tree node.
  /// </summary>
  public interface IDataNode
  {
    /// <summary>
    /// Gets the node name.
    /// </summary>
    string Name { get; }


    /// <summary>
    /// Gets the full path to the node.
    /// </summary>
    /// <remarks>
    /// The full path to a node consists of node names of all of its parent nodes separated by forward slash characters. This property returns <see cref="IDataNode.Name">Name</see> if the node is a root node and does not have a parent node.
    /// </remarks>
    string Path { get; }


    /// <summary>
    /// Gets a parent node specified for a current node.
    /// </summary>
    IDataNode Parent { get; }


    /// <summary>
    /// Gets a list of subnodes specified for a current node.
    /// </summary>
    /// <exception cref="NotSupportedException">An attempt was made to modify a read-only collection.</exception>
    IList<IDataNode> Nodes { get; }


    /// <summary>
    /// Gets a list of items specified for a current node.
    /// </summary>
    /// <exception cref="NotSupportedException">An attempt was made to modify a read-only collection.</exception>
    IList<IDataItem> Items { get; }
  }
}
