/*
 * Backs the remote-cast plug-in intro page. ChangeLang looks up the module and plug-in records for
 * FrameType.RemoteCast, splits the localized name into a name and a subtitle, and picks the button
 * label from the install state. The start command hands the looked-up module record to
 * PlugInfoHelper.StartPlug. A DelegateHelper.UpdatePlugBtnName event switches the label to the
 * open text on the UI thread.
 */
using System;
using Zenvitor.ZalveTec.Localization;
using GalaSoft.MvvmLight.Command;
using System.Windows.Media;
using Zenvitor.ZalveTec.Utils;
using System.Linq;
using log4net;

namespace Zenvitor.ZalveTec.ViewModel
{
    public class RemoteCastPageViewModel : ViewModelBase
    {
        private ILog log = LogManager.GetLogger(typeof(DrawingPageViewModel));

        /// <summary>
        /// 插件的用于显示的名字
        /// </summary>
        private string plugName = null;

        public string PlugName
        {
            get { return this.plugName; }
            set { this.Set(ref this.plugName, value); }
        }

        /// <summary>
        /// 插件的副标题
        /// </summary>
        private string title = null;

        public string Title
        {
            get { return this.title; }
            set { this.Set(ref this.title, value); }
        }

        /// <summary>
        /// 插件描述
        /// </summary>
        private string describe = null;

        public string Describe
        {
            get { return this.describe; }
            set { this.Set(ref this.describe, value); }
        }

        /// <summary>
        /// 插件功能图片1
        /// </summary>
        private ImageSource funcImage1 = null;

        public ImageSource FuncImage1
        {
            get { return this.funcImage1; }
            set { this.Set(ref this.funcImage1, value); }
        }

        /// <summary>
        /// 按键文本
        /// </summary>
        private string buttonStr = null;

        public string ButtonStr
        {
            get { return this.buttonStr; }
            set { this.Set(ref this.buttonStr, value); }
        }

        public RelayCommand StartPlugCommand { get; set; }

        /// <summary>
        /// 插件项对应的对象
        /// </summary>
        private ModuleChooseInfo info = new ModuleChooseInfo();

        /// <summary>
        /// ChangeLang replaces info during construction, so StartPlugCommand never sees the initial
        /// empty instance, only the lookup result for FrameType.RemoteCast.
        /// </summary>
        public RemoteCastPageViewModel()
        {
            ChangeLang();
            //图片资源
            FuncImage1 = ImageResFileHelper.GetPngImage("remoteCastFunc", true);
            //绑定事件
            StartPlugCommand = new RelayCommand(StartPlugCommandImp);

            // Attached once per instance in the constructor. The handler uses Dispatcher.Invoke,
            // so the event may be raised from any thread.
            DelegateHelper.UpdatePlugBtnName += UpdatePlugButtonName;
        }

        private void UpdatePlugButtonName()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                ButtonStr = LangEx.Get("openForUse");
            });
        }

        private void StartPlugCommandImp()
        {
            PlugInfoHelper.StartPlug(info);
        }

        //语言切换
        protected override void ChangeLang()
        {
            base.ChangeLang();
            //插件信息对象
            info = PlugInfoHelper.GetModuleChooseInfoById(FrameType.RemoteCast);
            // The plug-in detail is attached only when the module lookup found a record; otherwise
            // info stays null.
            if (info != null)
            {
                info.PlugInfoDetail = PlugInfoHelper.GetPlugInfoById(PlugInfoHelper.GetFrameTypeId(FrameType.RemoteCast));
            }

            // '#' separates the name from the subtitle, and empty parts are dropped. 'Name#Sub'
            // gives PlugName 'Name' and Title 'Sub', while 'Name#' or 'Name' alone gives an empty
            // Title.
            string[] str = LangEx.Get("AirCast1").Split('#').Where(o => !string.IsNullOrEmpty(o)).ToArray();
            if (str.Length > 1)
            {
                PlugName = str[0];
                Title = str[1];
            }
            else
            {
                PlugName = str[0];
                Title = string.Empty;
            }
            Describe = LangEx.Get("AirCastDesc");

            //按键内容
            //显示按键文本
            try
            {
                // Download is shown only when the plug-in detail reports it is not installed. If
                // info or its PlugInfoDetail is null, the resulting exception is caught and the
                // open label is used instead.
                ButtonStr = info.PlugInfoDetail.Plug_Installed ? LangEx.Get("openForUse") : LangEx.Get("Download");
            }
            catch (Exception)
            {
                ButtonStr = LangEx.Get("openForUse");
            }
        }
    }
}
