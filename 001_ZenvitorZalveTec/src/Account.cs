/*
 * Fronts the shared Passport singleton for account state, purchase dialogs and promotional pop-ups
 * in a WPF app. Initialize should run first: it hooks Passport events to this class's own events
 * and starts a background download of a promotional image. The purchase and promote methods check
 * activation state and once-per-day timestamps kept in AppSettings before showing anything. They
 * set the main view model's ShowMask around each modal window. Accepting a coupon or promote
 * window leads on to the internal purchase window.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;
using Zenvitor.ZalveTec.AppClasses;
using Zenvitor.ZalveTec.ViewModel;
using Zenvitor.ZalveTec.Views;
using Zenvitor.CommUtilities.Native;
using Zenvitor.CommUtilities.Native.Passport;
using Application = System.Windows.Application;

namespace Zenvitor.ZalveTec
{
    class Account
    {
        /// <summary>
        /// Passed to the purchase window when IsChineseRegion is true; CouponCodeOut is used
        /// otherwise.
        /// </summary>
        public const string CouponCode = "M3E9SCVG";

        public const string CouponCodeOut = "QZK7CHKW";

        /// <summary>
        /// Calling this twice subscribes the Passport handlers again, so each Passport event would
        /// then raise this class's events twice.
        /// </summary>
        public static void Initialize()
        {
            InitPassport();

            GetPromoteInfo();
        }

        /// <summary>
        /// 当前是订阅账号还是付费账号
        /// </summary>
        public static string UserType
        {
            // A logged-in account maps its license type to "Free", "Pro" or "Business", and any
            // other license value falls back to "Free".
            get
            {
                if (IsLogged)
                {
                    switch (Passport.Instance.ProductLicenseType)
                    {
                        case PassportInfo.ProductLicenseType.Free:
                            return "Free";
                        case PassportInfo.ProductLicenseType.Pro:
                            return "Pro";
                        case PassportInfo.ProductLicenseType.Business:
                            return "Business";
                        default:
                            return "Free";
                    }
                }

                return "Notlogin";
            }
        }

        public static Passport PassportLocalInfo => Passport.Instance;

        /// <summary>
        /// 当前订阅账号是月付费还是年付费
        /// </summary>
        public static bool MonthType => Passport.Instance.PassportLicenseType == PassportInfo.PassportLicenseType.VipMonth;

        /// <summary>
        /// Both events start with an empty handler, so raising them with no outside subscribers
        /// cannot throw.
        /// </summary>
        public static event Action PassportActivatedStatusChanged = () => { };

        public static event Action PassportLoginedStatusChanged = () => { };

        /// <summary>
        /// 获取当前账号的ID
        /// </summary>
        public static string UserId => Passport.Instance.UserId;

        /// <summary>
        /// 是否已经激活
        /// </summary>
        public static bool IsActived => Passport.Instance.IsActive;

        /// <summary>
        /// 是否已经登录
        /// </summary>
        public static bool IsLogged => Passport.Instance.IsLogin;

        /// <summary>
        /// 登录账户邮箱
        /// </summary>
        public static string Email => Passport.Instance.Email;

        /// <summary>
        /// 账户头像链接
        /// </summary>
        public static string AvatarUrl => Passport.Instance.AvatarUrl;

        public static bool IsChineseRegion => Config.IsChineseRegion;

        /// <summary>
        /// 打开账户弹窗
        /// </summary>
        /// <param name="handle">控件句柄</param>
        public static void Display(int handle = -1)
        {
            // Opens the account window whether or not a user is logged in.
            Passport.Instance.ShowAccountWindow(false);
        }

        public static void DisplayLogin(int handle = -1)
        {
            // Unlike Display, this does nothing once a user is logged in.
            if (!IsLogged)
            {
                Passport.Instance.ShowAccountWindow(false);
            }
        }

        /// <summary>
        /// 弹出购买弹窗
        /// </summary>
        /// <param name="index">0:家庭版，1：标准版（免费版）</param>
        /// <param name="source">打开付费版窗口的来源</param>
        /// <param name="handle">控件句柄</param>
        public static void ShowPurchaseWindow(int index = 0, string source = "", int handle = -1)
        {
            // Logged before any dialog, so every call records its source, even when the coupon
            // step is skipped.
            BehaviorData.AddEventEX("VipPurchase", "paySource", source);

            // The static counter persists for the process lifetime. On an inactive account, every
            // second call resets it and becomes a candidate for the coupon window. For example,
            // call 2 qualifies, call 3 sets it to 1 and skips, and call 4 qualifies again.
            count++;

            bool isUseCouponCode = false;
            if (!IsActived && count >= 2)
            {
                count = 0;

                // At most one coupon window per day. The timestamp is saved before the dialog
                // opens, so a dialog that fails still starts the one-day wait.
                if (DateTime.Now.Ticks - AppSettings.LatestShowCouponCode >= TimeSpan.TicksPerDay)
                {
                    AppSettings.LatestShowCouponCode = DateTime.Now.Ticks;
                    var win = new CouponCodeWindow();
                    win.DataContext = new CouponWindowViewModel(null);
                    try
                    {
                        win.Owner = global::ZalveTec.MainWindow.Instance;
                    }
                    catch (Exception ex)
                    {
                        // If assigning the owner throws, the window centers on the screen instead.
                        win.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    }

                    try
                    {
                        ViewModelLocator.Instance.Main.ShowMask = true;
                        // ShowDialog returns a nullable bool; a null result makes .Value throw,
                        // which the catch turns into no coupon.
                        isUseCouponCode = win.ShowDialog().Value;
                        ViewModelLocator.Instance.Main.ShowMask = false;
                    }
                    catch (Exception ex)
                    {
                        isUseCouponCode = false;
                    }
                    finally
                    {
                        // Clears the mask on every path, including when the dialog throws.
                        ViewModelLocator.Instance.Main.ShowMask = false;
                    }
                }
            }

            if (isUseCouponCode)
            {
                var couponCode = IsChineseRegion ? CouponCode : CouponCodeOut;
                Passport.Instance.ShowInternalPurchaseWindow(index, source, couponCode, true);
            }
            else
            {
                Passport.Instance.ShowInternalPurchaseWindow(index, source, "", true);
            }
        }


        /// <summary>
        /// 打开第二个购买弹窗
        /// </summary>
        public static void ShowPurchaseDiscountWindow()
        {
            // Activated accounts never see the discount window.
            if (IsActived)
            {
                return;
            }

            // Dispatcher.Invoke runs the delegate on the UI thread and waits for it, so this can
            // be called from a background thread.
            Application.Current.Dispatcher.Invoke(delegate
            {
                ViewModelLocator.Instance.Main.ShowMask = true;
                Passport.Instance.OpenPurchaseDiscountWindow(false);
                ViewModelLocator.Instance.Main.ShowMask = false;
            });
        }

        private static void InitPassport()
        {
            Passport.Instance.OnPassportPurchased += delegate (OrderInfo orderInfo, string sourceFrom)
            {
                BehaviorData.AddEventEX("VipPurchase", "paySuccessful", sourceFrom);
            };

            // Both the initial info load and later activation changes raise
            // PassportActivatedStatusChanged, so subscribers refresh in either case.
            Passport.Instance.OnPassportInfoLoaded += delegate
            {
                PassportActivatedStatusChanged();
            };

            Passport.Instance.OnPassportActivatedStatusChanged += delegate (Passport o, EventArgs e)
            {
                PassportActivatedStatusChanged();
            };

            Passport.Instance.OnPassportLoginedStatusChanged += Instance_OnPassportLoginedStatusChanged;
        }

        private static void Instance_OnPassportLoginedStatusChanged(Passport sender, EventArgs e)
        {
            PassportLoginedStatusChanged?.Invoke();
        }

        /// <summary>
        /// Set to true only after PromotePic has been fully decoded and frozen; ShowPromoteLocal
        /// checks it before using the image.
        /// </summary>
        private static bool IsDownLoaded = false;

        private static BitmapImage PromotePic = null;

        public static void GetPromoteInfo()
        {
            // Runs on a thread-pool task so the network request does not block the caller. Any
            // download or decode exception is swallowed, leaving IsDownLoaded false, and
            // ShowPromoteLocal then never shows a window.
            System.Threading.Tasks.Task.Factory.StartNew(delegate ()
            {
                var pInfo = Passport.Instance.GetPromoteInfo(false, false);
                if (pInfo != null)
                {
                    string url = pInfo.image_url_default;
                    if (!string.IsNullOrEmpty(url))
                    {
                        try
                        {
                            System.Net.WebClient web = new System.Net.WebClient();
                            byte[] arr = web.DownloadData(url);

                            PromotePic = new BitmapImage();
                            using (var mStream = new MemoryStream(arr))
                            {
                                mStream.Position = 0;
                                PromotePic.BeginInit();
                                PromotePic.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                                // OnLoad reads all pixels during EndInit, so the stream can be
                                // disposed when the using block ends.
                                PromotePic.CacheOption = BitmapCacheOption.OnLoad;
                                PromotePic.UriSource = null;
                                PromotePic.StreamSource = mStream;
                                PromotePic.EndInit();
                            }
                            // Freezing lets the bitmap, created on the worker thread, be used by
                            // the window on the UI thread.
                            PromotePic.Freeze();
                            IsDownLoaded = true;
                        }
                        catch
                        {
                        }
                    }
                }

            });
        }

        private static int count = 0;
        /// <summary>
        /// Shows the custom coupon window carrying the downloaded image. Index 1 checks
        /// LatestShowTime and sets NeedNotifyLogin; any other index checks LatestDisconnectTime.
        /// Each path shows at most once a day, and the delegate returns before setting the mask
        /// when the day has not passed.
        /// </summary>
        public static void ShowPromoteLocal(int index = 1)
        {
            if (IsActived || !IsDownLoaded)
            {
                return;
            }

            Application.Current.Dispatcher.Invoke(delegate
            {
                if (index == 1)
                {
                    if (DateTime.Now.Ticks - AppSettings.LatestShowTime >= TimeSpan.TicksPerDay)
                    {
                        AppSettings.NeedNotifyLogin = true;
                        // The timestamp is stored before the window opens, so a dismissed or
                        // failed window still waits a full day.
                        AppSettings.LatestShowTime = DateTime.Now.Ticks;
                        ViewModelLocator.Instance.Main.ShowMask = true;
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    if (DateTime.Now.Ticks - AppSettings.LatestDisconnectTime >= TimeSpan.TicksPerDay)
                    {
                        AppSettings.LatestDisconnectTime = DateTime.Now.Ticks;
                        ViewModelLocator.Instance.Main.ShowMask = true;
                    }
                    else
                    {
                        return;
                    }
                }

                try
                {
                    var win = new CouponCodeWindow();
                    win.DataContext = new CouponWindowViewModel(PromotePic);
                    try
                    {
                        win.Owner = global::ZalveTec.MainWindow.Instance;
                    }
                    catch (Exception e)
                    {
                        win.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    }
                    // Only a true result counts as acceptance; false or null just closes.
                    var res = win.ShowDialog();
                    if (res.HasValue && res.Value)
                    {
                        // Routed through ShowPurchaseWindow, which also increments count and may
                        // show a coupon window of its own first.
                        ShowPurchaseWindow(0, "promote_window");
                    }
                }
                catch
                {
                }

                // Reached after the try/catch, so the mask is cleared even when the window throws.
                ViewModelLocator.Instance.Main.ShowMask = false;
            });
        }
        /// <summary>
        /// Uses the same once-a-day rules as ShowPromoteLocal, but opens Passport's own promote
        /// window and needs no downloaded image.
        /// </summary>
        public static void ShowPromoteWindow(int index = 1)
        {
            if (IsActived)
            {
                return;
            }

            Application.Current.Dispatcher.Invoke(delegate
            {
                // The mask is set before the day check, so it is set and cleared even when no
                // window opens.
                ViewModelLocator.Instance.Main.ShowMask = true;

                if (index == 1)
                {
                    if (DateTime.Now.Ticks - AppSettings.LatestShowTime >= TimeSpan.TicksPerDay)
                    {
                        AppSettings.NeedNotifyLogin = true;
                        AppSettings.LatestShowTime = DateTime.Now.Ticks;
                        Passport.Instance.OpenPromoteWindow(false, true);
                    }
                }
                else
                {
                    if (DateTime.Now.Ticks - AppSettings.LatestDisconnectTime >= TimeSpan.TicksPerDay)
                    {
                        AppSettings.LatestDisconnectTime = DateTime.Now.Ticks;
                        Passport.Instance.OpenPromoteWindow(false, true);
                    }
                }
                ViewModelLocator.Instance.Main.ShowMask = false;

            });
        }
    }
}
