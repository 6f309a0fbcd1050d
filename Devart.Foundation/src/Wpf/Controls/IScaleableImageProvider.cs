using System.Windows;
using System.Windows.Media;

namespace Devart.Wpf.Controls
{
  public interface IScaleableImageProvider
  {
    /// <summary>
    /// The scale is passed by ref in GetValue, so the provider may change the caller's value.
    /// </summary>
    double CustomSpacing(string key, double pairWidth);
    Size GetSize(string key);
    ImageSource GetValue(string key, ref double scaleFactor);
  }
}
