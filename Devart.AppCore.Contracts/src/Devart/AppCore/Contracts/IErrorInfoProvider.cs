using System;

namespace Devart.AppCore.Contracts
{
  /// <summary>
  /// Specifies the behavior of an entity that provides information about errors.
  /// </summary>
  public interface IErrorInfoProvider
  {
    /// <summary>
    /// Returns how the error should be resolved.
    /// </summary>
    ErrorResolution GetErrorKind(Exception exc, object sender);


    /// <summary>
    /// Creates an exception message.
    /// </summary>
    /// <returns>
    /// A string that describes an exception.
    /// </returns>
    string GetInnerMessage(Exception exc, object sender);


    /// <summary>
    /// Returns information about the product.
    /// </summary>
    IProductInfo GetProductInfo(Exception exc, object sender);


    /// <summary>
    /// Creates one section of an error report.
    /// </summary>
    /// <returns>
    /// A string that contains an error report.
    /// </returns>
    string BuildReport(ErrorReportKind kind, Exception exc, object sender, IProductInfo licInfo);
  }
}


/// <summary>
/// Defines the severity of an error.
/// </summary>
public enum ErrorSeverity
{
  /// <summary>
  /// The values have gaps, so they order by severity but must not be combined.
  /// </summary>
  None = 0,
  Info = 1,
  Warning = 3,
  Error = 5,
  Fatal = 10,
}


/// <summary>
/// Defines how an error is resolved.
/// </summary>
public enum ErrorResolution
{
  /// <summary>
  /// Not flags. Log | Rethrow gives 5, which equals Terminate.
  /// </summary>
  Ignore = 0,
  Log = 1,
  Notify = 2,
  Rethrow = 4,
  Terminate = 5,
  CustomHandle = 6,
  DisplayMessage = 7,
  Cancel = 8,
  Unknown = 9,
}

/// <summary>
/// The sections of an error report, in the order they appear in it.
/// </summary>
public enum ErrorReportKind
{
  ProductInformation = 0,
  Description = 1,
  ExceptionDetails = 2,
  Environment = 3,
  OperationSystem = 4,
  Miscellaneous = 5,
}
