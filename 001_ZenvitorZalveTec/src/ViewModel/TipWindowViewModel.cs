/*
 * View model for the notice window. The constructor records which setting the notice is for, sets
 * the icon and loads the texts through ChangeLang. ConfirmCommand sets WindowResult to true. The
 * NoRemind checkbox writes into AppSettings immediately, not on confirm, so unticking it again
 * restores the flag.
 */
using GalaSoft.MvvmLight.Command;
using System.Windows.Media;
using ZalveTec;
using Zenvitor.ZalveTec.Localization;

namespace Zenvitor.ZalveTec.ViewModel
{
    /// <summary>
    /// Notice shown after a setting change. Ticking "don't remind" clears the *CloseConfirm setting
    /// of the setting it was shown for, so the notice is not shown for it again.
    /// </summary>
    public class TipWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Chooses which AppSettings flag SetCloseConfirm writes, and it stays fixed for the life
        /// of this instance.
        /// </summary>
        private readonly SettingSource source;

        /// <summary>
        /// Nullable so it stays null until the user confirms.
        /// </summary>
        private bool? windowResult;

        public bool? WindowResult
        {
            get { return windowResult; }
            set { Set(ref windowResult, value); }
        }

        private string windowTitle;

        public string WindowTitle
        {
            get { return windowTitle; }
            set { Set(ref windowTitle, value); }
        }

        private ImageSource tipIcon;

        public ImageSource TipIcon
        {
            get { return tipIcon; }
            set { Set(ref tipIcon, value); }
        }

        private string tipStr;

        public string TipStr
        {
            get { return tipStr; }
            set { Set(ref tipStr, value); }
        }

        private string noRemindStr;

        public string NoRemindStr
        {
            get { return noRemindStr; }
            set { Set(ref noRemindStr, value); }
        }

        private string confirmStr;

        public string ConfirmStr
        {
            get { return confirmStr; }
            set { Set(ref confirmStr, value); }
        }

        private bool noRemind;

        public bool NoRemind
        {
            get { return noRemind; }
            set
            {
                Set(ref noRemind, value);
                // The value is inverted, so ticking stores false in the flag. This runs on every
                // assignment, even when Set reports no change.
                SetCloseConfirm(!value);
            }
        }

        public RelayCommand ConfirmCommand { get; private set; }

        public TipWindowViewModel(SettingSource source)
        {
            this.source = source;
            ConfirmCommand = new RelayCommand(ConfirmCommandImp);
            TipIcon = ImageResFileHelper.GetMulianSvgImage("helpIconRed");
            ChangeLang();
        }

        protected override void ChangeLang()
        {
            // The base runs first, then this class refreshes its own texts for the current
            // language.
            base.ChangeLang();
            WindowTitle = App.Name;
            TipStr = LangEx.Get("settingEffectTip");
            NoRemindStr = LangEx.Get("noRemind");
            ConfirmStr = LangEx.Get("ConfirmButton");
        }

        private void ConfirmCommandImp()
        {
            WindowResult = true;
        }

        private void SetCloseConfirm(bool value)
        {
            // A SettingSource without a case here leaves AppSettings untouched, so for such a
            // source NoRemind has no lasting effect.
            switch (source)
            {
                case SettingSource.AirPlayResolutionIndex:
                    AppSettings.AirPlayResCloseConfirm = value;
                    break;
                case SettingSource.PcMirrorResolutionIndex:
                    AppSettings.PcMirrorResCloseConfirm = value;
                    break;
                case SettingSource.BitrateIndex:
                    AppSettings.BitrateIndexCloseConfirm = value;
                    break;
                case SettingSource.FPSSetIndex:
                    AppSettings.FPSSetIndexCloseConfirm = value;
                    break;
                case SettingSource.DecodeMode:
                    AppSettings.DecodeModeCloseConfirm = value;
                    break;
                case SettingSource.RenderMode:
                    AppSettings.RenderModeCloseConfirm = value;
                    break;
            }
        }
    }
}
