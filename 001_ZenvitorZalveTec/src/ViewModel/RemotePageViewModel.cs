/*
 * Fills the introduction page for the Remote plug-in. ChangeLang looks up the module and plug-in
 * records for FrameType.Remote, splits a localized '#'-separated string into name and title, and
 * picks the button caption from whether the plug-in is installed. The constructor runs ChangeLang
 * before wiring the start command, and subscribes to DelegateHelper.UpdatePlugBtnName so the
 * caption can switch to the open-for-use text later. Running the command hands the current info
 * record to PlugInfoHelper.StartPlug.
 */
using System;
using System.Linq;
using System.Windows.Media;
using System.Windows;
using GalaSoft.MvvmLight.Command;
using Zenvitor.ZalveTec.Utils;
using Zenvitor.ZalveTec.Localization;

namespace Zenvitor.ZalveTec.ViewModel
{
    /// <summary>
    /// 连接-引导连接界面的VM
    /// </summary>
    public class RemotePageViewModel : ViewModelBase
    {
        log4net.ILog log = log4net.LogManager.GetLogger(typeof(DrawingPageViewModel));

        #region 属性

        private string plugName;
        public string PlugName
        {
            get { return plugName; }
            set { Set(ref plugName, value); }
        }

        private string title;
        public string Title
        {
            get { return title; }
            set { Set(ref title, value); }
        }

        private string describe;
        public string Describe
        {
            get { return describe; }
            set { Set(ref describe, value); }
        }


        private ImageSource funcImage1;

        public ImageSource FuncImage1
        {
            get { return funcImage1; }
            set { Set(ref funcImage1, value); }
        }

        private ImageSource funcImage2;

        public ImageSource FuncImage2
        {
            get { return funcImage2; }
            set { Set(ref funcImage2, value); }
        }

        private ImageSource funcImage3;

        public ImageSource FuncImage3
        {
            get { return funcImage3; }
            set { Set(ref funcImage3, value); }
        }

        private string buttonStr;

        public string ButtonStr
        {
            get { return buttonStr; }
            set { Set(ref buttonStr, value); }
        }

        /// <summary>
        /// ChangeLang replaces this with the lookup result, which can be null; StartPlugCommandImp
        /// passes on whatever is held when the command runs.
        /// </summary>
        private ModuleChooseInfo info = new ModuleChooseInfo();
        #endregion

        #region 命令

        public RelayCommand StartPlugCommand { get; set; }   //启动插件的命令

        #endregion

        public RemotePageViewModel()
        {
            ChangeLang();

            StartPlugCommand = new RelayCommand(StartPlugCommandImp, false);

            FuncImage1 = ImageResFileHelper.GetPngImage("remoteDescribe", true);
            // UpdatePlugButtonName routes the caption change through the dispatcher, so this event
            // may be raised off the UI thread.
            DelegateHelper.UpdatePlugBtnName += UpdatePlugButtonName;
        }

        private void UpdatePlugButtonName()
        {
            // Invoke blocks the raising thread until the caption has been set on the UI thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                ButtonStr = LangEx.Get("openForUse");
            });
        }


        /// <summary>
        /// 启动插件的方法，汇总在这个方法中
        /// </summary>
        private void StartPlugCommandImp()
        {
            PlugInfoHelper.StartPlug(info);
        }

        protected override void ChangeLang()
        {
            base.ChangeLang();

            // With no module record, info stays null and PlugInfoDetail is never loaded, so the
            // caption below falls back to Download.
            info = PlugInfoHelper.GetModuleChooseInfoById(FrameType.Remote);
            if (info != null)
                info.PlugInfoDetail = PlugInfoHelper.GetPlugInfoById(GetFrameTypeId(FrameType.Remote));

            // Empty pieces are dropped before indexing: "Name#Title" gives PlugName "Name" and
            // Title "Title", while "#Name#" gives only "Name" and an empty Title; pieces past the
            // second are ignored.
            String[] str = LangEx.Get("Remote1").Split(new char[] { '#' }).Where(o => !string.IsNullOrEmpty(o)).ToArray();
            if (str.Length > 1)
            {
                PlugName = str[0];
                Title = str[1];
            }
            else
            {
                PlugName = str[0];
                Title = String.Empty;
            }
            Describe = LangEx.Get("RemoteDesc");

            try
            {
                // A null info or PlugInfoDetail throws here, and the catch turns that into the
                // Download caption.
                ButtonStr = info.PlugInfoDetail.Plug_Installed ? LangEx.Get("openForUse") : LangEx.Get("Download");
            }
            catch (Exception)
            {
                ButtonStr = LangEx.Get("Download");
            }
        }

        /// <summary>
        /// Maps a frame type to the fixed id passed to GetPlugInfoById; any type not listed gives
        /// 0.
        /// </summary>
        private static int GetFrameTypeId(FrameType type)
        {
            switch (type)
            {
                case FrameType.RemoteCast:
                    return 476;
                case FrameType.Drawing:     //共享画板
                    return 422;
                case FrameType.Remote:
                    return 535;
                default:
                    return 0;
            }
        }
    }
}
