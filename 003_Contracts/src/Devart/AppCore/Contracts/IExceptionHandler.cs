using System;
using System.Collections.Generic;

namespace Devart.AppCore.Contracts
{
  /// <summary>
  /// Specifies the behavior of an entity that handles exceptions.
  /// </summary>
  public interface IExceptionHandler
  {
    /// <summary>
    /// Handles an exception.
    /// </summary>
    /// <param name="context">The string that describes the operation in which an exception was caught.</param>
    /// <param name="exc">The exception to handle.</param>
    /// <param name="sender">The source of the exception.</param>
    void HandleException(string context, Exception exc, object sender);


    /// <summary>
    /// Handles an exception with the specified product information.
    /// </summary>
    /// <param name="context">The string that describes the operation in which an exception was caught.</param>
    /// <param name="exc">The exception to handle.</param>
    /// <param name="sender">The source of the exception.</param>
    /// <param name="licInfo">Product information.</param>
    /// <param name="infoProviders">Additional providers of error information.</param>
    void HandleExceptionWithReport(string context, Exception exc, object sender, IProductInfo licInfo,
        IList<IErrorInfoProvider> infoProviders);
  }
}
