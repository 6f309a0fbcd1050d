using System;

namespace Devart.AppCore.Contracts
{
  /// <summary>
  /// Specifies the behavior of a component that will provides custom functionality to the client.
  /// </summary>
  public interface IPlugin
  {
    /// <summary>
    /// Initializes the plugin.
    /// </summary>
    void Initialize(IServiceProvider serviceProvider);
  }
}
