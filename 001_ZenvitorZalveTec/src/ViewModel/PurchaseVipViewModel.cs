/*
 * Backs a small VIP prompt dialog. ChangeLang fills the title and the localized texts, and the
 * constructor loads the logo and icon and fixes the image size and margin. Two commands report the
 * user's choice through WindowResult, which starts null and becomes true when benefits are
 * requested or false on cancel. Each assignment raises a property change for whatever binds to it.
 */
using GalaSoft.MvvmLight.Command;
using System.Windows;
using System.Windows.Media;

namespace Zenvitor.ZalveTec.ViewModel
{
    class PurchaseVipViewModel : ViewModelBase
    {
        private log4net.ILog log = log4net.LogManager.GetLogger(typeof(PlugDownloadViewModel));

        /// <summary>
        /// 窗口返回值
        /// </summary>
        private bool? windowResult = null;

        /// <summary>
        /// bool? gives three states: null until a button is used, then true for viewing benefits or
        /// false for cancel.
        /// </summary>
        public bool? WindowResult
        {
            get { return this.windowResult; }
            set { this.Set(ref this.windowResult, value); }
        }

        /// <summary>
        /// Logo
        /// </summary>
        private ImageSource windowLogo = null;

        public ImageSource WindowLogo
        {
            get { return this.windowLogo; }
            set { this.Set(ref this.windowLogo, value); }
        }

        /// <summary>
        /// 窗口Title
        /// </summary>
        private string windowTitle = null;

        public string WindowTitle
        {
            get { return this.windowTitle; }
            set { this.Set(ref this.windowTitle, value); }
        }

        /// <summary>
        /// 开始下载和下载过程的转换标记，true：下载；false：初始页面
        /// </summary>
        private bool isDownLoad = false;

        /// <summary>
        /// The constructor sets this to false explicitly, and nothing else in this class changes
        /// it.
        /// </summary>
        public bool IsDownLoad
        {
            get { return this.isDownLoad; }
            set { this.Set(ref this.isDownLoad, value); }
        }

        /// <summary>
        /// 描述图片
        /// </summary>
        private ImageSource describeImage = null;

        public ImageSource DescribeImage
        {
            get { return this.describeImage; }
            set { this.Set(ref this.describeImage, value); }
        }

        /// <summary>
        /// 描述Text
        /// </summary>
        private string describeStr = null;

        public string DescribeStr
        {
            get { return this.describeStr; }
            set { this.Set(ref this.describeStr, value); }
        }

        /// <summary>
        /// 描述补充Text
        /// </summary>
        private string describeAdditional = null;

        public string DescribeAdditional
        {
            get { return this.describeAdditional; }
            set { this.Set(ref this.describeAdditional, value); }
        }

        /// <summary>
        /// 下载进度Text
        /// </summary>
        private string downLoadProgress = null;

        public string DownLoadProgress
        {
            get { return this.downLoadProgress; }
            set { this.Set(ref this.downLoadProgress, value); }
        }

        /// <summary>
        /// 取消按钮
        /// </summary>
        private string refuseStr = null;

        public string RefuseStr
        {
            get { return this.refuseStr; }
            set { this.Set(ref this.refuseStr, value); }
        }

        /// <summary>
        /// 查看特权按钮
        /// </summary>
        private string accessStr = null;

        public string AccessStr
        {
            get { return this.accessStr; }
            set { this.Set(ref this.accessStr, value); }
        }

        /// <summary>
        /// 图片的宽度
        /// </summary>
        private double imageWidth = 0;

        public double ImageWidth
        {
            get { return this.imageWidth; }
            set { this.Set(ref this.imageWidth, value); }
        }

        /// <summary>
        /// 图片的高度
        /// </summary>
        private double imageHeight = 0;

        public double ImageHeight
        {
            get { return this.imageHeight; }
            set { this.Set(ref this.imageHeight, value); }
        }

        /// <summary>
        /// 图片的Margin属性
        /// </summary>
        private Thickness imageMargin;

        public Thickness ImageMargin
        {
            get { return this.imageMargin; }
            set { this.Set(ref this.imageMargin, value); }
        }

        /// <summary>
        /// 取消
        /// </summary>
        public RelayCommand RefusedCommand { get; private set; }

        /// <summary>
        /// 查看会员特权
        /// </summary>
        public RelayCommand AccessCommand { get; private set; }

        /// <summary>
        /// ChangeLang runs first, so the texts exist before the images and commands are set. The
        /// describe image is fixed at 60 by 50 with a zero margin.
        /// </summary>
        public PurchaseVipViewModel()
        {
            ChangeLang();
            //LOGO
            WindowLogo = ImageResFileHelper.GetMulianSvgImage("logo");
            //Describe Image
            DescribeImage = ImageResFileHelper.GetMulianSvgImage("vipIco");
            //初始化状态：开始下载；下载过程
            IsDownLoad = false;
            //图片间距
            ImageMargin = new Thickness(0, 0, 0, 0);
            //图片宽，高
            ImageWidth = 60;
            ImageHeight = 50;
            //取消
            RefusedCommand = new RelayCommand(this.RefusedCommandImp);
            //查看特权
            AccessCommand = new RelayCommand(this.AccessCommandImp);
        }

        protected override void ChangeLang()
        {
            base.ChangeLang();
            // global:: is needed because, inside Zenvitor.ZalveTec.ViewModel, a bare ZalveTec
            // would resolve to Zenvitor.ZalveTec rather than the top-level ZalveTec namespace that
            // holds App.
            WindowTitle = global::ZalveTec.App.Name;
            // Localization resolves to Zenvitor.ZalveTec.Localization through the enclosing
            // namespace, since this file has no using directive for it.
            DescribeStr = Localization.LangEx.Get("VipItemTips");
            RefuseStr = Localization.LangEx.Get("Cancel");
            AccessStr = Localization.LangEx.Get("ViewBenefits");
        }

        /// <summary>
        /// 查看特权
        /// </summary>
        private void AccessCommandImp()
        {
            // Dispatcher.Invoke runs the assignment on the UI thread and blocks the caller until
            // it has run.
            Application.Current.Dispatcher.Invoke(() =>
            {
                WindowResult = true;
            });
        }

        /// <summary>
        /// 取消按钮
        /// </summary>
        private void RefusedCommandImp()
        {
            // Assigned directly, without the dispatcher; bound button commands are invoked on the
            // UI thread.
            WindowResult = false;
        }
    }
}
