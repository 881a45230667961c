/*
 * Backs the first-run guide page. It picks a description based on whether the language setting is
 * a Chinese variant, fills the translated title and name texts, and loads the logo image. IsInSide
 * is set before ChangeLang runs because ChangeLang reads it to choose between two description
 * keys.
 */
using Zenvitor.ZalveTec.Localization;
using ZalveTec;

namespace Zenvitor.ZalveTec.ViewModel
{
    public class GuidePageViewModel : ViewModelBase
    {
        #region property content
        private string titleName;
        private string brandName;
        private string name;
        private string describe;
        private System.Windows.Media.ImageSource windowLogo;
        private bool isInSide;

        public string TitleName
        {
            get { return titleName; }
            set { Set(ref titleName, value); }
        }

        public string BrandName
        {
            get { return brandName; }
            set { Set(ref brandName, value); }
        }
        public string Name
        {
            get { return name; }
            set { Set(ref name, value); }
        }
        public string Describe
        {
            get { return describe; }
            set { Set(ref describe, value); }
        }

        public System.Windows.Media.ImageSource WindowLogo
        {
            get { return windowLogo; }
            set { Set(ref windowLogo, value); }
        }

        public bool IsInSide
        {
            get { return isInSide; }
            set { Set(ref isInSide, value); }
        }
        #endregion

        public GuidePageViewModel()
        {
            // Only these two exact setting values count. Any other language, including an empty
            // one, leaves IsInSide false and selects the slogan text.
            IsInSide = AppSettings.Language == "ChineseSimplified" || AppSettings.Language == "ChineseTraditional";
            ChangeLang();
            WindowLogo = ImageResFileHelper.GetMulianSvgImage("logo");

        }

        protected override void ChangeLang()
        {
            base.ChangeLang();
            TitleName = LangEx.Get("brandNew");
            Name = LangEx.Get("Brand");
            BrandName = "LetsView";
            Describe = (IsInSide) ? LangEx.Get("upgradeLetsview"): LangEx.Get("slogan");

        }
        /// <summary>
        /// Leaves the guide by hiding it on the main view model and clearing the first-launch
        /// setting. It then starts the main window tips, navigates to the PIN code page and shows a
        /// promotion.
        /// </summary>
        private void GetInMainPageImp()
        {
            var vml = ViewModelLocator.Instance;
            vml.Main.ShowGuidePage = false;
            AppSettings.IsFirstLanuch = false;
            MainWindow.Instance.StartTips();
            NavigationServiceHelper.NavigateToPage(FrameType.PinCode, false, 0);
            Account.ShowPromoteLocal(1);
        }
    }
}
