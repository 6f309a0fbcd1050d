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
    object View { get; }


    /// <summary>
    /// Occurs when the title (or another part of the window header) has changed.
    /// </summary>
    event EventHandler TitleChanged;
  }
}
