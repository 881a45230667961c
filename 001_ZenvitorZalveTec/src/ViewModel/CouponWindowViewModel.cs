/*
 * Holds the coupon window's background image and its result. A caller-supplied bitmap is used as
 * is; otherwise a region-specific PNG is loaded. The two commands only write WindowResult: true
 * for using a coupon code, false for closing.
 */
using System.Windows.Media.Imaging;
using System.Windows.Media;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace Zenvitor.ZalveTec.ViewModel
{
    class CouponWindowViewModel : ObservableObject
    {

        #region New

        private bool? windowResult;
        public bool? WindowResult
        {
            get { return windowResult; }
            set { Set(ref windowResult, value); }
        }

        private ImageSource backImage;

        public ImageSource BackImage
        {
            get { return backImage; }
            set { Set(ref backImage, value); }
        }

        public RelayCommand CloseCommand { get; set; }             // 关闭按键的命令
        public RelayCommand UseCouponCodeCommand { get; set; }      // 使用优惠码按键的命令

        #endregion

        public CouponWindowViewModel(BitmapImage bitmap = null)
        {
            // The false argument is MvvmLight's keepTargetAlive, so each command holds its handler
            // weakly and keeps working only while this view model is referenced elsewhere.
            CloseCommand = new RelayCommand(CloseCommandImp, false);
            UseCouponCodeCommand = new RelayCommand(UseCouponCodeCommandImp, false);
            BackImage = (bitmap != null) ? bitmap : GetBitmapImage();
        }

        /// <summary>
        /// Builds the resource name from a short language code, which is forced to "zh" in the
        /// Chinese region; if Urls.GetShort returned "en" elsewhere, this loads "couponCode-en".
        /// </summary>
        private BitmapImage GetBitmapImage()
        {
            string lan = "zh";
            lan = Urls.GetShort();

            if (Account.IsChineseRegion)
            {
                lan = "zh";
            }

            return ImageResFileHelper.GetPngImage("couponCode-" + lan, true);
        }


        private void UseCouponCodeCommandImp()
        {
            WindowResult = true;
        }

        private void CloseCommandImp()
        {
            WindowResult = false;
        }
    }
}
