/*
 * Backs a dialog where the user picks a whole screen or a single window to share, and sets some
 * sharing options. InitLists splits the entries from WXCastServiceMgr.PushWindowInfos into a
 * screen list and a window list. The two selection properties clear each other, so at most one
 * item stays selected. PushCommand re-reads the entries, starts a screen or window capture,
 * records behaviour events and reports the outcome through WindowResult. Sharing a single window
 * needs an activated account, and the voice and allow-control choices are written back to
 * AppSettings through OnSettingChange.
 */
using Zenvitor.ZalveTec.AppClasses;
using Zenvitor.ZalveTec.Localization;
using Zenvitor.ZalveTec.Models;
using GalaSoft.MvvmLight.Command;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;

namespace Zenvitor.ZalveTec.ViewModel
{
    internal class ChoosePushWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Null until a command runs; false means cancelled or nothing was shared, true means a
        /// capture was started and accepted.
        /// </summary>
        private bool? windowResult;

        public bool? WindowResult
        {
            get { return windowResult; }
            set { Set(ref windowResult, value); }
        }

        private bool isPcConnect;

        public bool IsPcConnect
        {
            get { return isPcConnect; }
            set { Set(ref isPcConnect, value); }
        }

        private bool isChooseWindow;

        public bool IsChooseWindow
        {
            // When the account is activated this always reads false, whatever was last assigned.
            get { return isChooseWindow && !Account.IsActived; }
            set { Set(ref isChooseWindow, value); }
        }

        private string preStr;

        public string PreStr
        {
            get { return preStr; }
            set { Set(ref preStr, value); }
        }

        private string sufStr;

        public string SufStr
        {
            get { return sufStr; }
            set { Set(ref sufStr, value); }
        }

        private ImageSource deskImage;

        public ImageSource DeskImage
        {
            get { return deskImage; }
            set { Set(ref deskImage, value); }
        }

        private string deskTitle;

        public string DeskTitle
        {
            get { return deskTitle; }
            set { Set(ref deskTitle, value); }
        }

        private string deskDescribe;

        public string DeskDescribe
        {
            get { return deskDescribe; }
            set { Set(ref deskDescribe, value); }
        }

        private string windowTitle;

        public string WindowTitle
        {
            get { return windowTitle; }
            set { Set(ref windowTitle, value); }
        }

        private ImageSource windowImage;

        public ImageSource WindowImage
        {
            get { return windowImage; }
            set { Set(ref windowImage, value); }
        }

        private string update;

        public string Update
        {
            get { return update; }
            set { Set(ref update, value); }
        }

        private string windowDescribe;

        public string WindowDescribe
        {
            get { return windowDescribe; }
            set { Set(ref windowDescribe, value); }
        }

        private string share;

        public string Share
        {
            get { return share; }
            set { Set(ref share, value); }
        }

        private List<PushWindowInfo> deskLists;

        public List<PushWindowInfo> DeskLists
        {
            get { return deskLists; }
            set
            {
                Set(ref deskLists, value);
            }
        }

        private List<PushWindowInfo> windowLists;

        public List<PushWindowInfo> WindowLists
        {
            get { return windowLists; }
            set
            {
                Set(ref windowLists, value);
            }
        }

        private PushWindowInfo deskSelectedItem;

        public PushWindowInfo DeskSelectedItem
        {
            get { return deskSelectedItem; }
            set
            {
                // Clearing the other selection first matters because that setter sets
                // DeskSelectedItem to null and IsChooseWindow to true. Example: window W is
                // selected and the user picks desk D. WindowSelectedItem = null runs W's setter,
                // which briefly sets IsChooseWindow to true. The next line then puts it back to
                // false before D is stored.
                if (deskSelectedItem != value)
                {
                    WindowSelectedItem = null;
                    IsChooseWindow = false;
                    Set(ref deskSelectedItem, value);
                }
            }
        }

        private PushWindowInfo windowSelectedItem;

        public PushWindowInfo WindowSelectedItem
        {
            get { return windowSelectedItem; }
            set
            {
                // This mirrors DeskSelectedItem. The nested DeskSelectedItem = null call sets
                // IsChooseWindow to false, so the true assignment has to come after it.
                if (windowSelectedItem != value)
                {
                    DeskSelectedItem = null;
                    IsChooseWindow = true;
                    Set(ref windowSelectedItem, value);
                }
            }
        }

        private bool isReverse;

        public bool IsReverse
        {
            get => isReverse;
            set
            {
                Set(ref isReverse, value);
            }
        }

        private bool windowListEnabled;

        public bool WindowListEnabled
        {
            get { return windowListEnabled; }
            set { Set(ref windowListEnabled, value); }
        }

        private ImageSource littleVipIcon;

