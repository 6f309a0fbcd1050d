using System;

namespace Devart.AppCore.Contracts
{
  /// <summary>
  /// Specifies the behavior of an entity that represents a window content.
  /// </summary>
  public interface IWindowContent
  {
    /// <summary>
    /// Gets the title of the window.
    /// </summary>
    string Title { get; }


    /// <summary>
    /// Gets the content of the window.
    /// </summary>
    object VisualContent { get; }


    /// <summary>
    /// Occurs when one or more properties of a window have been changed.
    /// </summary>
    event EventHandler StateChanged;
  }
}
