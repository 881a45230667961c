/*
 * Code-behind for the pin-code page, reused through a static instance. It focuses the pin-code
 * input when the page loads or becomes visible and shows guide tours through GuideDialogWindow. On
 * load with the ShowGuideTip setting on, it clears the setting and runs the QR-code entry tour as
 * a modal dialog; only after that dialog closes does it start a silent update check. Each tour
 * builds a list of GuideModel steps that point at controls on this page or the main window and
 * shows them over MainWindow.Instance. Two of the tours increment a settings counter once the
 * dialog has closed.
 */
using ZalveTec;
using Zenvitor.ZalveTec.Controls;
using Zenvitor.ZalveTec.Localization;
using Zenvitor.ZalveTec.ViewModel;
using System.Collections.Generic;
using System.Windows;
using Zenvitor.CommUtilities.Native;

namespace Zenvitor.ZalveTec.Views
{
    /// <summary>
    /// PinCodePage.xaml 的交互逻辑
    /// </summary>
    public partial class PinCodePage
    {
        /// <summary>
        /// Created lazily by GetInstance. The constructor is public, so separate instances can
        /// still be made directly.
        /// </summary>
        public static PinCodePage Instance = null;
        private static bool canShow = false;
        public static PinCodePage GetInstance(bool canShowGuide = false)
        {
            // The flag is overwritten on every call, even when the existing instance is returned.
            canShow = canShowGuide;
            if (Instance == null)
                Instance = new PinCodePage();
            return Instance;
        }

        public PinCodePage()
        {
            InitializeComponent();
            Loaded += PinCodePage_Loaded;
            DataContext = new PinCodePageViewModel();
        }

        private async void PinCodePage_Loaded(object sender, RoutedEventArgs e)
        {
            // The short delay lets the page finish loading before focus is set on the pin-code
            // control.
            await System.Threading.Tasks.Task.Delay(50);
            pincode.SetFocus();
            if (AppSettings.ShowGuideTip)
            {
                // The setting is cleared before the tour starts, so the tour does not run again
                // when the page loads a second time.
                AppSettings.ShowGuideTip = false;
                // The tour's ShowDialog blocks until the tour closes, so the update check runs
                // only afterwards.
                InitQrCodePageGuide(); 
                Updater.CheckSilent();
            }
        }

        private void pinCodeParent_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (pinCodeParent.Visibility == Visibility.Visible)
            {
                // Focus is queued on the dispatcher rather than set inside the visibility-change
                // handler, so it runs after the change has been processed.
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    pincode.Focusable = true;
                    pincode.Focus();
                    System.Windows.Input.Keyboard.Focus(pincode);

                });
            }
        }

        /// <summary>
        /// 投屏码入口引导引导
        /// </summary>
        private void InitPinCodePageGuide()
        {
            IList<GuideModel> guideModelList = new List<GuideModel>
            {
                new GuideModel
                {
                    ButtonContent = ImageResFileHelper.GetMulianSvgImage("nextNormal"),
                    ButtonPress = ImageResFileHelper.GetMulianSvgImage("nextPress"),
                    TipText = LangEx.Get("ConnectCodeTips1"),
                    TotalStep = 2,
                    Step = 1,
                    UserControl = tbPinGuide
                },
                new GuideModel
                {
                    Step = 2,
                    TotalStep = 2,
                    TipText = LangEx.Get("ConnectCodeTips2"),
                    SecondTip = LangEx.Get("ConnectCodeTips3"),
                    ButtonContent = ImageResFileHelper.GetMulianSvgImage("doneNormal"),
                    ButtonPress = ImageResFileHelper.GetMulianSvgImage("donePress"),
                    UserControl = pincode,
                    ShowCheckbox = true
                }
            };
            // Shown modally over the main window, so the counter below increases only after the
            // tour closes.
            GuideDialogWindow guideDialog = new GuideDialogWindow(MainWindow.Instance, guideModelList);
            guideDialog.ShowDialog();
            AppSettings.ShowPinCodeGuide++;
        }

        /// <summary>
        /// 二维码入口引导
        /// </summary>
        private void InitQrCodePageGuide()
        {
            IList<GuideModel> guideModelList = new List<GuideModel>();

            // The first step cannot be closed directly while a second step may follow. The else
            // branch below lifts this when the first step turns out to be the only one.
            guideModelList.Add(new GuideModel
            {
                TotalStep = 2,
                Step = 1,
                TipText = LangEx.Get("SwitchTips1"),
                SecondTip = LangEx.Get("SwitchTips2"),
                CanDirectClose = false,
                UserControl = cbb
            });

            // The second step points at the main window's USB workspace item. It is added only
            // when the main window exists and returns that item.
            var usbContainer = MainWindow.Instance != null ? MainWindow.Instance.GetWorkspaceItem(FrameType.Usb) : null;
            if (usbContainer != null)
            {
                guideModelList.Add(new GuideModel
                {
                    TotalStep = 2,
                    Step = 2,
                    IsNear = true,
                    TipText = LangEx.Get("usbControlGuideTip1"),
                    SecondTip = LangEx.Get("usbControlGuideTip2"),
                    CanDirectClose = true,
                    UserControl = usbContainer
                });
            }
            else
            {
                // 没有USB区域时，只展示第一步，仍允许直接关闭
                guideModelList[0].TotalStep = 1;
                guideModelList[0].CanDirectClose = true;
            }
            GuideDialogWindow guideDialog = new GuideDialogWindow(MainWindow.Instance, guideModelList);
            guideDialog.ShowDialog();
            AppSettings.ShowQrCodeGuide++;

        }
        /// <summary>
        /// 二维码页面引导
        /// </summary>
        private void InitQrCodeHelpGuide()
        {
            // A single step of the QR-code tip type, anchored on qrHelp. It carries download QR
            // images for Android and iOS and shows a help link instead of the checkbox.
            IList<GuideModel> guideModelList = new List<GuideModel>
            {
                new GuideModel
                {
                    ButtonContent = ImageResFileHelper.GetMulianSvgImage("doneNormal"),
                    ButtonPress = ImageResFileHelper.GetMulianSvgImage("donePress"),
                    TotalStep = 1,
                    Step = 1,
                    ShowHyper = false,
                    AndroidQRImage = QRCodeHelper.GetAndroidDownloadImage(),
                    IOSQRImage = QRCodeHelper.GetIOSDownloadImage(),
                    ShowCheckbox = false,
                    ShowHelpHyper = true,
                    ShowQrCodeGrid = true,
                    UserControl = qrHelp,
                    GuideType = StepTip.TipType.QrCode,
                    CanDirectClose = true
                }
            };
            GuideDialogWindow guideDialog = new GuideDialogWindow(MainWindow.Instance, guideModelList);
            guideDialog.ShowDialog();
        }

        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
