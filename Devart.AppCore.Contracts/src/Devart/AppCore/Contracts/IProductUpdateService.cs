using Devart.Parallel;

namespace Devart.AppCore.Contracts
{
  /// <summary>
  /// Checking is split into two steps. CheckForUpdates starts the task, and ProcessUpdateTask
  /// consumes that same task.
  /// </summary>
  [ContractIdAttribute("CheckUpdates")]
  public interface IProductUpdateService
  {
    /// <summary>
    /// Starts an asynchronous process of checking for product updates.
    /// </summary>
    /// <param name="productInfo">Information about the product.</param>
    IAsyncTask CheckForUpdates(IProductInfo productInfo);


    /// <summary>Processes the asynchronous check for product updates started by a previous call to the <see cref="CheckForUpdates">CheckForUpdates</see> method.</summary>
    void ShowOptions(IAsyncTask checkResult);
  }
}
