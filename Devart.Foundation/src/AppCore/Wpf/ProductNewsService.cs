/*
 * Reads a product's news feed on a background task and hands the feed, if it has items, to a news
 * panel on that panel's UI thread. Initialize must run first: it creates the collapsed panel, puts
 * it in the supplied host and captures the panel's UpdateNews method. UpdateNews starts an
 * AsyncTask that runs GetNews. OnCheckForNewsComplete delivers the result and clears the task
 * field, so only one request can be in flight at a time.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Devart.AppCore.Contracts;
using System.Xml;
using System.ServiceModel.Syndication;
using Devart.Foundation;

namespace Devart.AppCore.Wpf
{
  sealed class ProductNewsService : IProductNewsService
  {
    /// <summary>
    /// Non-null while a read is running, and this is what rejects overlapping requests.
    /// </summary>
    private AsyncTask m_taskContext;
    private ProductNewsPanel m_productNewsPanel;
    private Action<SyndicationFeed> m_updateNewsPanelDelegate;

    internal void Initialize(ContentControl productNewsPanelPlaceholder)
    {
      m_productNewsPanel = new ProductNewsPanel();
      m_productNewsPanel.Visibility = System.Windows.Visibility.Collapsed;
      productNewsPanelPlaceholder.Content = m_productNewsPanel;
      m_updateNewsPanelDelegate = m_productNewsPanel.UpdateNews;
    }

    public void UpdateNews(IProductInfo productInfo)
    {
      if (m_taskContext != null)
        throw new InvalidOperationException("Reading of news simultaneously for several products isn't supported.");
      if (productInfo == null)
        throw new ArgumentNullException("productInfo");
      m_taskContext= new AsyncTask(GetNews);
      m_taskContext.SetSynchronizingObject(WpfSyncInvoke.Current);
      // The product is passed through the task's Items bag and read back by GetNews under the same
      // key.
      m_taskContext.Items["product"] = productInfo;
      m_taskContext.AddCompletedHandler(OnCheckForNewsComplete);
      m_taskContext.Start();
    }

    /// <summary>
    /// Runs off the UI thread; the feed is read from the product's news feed URL and returned as the task
    /// value.
    /// </summary>
    private object GetNews(AsyncTask context)
    {
      IProductInfo product = context.Items["product"] as IProductInfo;
      if (product == null)
        throw new InvalidOperationException("Invalid update task.");

      XmlTextReader reader = new XmlTextReader(product.GetNewsFeedURL());
      // DOCTYPE declarations in the feed are skipped rather than processed.
      reader.DtdProcessing = DtdProcessing.Ignore;
      return SyndicationFeed.Load(reader);
    }

    private void OnCheckForNewsComplete(object sender, EventArgs e)
    {
      // The handler is detached before the task reference is dropped, so the finished task keeps
      // no link back to this service.
      m_taskContext.RemoveCompletedHandler(OnCheckForNewsComplete);
      if (m_taskContext.Result != null)
      {
        SyndicationFeed syndication = (SyndicationFeed)m_taskContext.Result;
        SyndicationItem newstitle = syndication.Items.FirstOrDefault();
        // An empty feed leaves the panel hidden, because only a feed with at least one item is
        // delivered.
        if (newstitle != null)
        {
          // BeginInvoke queues the panel update on the panel's dispatcher and passes the feed as
          // the delegate's single argument.
          m_productNewsPanel.Dispatcher.BeginInvoke(m_updateNewsPanelDelegate, m_taskContext.Result);
        }
      }

      // Clearing the field lets the next UpdateNews call start a new read.
      m_taskContext = null;
    }
  }
}
