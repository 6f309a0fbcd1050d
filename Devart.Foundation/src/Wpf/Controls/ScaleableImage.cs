/*
 * Keeps an Image's source in step with three properties: the image id, the provider and the
 * unscaled size. Any change to one of them asks the provider for a new source. The scale passed is
 * the explicit Width divided by the unscaled width, or 1 when either is unknown.
 */
using System.Windows;
using System.Windows.Controls;

namespace Devart.Wpf.Controls
{
  /// <summary>
  /// An image whose source the provider gives for the image id at the scale of the element's width
  /// to its unscaled width.
  /// </summary>
  public class ScaleableImage : Image
  {
    public static readonly DependencyProperty ImageIDProperty =
      DependencyProperty.Register("ImageID", typeof(string), typeof(ScaleableImage), new FrameworkPropertyMetadata(null, OnImageChanged));
    public static readonly DependencyProperty ProviderProperty =
      DependencyProperty.Register("Provider", typeof(IScaleableImageProvider), typeof(ScaleableImage), new FrameworkPropertyMetadata(null, OnImageChanged));
    public static readonly DependencyProperty UnscaledSizeProperty =
      DependencyProperty.Register("UnscaledSize", typeof(Size), typeof(ScaleableImage), new FrameworkPropertyMetadata(Size.Empty, OnImageChanged));

    public string ImageID
    {
      get { return (string)GetValue(ImageIDProperty); }
      set { SetValue(ImageIDProperty, value); }
    }

    public IScaleableImageProvider Provider
    {
      get { return (IScaleableImageProvider)GetValue(ProviderProperty); }
      set { SetValue(ProviderProperty, value); }
    }

    public Size UnscaledSize
    {
      get { return (Size)GetValue(UnscaledSizeProperty); }
      set { SetValue(UnscaledSizeProperty, value); }
    }

    private void UpdateSource()
    {
      if (this.Provider == null || string.IsNullOrEmpty(this.ImageID))
      {
        // Without a provider or an id, the image shows nothing.
        this.Source = null;
        return;
      }
      double scale = 1.0;
      // Example: Width 32 and UnscaledSize 16×16 give 2.0. An unset Width (NaN), an empty size or
      // a zero width gives 1.0. Width here is the explicitly set value, not the laid-out size.
      if (!this.UnscaledSize.IsEmpty && this.UnscaledSize.Width > 0 && !double.IsNaN(this.Width))
        scale = this.Width / this.UnscaledSize.Width;
      // The scale is passed by ref, so the provider may change it, but the value is not used again
      // here.
      this.Source = this.Provider.GetValue(this.ImageID, ref scale);
    }

    private static void OnImageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((ScaleableImage)d).UpdateSource();
    }
  }
}
