/*
 * Shows a product-updates panel inside a host content control and starts update checks as async
 * tasks that use WpfSyncInvoke.Current as their synchronizing object. Init must run before
 * ShowOptions, because the panel is created there.
 */
using System;
using System.Windows.Controls;
using Devart.AppCore.Contracts;
using Devart.Parallel;

namespace Devart.AppCore.Wpf
{
  internal sealed class ProductUpdateService : IProductUpdateService
  {
    private ProductUpdatesPanel m_view;

    internal void Init(ContentControl panel)
    {
      m_view = new ProductUpdatesPanel();
      // The panel starts collapsed; it is placed in the host but stays hidden until Display shows
      // it.
      m_view.Visibility = System.Windows.Visibility.Collapsed;
      panel.Content = m_view;
    }

    public IAsyncTask CheckForUpdates(IProductInfo productInfo)
    {
      if (productInfo == null)
        throw new ArgumentNullException("productInfo");
      AsyncTask task = new AsyncTask(new Func<AsyncTask, object>(CheckForUpdates));
      task.SetSynchronizingObject(WpfSyncInvoke.Current);
      // The product info is stored in the task's item bag under the ri_ProductInfo key, where the
      // worker that receives the task can read it.
      task.Items[ri_ProductInfo] = productInfo;
      task.Start();
      return task;
    }

    public void ShowOptions(IAsyncTask task)
    {
      m_view.Display(task);
    }

    private static object CheckForUpdates(AsyncTask task)
    {
      return false;
    }
    
    #region Data registration constants
    private const string ri_ProductInfo = "product";
    #endregion
  }
}
