/*
 * Builds QR codes with QRCoder at error-correction level Q and 5 pixels per module. It returns
 * either a System.Drawing Bitmap for arbitrary text, or a frozen WPF ImageSource for one of the
 * two download links held in Urls.
 */
using System.Drawing;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using QRCoder;

namespace Zenvitor.ZalveTec
{
    /// <summary>
    /// QR codes (QRCoder): the mirror-code link and the app download links.
    /// </summary>
    public static class QRCodeHelper
    {
        public static Bitmap GenerateQRCodeImage(string text)
        {
            using (var generator = new QRCodeGenerator())
            using (var data = generator.CreateQrCode(text, QRCodeGenerator.ECCLevel.Q))
            using (var code = new QRCode(data))
            {
                // The returned Bitmap belongs to the caller to dispose; only the generator objects
                // are disposed here.
                return code.GetGraphic(5);
            }
        }

        public static ImageSource GetAndroidDownloadImage()
        {
            return GetImage(Urls.AndroidDownloadUrl);
        }

        public static ImageSource GetIOSDownloadImage()
        {
            return GetImage(Urls.IOSDownloadUrl);
        }

        private static ImageSource GetImage(string text)
        {
            using (var generator = new QRCodeGenerator())
            using (var data = generator.CreateQrCode(text, QRCodeGenerator.ECCLevel.Q))
            using (var code = new PngByteQRCode(data))
            using (var ms = new MemoryStream(code.GetGraphic(5)))
            {
                var image = new BitmapImage();
                image.BeginInit();
                // OnLoad decodes the PNG during EndInit, so the image stays valid after the using
                // block disposes the MemoryStream. Freeze then lets it be used from other threads.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = ms;
                image.EndInit();
                image.Freeze();
                return image;
            }
        }
    }
}
