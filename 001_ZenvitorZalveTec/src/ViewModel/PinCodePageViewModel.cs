/*
 * Backs the PIN-code connection page. It shows this machine's mirror code, network name and QR
 * image, and it accepts either a typed code or a device from the history list to connect to. The
 * cast then starts in the mode chosen by MirrorSelectedIndex: 0 share, 1 pull, 2 extend, matching
 * the tags it logs. The constructor loads localized text through ChangeLang, which also refreshes
 * network data through InitNet and builds the three mirror-type entries; it then wires commands,
 * static event handlers and a 3-second timer. Every connect attempt goes through
 * WXCastServiceMgr.WXCastAddMirrorDevice, where a returned id of 0 means failure and any other id
 * is handed to StartConnect. Network changes and the refresh event rerun InitNet on the UI
 * dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using log4net;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GalaSoft.MvvmLight.Command;
using Zenvitor.ZalveTec.Helper;
using System.Windows;
using Zenvitor.ZalveTec.Localization;
using System.Diagnostics;
using Zenvitor.ZalveTec.Models;
using Zenvitor.ZalveTec.AppClasses;
using Zenvitor.ZalveTec.Utils;
using System.Text;
using System.Windows.Threading;

namespace Zenvitor.ZalveTec.ViewModel
{
    public class PinCodePageViewModel : ViewModelBase
    {
        #region 私有成员

        /// <summary>
        /// Assigned in the constructor after ChangeLang has already run, so it is null during that
        /// first ChangeLang call.
        /// </summary>
        private ILog log;
        private double pinCodeFontSize;

        #endregion

        #region 属性
        /// <summary>
        /// 界面字体
        /// </summary>
        public double PinCodeFontSize
        {
            get { return pinCodeFontSize; }
            set { Set<double>(ref pinCodeFontSize, value); }
        }


        private string pinCodeTitle;

        /// <summary>
        /// The <see cref="PinCodeTitle" /> property's name.
        /// </summary>
        public string PinCodeTitle
        {
            get
            {
                return pinCodeTitle;
            }

            set
            {
                Set<string>(ref pinCodeTitle, value);
            }
        }

        private string currentWifi;
        /// <summary>
        /// The <see cref="CurrentWifi" /> property's name.
        /// </summary>
        public string CurrentWifi
        {
            get
            {
                return currentWifi;
            }

            set
            {
                Set<string>(ref currentWifi, value);
            }
        }
        private bool hasConnectedPage = false;
        /// <summary>
        /// The <see cref="HasConnectedPage" /> property's name.
        /// </summary>
        public bool HasConnectedPage
        {
            get { return hasConnectedPage; }
            set { Set<bool>(ref hasConnectedPage, value); }
        }

        private string wifiName;
        /// <summary>
        /// The <see cref="WifiName" /> property's name.
        /// </summary>
        public string WifiName
        {
            get
            {
                return wifiName;
            }

            set
            {
                Set<string>(ref wifiName, value);
            }
        }


        private string localPinCode;
        /// <summary>
        /// The <see cref="LocalPinCode" /> property's name.
        /// </summary>
        public string LocalPinCode
        {
            get
            {
                return localPinCode;
            }

            set
            {
                Set<string>(ref localPinCode, value);
            }
        }

        private string pinCode;
        /// <summary>
        /// The <see cref="PinCode" /> property's name.
        /// </summary>
        public string PinCode
        {
            get
            {
                return pinCode;
            }

            set
            {
                Set<string>(ref pinCode, value);
                // Long codes get a smaller font. A code of 8 or more characters gives 26; for
                // example "ABCD1234" has length 8, so 26. The six-character offline placeholder
                // "******" gives 40. The value must not be null, because Length is read right
                // after storing it.
                if (pinCode.Length > 7)
                {
                    PinCodeFontSize = 26;
                }
                else
                {
                    PinCodeFontSize = 40;
                }
            }
        }

        private string pinCodeGuide;

        /// <summary>
        /// The <see cref="PinCodeGuide" /> property's name.
        /// </summary>
        public string PinCodeGuide
        {
            get
            {
                return pinCodeGuide;
            }

            set
            {
                Set<string>(ref pinCodeGuide, value);
            }
        }

        private bool connecting;

        /// <summary>
        /// The <see cref="Connecting" /> property's name.
        /// </summary>
        public bool Connecting
        {
            get
            {
                return connecting;
            }

            set
            {
                Set<bool>(ref connecting, value);
            }
        }

        private string connectingTip;

        /// <summary>
        /// The <see cref="ConnectingTip" /> property's name.
        /// </summary>
        public string ConnectingTip
        {
            get
            {
                return connectingTip;
            }

            set
            {
                Set<string>(ref connectingTip, value);
            }
        }

        private bool connectingError;

        /// <summary>
        /// The <see cref="ConnectingError" /> property's name.
        /// </summary>
        public bool ConnectingError
        {
            get
            {
                return connectingError;
            }

            set
            {
                Set<bool>(ref connectingError, value);
            }
        }

        private bool showConnectingTip;

        /// <summary>
        /// The <see cref="ShowConnectingTip" /> property's name.
        /// </summary>
        public bool ShowConnectingTip
        {
            get
            {
                return showConnectingTip;
            }

            set
            {
                Set<bool>(ref showConnectingTip, value);
            }
        }

        /// <summary>
        /// Reason for the last failed attempt. ConnectingCommandImp resets it to NoError before
        /// each background attempt and derives ConnectingError from it afterwards.
        /// </summary>
        private PushError pushErrorCode;

        /// <summary>
        /// The <see cref="PushErrorCode" /> property's name.
        /// </summary>
        public PushError PushErrorCode
        {
            get
            {
                return pushErrorCode;
            }

            set
            {
                Set<PushError>(ref pushErrorCode, value);
            }
        }

        private bool inputEnabled;

        /// <summary>
        /// The <see cref="InputEnabled" /> property's name.
        /// </summary>
        public bool InputEnabled
        {
            get
            {
                return inputEnabled;
            }

            set
            {
                Set<bool>(ref inputEnabled, value);
            }
        }

        /// <summary>
        /// Set true only after a code connection returns a non-zero id, and reset to false at the
        /// start of every attempt.
        /// </summary>
        private bool inputClear;

        /// <summary>
        /// The <see cref="InputClear" /> property's name.
        /// </summary>
        public bool InputClear
        {
            get
            {
                return inputClear;
            }

            set
            {
                Set<bool>(ref inputClear, value);
            }
        }
        private string cantConnectPrefix;

        /// <summary>
        /// The <see cref="CantConnectPrefix" /> property's name.
        /// </summary>
        public string CantConnectPrefix
        {
            get
            {
                return cantConnectPrefix;
            }

            set
            {
                Set<string>(ref cantConnectPrefix, value);
            }
        }

        private string cantConnectHyperStr;

        /// <summary>
        /// The <see cref="CantConnectHyperStr" /> property's name.
        /// </summary>
        public string CantConnectHyperStr
        {
            get
            {
                return cantConnectHyperStr;
            }

            set
            {
                Set(ref cantConnectHyperStr, value);
            }
        }
        private string cantConnectHyperStr1;

        /// <summary>
        /// The <see cref="CantConnectHyperStr1" /> property's name.
        /// </summary>
        public string CantConnectHyperStr1
        {
            get
            {
                return cantConnectHyperStr1;
            }

            set
            {
                Set(ref cantConnectHyperStr1, value);
            }
        }
        private string cantConnectSuffix;

        /// <summary>
        /// The <see cref="CantConnectSuffix" /> property's name.
        /// </summary>
        public string CantConnectSuffix
        {
            get
            {
                return cantConnectSuffix;
            }

            set
            {
                Set(ref cantConnectSuffix, value);
            }
        }
        private string cantConnectSuffix1;

        /// <summary>
        /// The <see cref="CantConnectSuffix1" /> property's name.
        /// </summary>
        public string CantConnectSuffix1
        {
            get
            {
                return cantConnectSuffix1;
            }

            set
            {
                Set(ref cantConnectSuffix1, value);
            }
        }
        /// <summary>
        /// Starts true. AddDeviceCommand sets it false; BackHistoryCommand and a successful code
        /// connection set it back to true.
        /// </summary>
        private bool choosePinCode;

        /// <summary>
        /// The <see cref="ChoosePinCode" /> property's name.
        /// </summary>
        public bool ChoosePinCode
        {
            get
            {
                return choosePinCode;
            }

            set
            {
                Set<bool>(ref choosePinCode, value);
            }
        }

        private string noDeviceAdd;

        public string NoDeviceAdd
        {
            get
            {
                return noDeviceAdd;
            }

            set
            {
                Set<string>(ref noDeviceAdd, value);
            }
        }


        private string noDeviceAddMore;

        public string NoDeviceAddMore
        {
            get
            {
                return noDeviceAddMore;
            }

            set
            {
                Set<string>(ref noDeviceAddMore, value);
            }
        }

        private ImageSource qrCodeImg;
        public ImageSource QrCodeImg
        {
            get { return qrCodeImg; }
            set { Set<ImageSource>(ref qrCodeImg, value); }
        }

        private bool isNetworkAvailable;
        /// <summary>
        /// The <see cref="IsNetworkAvailable" /> property's name.
        /// </summary>
        public bool IsNetworkAvailable
        {
            get
            {
                return isNetworkAvailable;
            }

            set
            {
                Set<bool>(ref isNetworkAvailable, value);
            }
        }

        private Brush pinCodeBorderColor;
        public Brush PinCodeBorderColor
        {
            get { return pinCodeBorderColor; }
            set { Set<Brush>(ref pinCodeBorderColor, value); }
        }

        private string deviceName;

        /// <summary>
        /// The <see cref="DeviceName" /> property's name.
        /// </summary>
        public string DeviceName
        {
            get
            {
                return deviceName;
            }

            set
            {
                Set<string>(ref deviceName, value);
            }
        }

        private bool hasHistoryDevice;
        /// <summary>
        /// The <see cref="HasHistoryDevice" /> property's name.
        /// </summary>
        public bool HasHistoryDevice
        {
            get
            {
                return hasHistoryDevice;
            }

            set
            {
                Set<bool>(ref hasHistoryDevice, value);
            }
        }

        /// <summary>
        /// Built by InitMirrorTypes on each ChangeLang. Entry i carries MirrorType i, so
        /// MirrorSelectedIndex indexes it directly in ShowMirrorTypeLayout.
        /// </summary>
        private List<MirrorTypeInfo> mirrorTypes;
        /// <summary>
        /// The <see cref="MirrorTypes" /> property's name.
        /// </summary>
        public List<MirrorTypeInfo> MirrorTypes
        {
            get
            {
                return mirrorTypes;
            }

            set
            {
                Set<List<MirrorTypeInfo>>(ref mirrorTypes, value);
            }
        }

        private int mirrorSelectedIndex;

        /// <summary>
        /// The <see cref="MirrorSelectedIndex" /> property's name.
        /// </summary>
        public int MirrorSelectedIndex
        {
            get
            {
                return mirrorSelectedIndex;
            }

            set
            {
                // The layout refresh runs after the new value is stored, so every assignment,
                // including -1, passes through the range check in ShowMirrorTypeLayout.
                Set<int>(ref mirrorSelectedIndex, value);
                ShowMirrorTypeLayout();
            }
        }

        /// <summary>
        /// A reversed copy of WXCastServiceMgr.ConnectedDeviceInfos, replaced as a whole list
        /// whenever the history changes instead of being edited in place.
        /// </summary>
        private List<DeviceInfo> deviceHistoryLists;

        /// <summary>
        /// The <see cref="DeviceHistoryLists" /> property's name.
        /// </summary>
        public List<DeviceInfo> DeviceHistoryLists
        {
            get
            {
                return deviceHistoryLists;
            }

            set
            {
                Set<List<DeviceInfo>>(ref deviceHistoryLists, value);
            }
        }

        private DeviceInfo selectedDevice;


        /// <summary>
        /// The <see cref="SelectedDevice" /> property's name.
        /// </summary>
        public DeviceInfo SelectedDevice
        {
            get
            {
                return selectedDevice;
            }

            set
            {
                Set<DeviceInfo>(ref selectedDevice, value);
            }
        }

        /// <summary>
        /// Raised both by a failed history connection and by a failed extend-mode monitor add. It
        /// is cleared when the timer ticks or by the close command.
        /// </summary>
        private bool deviceHistoryConnectError;


        /// <summary>
        /// The <see cref="DeviceHistoryConnectError" /> property's name.
        /// </summary>
        public bool DeviceHistoryConnectError
        {
            get
            {
                return deviceHistoryConnectError;
            }

            set
            {
                Set<bool>(ref deviceHistoryConnectError, value);
            }
        }

        /// <summary>
        /// Kept equal to AppSettings.LockMirrorCode. The lock and unlock commands write both the
        /// setting and this property.
        /// </summary>
        private bool lockMirrorCode;
        /// <summary>
        /// The <see cref="LockMirrorCode" /> property's name.
        /// </summary>
        public bool LockMirrorCode
        {
            get
            {
                return lockMirrorCode;
            }

            set
            {
                Set<bool>(ref lockMirrorCode, value);
            }
        }


        private string historyErrorSuff;
        /// <summary>
        /// The <see cref="HistoryErrorSuff" /> property's name.
        /// </summary>
        public string HistoryErrorSuff
        {
            get
            {
                return historyErrorSuff;
            }

            set
            {
                Set<string>(ref historyErrorSuff, value);
            }
        }

        private string historyErrorPre;
        /// <summary>
        /// The <see cref="HistoryErrorPre" /> property's name.
        /// </summary>
        public string HistoryErrorPre
        {
            get
            {
                return historyErrorPre;
            }

            set
            {
                Set<string>(ref historyErrorPre, value);
            }
        }

        private string historyErrorHyper;
        /// <summary>
        /// The <see cref="HistoryErrorHyper" /> property's name.
        /// </summary>
        public string HistoryErrorHyper
        {
            get
            {
                return historyErrorHyper;
            }

            set
            {
                Set<string>(ref historyErrorHyper, value);
            }
        }


        private string gifPath;
        /// <summary>
        /// The <see cref="GifPath" /> property's name.
        /// </summary>
        public string GifPath
        {
            get
            {
                return gifPath;
            }

            set
            {
                Set<string>(ref gifPath, value);
            }
        }

        private string rightMirrorType;
        /// <summary>
        /// The <see cref="RightMirrorType" /> property's name.
        /// </summary>
        public string RightMirrorType
        {
            get
            {
                return rightMirrorType;
            }

            set
            {
                Set<string>(ref rightMirrorType, value);
            }
        }

        private string rightMirrorDescribe;
        /// <summary>
        /// The <see cref="RightMirrorDescribe" /> property's name.
        /// </summary>
        public string RightMirrorDescribe
        {
            get
            {
                return rightMirrorDescribe;
            }

            set
            {
                Set<string>(ref rightMirrorDescribe, value);
            }
        }

        #endregion 属性


        #region 命令

        /// <summary>
        /// Receives the code typed by the user as its parameter.
        /// </summary>
        public RelayCommand<string> ConnectingCommand { get; private set; }

        public RelayCommand<string> CantConnectCommand { get; private set; }
        public RelayCommand ConnectUsCommand { get; private set; }

        public RelayCommand HelpCommand { get; private set; }

        public RelayCommand SelfCodeErrorCommand { get; private set; }

        public RelayCommand ClearErrorCommand { get; private set; }

        public RelayCommand AddDeviceCommand { get; private set; }

        public RelayCommand BackHistoryCommand { get; private set; }

        /// <summary>
        /// The parameter must be a DeviceInfo; DeviceHistoryChooseCommandImp casts it directly.
        /// </summary>
        public RelayCommand<object> DeviceHistoryChooseCommand { get; private set; }

        public RelayCommand UnlockMirrorCodeCommand { get; private set; }

        public RelayCommand LockMirrorCodeCommand { get; private set; }

        public RelayCommand CloseHistoryConnectErrorCommand { get; private set; }
        #endregion 命令


        /// <summary>
        /// Initializes a new instance of the PinCodePageViewModel class.
        /// </summary>
        public PinCodePageViewModel()
        {
            // Must run first. It fills MirrorTypes, which ShowMirrorTypeLayout indexes once
            // MirrorSelectedIndex is assigned a value from 0 to 2 at the end of this constructor.
            // It also fetches the code and network name through InitNet.
            ChangeLang();

            LockMirrorCode = AppSettings.LockMirrorCode;

            PushErrorCode = PushError.NoError;

            ConnectingCommand = new RelayCommand<string>(ConnectingCommandImp);

            CantConnectCommand = new RelayCommand<string>(CantConnectCommandImp);

            ConnectUsCommand = new RelayCommand(ConnectUsCommandImp);

            HelpCommand = new RelayCommand(HelpCommandImp);

            SelfCodeErrorCommand = new RelayCommand(SelfCodeErrorCommandImp);

            AddDeviceCommand = new RelayCommand(AddDeviceCommandImp);

            BackHistoryCommand = new RelayCommand(BackHistoryCommandImp);

            DeviceHistoryChooseCommand = new RelayCommand<object>(DeviceHistoryChooseCommandImp);

            UnlockMirrorCodeCommand = new RelayCommand(UnlockMirrorCodeCommandImp);

            LockMirrorCodeCommand = new RelayCommand(LockMirrorCodeCommandImp);

            CloseHistoryConnectErrorCommand = new RelayCommand(CloseHistoryConnectErrorCommandImp);
            ClearErrorCommand = new RelayCommand(ClearErrorCommandImp);

            InputEnabled = false;

            InputClear = false;
            Connecting = false;

            // Overwrites the NoError set above, so the page starts with SelfPinCode as its error
            // kind while ConnectingError is still false.
            PushErrorCode = PushError.SelfPinCode;

            log = LogManager.GetLogger(typeof(PinCodePageViewModel));

            ChoosePinCode = true;
            // Both network events share one handler. NetworkChange raises them off the UI thread,
            // which is why InitNet marshals its work through Application.Current.Dispatcher.
            NetworkChange.NetworkAddressChanged += NetworkChange_NetworkAddressChanged;
            NetworkChange.NetworkAvailabilityChanged += NetworkChange_NetworkAddressChanged;

            DeviceName = ProductNameHelper.UserName;
            // These static events hold a reference to this instance for as long as the handlers
            // stay subscribed.
            DelegateHelper.OnDeviceNameChanged += DeviceNameChanged;

            DelegateHelper.OnRefreshNetCode += RefreshNetCode;

            DeviceHistoryConnectError = false;

            // The history is shown in reverse of the service's order; for example, [A, B, C]
            // becomes [C, B, A]. HasHistoryDevice follows the resulting count.
            var historyList = WXCastServiceMgr.ConnectedDeviceInfos?.ToList();
            if (historyList.Count > 0) historyList.Reverse();
            DeviceHistoryLists = historyList;
            HasHistoryDevice = DeviceHistoryLists.Count > 0;
            DelegateHelper.OnDeviceListChanged += DeviceHistoryListChanged;

            // Not started here. Failures start it, and the first tick stops it, so the error
            // banner stays for about 3 seconds for each failure.
            timer = new DispatcherTimer();
            timer.Tick += Timer_Tick;
            timer.Interval = new TimeSpan(0, 0, 0, 3);
            // Expand builds open on the extend layout (index 2), all others on share (index 0).
            // MirrorTypes already exists at this point because ChangeLang ran first.
            MirrorSelectedIndex = AppSettings.IsExpandVersion ? 2 : 0;
        }

        private void ShowMirrorTypeLayout()
        {
            // Values outside 0 to 2, such as the -1 that ChangeLang assigns briefly, leave the
            // layout untouched.
            if (MirrorSelectedIndex >= 0 && MirrorSelectedIndex <= 2)
            {
                // The GIF name follows the index; for example, index 1 gives mirrorType1.gif.
                GifPath = $"pack://application:,,,/Resources/Gif/mirrorType{MirrorSelectedIndex}.gif";
                RightMirrorType = MirrorTypes[MirrorSelectedIndex].MirrorTypeName;
                RightMirrorDescribe = MirrorTypes[MirrorSelectedIndex].MirrorTypeDetail;
                // Invoke blocks the caller until the full collection has finished on the UI
                // thread.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    GC.Collect();
                });
            }
        }

        /// <summary>
        /// Handler for DelegateHelper.OnRefreshNetCode; it rebuilds the code, network name and QR
        /// image.
        /// </summary>
        private void RefreshNetCode()
        {
            InitNet();
        }

        private void ClearErrorCommandImp()
        {
            ConnectingError = false;
        }

        private DispatcherTimer timer;

        /// <summary>
        /// Hides the history or extend error and stops the timer, so each Start produces at most
        /// one tick.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            DeviceHistoryConnectError = false;
            timer.Stop();
        }
        /// <summary>
        /// Lets the user dismiss the error before the 3 seconds pass. The timer is stopped so a
        /// later tick does not act on a newer error.
        /// </summary>
        private void CloseHistoryConnectErrorCommandImp()
        {
            DeviceHistoryConnectError = false;
            timer.Stop();
        }

        private void LockMirrorCodeCommandImp()
        {
            // The setting is written before the code is requested, because the request's second
            // argument is read back from AppSettings.
            AppSettings.LockMirrorCode = true;

            LockMirrorCode = true;
            // The second argument is the negation of the lock setting, so locking passes false and
            // unlocking passes true.
            PinCode = WXCastServiceMgr.WXCastGetMirrorCode(0, !AppSettings.LockMirrorCode);
        }

        private void UnlockMirrorCodeCommandImp()
        {
            AppSettings.LockMirrorCode = false;

            LockMirrorCode = false;
            PinCode = WXCastServiceMgr.WXCastGetMirrorCode(0, !AppSettings.LockMirrorCode);
        }

        private void DeviceHistoryListChanged()
        {
            // Same rebuild as in the constructor: a reversed copy of the service's list, with
            // HasHistoryDevice taken from its count.
            var historyList = WXCastServiceMgr.ConnectedDeviceInfos?.ToList();
            if (historyList.Count > 0) historyList.Reverse();
            DeviceHistoryLists = historyList;
            HasHistoryDevice = DeviceHistoryLists.Count > 0;
        }

        private void DeviceHistoryChooseCommandImp(object obj)
        {
            // Logs the mode before attempting: 0 logs share, 2 logs extend, and any other index
            // logs pull.
            BehaviorData.AddEventEX("PasskeyConnectPage", "castTo", MirrorSelectedIndex == 0 ? "share" : (MirrorSelectedIndex == 2 ? "extend" : "pull"));

            // Any other argument type throws InvalidCastException, and a null argument fails when
            // IP is read.
            var device = (DeviceInfo)obj;
            // History devices are added by IP address instead of by code. An id of 0 counts as
            // failure, the same as for a typed code.
            var id = WXCastServiceMgr.WXCastAddMirrorDevice(device.IP);
            if (id == 0)
            {
                DeviceHistoryConnectError = true;
                timer.Start();
                BehaviorData.AddEventEX("PasskeyConnectPage", "bySearch", "0");
            }
            else
            {
                BehaviorData.AddEventEX("PasskeyConnectPage", "bySearch", "1");
                // StartConnect runs on a background task, so navigation and stream setup do not
                // block the command.
                Task.Factory.StartNew(() =>
                {
                    StartConnect(id);
                });
            }
        }

        /// <summary>
        /// Creates fresh entries each call, so names and details follow the current language. The
        /// list order must stay 0 share, 1 get, 2 expand, because StartConnect, the GIF names and
        /// the logged tags all use the same indexes.
        /// </summary>
        private List<MirrorTypeInfo> InitMirrorTypes()
        {
            return new List<MirrorTypeInfo>
            {
                new MirrorTypeInfo
                {
                    MirrorTypeImage = ImageResFileHelper.GetMulianSvgImage("shareIcon"),
                    MirrorTypeName = LangEx.Get("shareMyScreen"),
                    MirrorTypeDetail = LangEx.Get("shareMyScreen1"),
                    MirrorTypeDetailImage =ImageResFileHelper.GetMulianSvgImage("shareScreen"),
                    ImageWidth =165,
                    ImageHeight =69,
                    MirrorType = 0,
                },
                new MirrorTypeInfo
                {
                    MirrorTypeImage = ImageResFileHelper.GetMulianSvgImage("getIcon"),
                    MirrorTypeName = LangEx.Get("getOtherScreen"),
                    MirrorTypeDetail = LangEx.Get("getOtherScreen1"),
                    MirrorTypeDetailImage =ImageResFileHelper.GetMulianSvgImage("getScreen"),
                    ImageWidth =190,
                    ImageHeight =66,
                    MirrorType = 1,
                },
                new MirrorTypeInfo
                {
                    MirrorTypeImage = ImageResFileHelper.GetMulianSvgImage("expandIcon"),
                    MirrorTypeName = LangEx.Get("expandMyScreen"),
                    MirrorTypeDetail = LangEx.Get("expandMyScreen1"),
                    MirrorTypeDetailImage =ImageResFileHelper.GetMulianSvgImage("expandScreen"),
                    ImageWidth =160,
                    ImageHeight =58,
                    MirrorType = 2,
                }
            };
        }

        private void BackHistoryCommandImp()
        {
            ChoosePinCode = true;
        }

        private void AddDeviceCommandImp()
        {
            ChoosePinCode = false;
        }


        private void DeviceNameChanged()
        {
            DeviceName = ProductNameHelper.UserName;
        }


        /// <summary>
        /// Shared by both the address-changed and the availability-changed events; the arguments
        /// are ignored.
        /// </summary>
        private void NetworkChange_NetworkAddressChanged(object sender, EventArgs e)
        {
            InitNet();
        }

        private void ConnectUsCommandImp()
        {
            BehaviorData.AddEventEX("PasskeyConnectPage", "customerService", "1");
            // Logs the click before opening the help page.
            Urls.OpenEnterpriseHelp();
        }

        private void HelpCommandImp()
        {
            Process.Start(Urls.GetHelp("faq/how-to-use-windows-letsview.html"));
        }
        /// <summary>
        /// Reloads all localized text, then refreshes network data and rebuilds MirrorTypes.
        /// ViewModelBase can call it again when the language changes.
        /// </summary>
        protected override void ChangeLang()
        {
            PinCodeTitle = LangEx.Get("title");

            CurrentWifi = LangEx.Get("CurrentWifi");
            LocalPinCode = LangEx.Get("localPincode");
            PinCodeGuide = LangEx.Get("PinCodeGuide");

            ConnectingTip = LangEx.Get("Loading");
            // The help text is split on '#' with empty pieces dropped. For example, "A#B#C#D"
            // gives four pieces: prefix A, link B, suffix C, second link D, while
            // CantConnectSuffix1 keeps its old value. With fewer than four pieces, none of these
            // five properties change.
            var arr = LangEx.Get("ConnectHelp").Split(new char[] { '#' }).Where(o => !string.IsNullOrEmpty(o)).ToArray();
            if (arr.Length > 3)
            {
                CantConnectPrefix = arr[0];
                CantConnectHyperStr = arr[1];
                CantConnectSuffix = arr[2];
                CantConnectHyperStr1 = arr[3];
                if (arr.Length > 4)
                {
                    CantConnectSuffix1 = arr[4];
                }
            }


            // At least two pieces are needed (prefix and link); a third piece becomes the suffix.
            // With fewer, the history error texts are left as they were.
            var arrHistoryError = LangEx.Get("ConnectQuestion1").Split(new char[] { '#' }).Where(o => !string.IsNullOrEmpty(o)).ToArray();
            if (arrHistoryError.Length > 1)
            {
                HistoryErrorPre = arrHistoryError[0];
                HistoryErrorHyper = arrHistoryError[1];
                if (arrHistoryError.Length > 2)
                {
                    HistoryErrorSuff = arrHistoryError[2];
                }
            }

            // The first piece is the main no-device text, and the optional second piece is the
            // follow-up text.
            var arrDeviceNotFound = LangEx.Get("deviceNotFoundTips").Split(new char[] { '#' }).Where(o => !string.IsNullOrEmpty(o)).ToArray();
            if (arrDeviceNotFound.Length > 0)
            {
                NoDeviceAdd = arrDeviceNotFound[0];
                if (arrDeviceNotFound.Length > 1)
                {
                    NoDeviceAddMore = arrDeviceNotFound[1];
                }
            }


            InitNet();
            // The index is saved before MirrorTypes is replaced. It is then set to -1 and back, so
            // the final assignment is always a change of value. Because -1 is out of range, only
            // the second assignment redraws the layout, this time from the new-language entries.
            var index = MirrorSelectedIndex;
            MirrorTypes = InitMirrorTypes();
            ShowMirrorTypeLayout();
            MirrorSelectedIndex = -1;
            MirrorSelectedIndex = index;
        }

        /// <summary>
        /// "1", "2" and "3" each log a different event and any other value logs nothing, but every
        /// value opens the CantConnect expander page.
        /// </summary>
        private void CantConnectCommandImp(string str)
        {
            switch (str)
            {
                case "1":
                    BehaviorData.AddEventEX("PasskeyConnectPage", "cantConnect", "1");
                    break;
                case "2":
                    BehaviorData.AddEventEX("PasskeyConnectPage", "listingSolution", "1");
                    break;
                case "3":
                    BehaviorData.AddEventEX("PasskeyConnectPage", "solution", "1");
                    break;
                default:
                    break;
            }
            ExpanderHelper.ShowExpanderPage(ExpanderContentEnum.CantConnect);
        }

        /// <summary>
        /// Shows the own-code error without any connect attempt.
        /// </summary>
        private void SelfCodeErrorCommandImp()
        {
            ConnectingError = true;
            PushErrorCode = PushError.SelfPinCode;
        }

        /// <summary>
        /// The self-code check and the logging run on the caller's thread; the connection itself
        /// runs in a background task.
        /// </summary>
        private void ConnectingCommandImp(string code)
        {
            try
            {
                BehaviorData.AddEventEX("PasskeyConnectPage", "startConnect", "1");
                BehaviorData.AddEventEX("PasskeyConnectPage", "castTo", MirrorSelectedIndex == 0 ? "share" : (MirrorSelectedIndex == 2 ? "extend" : "pull"));
                BehaviorData.AddEventEX("PasskeyConnectPage", "loginStatus", Account.IsLogged ? "1" : "0");

                ConnectingError = false;
                InputClear = false;
                // Entering this machine's own code is rejected before any connect attempt. The
                // check ignores case. It throws if code is null.
                if (code.ToLower() == PinCode.ToLower())
                {
                    BehaviorData.AddEventEX("PasskeyConnectPage", "statusCast", "0");
                    BehaviorData.AddEventEX("PasskeyConnectPage", "reasonFailed", "owncode");

                    ShowConnectingTip = true;
                    ConnectingError = true;
                    PushErrorCode = PushError.SelfPinCode;
                    BehaviorData.AddEventEX("PasskeyConnectPage", "byCode", "0");
                    return;
                }
                // An exception inside this task is not seen by the surrounding catch, which only
                // covers the synchronous part above.
                Task.Factory.StartNew(() =>
                {
                    Connecting = true;
                    PushErrorCode = PushError.NoError;
                    // The code is upper-cased before being sent, so "ab12cd" and "AB12CD" reach
                    // the service the same way.
                    var id = WXCastServiceMgr.WXCastAddMirrorDevice(code.ToUpper());
                    if (id == 0)
                    {
                        PushErrorCode = PushError.ErrorCode;
                    }
                    else
                    {
                        InputClear = true;
                    }
                    Connecting = false;
                    // The error flag is derived from PushErrorCode, which was reset to NoError at
                    // the start of this task.
                    ConnectingError = PushErrorCode != PushError.NoError;
                    if (ConnectingError)
                    {
                        BehaviorData.AddEventEX("PasskeyConnectPage", "byCode", "0");
                        BehaviorData.AddEventEX("PasskeyConnectPage", "statusCast", "0");
                        switch (PushErrorCode)
                        {
                            case PushError.ErrorCode:
                                BehaviorData.AddEventEX("PasskeyConnectPage", "reasonFailed", "error");
                                break;
                            case PushError.TimeOut:
                                BehaviorData.AddEventEX("PasskeyConnectPage", "reasonFailed", "noresponse");
                                break;
                            case PushError.Refused:
                                BehaviorData.AddEventEX("PasskeyConnectPage", "reasonFailed", "refused");
                                break;
                            default:
                                break;
                        }
                        ShowConnectingTip = true;
                    }
                    else
                    {
                        BehaviorData.AddEventEX("PasskeyConnectPage", "byCode", "1");
                        StartConnect(id);
                        // After a successful start, the page returns to the ChoosePinCode view.
                        ChoosePinCode = true;
                    }
                });
            }
            catch (Exception ex)
            {
                log.ErrorFormat("push window error :{0}", ex.Message);
            }

        }

        /// <summary>
        /// Dispatches on the currently selected mode, not on any mode stored with the device, so
        /// changing the selection while a background attempt runs changes what StartConnect does.
        /// </summary>
        private void StartConnect(int id)
        {
            switch (MirrorSelectedIndex)
            {
                case 0:
                    // Share mode opens the PushConnected page for this id. It then records the id
                    // in preConnectedInfo only if the id is not there yet, so an existing entry is
                    // left as it is.
                    NavigationServiceHelper.NavigateToPage(FrameType.PushConnected, true, id);

                    if (!WXCastServiceMgr.preConnectedInfo.ContainsKey(id))
                    {
                        WXCastServiceMgr.preConnectedInfo.Add(id, true);
                    }
                    break;
                case 1:
                    // Pull mode asks the service to pull the remote stream for this id.
                    WXCastServiceMgr.PullStream(id);
                    break;
                case 2:
                    // A negative sourceId means adding the monitor failed, and the shared history
                    // error with its 3-second timer is shown.
                    var sourceId = WXCastLib.WXAddMonitor();
                    if (sourceId >= 0)
                    {
                        // Extend mode sets the extended-screen flag and captures the new monitor's
                        // source before marking and pushing the window to the device.
                        WXCastServiceMgr.MirrorScreenEx = true;
                        BehaviorData.AddEventEX("PasskeyConnectPage", "startScreenEx", "1");
                        WXCastServiceMgr.ScreenCapture(sourceId);
                        WXCastServiceMgr.SetPushOutFlag(id);
                        WXCastServiceMgr.PushWindow(id);
                    }
                    else
                    {
                        DeviceHistoryConnectError = true;
                        timer.Start();
                    }
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// 初始化网络
        /// </summary>
        private void InitNet(bool refresh = false)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                var ips = NetHelper.GetAddressIP();
                if (ips.Count > 0)
                {
                    IsNetworkAvailable = true;
                    var ip = NetHelper.GetMostLikelyUsingIP(ips);
                    // A fixed literal returned by GetSSIDofIP is replaced with the localized
                    // WiredNetwork text; any other result is shown as returned.
                    WifiName = "以太网".Equals(NetHelper.GetSSIDofIP(ip)) ? LangEx.Get("WiredNetwork") : NetHelper.GetSSIDofIP(ip);
                    // The code follows the lock setting, just as in the lock and unlock commands.
                    // The setting copy kept in AppSettings.PinCode is only updated while a network
                    // is present.
                    PinCode = WXCastServiceMgr.WXCastGetMirrorCode(0, !AppSettings.LockMirrorCode);
                    AppSettings.PinCode = PinCode;
                    QrCodeImg = GetQrImage(PinCode);
                }
                else
                {
                    IsNetworkAvailable = false;
                    WifiName = LangEx.Get("NetworkNone");
                    PinCode = "******";
                    QrCodeImg = ImageResFileHelper.GetMulianSvgImage("outOfNet");
                }
            });
        }


        /// <summary>
        /// 获取二维码
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        private ImageSource GetQrImage(string code)
        {
            // Encodes a link of the form "{QrCodeUrl}?code={code}"; for example, code "ABC123"
            // gives QrCodeUrl followed by "?code=ABC123".
            var qrCodeImage = QRCodeHelper.GenerateQRCodeImage(string.Format("{0}?code={1}", Urls.QrCodeUrl, code));
            // Converts the generated bitmap into a WPF BitmapSource through a GDI bitmap handle,
            // so it can be bound as an ImageSource.
            return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(qrCodeImage.GetHbitmap(),
                IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }




        #region 投屏窗口
        private List<ComboBoxInfo> windowList;
        private int windowIndex;

        public List<ComboBoxInfo> WindowList
        {
            get { return windowList; }
            set { Set<List<ComboBoxInfo>>(ref windowList, value); }
        }

        public int WindowIndex
        {
            get { return windowIndex; }
            set { Set<int>(ref windowIndex, value); }
        }

        /// <summary>
        /// Plain indexing: an index outside WindowList throws ArgumentOutOfRangeException, and a
        /// null list throws as well.
        /// </summary>
        public ComboBoxInfo GetWindowByIndex(int index)
        {
            return WindowList[index];
        }
        /// <summary>
        /// Decodes the bytes as UTF-8.
        /// </summary>
        private string GetStringByByte(byte[] bytes)
        {
            return Encoding.UTF8.GetString(bytes);
        }
        #endregion
    }
}
