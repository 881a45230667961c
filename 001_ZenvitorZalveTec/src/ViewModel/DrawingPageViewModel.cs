/*
 * Backs the introduction page for the drawing plug-in. ChangeLang loads the plug-in's module info
 * and install details, splits the localized name into a plug name and a title, and picks the
 * button text from the install state. StartPlugCommand passes the loaded info to
 * PlugInfoHelper.StartPlug. A DelegateHelper event switches the button text to the "open for use"
 * string.
 */
using Zenvitor.ZalveTec.Localization;
using Zenvitor.ZalveTec.Utils;
using GalaSoft.MvvmLight.Command;
using log4net;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Zenvitor.ZalveTec.ViewModel
{
    public class DrawingPageViewModel : ViewModelBase
    {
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

        public RelayCommand StartPlugCommand { get; set; }

        private ILog log = LogManager.GetLogger(typeof(DrawingPageViewModel));
        /// <summary>
        /// Replaced by ChangeLang on every language change, and may then become null if no module
        /// info is found.
        /// </summary>
        private ModuleChooseInfo info = new ModuleChooseInfo();

        public DrawingPageViewModel()
        {
            // Runs first so that info and all text are loaded before the command or images are set
            // up.
            ChangeLang();
            StartPlugCommand = new RelayCommand(StartPlugCommandImp);

            FuncImage1 = ImageResFileHelper.GetPngImage("drawingFunc1");
            FuncImage2 = ImageResFileHelper.GetPngImage("drawingFunc2");
            FuncImage3 = ImageResFileHelper.GetPngImage("drawingFunc3");


            // Raised from outside the page, and the handler updates the text on the UI dispatcher.
            DelegateHelper.UpdatePlugBtnName += UpdatePlugButtonName;
        }

        private void UpdatePlugButtonName()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                ButtonStr = LangEx.Get("openForUse");
            });
        }

        private void StartPlugCommandImp()
        {
            PlugInfoHelper.StartPlug(info);
        }

        protected override void ChangeLang()
        {
            base.ChangeLang();
            info = PlugInfoHelper.GetModuleChooseInfoById(FrameType.Drawing);
            // Install details are attached only when module info was found. The id comes from
            // GetFrameTypeId.
            if(info != null)
                info.PlugInfoDetail = PlugInfoHelper.GetPlugInfoById(GetFrameTypeId(FrameType.Drawing));

            // Empty pieces are dropped. Example: "Paint#Board" gives PlugName "Paint" and Title
            // "Board", and "Paint" gives an empty Title. The string must yield at least one
            // non-empty piece, otherwise strs[0] throws.
            var strs = LangEx.Get("Drawing1").Split('#').Where(o => !string.IsNullOrEmpty(o)).ToArray();
            if (strs.Length > 1)
            {
                PlugName = strs[0];
                Title = strs[1];
            }
            else
            {
                PlugName = strs[0];
                Title = string.Empty;
            }
          
            Describe = LangEx.Get("DrawingDesc");
            try
            {
                // A null info or a null PlugInfoDetail throws here, and the catch then falls back
                // to the download text.
                ButtonStr = info.PlugInfoDetail.Plug_Installed ? LangEx.Get("openForUse") : LangEx.Get("Download");
            }
            catch (Exception)
            {
                ButtonStr = LangEx.Get("Download");
            }
        }

        /// <summary>
        /// Maps frame types to the ids passed to GetPlugInfoById. Any other type maps to 0.
        /// </summary>
        private static int GetFrameTypeId(FrameType type)
        {
            switch (type)
            {
                case FrameType.RemoteCast:
                    return 476;
                case FrameType.Drawing:
                    return 422;
                default: return 0;
            }
        }
    }
}
