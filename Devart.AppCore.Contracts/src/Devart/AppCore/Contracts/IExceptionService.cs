using System;
using System.Collections.Generic;

namespace Devart.AppCore.Contracts
{
  /// <summary>
  /// Specifies the behavior of an entity that provides information about errors to an exception handler.
  /// </summary>
  public interface IExceptionService
  {
    /// <summary>
    /// Gets the list of currently connected error info providers.
    /// </summary>
    IList<IErrorInfoProvider> Providers { get; }


    /// <summary>
    /// Connects an error info provider.
    /// </summary>
    /// <param name="infoProvider">The error info provider to connect.</param>
    void AddInfoProvider(IErrorInfoProvider infoProvider);


    /// <summary>
    /// Disconnects an error info provider.
    /// </summary>
    /// <param name="infoProvider">The error info provider to disconnect.</param>
    /// <returns>
    /// <see langword="true"/> if error info provider is disconnected; otherwise, <see langword="false"/>.
    /// </returns>
    bool RemoveInfoProvider(IErrorInfoProvider infoProvider);


    /// <summary>
    /// Handles an exception; returns true when it was handled.
    /// </summary>
    bool HandleException(Exception exc, object sender);


    /// <summary>
    /// Logs an exception.
    /// </summary>
    /// <param name="context">The string that describes the operation in which an exception was caught.</param>
    /// <param name="exc">The exception to handle.</param>
    /// <param name="sender">The source of the exception.</param>
    void LogException(string context, Exception exc, object sender);


    /// <summary>
    /// Handles all exceptions that occur in the specified domain.
    /// </summary>
    /// <param name="domain">The application domain that handles all exceptions.</param>
    void AttachToDomain(AppDomain domain);
  }
}