        public ImageSource LittleVipIcon
        {
            get { return littleVipIcon; }
            set { Set(ref littleVipIcon, value); }
        }

        private ImageSource shareVipIcon;

        public ImageSource ShareVipIcon
        {
            get { return shareVipIcon; }
            set { Set(ref shareVipIcon, value); }
        }

        private ImageSource allowControlTipIcon;

        public ImageSource AllowControlTipIcon
        {
            get { return allowControlTipIcon; }
            set { Set(ref allowControlTipIcon, value); }
        }

        private int voiceSetIndex;

        public int VoiceSetIndex
        {
            get { return voiceSetIndex; }
            set
            {
                Set(ref voiceSetIndex, value);
                // Negative values, such as -1 when no item is selected, are stored but not
                // persisted. OnSettingChange receives "VoiceSetIndex" through CallerMemberName.
                if (value >= 0)
                {
                    OnSettingChange();
                }
            }
        }

        private List<ComboBoxInfo> voiceList;

        public List<ComboBoxInfo> VoiceList
        {
            get { return voiceList; }
            set { Set(ref voiceList, value); }
        }

        private bool isAllowControl;

        public bool IsAllowControl
        {
            get => isAllowControl;
            set
            {
                // Persists only on a real change, so the constructor's assignment from AppSettings
                // writes nothing when the value already matches the field.
                if (isAllowControl != value)
                {
                    Set(ref isAllowControl, value);
                    OnSettingChange();
                }
            }
        }

        public RelayCommand PushCommand { get; set; }

        public RelayCommand CloseCommand { get; set; }

        public RelayCommand UpdateCommand { get; set; }

        /// <summary>
        /// InitLang runs before InitLists, and both run before the first desk item is selected,
        /// because that selection reads DeskLists. If there are no screen entries, DeskSelectedItem
        /// stays null.
        /// </summary>
        public ChoosePushWindowViewModel()
        {
            PushCommand = new RelayCommand(PushCommandImp);
            CloseCommand = new RelayCommand(CloseCommandImp);
            UpdateCommand = new RelayCommand(UpdateCommandImp);

            InitLang();
            InitLists();

            IsAllowControl = AppSettings.AllowControl;

            // Icon images are loaded by resource name from ImageResFileHelper.
            DeskImage = ImageResFileHelper.GetMulianSvgImage("deskIcon");
            WindowImage = ImageResFileHelper.GetMulianSvgImage("windowIcon");
            LittleVipIcon = ImageResFileHelper.GetPngImage("littleVipIcon");
            ShareVipIcon = ImageResFileHelper.GetMulianSvgImage("shareVipIcon");
            AllowControlTipIcon = ImageResFileHelper.GetMulianSvgImage("allowControlTipIcon");
            // The window list is enabled only for activated accounts, and the event handler keeps
            // this in sync when activation changes.
            WindowListEnabled = Account.IsActived;
            Account.PassportActivatedStatusChanged += Account_PassportActivatedStatusChanged;

            DeskSelectedItem = DeskLists.FirstOrDefault();
        }

        private void UpdateCommandImp()
        {
            // Opens the purchase window with SharePagePro as the source, for the upgrade prompt.
            Account.ShowPurchaseWindow(0, PaySource.SharePagePro.ToString(), -1);
        }

