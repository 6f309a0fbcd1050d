/*
 * Routes image requests through one shared instance to an image resource manager supplied by
 * Initialize. Until Initialize gets a manager, GetValue throws. Spacing and size queries ignore
 * the key and return zero and Size.Empty.
 */
namespace Devart.AppCore.Wpf
{
	using System;
	using System.Windows;
	using System.Windows.Media;
	using Devart.AppCore.Contracts;
	using Devart.Wpf.Controls;

	/// <summary>
	/// Представляет медиатор для предоставления изображений.
	/// </summary>
	public sealed class ImageProviderMediator : IScaleableImageProvider
	{
		private IImageResourceManager _imageSources;
		private static ImageProviderMediator _instance = new ImageProviderMediator();

		/// <summary>
		/// Открывает доступ к экземпляру класса.
		/// </summary>
		public static ImageProviderMediator Instance
		{
			get { return _instance; }
		}

		private ImageProviderMediator()
		{
			// пусто
		}

		#region Implementation of IScaleableImageProvider

		public double CustomSpacing(string key, double pairWidth)
		{
			return 0.0;
		}

		public Size GetSize(string key)
		{
			return Size.Empty;
		}

		public ImageSource GetValue(string key, ref double scaleFactor)
		{
			if (_imageSources == null)
				throw new InvalidOperationException("The image manager is not defined.");

			// The manager may change scaleFactor through the ref parameter, and the caller sees
			// the new value; a result that is not an ImageSource makes the cast throw
			// InvalidCastException.
			ImageSource source = (ImageSource)_imageSources.GetImage(key, ref scaleFactor);
			return source;
		}

		#endregion

		/// <summary>
		/// Passing null here puts the mediator back into the state where GetValue throws.
		/// </summary>
		internal void Initialize(IImageResourceManager imageSources)
		{
			_imageSources = imageSources;
		}
	}
}
