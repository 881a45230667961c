using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using log4net;

namespace Zenvitor.ZalveTec
{
    /// <summary>
    /// Loads the program's images by name from the assembly's resources
    /// (Resources/Images/{name}.png). The vector images are shipped as PNG as well.
    /// </summary>
    public static class ImageResFileHelper
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ImageResFileHelper));

        private static readonly Dictionary<string, BitmapImage> cache = new Dictionary<string, BitmapImage>();

        /// <summary>
        /// The image called name, or null when there is none. With shared set, one frozen image
        /// is kept and handed out again on later calls.
        /// </summary>
        public static BitmapImage GetPngImage(string name, bool shared = false)
        {
            BitmapImage image;
            if (shared && cache.TryGetValue(name, out image))
            {
                return image;
            }
            image = Load(name);
            if (shared && image != null)
            {
                cache[name] = image;
            }
            return image;
        }

        public static ImageSource GetSvgImage(string name)
        {
            return GetPngImage(name, true);
        }

        /// <summary>
        /// An image that is the same in every language.
        /// </summary>
        public static ImageSource GetMulianSvgImage(string name)
        {
            return GetPngImage(name, true);
        }

        private static BitmapImage Load(string name)
        {
            try
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.UriSource = new Uri("pack://application:,,,/ZalveTec;component/Resources/Images/" + name + ".png", UriKind.Absolute);
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.EndInit();
                image.Freeze();
                return image;
            }
            catch (Exception ex)
            {
                log.ErrorFormat("image {0} not loaded: {1}", name, ex.Message);
                return null;
            }
        }
    }
}
