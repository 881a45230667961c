/*
 * Backs the settings page by exposing each stored setting as a bindable property, filling the
 * properties from AppSettings in the constructor and writing each later change back through
 * OnSettingChange, which the setters call with their own property name. The page's boxes, buttons
 * and radio buttons reach the code through RelayCommands that rename the device, open folders and
 * folder pickers, reset one of four groups of settings to fixed indexes, or open the purchase
 * window. Hotkeys take a separate path: key presses build a text such as "Ctrl + Shift + S" in the
 * hotKeys dictionary, a save command registers it against the main window handle, and the matching
 * property then persists it if it names a modifier. The loading flag, the ShowSettingTip gate and
 * the Account activation event decide when changes reach AppSettings, when a confirmation tip may
 * appear and when VIP indexes are pulled back to their base values.
 */
using Zenvitor.ZalveTec.AppClasses;
using Zenvitor.ZalveTec.Helper;
using Zenvitor.ZalveTec.Localization;
using Zenvitor.ZalveTec.Models;
using Zenvitor.ZalveTec.Utils;
using Zenvitor.ZalveTec.Views.PhoneWindows;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Zenvitor.ZalveTec.ViewModel
{
    public class SettingPageViewModel: ViewModelBase
    {
        private bool showVipSettings;
        /// <summary>
        /// 如果是VIP，显示所有的VIP设置
        /// 如果非VIP,则显示所有的设置，但非VIP的设置项随机会显示VIP可以使用
        /// </summary>
        public bool ShowVipSettings
        {
            get { return showVipSettings; }
            set
            {
                Set(ref showVipSettings, value);
            }
        }

        private bool isHotKeySelected;

        public bool IsHotKeySelected
        {
            get { return isHotKeySelected; }
            set
            {
                Set(ref isHotKeySelected, value);
                // The check reads the field after Set rather than Set's result, so each assignment
                // of true logs the exposure event, even when the property was already true.
                if (isHotKeySelected)
                {
                    BehaviorData.AddEventEX("KeyboardSet", "keyboardSetPageExpose", "1");
                }
            }
        }

        /// <summary>
        /// Gate read by ShowTips: the confirmation tip can appear only while this is true.
        /// ResetVipSetting clears it for the length of its own index changes and sets it back at
        /// the end.
        /// </summary>
        private bool ShowSettingTip = true;

        /// <summary>
        /// Conflict flag for the hotkey boxes: ShortcutSaveCommandImp sets it when RegisterHotKeyEx
        /// returns false, and while it is set the save step puts the localized conflict text into
        /// the property instead of the typed key. KeyboardFocusCommandImp clears it.
        /// </summary>
        private bool ShowPlaceText;

        /// <summary>
        /// Set while the constructor loads the stored values, so loading them acts on nothing.
        /// </summary>
        private bool loading;

        private double tipBorderOpacity;

        public double TipBorderOpacity
        {
            get { return tipBorderOpacity; }
            set
            {
                Set(ref tipBorderOpacity, value);
            }
        }

        #region 修改设备名称相关

        /// <summary>
        /// Edited copy of the device name bound to the page; AppSettings.DeviceName holds the saved
        /// one, and CancelChangeNameCommandImp copies that back over this field.
        /// </summary>
        private string deviceName;
        public string DeviceName
        {
            get { return deviceName; }
            set
            {
                Set(ref deviceName, value);
            }
        }
        /// <summary>
        /// True while the name is being edited: ChangeNameCommandImp sets it, and both saving and
        /// cancelling clear it.
        /// </summary>
        private bool changingName;
        public bool ChangingName
        {
            get { return changingName; }
            set
            {
                Set(ref changingName, value);
            }
        }

        #endregion

        #region 通用设置相关
        private bool autoRun;
        public bool AutoRun
        {
            get { return autoRun; }
            set
            {
                Set(ref autoRun, value);
                // Like the other persisting setters, this calls OnSettingChange after Set;
                // CallerMemberName hands it this property's name, which it maps to the AppSettings
                // entry, and for this one it also calls AutoRunHelper.SelfRunning with the new
                // value.
                OnSettingChange();
            }
        }
        private bool setTopmost;

        public bool SetTopmost
        {
            get { return setTopmost; }
            set
            {
                Set(ref setTopmost, value);
                OnSettingChange();
            }
        }
        private bool autoRunExe;

        public bool AutoRunExe
        {
            get { return autoRunExe; }
            set
            {
                Set(ref autoRunExe, value);
                OnSettingChange();
            }
        }
        private bool setCloseConfirm;

        public bool SetCloseConfirm
        {
            get { return setCloseConfirm; }
            set
            {
                Set(ref setCloseConfirm, value);
                OnSettingChange();
            }
        }
        private bool setHardwareDecode;

        public bool SetHardwareDecode
        {
            get { return setHardwareDecode; }
            set
            {
                Set(ref setHardwareDecode, value);
                OnSettingChange();
            }
        }

        /// <summary>
        /// Language choices built by InitLang. LangIndex indexes into this list, so the list has to
        /// be filled before LangIndex is set.
        /// </summary>
        private List<ComboBoxInfo> languageList;
        public List<ComboBoxInfo> LanguageList
        {
            get { return languageList; }
            set
            {
                Set(ref languageList, value);
            }
        }
        /// <summary>
        /// Position in LanguageList. OnSettingChange reads LanguageList[LangIndex].LanguageName, so
        /// after loading every value set here must lie within the list's range.
        /// </summary>
        private int langIndex;
        public int LangIndex
        {
            get { return langIndex; }
            set
            {
                Set(ref langIndex, value);
                OnSettingChange();
            }
        }
        #endregion

        #region 镜像设置相关
        private List<ComboBoxInfo> cursorVbList;
        public List<ComboBoxInfo> CursorVbList
        {
            get { return cursorVbList; }
            set
            {
                Set(ref cursorVbList, value);
            }
        }
        private int cursorIndex;
        public int CursorIndex
        {
            get { return cursorIndex; }
            set
            {
                Set(ref cursorIndex, value);
                OnSettingChange();
            }
        }

        /// <summary>
        /// Page index for the AirPlay resolution, kept one above the stored
        /// AppSettings.AirPlayResolutionIndex: a stored 0 shows as 1 and a stored 2 as 3. The
        /// constructor adds one, OnSettingChange subtracts one, 3 is the choice that may raise a
        /// confirmation tip, and ResetVipSetting moves 2 or 3 back to 1.
        /// </summary>
        private int airplayIndex;
        public int AirplayIndex
        {
            get { return airplayIndex; }
            set
            {
                Set(ref airplayIndex, value);
                OnSettingChange();
            }
        }

        /// <summary>
        /// Resolution index for mirroring from the PC, stored unchanged; ResetVipSetting moves 2 or
        /// 3 back to 1 for accounts that are not activated.
        /// </summary>
        private int pcMirrorResIndex;
        public int PcMirrorResIndex
        {
            get { return pcMirrorResIndex; }
            set
            {
                Set(ref pcMirrorResIndex, value);
                OnSettingChange();
            }
        }

        private int bitrateIndex;
        public int BitrateIndex
        {
            get { return bitrateIndex; }
            set
            {
                Set(ref bitrateIndex, value);
                OnSettingChange();
            }
        }

        private int fPSSetIndex;
        public int FPSSetIndex
        {
            get { return fPSSetIndex; }
            set
            {
                Set(ref fPSSetIndex, value);
                OnSettingChange();
            }
        }

        private int voiceSetIndex;

        public int VoiceSetIndex
        {
            get { return voiceSetIndex; }
            set
            {
                Set(ref voiceSetIndex, value);
                // A negative index, such as the -1 a selector reports when it has no selection,
                // updates the field but is never written to AppSettings, so a cleared selection
                // leaves the stored voice choice intact.
                if (value >= 0)
                {
                    OnSettingChange();
                }
            }
        }

        private int recVoiceSetIndex;

        public int RecVoiceSetIndex
        {
            get { return recVoiceSetIndex; }
            set
            {
                Set(ref recVoiceSetIndex, value);
                // Same guard as VoiceSetIndex: only indexes of zero or more reach
                // AppSettings.RecVoiceIndex.
                if (value >= 0)
                {
                    OnSettingChange();
                }
            }
        }

        /// <summary>
        /// Audio input names from SettingHelper.GetAudioInputList, wrapped by InitVoice.
        /// VoiceSetIndex and RecVoiceSetIndex point into this list, and ChangeLang rebuilds it.
        /// </summary>
        private List<ComboBoxInfo> voiceList;
        public List<ComboBoxInfo> VoiceList
        {
            get { return voiceList; }
            set
            {
                Set(ref voiceList, value);
            }
        }
        #endregion

        #region 高级设置
        private int decodeModeIndex;
        public int DecodeModeIndex
        {
            get { return decodeModeIndex; }
            set
            {
                Set(ref decodeModeIndex, value);
                OnSettingChange();
            }
        }

        private int renderModeIndex;
        public int RenderModeIndex
        {
            get { return renderModeIndex; }
            set
            {
                Set(ref renderModeIndex, value);
                OnSettingChange();
            }
        }

        private int mirrorModeIndex;
        public int MirrorModeIndex
        {
            get { return mirrorModeIndex; }
            set
            {
                Set(ref mirrorModeIndex, value);
                OnSettingChange();
            }
        }

        #endregion

        #region 快捷键设置
        /// <summary>
        /// The four hotkey properties hold the text shown for each shortcut. Their setters go
        /// through OnSettingChange, where CanChangeHotKey decides whether the text reaches
        /// AppSettings.
        /// </summary>
        private string hotKeyTopMost;
        public string HotKeyTopMost
        {
            get { return hotKeyTopMost; }
            set
            {
                Set(ref hotKeyTopMost, value);
                OnSettingChange();
            }
        }

        private string hotKeyScreenShot;
        public string HotKeyScreenShot
        {
            get { return hotKeyScreenShot; }
            set
            {
                Set(ref hotKeyScreenShot, value);
                OnSettingChange();
            }
        }

        private string hotKeyFullScreen;
        public string HotKeyFullScreen
        {
            get { return hotKeyFullScreen; }
            set
            {
                Set(ref hotKeyFullScreen, value);
                OnSettingChange();
            }
        }

        private string hotKeySimpleMode;
        public string HotKeySimpleMode
        {
            get { return hotKeySimpleMode; }
            set
            {
                Set(ref hotKeySimpleMode, value);
                OnSettingChange();
            }
        }

        /// <summary>
        /// Holds the hotkey text being edited; ShortcutSettingCommandImp writes it, and
        /// ShortcutSaveCommandImp reads it to register the key. ResetHotKeys rebuilds it from
        /// AppSettings with simplemode added, so that key only exists here after the first reset.
        /// </summary>
        private Dictionary<string, string> hotKeys = new Dictionary<string, string>
        {
            { "fullscreen",AppSettings.HotKeyFullScreen },
            { "screenshot",AppSettings.HotKeyScreenShot },
            { "topmost",AppSettings.HotKeyTopMost }
        };
        /// <summary>
        /// Modifier names CanChangeHotKey searches for. A hotkey text is persisted only when it
        /// contains one of them, matched case-sensitively.
        /// </summary>
        private readonly List<string> hotKeyLists = new List<string> { "Ctrl", "Shift", "Alt" };
        #endregion

        #region 录制和截屏设置
        private int picFormatIndex;
        public int PicFormatIndex
        {
            get { return picFormatIndex; }
            set
            {
                Set(ref picFormatIndex, value);
                OnSettingChange();
            }
        }
        private int picSaveModeIndex;
        public int PicSaveModeIndex
        {
            get { return picSaveModeIndex; }
            set
            {
                Set(ref picSaveModeIndex, value);
                OnSettingChange();
            }
        }

        /// <summary>
        /// Screenshot folder shown on the page. The setter writes it to AppSettings.SavePicDir,
        /// which is the folder OpenFileDirCommandImp opens.
        /// </summary>
        private string currentSaveImgFilePath;
        public string CurrentSaveImgFilePath
        {
            get { return currentSaveImgFilePath; }
            set
            {
                Set(ref currentSaveImgFilePath, value);
                OnSettingChange();
            }
        }

        private int videoFormatIndex;
        public int VideoFormatIndex
        {
            get { return videoFormatIndex; }
            set
            {
                Set(ref videoFormatIndex, value);
                OnSettingChange();
            }
        }
        private int videoSaveModeIndex;
        public int VideoSaveModeIndex
        {
            get { return videoSaveModeIndex; }
            set
            {
                Set(ref videoSaveModeIndex, value);
                OnSettingChange();
            }
        }

        private int videoQualityIndex;
        public int VideoQualityIndex
        {
            get { return videoQualityIndex; }
            set
            {
                Set(ref videoQualityIndex, value);
                OnSettingChange();
            }
        }

        private string currentSaveVideoFilePath;
        public string CurrentSaveVideoFilePath
        {
            get { return currentSaveVideoFilePath; }
            set
            {
                Set(ref currentSaveVideoFilePath, value);
                OnSettingChange();
            }
        }
        #endregion

        /// <summary>
        /// Each command is created in the constructor after loading ends and points at the matching
        /// private method ending in Imp. The generic ones receive the routed event args or the
        /// string parameter the view passes.
        /// </summary>
        public RelayCommand<object> ResetSettingCommand { get; private set; }
        public RelayCommand ResolutionHelpCommand { get; private set; }
        public RelayCommand VoiceSettingHelpCommand { get; private set; }
        public RelayCommand<KeyEventArgs> ShortcutSettingCommand { get; private set; }
        public RelayCommand<KeyEventArgs> ChangeNameKeyDownCommand { get; private set; }
        public RelayCommand<TextCompositionEventArgs> ChangeNameTextInputCommand { get; private set; }
        public RelayCommand<KeyEventArgs> ShortcutSaveCommand { get; private set; }
        public RelayCommand<MouseButtonEventArgs> VipSettingCommand { get; private set; }
        public RelayCommand<string> OpenFileDialogCommand { get; private set; }
        public RelayCommand<string> OpenFileDirCommand { get; private set; }

        public RelayCommand<RoutedEventArgs> ShortcutAutoCompleteCommand { get; private set; }
        /// <summary>
        /// 快捷键设置控件失去焦点时，自动取消设置
        /// </summary>
        public RelayCommand ShortcutLostFocusCommand { get; private set; }

        public RelayCommand<KeyboardFocusChangedEventArgs> KeyboardFocusCommand { get; private set; }
        public RelayCommand ChangeNameCommand { get; private set; }
        public RelayCommand SaveChangeNameCommand { get; private set; }
        public RelayCommand CancelChangeNameCommand { get; private set; }


        public SettingPageViewModel()
        {
            #region 获取配置文件数据
            // Every setter below calls OnSettingChange, which returns at once while this flag is
            // set. Copying stored values into the properties therefore neither writes them back
            // nor runs side effects such as auto-start changes, the window's Topmost or a language
            // switch.
            loading = true;
            // The auto-start flag is refreshed from AutoRunHelper.IsExistKey before it is read, so
            // the page shows what that check finds rather than only the last saved value.
            AppSettings.AutoStart = AutoRunHelper.IsExistKey();
            AutoRun = AppSettings.AutoStart;
            AutoRunExe = AppSettings.AutoRunExe;
            SetTopmost = AppSettings.Topmost;
            SetCloseConfirm = AppSettings.CloseConfirm;
            SetHardwareDecode = AppSettings.HardDecode;

            // LanguageList has to exist before LangIndex because GetIndex searches it. A stored
            // language that is missing from the list falls back to index 0.
            LanguageList = InitLang();
            LangIndex = GetIndex(AppSettings.Language);

            DeviceName = AppSettings.DeviceName;
            ChangingName = false;


            //镜像设置
            AirplayIndex = AppSettings.AirPlayResolutionIndex + 1;
            PcMirrorResIndex = AppSettings.PcMirrorResolutionIndex;
            BitrateIndex = AppSettings.BitrateIndex;
            FPSSetIndex = AppSettings.FPSSetIndex;
            // VoiceList and CursorVbList are filled before their indexes are set, so the bound
            // selectors already have items to select.
            VoiceList = InitVoice();
            VoiceSetIndex = AppSettings.VoiceIndex;
            RecVoiceSetIndex = AppSettings.RecVoiceIndex;
            CursorVbList = InitCursor();
            CursorIndex = AppSettings.CursorIndex;

            //高级设置
            DecodeModeIndex = AppSettings.DecodeMode;
            RenderModeIndex = AppSettings.RenderMode;
            MirrorModeIndex = AppSettings.MirrorMode;

            //截屏录制设置
            PicFormatIndex = AppSettings.PicturFormatIndex;
            PicSaveModeIndex = AppSettings.PictureSaveModeIndex;
            CurrentSaveImgFilePath = AppSettings.SavePicDir;
            CurrentSaveVideoFilePath = AppSettings.SaveVideoDir;
            VideoFormatIndex = AppSettings.VideoFormatIndex;
            VideoQualityIndex = AppSettings.VideoQualityIndex;
            VideoSaveModeIndex = AppSettings.VideoSaveModeIndex;

            //快捷键设置
            HotKeyFullScreen = AppSettings.HotKeyFullScreen;
            HotKeyScreenShot = AppSettings.HotKeyScreenShot;
            HotKeyTopMost = AppSettings.HotKeyTopMost;
            HotKeySimpleMode = AppSettings.HotKeySimpleMode;



            #endregion
            // Loading ends before ResetVipSetting, so the downgraded indexes it sets pass through
            // OnSettingChange and are saved.
            loading = false;
            if (!Account.IsActived)
            {
                ResetVipSetting();
            }

            #region Command初始化
            ResetSettingCommand = new RelayCommand<object>(ResetSettingCommandImp);
            ResolutionHelpCommand = new RelayCommand(ResolutionHelpCommandImp);
            VoiceSettingHelpCommand = new RelayCommand(VoiceSettingHelpCommandImp);
            ShortcutSettingCommand = new RelayCommand<KeyEventArgs>(ShortcutSettingCommandImp);
            ShortcutSaveCommand = new RelayCommand<KeyEventArgs>(ShortcutSaveCommandImp);
            VipSettingCommand = new RelayCommand<MouseButtonEventArgs>(VipSettingCommandImp);
            OpenFileDialogCommand = new RelayCommand<string>(OpenFileDialogCommandImp);
            OpenFileDirCommand = new RelayCommand<string>(OpenFileDirCommandImp);
            ShortcutAutoCompleteCommand = new RelayCommand<RoutedEventArgs>(ShortcutAutoCompleteCommandImp);
            ShortcutLostFocusCommand = new RelayCommand(ShortcutLostFocusCommandImp);
            KeyboardFocusCommand = new RelayCommand<KeyboardFocusChangedEventArgs>(KeyboardFocusCommandImp);
            ChangeNameCommand = new RelayCommand(ChangeNameCommandImp);
            SaveChangeNameCommand = new RelayCommand(SaveChangeNameCommandImp);
            CancelChangeNameCommand = new RelayCommand(CancelChangeNameCommandImp);
            ChangeNameKeyDownCommand = new RelayCommand<KeyEventArgs>(ChangeNameKeyDownCommandImp);
            ChangeNameTextInputCommand = new RelayCommand<TextCompositionEventArgs>(ChangeNameTextInputCommandImp);

            #endregion

            // On deactivation ResetVipSetting pulls the VIP indexes back. On activation the stored
            // AirPlay index becomes 1 and the page index 2; OnSettingChange maps 2 back to the
            // same stored 1, and 2 is not the value that raises a tip.
            Account.PassportActivatedStatusChanged += () =>
            {
                if (!Account.IsActived)
                {
                    ResetVipSetting();
                }
                else
                {
                    // This branch runs synchronously on the application dispatcher, as do all the
                    // writes in OnSettingChange.
                    Application.Current.Dispatcher.Invoke(delegate
                    {
                        AppSettings.AirPlayResolutionIndex = 1;
                        AirplayIndex = AppSettings.AirPlayResolutionIndex + 1;
                    });
                }
            };
        }

        /// <summary>
        /// 禁止输入特殊字符
        /// </summary>
        /// <param name="args"></param>
        private void ChangeNameTextInputCommandImp(TextCompositionEventArgs args)
        {
            // Typed text that contains '&' is marked handled, so it is not inserted into the name
            // box. SaveChangeNameCommandImp also strips '&' from whatever reaches it.
            if (args.Text.Contains('&'))
            {
                args.Handled = true;
            }
        }

        private void ChangeNameKeyDownCommandImp(KeyEventArgs args)
        {

        }

        private void ChangeNameCommandImp()
        {
            ChangingName = true;
        }

        private void SaveChangeNameCommandImp()
        {
            // Saving logs the rename event, removes every '&' from the edited name, stores and
            // saves it, informs the cast service, raises OnDeviceNameChanged if it has subscribers
            // and leaves edit mode. DeviceName is expected to be non-null here, because Replace is
            // called on it.
            BehaviorData.AddEventEX("ScreenProjectionSet", "changeDeviceName", "1");
            DeviceName = DeviceName.Replace("&", "");
            AppSettings.DeviceName = DeviceName.Replace("&", "");
            AppSettings.SaveDeviceName();
            // The service call receives ProductNameHelper.UserName, not the DeviceName field, so
            // the service sees whatever that helper returns.
            WXCastServiceMgr.WXChangeDeviceName(ProductNameHelper.UserName);
            DelegateHelper.OnDeviceNameChanged?.Invoke();
            ChangingName = false;
        }

        private void CancelChangeNameCommandImp()
        {
            // Cancelling discards the edit by copying the saved name back.
            DeviceName = AppSettings.DeviceName;
            ChangingName = false;
        }

        private void KeyboardFocusCommandImp(KeyboardFocusChangedEventArgs args)
        {
            // Runs when a hotkey box gains keyboard focus. The source must be a TextBox whose Tag
            // names the shortcut ("topmost", "screenshot", "fullscreen" or "simplemode"). The box
            // gets its normal brushes back, the conflict flag is cleared, and ResetHotKeys reloads
            // the saved shortcut for that tag.
            var textBox = args.Source as TextBox;
            textBox.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EAEDF7"));
            textBox.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#333333"));
            ShowPlaceText = false;
            ResetHotKeys((string)textBox.Tag);
        }

        private void ShortcutLostFocusCommandImp()
        {
            Keyboard.ClearFocus();
        }

        private void ShortcutAutoCompleteCommandImp(RoutedEventArgs args)
        {
            if (ShowPlaceText)
            {
                return;
            }
            // Without a conflict on display, this reloads the saved shortcut for the box's tag,
            // which drops a combination that was typed but not saved. The source must be a
            // TextBox.
            var textBox = args.Source as TextBox;
            ResetHotKeys((string)textBox.Tag);
        }

        private void OpenFileDirCommandImp(string str)
        {
            // Opens Explorer on the saved folder for "pic" or "video"; null, empty or any other
            // parameter does nothing. It reads AppSettings, which the path setters keep in step
            // with the page.
            if (!string.IsNullOrEmpty(str))
            {
                switch (str)
                {
                    case "pic":
                        System.Diagnostics.Process.Start("explorer.exe", AppSettings.SavePicDir);
                        break;
                    case "video":
                        System.Diagnostics.Process.Start("explorer.exe", AppSettings.SaveVideoDir);
                        break;
                    default: break;
                }
            }
        }

        private void OpenFileDialogCommandImp(string str)
        {
            // ChangeDownloadPath supplies the chosen folder, and a null or empty result leaves
            // both settings untouched. For "pic" or "video" the folder is written to AppSettings
            // directly and then again by the property setter through OnSettingChange.
            var path = FileDirectoryHelper.ChangeDownloadPath();
            if (!string.IsNullOrEmpty(path))
            {
                if (!string.IsNullOrEmpty(str))
                {
                    switch (str)
                    {
                        case "pic":
                            AppSettings.SavePicDir = path;
                            CurrentSaveImgFilePath = path;
                            break;
                        case "video":
                            AppSettings.SaveVideoDir = path;
                            CurrentSaveVideoFilePath = path;
                            break;
                    }
                }
            }
        }

        private void VipSettingCommandImp(MouseButtonEventArgs args)
        {

            // Acts only for accounts that are not activated. The source must be a RadioButton: its
            // GroupName picks the purchase source and the logged popup event, the mouse event is
            // marked handled, and the purchase window opens. An unknown group logs nothing and
            // keeps the default iOS-to-PC resolution source.
            if (!Account.IsActived)
            {
                var source = PaySource.SettingiOStoPcResolution;
                switch ((args.Source as RadioButton).GroupName)
                {
                    case "airplay":
                        BehaviorData.AddEventEX("VipPopup", "source1", "1");
                        break;
                    case "pcMirror":
                        source = PaySource.SettingPctoOtherResolution;
                        BehaviorData.AddEventEX("VipPopup", "source2", "1");
                        break;
                    case "saveVideoQuality":
                        source = PaySource.SettingVideoQuality;
                        BehaviorData.AddEventEX("VipPopup", "source3", "1");
                        break;
                    default: break;
                }
                args.Handled = true;
                Account.ShowPurchaseWindow(0, source.ToString());
            }
        }

        private void ResetHotKeys(string key)
        {
            // The dictionary is rebuilt from AppSettings, which discards typed but unsaved
            // combinations for every tag, not just this one. Afterwards the saved text for key is
            // copied into its property. Example: "screenshot" sets HotKeyScreenShot to
            // AppSettings.HotKeyScreenShot, and the setter writes the same value back if
            // CanChangeHotKey accepts it. An unknown key leaves inputValue null and matches no
            // case, so only the dictionary changes.
            hotKeys = new Dictionary<string, string>
            {
                { "fullscreen",AppSettings.HotKeyFullScreen },
                { "screenshot",AppSettings.HotKeyScreenShot },
                { "topmost",AppSettings.HotKeyTopMost },
                { "simplemode",AppSettings.HotKeySimpleMode }
            };
            var inputValue = "";
            hotKeys.TryGetValue(key, out inputValue);
            switch (key)
            {
                case "topmost":
                    HotKeyTopMost = inputValue;
                    break;
                case "screenshot":
                    HotKeyScreenShot = inputValue;
                    break;
                case "fullscreen":
                    HotKeyFullScreen = inputValue;
                    break;
                case "simplemode":
                    HotKeySimpleMode = inputValue;
                    break;
            }


        }

        private void ShortcutSaveCommandImp(KeyEventArgs args)
        {
            // Registers the combination typed for the box's tag. Tags that are not in hotKeys are
            // ignored. RegisterHotKeyEx receives the main window handle, the HotKeyType for the
            // tag and the typed text.
            var textBox = args.Source as TextBox;
            var tag = (string)textBox.Tag;
            var value = string.Empty;
            if (hotKeys.ContainsKey(tag))
            {
                hotKeys.TryGetValue(tag, out value);
                // On failure the conflict flag is raised and the box's border and text are
                // repainted with the same brush. The flag then decides below whether the property
                // gets the conflict text or the typed value.
                if (!HotKeyHelper.RegisterHotKeyEx(global::ZalveTec.MainWindow.Instance.Handle, GetHotKeyType(tag), value))
                {
                    ShowPlaceText = true;
                    textBox.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF5F56"));
                    textBox.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF5F56"));
                }

                // Assigning the property runs OnSettingChange, so a successful value reaches
                // AppSettings only if CanChangeHotKey accepts it.
                switch (tag)
                {
                    case "topmost":
                        // ShowPlaceText stays true after a failure until a hotkey box gains focus
                        // again, and while it is true ShortcutAutoCompleteCommandImp leaves the
                        // conflict text in place.
                        HotKeyTopMost = ShowPlaceText ? LangEx.Get("SetQuickConflict") : value;
                        break;
                    case "screenshot":
                        HotKeyScreenShot = ShowPlaceText ? LangEx.Get("SetQuickConflict") : value;
                        break;
                    case "fullscreen":
                        HotKeyFullScreen = ShowPlaceText ? LangEx.Get("SetQuickConflict") : value;
                        break;
                    case "simplemode":
                        HotKeySimpleMode = ShowPlaceText ? LangEx.Get("SetQuickConflict") : value;
                        break;
                    default: break;
                }
                Keyboard.ClearFocus();

            }
        }
        /// <summary>
        /// Maps a box tag to its HotKeyType. An unrecognized tag, null included, is treated as
        /// FullScreen.
        /// </summary>
        private HotKeyType GetHotKeyType(string type)
        {
            switch (type)
            {
                case "topmost":
                    return HotKeyType.TopMost;

                case "screenshot":
                    return HotKeyType.ScreenShot;

                case "fullscreen":
                    return HotKeyType.FullScreen;
                case "simplemode":
                    return HotKeyType.SimpleMode;

                default:
                    return HotKeyType.FullScreen;
            }

        }

        /// <summary>
        /// 更改快捷键字符串
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        private void ChangeHotKeyStr(string key, string value)
        {
            // Only tags that are already in hotKeys are updated. No tag is ever added here, so an
            // edit for an absent tag is dropped without notice.
            if (hotKeys.ContainsKey(key))
            {
                hotKeys[key] = value;
            }
        }

        /// <summary>
        /// 快捷键设置
        /// </summary>
        /// <param name="args">注册快捷键的按钮</param>
        private void ShortcutSettingCommandImp(KeyEventArgs args)
        {
            #region 快捷键注册逻辑
            // Builds a shortcut text from the current modifier state and the pressed key, then
            // stores it in hotKeys under the box's tag. Apart from Backspace, neither the box nor
            // the bound property changes here. The source must be a TextBox, or reading Tag
            // throws.
            string str = string.Empty;

            string tag = (string)(args.Source as TextBox).Tag;

            bool ctrlIsPressed = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
            bool altIsPressed = (Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt;
            bool shiftIsPressed = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;

            // With Alt held, WPF reports Key.System and puts the real key in SystemKey, so Alt + F
            // arrives here as F.
            var curKey = args.Key == Key.System ? args.SystemKey : args.Key;

            var curKeyIsNotAlt = curKey != Key.LeftAlt && curKey != Key.RightAlt;
            var curKeyIsNotShift = curKey != Key.LeftShift && curKey != Key.RightShift;
            var curKeyIsNotCtrl = curKey != Key.LeftCtrl && curKey != Key.RightCtrl;

            // A modifier pressed on its own skips every combination, so nothing is stored until a
            // non-modifier key arrives while at least one modifier is held.
            if (curKeyIsNotAlt && curKeyIsNotShift && curKeyIsNotCtrl)
            {
                // The checks run from three modifiers to two to one, and each returns, so the
                // widest match wins. Example: with Ctrl and Shift held and S pressed, the first
                // two tests fail and the third matches, storing "Ctrl + Shift + S"; with the
                // Ctrl-only test first, the result would be "Ctrl + S".
                if (ctrlIsPressed && altIsPressed && shiftIsPressed && curKeyIsNotAlt && curKeyIsNotShift && curKeyIsNotCtrl)
                {
                    str += "Ctrl + Shift + Alt + " + curKey.ToString();
                    ChangeHotKeyStr(tag, str);
                    return;
                }

                if (ctrlIsPressed && altIsPressed && curKeyIsNotCtrl && curKeyIsNotAlt)
                {
                    str += "Ctrl + Alt + " + curKey.ToString();
                    ChangeHotKeyStr(tag, str);
                    return;
                }

                if (ctrlIsPressed && shiftIsPressed && curKeyIsNotCtrl && curKeyIsNotShift)
                {
                    str += "Ctrl + Shift + " + curKey.ToString();
                    ChangeHotKeyStr(tag, str);
                    return;
                }

                if (curKeyIsNotAlt && curKeyIsNotShift && altIsPressed && shiftIsPressed)
                {
                    str += "Shift + Alt + " + curKey.ToString();
                    ChangeHotKeyStr(tag, str);
                    return;
                }

                if (ctrlIsPressed && curKeyIsNotCtrl)
                {
                    str += "Ctrl + " + curKey.ToString();
                    ChangeHotKeyStr(tag, str);
                    return;
                }

                if (altIsPressed && curKeyIsNotAlt)
                {
                    str += "Alt + " + curKey.ToString();
                    ChangeHotKeyStr(tag, str);
                    return;
                }

                if (shiftIsPressed && curKeyIsNotShift)
                {
                    str += "Shift + " + curKey.ToString();
                    ChangeHotKeyStr(tag, str);
                    return;
                }
            }
            // Reached when no combination matched. Backspace empties the box and the stored text
            // for the tag. Any other key, such as a letter pressed without a modifier or a lone
            // modifier, is marked handled so the TextBox does not take it.
            if (args.Key == Key.Back)
            {
                var textBox = args.Source as TextBox;
                if (textBox != null)
                {
                    textBox.Text = String.Empty;
                    ChangeHotKeyStr(tag, String.Empty);
                }
            }
            else
            {
                args.Handled = true;
            }

            #endregion
        }

        private void VoiceSettingHelpCommandImp()
        {
            Urls.OpenVoiceSettingHelp();
        }


        private void ResolutionHelpCommandImp()
        {
            Urls.OpenResolutionHelp();
        }

        /// <summary>
        /// 设置面板重置按钮的逻辑
        /// </summary>
        /// <param name="obj">string</param>
        private void ResetSettingCommandImp(object obj)
        {
            // The parameter names a group: "part1" to "part4" each reset one group, and null or
            // any other value does nothing. The reset runs synchronously on the application
            // dispatcher.
            if (obj == null) { return; }
            Application.Current.Dispatcher.Invoke(delegate
            {
                switch ((string)obj)
                {
                    case "part1":
                        ResetPart1();
                        break;
                    case "part2":
                        ResetPart2();
                        break;
                    case "part3":
                        ResetPart3();
                        break;
                    case "part4":
                        ResetPart4();
                        break;
                    default: break;
                }
            });
        }

        /// <summary>
        /// Resets the general switches. Each setter persists through OnSettingChange, so AutoRun
        /// false also calls AutoRunHelper.SelfRunning(false) and SetTopmost false clears the main
        /// window's Topmost. AutoRunExe and the language keep their values.
        /// </summary>
        private void ResetPart1()
        {
            //通用设置
            //开机自动运行
            //设置置顶
            //关闭时询问
            //硬件编解码
            AutoRun = false;
            SetTopmost = false;
            SetCloseConfirm = false;
            SetHardwareDecode = false;
        }


        /// <summary>
        /// Resets mirroring and advanced indexes to fixed positions, each persisted through
        /// OnSettingChange. AirplayIndex 1 is stored as AirPlay index 0 and is not the value that
        /// raises a tip. RecVoiceSetIndex is left to part 3.
        /// </summary>
        private void ResetPart2()
        {
            //镜像设置
            //airplay分辨率
            AirplayIndex = 1;
            //二手机镜像模式--鼠标类型
            CursorIndex = 0;
            //二手机分辨率
            PcMirrorResIndex = 1;
            //二手机码率
            BitrateIndex = 1;
            //二手机帧数
            FPSSetIndex = 1;
            //二手机声音
            VoiceSetIndex = 1;


            //高级设置
            //恢复冻结按键模式
            DecodeModeIndex = 1;
            //恢复冻结渲染模式
            RenderModeIndex = 1;
            //恢复冻结镜像模式
            MirrorModeIndex = 1;
        }

        /// <summary>
        /// Resets screenshot and recording settings, including both folders, to the
        /// FileDirectoryHelper defaults. The path setters write the folders to AppSettings.
        /// </summary>
        private void ResetPart3()
        {
            //截图设置
            //截图储存格式
            PicFormatIndex = 1;
            //截图储存方式
            PicSaveModeIndex = 1;
            //截图保存路径
            CurrentSaveImgFilePath = FileDirectoryHelper.DefaultOutputPicDirectory;

            //录制设置
            //保存格式
            VideoFormatIndex = 1;
            //录制画质
            VideoQualityIndex = 1;
            //录制声音
            RecVoiceSetIndex = 1;
            //录制方式
            VideoSaveModeIndex = 1;
            //录制保存路径
            CurrentSaveVideoFilePath = FileDirectoryHelper.DefaultOutputVideoDirectory;
        }

        /// <summary>
        /// Puts back the default shortcut texts, each stored through OnSettingChange if
        /// CanChangeHotKey accepts it, and only after that re-registers the hotkeys on the main
        /// window handle.
        /// </summary>
        private void ResetPart4()
        {
            //快捷键设置
            HotKeyFullScreen = SettingHelper.DefaultHotKeyFullScreen;
            HotKeyTopMost = SettingHelper.DefaultHotKeyTopMost;
            HotKeyScreenShot = SettingHelper.DefaultHotKeyScreenShot;
            HotKeySimpleMode = SettingHelper.DefaultHotKeySimpleMode;
            HotKeyHelper.InitHotKey(global::ZalveTec.MainWindow.Instance.Handle);
        }

        /// <summary>
        /// Pulls VIP choices back for accounts that are not activated. Example: AirplayIndex 3
        /// becomes 1 (stored 0), PcMirrorResIndex 2 becomes 1 and VideoQualityIndex 2 becomes 1,
        /// while BitrateIndex and FPSSetIndex are set to 1 whatever they held. ShowSettingTip is
        /// off while these run, so ShowTips's condition fails, and it is switched back on at the
        /// end.
        /// </summary>
        private void ResetVipSetting()
        {
            ShowSettingTip = false;
            if (AirplayIndex == 2 || AirplayIndex == 3)
            {
                AirplayIndex = 1;
            }
            if (PcMirrorResIndex == 2 || PcMirrorResIndex == 3)
            {
                PcMirrorResIndex = 1;
            }
            BitrateIndex = 1;
            FPSSetIndex = 1;
            if (VideoQualityIndex == 2)
            {
                VideoQualityIndex = 1;
            }
            ShowSettingTip = true;
        }

        protected override void ChangeLang()
        {
            base.ChangeLang();
            // After the base language change, the voice list is rebuilt and both voice indexes are
            // reapplied from AppSettings. The list goes first so that the indexes select items in
            // the new list.
            System.Windows.Application.Current.Dispatcher.Invoke(delegate
            {
                VoiceList = InitVoice();
                VoiceSetIndex = AppSettings.VoiceIndex;
                RecVoiceSetIndex = AppSettings.RecVoiceIndex;
            });
        }

        #region 初始化
        private List<ComboBoxInfo> InitLang()
        {
            // Makes one entry per non-null LangInfo, carrying its LanguageName and DisplayName.
            // Contains relies on ComboBoxInfo's own equality to skip repeats, and the order of
            // Lang.LangInfos is kept.
            List<ComboBoxInfo> list = new List<ComboBoxInfo>();
            foreach (LangInfo info in Lang.LangInfos)
            {
                if (info != null)
                {
                    ComboBoxInfo item = new ComboBoxInfo
                    {
                        LanguageName = info.LanguageName,
                        DisplayName = info.DisplayName
                    };
                    if (!list.Contains(item))
                    {
                        list.Add(item);
                    }
                }
            }
            return list;
        }

        private List<ComboBoxInfo> InitVoice()
        {
            // Wraps each audio input name in a ComboBoxInfo with only DisplayName set and skips
            // entries that ComboBoxInfo's equality reports as already present. The order of
            // GetAudioInputList is kept, and the stored voice indexes point into that order.
            var soundCaptures = SettingHelper.GetAudioInputList();
            List<ComboBoxInfo> list = new List<ComboBoxInfo>();
            foreach (var soundCapture in soundCaptures)
            {
                ComboBoxInfo item = new ComboBoxInfo
                {
                    DisplayName = soundCapture
                };
                if (!list.Contains(item))
                {
                    list.Add(item);
                }
            }
            return list;
        }

        private List<ComboBoxInfo> InitCursor()
        {
            // Same pattern for the cursor visibility texts from SettingHelper.GetCursorVbList;
            // CursorIndex points into this order.
            var cursorVisibilities = SettingHelper.GetCursorVbList();
            List<ComboBoxInfo> list = new List<ComboBoxInfo>();
            foreach (var cursorVisibility in cursorVisibilities)
            {
                ComboBoxInfo item = new ComboBoxInfo
                {
                    DisplayName = cursorVisibility
                };
                if (!list.Contains(item))
                {
                    list.Add(item);
                }
            }
            return list;
        }

        /// <summary>
        /// 根本语言名字获取对应下标
        /// </summary>
        private int GetIndex(string lang)
        {
            // Returns the position of the first entry whose LanguageName equals lang, compared
            // through lang's Equals, or 0 when the list is empty or nothing matches. Example: with
            // names A and B, B gives 1 and C gives 0.
            int result = 0;
            if (LanguageList.Count > 0)
            {
                for (int i = 0; i < LanguageList.Count; i++)
                {
                    if (lang.Equals(LanguageList[i].LanguageName))
                    {
                        return i;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 根据声音名称获取下标
        /// </summary>
        private int GetVoiceIndex(string voice)
        {
            // Same lookup over VoiceList by DisplayName: the first match's position, or 0 for an
            // empty list or no match.
            int result = 0;
            if (VoiceList.Count > 0)
            {
                for (int i = 0; i < VoiceList.Count; i++)
                {
                    if (voice.Equals(VoiceList[i].DisplayName))
                    {
                        return i;
                    }
                }
            }
            return result;
        }
        #endregion


        /// <summary>
        /// 设置更改后，修改配置文件
        /// </summary>
        /// <param name="name"></param>
        private void OnSettingChange([CallerMemberName] string name = "")
        {
            // Switches on the caller's member name supplied by CallerMemberName, so each case
            // label must match a property name exactly; a renamed property would fall through the
            // switch and stop persisting. Nothing is written while the constructor is loading.
            // Each write and its side effects run synchronously on the application dispatcher.
            if (loading) { return; }
            Application.Current.Dispatcher.Invoke(delegate
            {
                switch (name)
                {
                    case "AutoRun":
                        AppSettings.AutoStart = AutoRun;
                        AutoRunHelper.SelfRunning(AutoRun);
                        break;
                    case "AutoRunExe":
                        AppSettings.AutoRunExe = AutoRunExe;
                        TaskHelper.RunAdminExe(AutoRunExe);
                        break;
                    case "SetTopmost":
                        AppSettings.Topmost = SetTopmost;
                        global::ZalveTec.MainWindow.Instance.Topmost = SetTopmost;
                        break;
                    case "SetCloseConfirm":
                        AppSettings.CloseConfirm = SetCloseConfirm;
                        break;
                    case "SetHardwareDecode":
                        AppSettings.HardDecode = SetHardwareDecode;
                        break;
                    case "LangIndex":
                        // LangIndex must lie within LanguageList here. The name is stored first
                        // and then passed to the localization switch.
                        AppSettings.Language = LanguageList[LangIndex].LanguageName;
                        Localization.Localization.Instance.ChangeLanguage(AppSettings.Language);
                        break;
                    case "CursorIndex":
                        AppSettings.CursorIndex = CursorIndex;
                        break;
                    case "AirplayIndex":
                        // ShowTips compares against the value still in AppSettings, so it runs
                        // before the store. Example: a stored 1 shows as 2; picking 3 differs from
                        // 2, so the tip may show if enabled, and then 2 is stored.
                        if (AirplayIndex == 3)
                            this.ShowTips(AirplayIndex, AppSettings.AirPlayResolutionIndex + 1, SettingSource.AirPlayResolutionIndex);
                        AppSettings.AirPlayResolutionIndex = AirplayIndex - 1;
                        break;
                    case "BitrateIndex":
                        AppSettings.BitrateIndex = BitrateIndex;
                        break;
                    case "FPSSetIndex":
                        AppSettings.FPSSetIndex = FPSSetIndex;
                        break;
                    case "PcMirrorResIndex":
                        AppSettings.PcMirrorResolutionIndex = PcMirrorResIndex;
                        break;
                    case "VoiceSetIndex":
                        AppSettings.VoiceIndex = VoiceSetIndex;
                        break;
                    case "RecVoiceSetIndex":
                        AppSettings.RecVoiceIndex = RecVoiceSetIndex;
                        break;
                    case "DecodeModeIndex":
                        AppSettings.DecodeMode = DecodeModeIndex;
                        break;
                    case "RenderModeIndex":
                        AppSettings.RenderMode = RenderModeIndex;
                        break;
                    case "MirrorModeIndex":
                        AppSettings.MirrorMode = MirrorModeIndex;
                        break;
                    case "VideoFormatIndex":
                        AppSettings.VideoFormatIndex = VideoFormatIndex;
                        break;
                    case "VideoSaveModeIndex":
                        AppSettings.VideoSaveModeIndex = VideoSaveModeIndex;
                        break;
                    case "VideoQualityIndex":
                        AppSettings.VideoQualityIndex = VideoQualityIndex;
                        break;
                    case "CurrentSaveVideoFilePath":
                        AppSettings.SaveVideoDir = CurrentSaveVideoFilePath;
                        break;
                    case "PicFormatIndex":
                        AppSettings.PicturFormatIndex = PicFormatIndex;
                        break;
                    case "PicSaveModeIndex":
                        AppSettings.PictureSaveModeIndex = PicSaveModeIndex;
                        break;
                    case "CurrentSaveImgFilePath":
                        AppSettings.SavePicDir = CurrentSaveImgFilePath;
                        break;
                    case "HotKeyTopMost":
                        // Each hotkey text is stored only when CanChangeHotKey accepts it. An
                        // empty text clears the saved shortcut, a text with a modifier name
                        // replaces it, and any other text leaves the saved shortcut unchanged.
                        if (CanChangeHotKey(HotKeyTopMost))
                        {
                            AppSettings.HotKeyTopMost = HotKeyTopMost;
                        }

                        break;
                    case "HotKeyFullScreen":
                        if (CanChangeHotKey(HotKeyFullScreen))
                        {
                            AppSettings.HotKeyFullScreen = HotKeyFullScreen;
                        }

                        break;
                    case "HotKeyScreenShot":
                        if (CanChangeHotKey(HotKeyScreenShot))
                        {
                            AppSettings.HotKeyScreenShot = HotKeyScreenShot;
                        }

                        break;
                    case "HotKeySimpleMode":
                        if (CanChangeHotKey(HotKeySimpleMode))
                        {
                            AppSettings.HotKeySimpleMode = HotKeySimpleMode;
                        }

                        break;
                }
            });
        }

        private void ShowTips<T>(T newValue, T storedValue, SettingSource source)
        {
            // Opens a modal TipWindow owned by the main window when the new value differs from the
            // stored one, the flag NeedShowTip returns for the source is set, and ShowSettingTip
            // is true. ShowDialog blocks the caller, so the setting is written only after the tip
            // closes.
            if (!newValue.Equals(storedValue) && NeedShowTip(source) && ShowSettingTip)
            {
                TipWindow tip = new TipWindow();
                TipWindowViewModel model = new TipWindowViewModel(source);
                tip.DataContext = model;
                tip.Owner = global::ZalveTec.MainWindow.Instance;//添加对话框主人
                tip.ShowDialog();
            }
        }


        #region 辅助方法
        private bool NeedShowTip(SettingSource source)
        {
            // Maps each source to its AppSettings flag. A source not listed returns false, so no
            // tip is shown for it.
            switch (source)
            {
                case SettingSource.AirPlayResolutionIndex:
                    return AppSettings.AirPlayResCloseConfirm;
                case SettingSource.PcMirrorResolutionIndex:
                    return AppSettings.PcMirrorResCloseConfirm;
                case SettingSource.BitrateIndex:
                    return AppSettings.BitrateIndexCloseConfirm;
                case SettingSource.FPSSetIndex:
                    return AppSettings.FPSSetIndexCloseConfirm;
                case SettingSource.DecodeMode:
                    return AppSettings.DecodeModeCloseConfirm;
                case SettingSource.RenderMode:
                    return AppSettings.RenderModeCloseConfirm;
            }
            return false;
        }

        /// <summary>
        /// 判断能否更改快捷键
        /// </summary>
        private bool CanChangeHotKey(string str)
        {
            // Accepts null or empty, and any text that contains Ctrl, Shift or Alt anywhere.
            // Example: "Ctrl + F1" is accepted and "F1" is rejected.
            if (string.IsNullOrEmpty(str))
            {
                return true;
            }
            if (!string.IsNullOrEmpty(str)
                && hotKeyLists.Any(s => str.IndexOf(s) >= 0))
            {
                return true;
            }
            return false;
        }
        #endregion

    }






}
