using System;

namespace Devart.AppCore.Contracts
{
  /// <summary>
  /// Specifies the behavior of an entity that provides information about a product.
  /// </summary>
  public interface IProductInfo
  {
    /// <summary>
    /// Gets the product owner.
    /// </summary>
    string GetCompany();


    /// <summary>
    /// Gets the product name.
    /// </summary>
    /// <remarks>
    /// Usually, it is an executable file name without path and extension.
    /// </remarks>
    string GetName();


    /// <summary>
    /// Gets the product title.
    /// </summary>
    string GetTitle();


    /// <summary>
    /// Gets the product version.
    /// </summary>
    Version GetVersion();


    /// <summary>
    /// Gets the product level.
    /// </summary>
    ProductLevel GetLevel();


    /// <summary>
    /// Gets the copyright string.
    /// </summary>
    string GetCopyright();


    /// <summary>
    /// Gets the URL of the update info.
    /// </summary>
    string GetUpdateInfoURL();


    /// <summary>
    /// Gets the URL news feed.
    /// </summary>
    string GetNewsFeedURL();
  }


  /// <summary>
  /// Specifies software product level values.
  /// </summary>
  public enum ProductLevel
  {
    /// <summary>
    /// Alpha.
    /// </summary>
    Alpha = 0,


    /// <summary>
    /// CTP.
    /// </summary>
    CTP = 1,


    /// <summary>
    /// Beta.
    /// </summary>
    Beta = 2,


    /// <summary>
    /// RC.
    /// </summary>
    RC = 3,


    /// <summary>
    /// RTM.
    /// </summary>
    RTM = 4,


    /// <summary>
    /// SP1.
    /// </summary>
    SP1 = 5,


    /// <summary>
    /// SP2.
    /// </summary>
    SP2 = 6,


    /// <summary>
    /// SP3.
    /// </summary>
    SP3 = 7,

    /// <summary>
    /// Standard Express.
    /// </summary>
    StandardExpress = 8,
  }
}
