/*
 * Backs the About window: it fills app details and localized labels from App, Urls and LangEx, and
 * runs a manual update check. The check command hides the update image and the check area, shows
 * the progress ring, and calls Updater.CheckSilent. The constructor set GetUpdateCheck as
 * Updater.UpdateCheckCompleted, so the result comes back there. GetUpdateCheck restores the check
 * area, sets the status text, and sets ShowUpdateImage and CanClick to the result. InitText runs
 * at construction and again on each language change, so the text properties follow the current
 * language.
 */
using ZalveTec;
using Zenvitor.ZalveTec.Localization;
using Zenvitor.CommUtilities.Native;
using GalaSoft.MvvmLight.Command;
using System.Windows;

namespace Zenvitor.ZalveTec.ViewModel
{
    public class AboutUsViewModel : ViewModelBase
    {
        private string title;
        //标题
        public string Title
        {
            get { return title; }
            set { Set<string>(ref title, value, "Title"); }
        }

        private string appName;
        //app
        public string AppName
        {
            get { return appName; }
            set { Set<string>(ref appName, value, "AppName"); }
        }

        private string version;
        /// <summary>
        /// 版本号
        /// </summary>
        public string Version
        {
            get { return version; }
            set { Set<string>(ref version, value, "Version"); }
        }

        private string copyRight;
        /// <summary>
        /// 版权
        /// </summary>
        public string CopyRight
        {
            get { return copyRight; }
            set { Set<string>(ref copyRight, value, "CopyRight"); }
        }

        /// <summary>
        /// Holds the localized website label with ": " appended, built in InitText.
        /// </summary>
        private string websiteHeader;//格式：官网：
        public string WebsiteHeader
        {
            get { return websiteHeader; }
            set { Set<string>(ref websiteHeader, value, "WebsiteHeader"); }
        }

        private string webSite;
        ///   <summary>
        ///   网址
        ///   </summary>
        public string WebSite
        {
            get { return webSite; }
            set { Set<string>(ref webSite, value, "WebSite"); }
        }

        /// <summary>
        /// Comes from Urls.IsChineseRegion in InitText, so it depends on region rather than on the
        /// chosen language.
        /// </summary>
        private bool showSlogan;
        /// <summary>
        /// Slogan在中文环境下显示
        /// </summary>
        public bool ShowSlogan
        {
            get { return showSlogan; }
            set { Set<bool>(ref showSlogan, value, "ShowSlogan"); }
        }

        /// <summary>
        /// Is Visible only between CheckUpdatesCommandImp and GetUpdateCheck, so the ring shows
        /// while a check is running.
        /// </summary>
        private System.Windows.Visibility progressRingLoading;
        /// <summary>
        /// 请等待
        /// </summary>
        public System.Windows.Visibility ProgressRingLoading
        {
            get { return progressRingLoading; }
            set { Set<System.Windows.Visibility>(ref progressRingLoading, value, "ProgressRingLoading"); }
        }

        /// <summary>
        /// Is the inverse of ProgressRingLoading everywhere both are set here: Visible while idle
        /// and Collapsed during a check.
        /// </summary>
        private System.Windows.Visibility updatesLoading;
        /// <summary>
        /// 检查更新
        /// </summary>
        public System.Windows.Visibility UpdatesLoading
        {
            get { return updatesLoading; }
            set { Set<System.Windows.Visibility>(ref updatesLoading, value, "UpdatesLoading"); }
        }

        /// <summary>
        /// Starts true, is cleared when a check begins, and is then set to the check result.
        /// </summary>
        private bool showUpdateImage = true;
        /// <summary>
        /// 是否显示更新提醒图片
        /// </summary>
        public bool ShowUpdateImage
        {
            get { return showUpdateImage; }
            set { Set<bool>(ref showUpdateImage, value, "ShowUpdateImage"); }
        }

        private string updateCheckText;
        /// <summary>
        /// 获取更新状态
        /// </summary>
        public string UpdateCheckText
        {
            get { return updateCheckText; }
            set { Set<string>(ref updateCheckText, value, "UpdateCheckText"); }
        }

        private string buildTime;
        /// <summary>
        /// buildTime
        /// </summary>
        public string BuildTime
        {
            get { return buildTime; }
            set { Set<string>(ref buildTime, value, "BuildTime"); }
        }

        /// <summary>
        /// Starts true; after a check it equals the result, so it stays true only when the check
        /// reported an update.
        /// </summary>
        private bool canClick = true;
        /// <summary>
        /// 检查中状态是否可以点击
        /// </summary>
        public bool CanClick
        {
            get { return canClick; }
            set { Set<bool>(ref canClick, value, "CanClick"); }
        }

        public RelayCommand WebSiteHyperClick
        {
            get;
            set;
        }

        public RelayCommand CheckUpdatesCommand
        {
            get;
            set;
        }

        public RelayCommand PrivacyHyperClick
        {
            get;
            set;
        }

        public AboutUsViewModel()
        {
            InitText();
            WebSiteHyperClick = new RelayCommand(WebSiteHyperClickImp);
            CheckUpdatesCommand = new RelayCommand(CheckUpdatesCommandImp);
            PrivacyHyperClick = new RelayCommand(PrivacyHyperClickImp);
            // Assigned rather than added, so this instance replaces whatever callback Updater
            // held, and the result of CheckSilent reaches GetUpdateCheck.
            Updater.UpdateCheckCompleted = GetUpdateCheck;

            // Starts in the idle state, with the check area shown and the ring hidden.
            UpdatesLoading = Visibility.Visible;
            ProgressRingLoading = Visibility.Collapsed;
        }

        /// <summary>
        /// 更新检查完成
        /// </summary>
        /// <param name="update"></param>
        private void GetUpdateCheck(bool update)
        {
            UpdatesLoading = Visibility.Visible;
            ProgressRingLoading = Visibility.Collapsed;

            // true picks the new-version text and false picks the up-to-date text.
            UpdateCheckText = update ? LangEx.Get("UpgradeNewVersion") : LangEx.Get("IsNewVersion");

            //根据更新状态显示
            ShowUpdateImage = update;
            // After a check that found no update, CanClick becomes false.
            CanClick = update;
        }

        private void PrivacyHyperClickImp()
        {
            Urls.OpenPrivacy();
        }

        //检查更新
        private void CheckUpdatesCommandImp()
        {
            ShowUpdateImage = false;
            UpdatesLoading = Visibility.Collapsed;
            ProgressRingLoading = Visibility.Visible;

            // The result is not awaited here; it arrives later through GetUpdateCheck, which
            // brings back the idle visibility.
            Updater.CheckSilent();
        }

        protected override void ChangeLang()
        {
            base.ChangeLang();
            // Reruns InitText so the labels follow the new language; this also resets
            // UpdateCheckText to the new-version text, whatever the last check returned.
            InitText();
        }

        private void WebSiteHyperClickImp()
        {
            Urls.OpenHomePage();
        }

        /// <summary>
        /// Sets every text and flag shown in the window; it is called from the constructor and from
        /// ChangeLang.
        /// </summary>
        private void InitText()
        {
            Title = LangEx.Get("About");

            AppName = App.Name;
            Version = App.ShowVersion;
            BuildTime = App.BuildTime;
            CopyRight = App.Copyright;

            ShowSlogan = Urls.IsChineseRegion;
            WebsiteHeader = LangEx.Get("Website") + ": ";
            WebSite = Urls.HomePage;
            // Resets the status text to the new-version prompt on every call, language changes
            // included.
            UpdateCheckText = LangEx.Get("UpgradeNewVersion");
        }
    }
}
