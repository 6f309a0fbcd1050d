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
    /// Shows a message about an exception.
    /// </summary>
    /// <param name="context">The message text.</param>
    /// <param name="exc">The exception to handle.</param>
    /// <param name="sender">The source of the exception.</param>
    void ShowMessage(string context, Exception exc, object sender);


    /// <summary>
    /// Reports an exception with the specified product information.
    /// </summary>
    /// <param name="context">The error report text.</param>
    /// <param name="exc">The exception to handle.</param>
    /// <param name="sender">The source of the exception.</param>
    /// <param name="licInfo">Product information.</param>
    /// <param name="infoProviders">Additional providers of error information.</param>
    void SendReport(string context, Exception exc, object sender, IProductInfo licInfo,
        IList<IErrorInfoProvider> infoProviders);
  }
}
