using System.Windows.Media;
using GalaSoft.MvvmLight;

namespace Zenvitor.ZalveTec.NewModels
{
    /// <summary>
    /// One entry of the toolbar's video quality list. The view model changes the badge and the
    /// description of existing entries when the activation state changes, so each property
    /// raises PropertyChanged.
    /// </summary>
    public class VideoQualityModel : ObservableObject
    {
        private ImageSource vipIcon;
        public ImageSource VipIcon
        {
            get { return vipIcon; }
            set { Set(ref vipIcon, value, nameof(VipIcon)); }
        }

        private string videoQuality;
        public string VideoQuality
        {
            get { return videoQuality; }
            set { Set(ref videoQuality, value, nameof(VideoQuality)); }
        }

        private string describe;
        public string Describe
        {
            get { return describe; }
            set { Set(ref describe, value, nameof(Describe)); }
        }
    }
}
