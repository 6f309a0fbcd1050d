/*
 * Shows product news items from a syndication feed one at a time, with previous and next
 * navigation, a link that opens the item's page, and a close button. UpdateNews replaces the item
 * list, resets to the first item and makes the panel visible. Title and description reach the XAML
 * through dependency properties, because the control is its own DataContext. HTML is stripped from
 * the text before it is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Diagnostics;
using System.ServiceModel.Syndication;
using System.Web;
using System.Text.RegularExpressions;

namespace Devart.AppCore.Wpf
{
  /// <summary>
  /// Interaction logic for ProductNewsPanel.xaml
  /// </summary>
  public partial class ProductNewsPanel : UserControl
  {
    /// <summary>
    /// Registered as private but bound by name from the XAML through the DataContext.
    /// </summary>
    private static readonly DependencyProperty CurrentNewTitleProperty = DependencyProperty.Register("CurrentNewTitle", typeof(string), typeof(ProductNewsPanel));
    private static readonly DependencyProperty CurrentNewDescriptionProperty = DependencyProperty.Register("CurrentNewDescription", typeof(string), typeof(ProductNewsPanel));
    /// <summary>
    /// True only when the last feed held two or more items.
    /// </summary>
    private static readonly DependencyProperty HasMoreThanOneNewProperty = DependencyProperty.Register("HasMoreThanOneNew", typeof(bool), typeof(ProductNewsPanel));

    private List<SyndicationItem> m_news;
    /// <summary>
    /// Index into m_news of the shown item, and navigation wraps it around at both ends.
    /// </summary>
    private int m_currentIndex;

    public ProductNewsPanel()
    {
      InitializeComponent();
      m_news = new List<SyndicationItem>();
      DataContext = this;
    }

    internal void UpdateNews(SyndicationFeed syndication)
    {
      // The index is reset before the list is refilled so that UpdateCurrentNew shows the first
      // item of the new feed.
      m_currentIndex = 0;
      m_news.Clear();
      m_news.AddRange(syndication.Items);
      UpdateCurrentNew();
      SetValue(HasMoreThanOneNewProperty, m_news.Count > 1);
      ChangeVisibility(true);
    }

    private void ChangeVisibility(bool visible)
    {
      if (visible)
      {
        this.Visibility = Visibility.Visible;
      }
      else
      {
        this.Visibility = Visibility.Collapsed;
      }
    }

    /// <summary>
    /// Example: "&lt;p&gt;Big  &amp;amp;\n  news&lt;/p&gt;" decodes to "&lt;p&gt;Big  &amp;\n
    /// news&lt;/p&gt;", loses its tags and newline to become "Big  &amp;  news", and is then
    /// collapsed to "Big &amp; news".
    /// </summary>
    private string FixString(string text)
    {
      // Tags are stripped after entity decoding, so encoded markup such as &lt;b&gt; is removed
      // too; line breaks and tabs are deleted, not turned into spaces.
      string s = Regex.Replace(HttpUtility.HtmlDecode(text), @"<[^<]+?>|(\r|\n|\t)", string.Empty).Trim();
      // Repeated replacement collapses runs of any length: four spaces become two, then one.
      while (s.IndexOf("  ") >= 0)
        s = s.Replace("  ", " ");
      return s;
    }

    private void UpdateCurrentNew()
    {
      // An out-of-range index, as with an empty feed, blanks both texts instead of throwing.
      if (m_currentIndex >= 0 && m_currentIndex < m_news.Count)
      {
        SetValue(CurrentNewTitleProperty, FixString(m_news[m_currentIndex].Title.Text));
        TextSyndicationContent summary = m_news[m_currentIndex].Summary;
        // An item may have no summary, and it is then shown with an empty description.
        SetValue(CurrentNewDescriptionProperty, summary != null ? FixString(summary.Text) : string.Empty);
      }
      else
      {
        SetValue(CurrentNewTitleProperty, string.Empty);
        SetValue(CurrentNewDescriptionProperty, string.Empty);
      }
    }

    private void Hyperlink_Click(object sender, RoutedEventArgs e)
    {
      // The item's first link is resolved against a fixed base URI, so relative links also work,
      // and shell execution opens the result with the default handler.
      Process.Start(new ProcessStartInfo(new Uri(new Uri("http://devart.com"), m_news[m_currentIndex].Links[0].Uri).ToString()) { UseShellExecute = true });
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
      // Closing only collapses the panel and keeps the items, and the next UpdateNews makes it
      // visible again.
      ChangeVisibility(false);
    }

    private void PrevButton_Click(object sender, RoutedEventArgs e)
    {
      --m_currentIndex;
      // With three items at index 0, Prev gives -1, which wraps to 2.
      if (m_currentIndex < 0)
      {
        m_currentIndex = m_news.Count - 1;
      }
      UpdateCurrentNew();
    }

    private void NextButton_Click(object sender, RoutedEventArgs e)
    {
      ++m_currentIndex;
      // With three items at index 2, Next gives 3, which wraps to 0.
      if (m_currentIndex == m_news.Count)
      {
        m_currentIndex = 0;
      }
      UpdateCurrentNew();
    }
  }
}