        private void Account_PassportActivatedStatusChanged()
        {
            // The activation event's thread is not fixed here, so the bound property is updated on
            // the UI dispatcher.
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                WindowListEnabled = Account.IsActived;
            });
        }

        private void CloseCommandImp()
        {
            WindowResult = false;
        }

        protected override void ChangeLang()
        {
            // Re-reads every localized string, and also rebuilds VoiceList and re-applies
            // VoiceIndex.
            base.ChangeLang();

            InitLang();
        }

        private void InitLists()
        {
            // The existing lists are emptied before being replaced with fresh lists built from the
            // refreshed entries.
            DeskLists?.Clear();
            WindowLists?.Clear();
            WXCastServiceMgr.GetPushWindowInfos();
            DeskLists = WXCastServiceMgr.PushWindowInfos.Where(o => o.IsScreen)?.ToList();
            // Windows are the non-screen entries, minus any whose WindowName contains the
            // SearchHost core-window marker.
            WindowLists = WXCastServiceMgr.PushWindowInfos.Where(o => !o.IsScreen && !(o.WindowName.Contains("Windows.UI.Core.CoreWindow:SearchHost.exe")))?.ToList();
        }

        private void InitLang()
        {
            // The localized string is split on '#', and a leading '#' makes split[0] empty.
            // Example: "#A#B" splits to ["", "A", "B"], giving IsReverse true, PreStr "A" and
            // SufStr "B". "A#B" gives IsReverse false, PreStr "A" and SufStr "B". The string must
            // contain at least one '#', or two when it starts with one.
            IsReverse = false;
            var str = LangEx.Get("sharedContentSelect");
            var split = str.Split('#');
            IsReverse = str.StartsWith("#");
            PreStr = IsReverse ? split[1] : split[0];
            SufStr = IsReverse ? split[2] : split[1];
            DeskTitle = LangEx.Get("screen");
            DeskDescribe = LangEx.Get("allScreenContent");
            WindowTitle = LangEx.Get("window");
            WindowDescribe = LangEx.Get("privateScreenSharing");
            Update = LangEx.Get("upgradePro");
            Share = LangEx.Get("share");
            // The list is rebuilt before the index is set so that the index refers to the new
            // list. Setting an index of 0 or more also writes it back to AppSettings.VoiceIndex.
            VoiceList = InitVoice();
            VoiceSetIndex = AppSettings.VoiceIndex;
        }

        /// <summary>
        /// 正在获取窗口时 清空已获取的列表信息
        /// </summary>
        private void ClearThumbLists()
        {
            // Runs synchronously on the UI dispatcher, so the lists are empty before WindowResult
            // is set afterwards.
            Application.Current.Dispatcher.Invoke(() =>
            {
                DeskLists?.Clear();
                WindowLists?.Clear();
            });
        }

        private void PushCommandImp()
        {
            // With nothing selected, the dialog result is false and no capture or event is
            // recorded.
            if (WindowSelectedItem == null && DeskSelectedItem == null)
            {
                WindowResult = false;
                return;
            }

            var item = WindowSelectedItem ?? DeskSelectedItem;
            // The entries are re-read so that a window closed since the list was built is
            // detected. A missing item falls back to the first screen entry, and First throws if
            // there is none.
            WXCastServiceMgr.GetPushWindowInfos();
            if (!WXCastServiceMgr.IsWindowExist(item))
            {
                item = WXCastServiceMgr.PushWindowInfos.First(o => o.IsScreen);//默认第一屏
            }
            WXCastServiceMgr.SetPushWindowInfo(item);

            if (item != null)
            {
                var vipType = Account.IsLogged ? (Account.IsActived ? "1" : "0") : "2";//0=非会员，1=会员，2=游客
                BehaviorData.AddEventEX("ShareScreenPage", "shareButtonWindow", vipType);
                if (item.IsScreen)
                {
                    // Screen 0 is logged as "screen1" and any other screen index as "screen2".
                    BehaviorData.AddEventEX("ShareScreenPage", "shareButton", item.Screen == 0 ? "screen1" : "screen2");
                    WXCastServiceMgr.ScreenCapture(item.Screen);
                    ViewModelLocator.Instance.Main.ShowMaskInner = false;
                    ClearThumbLists();
                    WindowResult = true;
                }
                else
                {
                    BehaviorData.AddEventEX("ShareScreenPage", "shareButton", "window");
                    // The window capture is requested before the activation check. The dispatcher
                    // callback then decides whether the share is accepted.
                    WXCastServiceMgr.WindowCapture(item.WindowName);
                    Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        // A non-activated account sees the purchase window. Activation is read
                        // again afterwards, and only an activated account gets WindowResult true;
                        // otherwise a "notVip" failure is recorded.
                        if (!Account.IsActived)
                        {
                            Account.ShowPurchaseWindow(0, PaySource.SharePageWindowShare.ToString(), -1);
                        }

                        ViewModelLocator.Instance.Main.ShowMaskInner = false;
                        if (Account.IsActived)
                        {
                            ClearThumbLists();
                            WindowResult = true;
                        }
                        else
                        {
                            BehaviorData.AddEventEX("ShareScreenPage", "shareFailed", "notVip");
                        }
                    });
                }
            }

            //pc音效方式
            BehaviorData.AddEventEX("ShareScreenPage", "Pcsound", VoiceSetIndex.ToString());
        }

        /// <summary>
        /// name defaults to the calling member's name, so each setter passes its own property name.
        /// Unknown names do nothing. The write runs synchronously on the UI dispatcher.
        /// </summary>
        private void OnSettingChange([CallerMemberName] string name = "")
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                switch (name)
                {
                    case nameof(VoiceSetIndex):
                        AppSettings.VoiceIndex = VoiceSetIndex;
                        break;
                    case nameof(IsAllowControl):
                        AppSettings.AllowControl = IsAllowControl;
                        break;
                }
            });
        }

        private List<ComboBoxInfo> InitVoice()
        {
            var list = new List<ComboBoxInfo>();
            // Each audio input name becomes one entry. Duplicates are skipped according to
            // ComboBoxInfo's equality as used by List.Contains.
            foreach (var item in SettingHelper.GetAudioInputList())
            {
                var c = new ComboBoxInfo { DisplayName = item };
                if (!list.Contains(c))
                    list.Add(c);
            }

            return list;
        }
    }
}
