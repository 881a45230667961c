using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using log4net;

namespace Zenvitor.ZalveTec.Helper
{
    public static class ImageHelper
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ImageHelper));

        /// <summary>
        /// The picture at url (a web address or a file), e.g. the account's avatar; null when
        /// url is empty or not an address.
        /// </summary>
        public static ImageSource GetPictureSource(string url)
        {
            Uri uri;
            if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                return null;
            }
            try
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.UriSource = uri;
                image.EndInit();
                return image;
            }
            catch (Exception ex)
            {
                log.ErrorFormat("picture {0} not loaded: {1}", url, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// A thumbnail image file read at once, so the file is not kept open; null when it
        /// cannot be read.
        /// </summary>
        public static ImageSource GetThumbFromPath(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return null;
            }
            try
            {
                var image = new BitmapImage();
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    image.BeginInit();
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.StreamSource = stream;
                    image.EndInit();
                }
                image.Freeze();
                return image;
            }
            catch (Exception ex)
            {
                log.ErrorFormat("thumbnail {0} not loaded: {1}", path, ex.Message);
                return null;
            }
        }
    }
}
