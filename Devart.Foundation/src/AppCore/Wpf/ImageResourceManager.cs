/*
 * Serves WPF bitmap images from resource sets and picks scaled variants of an image. A composed
 * name is split into a set ID and a resource key. Plain lookups go straight to the base class. The
 * scale-aware GetImage asks GetImageScaleSet for the image's variants, which it builds once per
 * assembly from the sorted resource keys and caches in m_resourceNames. It then walks that
 * ascending list for the nearest variant that loads. LoadValue turns each resource stream into a
 * frozen BitmapImage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Windows.Media.Imaging;
using Devart.AppCore.Contracts;
using Devart.AppCore.Services;
using Devart.Foundation;

namespace Devart.AppCore.Wpf
{
    internal sealed class ImageResourceManager : ResourceManagerBase<BitmapImage>, IImageResourceManager
    {
        #region Nested Types

        /// <summary>
        /// One variant of an image: Scale is a percentage, 100 for the unsuffixed base key, and
        /// ResourceKey is the resource holding that variant.
        /// </summary>
        private struct ImageScaleInfo
        {
            public int Scale;
            public string ResourceKey;
        }

        #endregion Nested Types

        #region Fields

        /// <summary>
        /// Keyed by assembly or set ID, then by base resource key. Each list holds that image's
        /// variants sorted ascending by Scale. GetImageScaleSet fills each assembly's entry at most
        /// once.
        /// </summary>
        private Dictionary<string, Dictionary<string, List<ImageScaleInfo>>> m_resourceNames = new Dictionary<string, Dictionary<string, List<ImageScaleInfo>>>();

        #endregion Fields

        #region Constructors

        internal ImageResourceManager(ITracer tracer)
            : base(tracer, "WPF Image Resource Manager", "ImageSet", "/Resources/Images")
        {
        }

        #endregion Constructors

        #region Public Methods

        public object GetRawImage(string composedName, string culture)
        {
            string setID, name;
            // Differs from GetImage(string, string) only in the true flag passed to GetResource.
            // The culture argument is not used.
            return TrySplitKey(composedName, out setID, out name) ? GetResource(setID, name, true) : null;
        }

        object IImageResourceManager.GetRawImage(string composedName, string culture)
        {
            return GetRawImage(composedName, culture);
        }

        public object GetImage(string composedName, string culture)
        {
            string setID, name;
            return TrySplitKey(composedName, out setID, out name) ? GetResource(setID, name, false) : null;
        }

        public object GetImage(string composedName)
        {
            return GetByKey(composedName);
        }

        /// <summary>
        /// Returns the variant nearest the requested scale and writes the chosen scale back through
        /// the ref parameter. An exact 1.0 bypasses the variant table and leaves scale as it is.
        /// </summary>
        public object GetImage(string composedName, ref double scale)
        {
            if (scale == 1.0)
                return GetImage(composedName);

            string assembly;
            string resourceKey;
            if (!TrySplitKey(composedName, out assembly, out resourceKey))
                return null;

            List<ImageScaleInfo> imageScaleSet = GetImageScaleSet(assembly, resourceKey);
            if (imageScaleSet == null)
                return null;

            // Converts to a truncated percentage, for example 1.5 → 150 and 1.255 → 125.
            int requestedScale = (int)(scale * 100);
            // Finds the first variant at or above the request; if none qualifies, idx stays on the
            // last entry. With {100, 150, 200}, a request of 125 gives idx 1 and a request of 250
            // gives idx 2.
            int idx = 0;
            for (int i = 0; i < imageScaleSet.Count; i++)
            {
                idx = i;
                if (imageScaleSet[i].Scale >= requestedScale)
                    break;
            }

            // Tries larger-or-equal variants first, moving upward, and skips any variant whose
            // resource fails to load.
            for (int i = idx; i < imageScaleSet.Count; i++)
            {
                object img = GetResource(assembly, imageScaleSet[i].ResourceKey, false);
                if (img != null)
                {
                    scale = imageScaleSet[i].Scale * 0.01;
                    return img;
                }
            }
            // Falls back to smaller variants, nearest first. With {100, 150, 200}, a request of
            // 125, and 150 and 200 missing, this returns the 100 variant and sets scale to 1.0.
            for (int i = idx - 1; i >= 0; i--)
            {
                object img = GetResource(assembly, imageScaleSet[i].ResourceKey, false);
                if (img != null)
                {
                    scale = imageScaleSet[i].Scale * 0.01;
                    return img;
                }
            }

            // Nothing loaded, so scale keeps its incoming value.
            return null;
        }

        #endregion Public Methods

        #region Methods

        /// <summary>
        /// A missing stream yields null. Freezing makes the bitmap immutable, so WPF can share it
        /// across threads.
        /// </summary>
        protected override BitmapImage LoadValue(ResourceManager resManager, string resourceKey, CultureInfo culture)
        {
            Stream s = resManager.GetStream(resourceKey, culture);
            if (s == null)
                return null;

            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.StreamSource = s;
            bitmapImage.EndInit();

            if (bitmapImage.CanFreeze)
                bitmapImage.Freeze();
            return bitmapImage;
        }

        /// <summary>
        /// Once an assembly is cached, this only looks up the key and may return null. If the
        /// manager or resource set is missing, nothing is cached, so the next call tries again.
        /// </summary>
        private List<ImageScaleInfo> GetImageScaleSet(string assembly, string baseResourceKey)
        {
            Dictionary<string, List<ImageScaleInfo>> resourceDictionary;
            if (m_resourceNames.TryGetValue(assembly, out resourceDictionary))
            {
                List<ImageScaleInfo> imageScales;
                resourceDictionary.TryGetValue(baseResourceKey, out imageScales);
                return imageScales;
            }

            ResourceManager resManager = GetManager(assembly, false);
            if (resManager == null)
                return null;

            ResourceSet resSet = resManager.GetResourceSet(GetCulture(), true, true);
            if (resSet == null)
                return null;

            List<string> resourceKeys = new List<string>();
            IDictionaryEnumerator e = resSet.GetEnumerator();
            while (e.MoveNext())
                resourceKeys.Add((string)e.Key);

            // Sorting puts a base key before its numeric-suffixed variants, as in Save, Save150,
            // Save200. That order lets the loop group them in a single pass.
            resourceKeys.Sort();

            resourceDictionary = new Dictionary<string, List<ImageScaleInfo>>();
            m_resourceNames.Add(assembly, resourceDictionary);

            string currentBaseKey = null;
            List<ImageScaleInfo> scaleSet = null;
            for (int i = 0; i < resourceKeys.Count; i++)
            {
                string resourceKey = resourceKeys[i];

                // The first key, and every key not ending in a digit, starts a new group with
                // itself as the scale 100 entry.
                if (currentBaseKey == null || !Char.IsDigit(resourceKey, resourceKey.Length - 1))
                {
                    currentBaseKey = resourceKey;

                    scaleSet = new List<ImageScaleInfo>();
                    scaleSet.Add(new ImageScaleInfo() { Scale = 100, ResourceKey = resourceKey });
                    resourceDictionary.Add(currentBaseKey, scaleSet);

                    continue;
                }

                // A digit-ending key that does not extend the current base key is dropped.
                if (!resourceKey.StartsWith(currentBaseKey, StringComparison.Ordinal))
                    continue;

                string suffix = resourceKey.Substring(currentBaseKey.Length);
                int scale;
                // The suffix must parse as an integer. For Save150 under base Save, the suffix is
                // 150; non-numeric suffixes are skipped.
                if (!Int32.TryParse(suffix, out scale))
                    continue;
                scaleSet.Add(new ImageScaleInfo() { Scale = scale, ResourceKey = resourceKey });
            }

            // GetImage's search relies on each list being ascending by Scale.
            foreach (List<ImageScaleInfo> set in resourceDictionary.Values)
                set.Sort(delegate(ImageScaleInfo left, ImageScaleInfo right)
                {
                    return left.Scale.CompareTo(right.Scale);
                });

            resourceDictionary.TryGetValue(baseResourceKey, out scaleSet);
            return scaleSet;
        }

        #endregion Methods
    }
}
