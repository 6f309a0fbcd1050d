using System.Windows;
using System.Windows.Media;

namespace Devart.Wpf.Controls
{
  public interface IScaleableImageProvider
  {
    /// <summary>
    /// Size is passed by ref in PathToImageSource, so the provider may change the caller's value.
    /// </summary>
    double Scale(string path, double size);
    Size PathToSize(string path);
    ImageSource PathToImageSource(string path, ref double size);
  }
}
