using System;
using System.Collections.Generic;
using ZalveTec;

namespace Zenvitor.ZalveTec.AppClasses
{
    /// <summary>
    /// 用户数据统计
    /// </summary>
    public class BehaviorData
    {
        /// <summary>
        /// 每次启动letsview
        /// </summary>
        public const string StartLetsView = "StartLetsView";
        /// <summary>
        /// These are const fields, so C# copies their values into every compiled caller; changing
        /// one requires rebuilding the code that uses it. Short key strings such as "source1" or
        /// "start" repeat across groups, so a key's value alone does not identify its group.
        /// </summary>
        public const string StartLetsView_success = "success"; //成功启动次数
        public const string StartLetsView_exposeHomePage = "exposeHomePage";  //创教入驻页展示
        public const string StartLetsView_successExit = "successExit";  //成功启动后退出次数

        /// <summary>
        /// 模块点击
        /// </summary>
        public const string ClickModule = "ClickModule";
        public const string ClickModule_mirror = "mirror"; //屏幕投射
        public const string ClickModule_remote = "remote"; //远程控制
        public const string ClickModule_drawing = "drawing"; //远程协助

        /// <summary>
        /// 配对页展示和操作
        /// </summary>
        public const string PasskeyConnectPage = "PasskeyConnectPage";
        public const string PasskeyConnectPage_startConnect = "startConnect"; //开始连接次数
        public const string PasskeyConnectPage_statusCast = "statusCast"; //投射状态
        public const string PasskeyConnectPage_reasonFailed = "reasonFailed"; //失败原因
        public const string PasskeyConnectPage_loginStatus = "loginStatus"; //点击进入页面获取用户登录状态
        public const string PasskeyConnectPage_solution = "solution"; //解决方案
        public const string PasskeyConnectPage_customerService = "customerService"; //联系客服
        public const string PasskeyConnectPage_screenEx = "startScreenEx"; //屏幕扩展
        public const string PasskeyConnectPage_byCode = "byCode";  //pin code方式
        public const string PasskeyConnectPage_byHistory = "byHistory"; //历史记录
        public const string PasskeyConnectPage_bySearch = "bySearch"; //直连方式
        public const string PasskeyConnectPage_castTo = "castTo";  //切换投射设备次数
        public const string PasskeyConnectPage_listingSolution = "listingSolution";  //解决方案
        public const string PasskeyConnectPage_cantConnect = "cantConnect";  //使用说明
        /// <summary>
        /// Same string as ClickHotspotButton further down, so either constant produces an identical
        /// key.
        /// </summary>
        public const string PasskeyConnectPage_clickHotspotButton = "clickHotspotButton";  //点击热点连接按钮

        /// <summary>
        /// 接收端统计
        /// </summary>
        public const string Receive = "Receive";
        /// <summary>
        /// The group name Receive above has the same value as ReceiveEventName, so both constants
        /// produce one event string.
        /// </summary>
        public const string Receive_device = "device"; //设备类型
        public const string Receive_mirrorDuration = "mirrorDuration"; //平均投射时长

        /// <summary>
        /// 通用设定
        /// </summary>
        public const string GeneralSet = "GeneralSet";
        public const string GeneralSet_selfStart = "selfStart"; //开机自动运行
        public const string GeneralSet_windowTop = "windowTop"; //窗口置顶
        public const string GeneralSet_closePrompt = "closePrompt"; //关闭提示
        public const string GeneralSet_hardcoded = "hardcoded"; //硬编码

        /// <summary>
        /// 投屏设定
        /// </summary>
        public const string ScreenProjectionSet = "ScreenProjectionSet";
        public const string ScreenProjectionSet_iOStoPcResolution = "iOStoPcResolution"; //iOS to PC resolution
        public const string ScreenProjectionSet_PctoOtherResolution = "PctoOtherResolution"; //PC to other resolution
        public const string ScreenProjectionSet_codeRate = "codeRate"; //码率
        public const string ScreenProjectionSet_fps = "fps"; //帧率
        public const string ScreenProjectionSet_PctoOtherSound = "PctoOtherSound"; //跨平台投射Mac声音
        public const string ScreenProjectionSet_decodMode = "decodMode";//解码方式
        public const string ScreenProjectionSet_renderMode = "renderMode";//渲染方式
        public const string ScreenProjectionSet_screenMode = "screenMode";//Aero UI
        public const string ScreenProjectionSet_changeDeviceName = "changeDeviceName";//Change Device Name

        /// <summary>
        /// 保存设定
        /// </summary>
        public const string SaveSet = "SaveSet";
        public const string SaveSet_imageFormat = "imageFormat"; //图片格式
        public const string SaveSet_imageQuality = "imageQuality"; //图片质量
        public const string SaveSet_videoFormat = "videoFormat"; //视频格式
        public const string SaveSet_videoQuality = "videoQuality"; //视频质量

        /// <summary>
        /// 快捷键设定
        /// </summary>
        public const string KeyboardSet = "KeyboardSet";
        public const string KeyboardSet_keyboardSetPageExpose = "keyboardSetPageExpose"; //键盘设置页展示

        /// <summary>
        /// VIP设定
        /// </summary>
        public const string VipPage = "VipPage";
        /// <summary>
        /// Same value as VipPopup_source1; the two constants differ only in name.
        /// </summary>
        public const string VipPage_source1 = "source1"; //购买入口来自哪个页面
        public const string VipPage_viewMoreBenefitsLink = "viewMoreBenefitsLink"; //点击查看更多权益链接
        public const string VipPage_freetrialButton = "freetrialButton"; //点击免费试用按钮
        public const string VipPage_connectUsBusinessHyper = "connectUsBusinessHyper"; //点击联系我们图片

        /// <summary>
        /// VIP浮窗设定
        /// </summary>
        public const string VipPopup = "VipPopup";
        public const string VipPopup_source1 = "source1"; //购买入口来自哪个页面
        public const string VipPopup_source2 = "source2"; //点击叉关闭的浮窗，是第一次还是第二次
        public const string VipPopup_source3 = "source3"; //点击叉后，用户选择放弃，点击叉还是点击“开启免费试用”按钮

        /// <summary>
        /// 购买Vip
        /// </summary>
        public const string VipPurchase = "VipPurchase";
        public const string VipPurchase_paySource = "paySource"; //Source of purchase
        public const string VipPurchase_paySuccessful = "paySuccessful"; //Purchase successful
        public const string VipPurchase_payTime = "payTime"; //Payment amount time

        /// <summary>
        /// 菜单按钮点击项
        /// </summary>
        public const string ClickMenuEventName = "ClickMenu";
        public const string ClickMenu_setting = "setting";
        public const string ClickMenu_feedback = "feedback";
        public const string ClickMenu_about = "about";
        public const string ClickMenu_contact = "contact";

        /// <summary>
        /// 主界面点击进入远程页面
        /// </summary>
        public const string ModuleClickRemoteEventName = "ModuleClickRemote";
        public const string ModuleClickRemote_downloadRemote = "downloadRemote";
        public const string ModuleClickRemote_startRemote = "startRemote";
        public const string ModuleClickRemote_startRemoteDesk = "startRemoteDesk";


        /// <summary>
        /// 主界面点击进入协助页面
        /// </summary>
        public const string ModuleClickDrawingEventName = "ModuleClickDrawing";
        public const string ModuleClickDrawing_downloadDrawing = "downloadDrawing";
        public const string ModuleClickDrawing_startDrawing = "startDrawing";

        /// <summary>
        /// 被控页-分享页面
        /// </summary>
        public const string ShareScreenPageEventName = "ShareScreenPage";
        public const string ShareScreenPage_shareButton = "shareButton";
        public const string ShareScreenPage_shareStatus = "shareStatus";
        public const string ShareScreenPage_shareFailed = "shareFailed";
        public const string ShareScreenPage_shareButtonWindow = "shareButtonWindow";
        public const string ShareScreenPage_Pcsound = "Pcsound";

        /// <summary>
        ///  侧边栏隐藏和出现
        /// </summary>
        public const string SidebarEventName = "Sidebar";
        public const string Sidebar_show = "show";
        public const string Sidebar_hide = "hide";

        /// <summary>
        /// 投射统计
        /// </summary>
        public const string ReceiveEventName = "Receive";
        public const string ShareDeviceType = "shareDevice";
        public const string ReceiveDeviceType = "receiveDevice";
        /// <summary>
        /// HD投射埋点
        /// </summary>
        public const string HDTrialEventName = "HDTry";
        //设置-HD试用-“开启HD投射试用”按钮点击
        public const string HDTrial_HDBtnClick = "HDButtonClick";
        //设置-HD试用-满额-“开启HD投射试用”按钮点击
        public const string HDTrial_HDBtnClickMax = "HDButtonClickMax";
        //设置-HD试用-“开启HD投射试用”按钮点击-登录页
        public const string HDTrial_HDBtnLogin = "HDButtonLogin";
        //设置-HD试用-“开启HD投射试用”按钮点击-登录成功
        public const string HDTrial_HDBtnLoginSuccess = "HDButtonLoginSuccess";
        //设置-HD试用-HD投射开启
        public const string HDTrial_Start = "HDStart";
        //设置-HD试用-“开通会员”按钮点击
        public const string HDTrial_HDBtnPay = "HDButtonPay";
        //设置-HD试用-vip浮窗的出现
        public const string HDTrial_HDVipPopupExpose = "HDVipPopupExpose";
        //设置-HD试用-vip浮窗的“开启免费试用”
        public const string HDTrial_VipButtonHD = "VipButtonHD";
        //投射页-banner出现（非登录状态）
        public const string HDTrial_bannerLogin = "bannerLogin";
        //接收端-试用的接收端数量
        public const string HDTrial_receiveTryDevice = "receiveTryDevice";
        //投射页-banner-开通会员点击
        public const string HDTrial_BannerBuy = "BannerBuy";
        /// <summary>
        /// 被控端接收端图片状态
        /// </summary>
        public const string ReveiveWindowFuncEventName = "ScreenPictureViewed";
        public const string ReveiveWindowFunc_Brush = "brush";
        public const string ReveiveWindowFunc_Record = "record";
        public const string ReveiveWindowFunc_TopWindow = "topWindow";
        public const string ReveiveWindowFunc_ScreenShot = "screenshot";
        public const string ReveiveWindowFunc_Rotate = "rotate";
        /// <summary>
        /// Same string as Tools_FullScreen, and ReveiveWindowFunc_FullScreenExit likewise equals
        /// Tools_FullScreenEsc, so editing one does not change its twin.
        /// </summary>
        public const string ReveiveWindowFunc_FullScreen = "fullscreen";
        public const string ReveiveWindowFunc_FullScreenExit = "fullscreenEsc";
        //全屏还是缩放
        public const string ReveiveWindowFunc_FullscreenDeviceType = "fullscreenDeviceType";
        public const string ReveiveWindowFunc_PictureStatus = "pictureStatus";
        public const string ReveiveWindowFunc_FullButton = "fullButton";
        public const string ReveiveWindowFunc_FullKey = "fullKey";
        public const string ReveiveWindowFunc_MaximizeButton = "maximizeButton";
        public const string ReveiveWindowFunc_EscFullButton = "escFullButton";
        public const string ReveiveWindowFunc_EscMaxisizeButton = "escMaximizeButton";
        public const string ReveiveWindowFunc_EscFullKey = "escFullKey";
        public const string ReveiveWindowFunc_EscMaxisizeKey = "escMaximizeKey";
        public const string ReveiveWindowFunc_PictureSizeStatus = "pictureSizeStatus";
        public const string ReveiveWindowFunc_doubleClickHeader = "doubleClickHeader";

        public const string ReveiveWindowFunc_escFullNewCastRefresh= "escFullNewCastRefresh";
        public const string ReveiveWindowFunc_escMaximizeNewCastRefresh = "escMaximizeNewCastRefresh";

        /// <summary>
        /// 投射窗口退出方式投射长宽和退出方式
        /// </summary>
        public const string Tools_Options = "options";
        public const string Tools_FullScreen = "fullscreen";
        public const string Tools_DoubleClick = "fullscreenDoubleClick";
        public const string Tools_Maximize = "maximize";
        public const string Tools_FullScreenEsc = "fullscreenEsc";
        public const string Tools_MaximizeEsc = "maximizeEsc";

        //投射结束页展示
        public const string ModuleExposeEventName = "ModuleExpose";
        public const string ModuleExpose_Community = "community";
        /// <summary>
        /// 点击热点连接按钮
        /// </summary>
        public const string ClickHotspotButton = "clickHotspotButton";

        //点击usb调试指导
        public const string Click_usbDebugginghelp = "click_usbDebugginghelp";
        //开始
        public const string Start_control = "start_control";
        //展示
        public const string Expose_controlSuccess = "expose_controlSuccess";
        //点击升级
        public const string ControlUpgrade = "controlUpgrade";
        //点击支持接收端
        public const string Click_groupControl = "Click_groupControl";
        //adb键盘是否自动安装
        public const string AdbKeyboardInstall = "AdbKeyboardInstall";
        public const string AdbKeyboardInstall_confirm = "confirm";
        //确认群控授权
        public const string Confirm_groupControlAuthorization = "Confirm_groupControlAuthorization";

        //群控的终端最大投射路数
        public const string GroupControlSession = "GroupControlSession";
        public const string GroupControlSession_maxProjectionCount = "maxProjectionCount";

        //click_removeBlackBarsButton 
        public const string click_removeBlackBarsButton_EventName = "click_removeBlackBarsButton";
        /// <summary>
        /// "start" is also the value of expose_windowsMinimalistMode_Start and of
        /// StartService_EventName, which is an event name rather than a key.
        /// </summary>
        public const string click_removeBlackBarsButton_start = "start";
        public const string click_removeBlackBarsButton_source = "source";
        public const string click_removeBlackBarsButton_frequency = "frequency";

        // expose_windowsMinimalistMode
        public const string expose_windowsMinimalistMode_EventNawme = "expose_windowsMinimalistMode";
        public const string expose_windowsMinimalistMode_Start = "start";

        /// <summary>
        /// 安装Bonjour的统计
        /// </summary>
        public const string installBonjour_EventName = "BonjourInstall";
        public const string installBonjour_Start = "startInstallBJ";
        public const string installBonjour_Error = "errorInstallBJ";

        /// <summary>
        /// 启动服务统计
        /// </summary>
        public const string StartService_EventName = "start";
        public const string StartService_SatrtTime = "startTime";

        //文件协助入口
        public const string click_foundPage_drawing = "click_foundPage_drawing";

        //文件协助趴趴条展示和入口
        public const string expose_vipTips="expose_vipTips";
        public const string click_vipTips_buy= "click_vipTips_buy";
        //文件协助购买成功展示
        public const string expose_buySuccess="expose_buySuccess";

        #region 资源
        //点击使用指南
        public const string click_drawingTutorial="click_drawingTutorial";
        //打开画笔页展示
        public const string click_drawingBrush="click_drawingBrush";

        //画笔工具选择
        public const string click_drawingBrush_Colors = "click_drawingBrush_Colors";
        //清空
        public const string click_drawingBrush_Clear="click_drawingBrush_Clear";
        //撤销
        public const string click_drawingBrush_Undo="click_drawingBrush_Undo";
        //退出
        public const string click_drawingBrush_Exit="click_drawingBrush_Exit";
        //录像点击
        public const string click_videoRecord="click_videoRecord";
        //投射窗口状态
        public const string expose_windowStatus = "expose_windowStatus";
        //截图点击
        public const string click_screenshot = "click_screenshot";
        //旋转点击
        public const string click_screenRotate = "click_screenRotate";
        //窗口状态
        public const string click_window_screenMin="click_window_screenMin";
        //全屏点击
        public const string click_window_screenFull="click_window_screenFull";
        //点击全屏退出
        public const string click_screenFull_Exit="click_screenFull_Exit";
        //关闭点击
        public const string click_window_screenClose="click_window_screenClose";
        //点击esc退出全屏
        public const string click_screenFull_EscExit="click_screenFull_EscExit";
        #endregion


        /// <summary>
        /// Holds values already reported by AddFilterUse with isApply true. This class never
        /// removes entries, so each value goes out through this path at most once per process.
        /// </summary>
        private static List<string> applyList = new List<string>();
        /// <summary>
        /// Plays the same role for calls with isApply false. The two lists are independent, so one
        /// value can be sent once from each.
        /// </summary>
        private static List<string> clickList = new List<string>();

        #region 公共方法
        /// <summary>
        /// 添加次数事件
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static void AddCount(string key, int value = 1)
        {
            // A zero or negative count, or a null or empty key, sends nothing; for example
            // AddCount("x", 0) returns at once.
            if (string.IsNullOrEmpty(key) || value <= 0)
                return;

            // Sends one item such as {"items":[{"click_screenshot":1,"dormemexId":0,...}]}, with the
            // count as a bare JSON number.
            SubmitData(FormatData(key, value));
        }

        /// <summary>
        /// 添加使用事件
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static void AddUse(string key, string value)
        {
            // Both parts must be non-empty. The value is sent as a quoted JSON string, unlike
            // AddCount's bare number.
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(value))
                return;

            SubmitData(FormatData(key, value));
        }

        /// <summary>
        /// 投射方式
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="isApply"></param>
        public static void AddFilterUse(string key, string value, bool isApply)
        {
            // Dedupe looks only at the value, not the key: after AddFilterUse("a","v",true), the
            // call AddFilterUse("b","v",true) sends nothing because "v" is already in applyList.
            if (isApply)
            {
                // List<string>.Contains uses ordinal, case-sensitive string equality, so "Mirror"
                // and "mirror" count as two different values.
                if (!applyList.Contains(value))
                {
                    applyList.Add(value);
                    // The value is recorded before AddUse runs, so an empty value is remembered
                    // here even though AddUse then returns without sending.
                    AddUse(key, value);
                }
            }
            else
            {
                if (!clickList.Contains(value))
                {
                    clickList.Add(value);
                    AddUse(key, value);
                }
            }
        }

        public static void AddEventEX(string eventName, string key, string data)
        {
            // Wraps the single pair in a dictionary for AddEvent. For example,
            // AddEventEX("E","k","v") sends an item that starts with "E":1 and ends with "k":"v".
            AddEvent(eventName, new Dictionary<string, string>() { { key, data } });
        }

        public static void AddEvent(string key, object eventData)
        {
            // A null or empty key or null data sends nothing. Otherwise eventData must be a
            // Dictionary<string,string>, the type the loop casts it to.
            if (string.IsNullOrEmpty(key) || eventData == null)
                return;
            string str = "";
            foreach (var item in eventData as Dictionary<string, string>)
            {
                // Each pair is written as "key":"value" followed by a comma, and TrimEnd removes
                // the last comma after the loop.
                str += (string.Format("\"{0}\":\"{1}\"", item.Key, item.Value));
                str += (",");
            }
            string eventStr = str.TrimEnd(',');
            string formatStr = string.Format("\"{0}\":1", key);
            // The id is written unquoted, and "0" takes its place when no user is logged in.
            string userId = string.Format("\"dormemexId\":{0}", Account.IsLogged ? Account.UserId : "0");
            string appType = string.Format("\"channel\":\"{0}\"", AppSettings.AppType);
            string appVersion = string.Format("\"version\":\"{0}\"", App.ShortVersion);
            string language = string.Format("\"language\":\"{0}\"", AppSettings.Language);
            string osVersion = string.Format("\"osVersion\":\"{0}\"", GetOSVersion());
            string userType = string.Format("\"userType\":\"{0}\"", Account.UserType);
            // The UUID, OS name and timestamp are read again on every call, so each event carries
            // its own send time.
            string osgid = string.Format("\"UserUUID\":\"{0}\"", CommUtilities.Utils.GetOSGUID());
            string timestamp = string.Format("\"timestamp\":{0}", GetTimeStamp());
            // Placeholder 0 puts the event flag first, placeholders 1 to 8 add the context fields
            // and placeholder 9 adds the dictionary pairs last. The doubled braces emit literal {
            // and } characters.
            string finalString = String.Format("{{\"items\":[{{{0},{1},{2},{3},{4},{5},{6},{7},{8},{9}}}]}}", formatStr, userId, appType, appVersion, language, osVersion, userType, osgid, timestamp, eventStr);
            SubmitData(finalString);
        }

        public static void AddCountEvent(string key, object eventData)
        {
            if (string.IsNullOrEmpty(key) || eventData == null)
                return;
            string str = "";
            // Follows the same flow as AddEvent, but the values are ints. They are still written
            // inside quotes, so an angle of 90 is sent as "angle":"90".
            foreach (var item in eventData as Dictionary<string, int>)
            {
                str += (string.Format("\"{0}\":\"{1}\"", item.Key, item.Value));
                str += (",");
            }
            string eventStr = str.TrimEnd(',');
            // The event name always gets the value 1 to mark one occurrence; the dictionary pairs
            // carry the details.
            string formatStr = string.Format("\"{0}\":1", key);
            string userId = string.Format("\"dormemexId\":{0}", Account.IsLogged ? Account.UserId : "0");
            string appType = string.Format("\"channel\":\"{0}\"", AppSettings.AppType);
            string appVersion = string.Format("\"version\":\"{0}\"", App.ShortVersion);
            string language = string.Format("\"language\":\"{0}\"", AppSettings.Language);
            string osVersion = string.Format("\"osVersion\":\"{0}\"", GetOSVersion());
            string userType = string.Format("\"userType\":\"{0}\"", Account.UserType);
            string osgid = string.Format("\"UserUUID\":\"{0}\"", CommUtilities.Utils.GetOSGUID());
            string timestamp = string.Format("\"timestamp\":{0}", GetTimeStamp());
            string finalString = String.Format("{{\"items\":[{{{0},{1},{2},{3},{4},{5},{6},{7},{8},{9}}}]}}", formatStr, userId, appType, appVersion, language, osVersion, userType, osgid, timestamp, eventStr);
            SubmitData(finalString);
        }

        public static void AddPhoneToPC(string key, string method, string device)
        {
            string formatStr = string.Format("\"{0}\":1", key);
            string app_version = string.Format("\"app_version\":{0}", App.ShortVersion);
            string language = string.Format("\"language\":\"{0}\"", AppSettings.Language);
        }

        /// <summary>
        /// Maps a numeric device code to its label. Codes outside 0 to 5 return "UnknowCode" plus
        /// the number, so 7 gives "UnknowCode7".
        /// </summary>
        public static string GetDeviceType(int type)
        {
            switch (type)
            {
                case 0:
                    return "PC";

                case 1:
                    return "MAC";

                case 2:
                    return "IOS";

                case 3:
                    return "Android";

                case 4:
                    return "TV";

                case 5:
                    return "Airplay";
            }
            return "UnknowCode" + type.ToString();
        }
        #endregion

        #region Drawing
        /// <summary>
        /// This helper and the drawing and window helpers below each send a count of one through
        /// AddCount; they differ only in their key.
        /// </summary>
        public static void AddDrawing()
        {
            AddCount(click_drawingBrush, 1);
        }

        /// <summary>
        /// Maps palette indexes 0 to 5 to green, yellow, blue, black, white and red. Any other
        /// index keeps the initial "red". For example, select 2 sends "blue" under
        /// click_drawingBrush_Colors.
        /// </summary>
        public static void AddColorSelected(int select)
        {
            string str = "red";
            switch (select)
            {
                case 0:
                    str = "green";
                    break;
                case 1:
                    str = "yellow";
                    break;
                case 2:
                    str = "blue";
                    break;
                case 3:
                    str = "black";
                    break;
                case 4:
                    str = "white";
                    break;
                case 5:
                    str = "red";
                    break;
                default:
                    break;
            }
            AddUse(click_drawingBrush_Colors, str);
        }

        public static void AddDrawingClear()
        {
            AddCount(click_drawingBrush_Clear, 1);
        }

        public static void AddDrawingUndo()
        {
            AddCount(click_drawingBrush_Undo, 1);
        }

        public static void AddDrawingExit()
        {
            AddCount(click_drawingBrush_Exit, 1);
        }

        #endregion

        #region ReceiveMirrorWindow
        public static void AddScreenShot()
        {
            AddCount(click_screenshot, 1);
        }

        public static void AddRotate(int Rotation, int status)
        {
            // Rotation is an index of quarter turns: 1 maps to 90 and 3 to 270, and any index
            // outside 0 to 3 leaves angle at 0.
            int angle = 0;
            switch (Rotation)
            {
                case 0: angle = 0; break;
                case 1: angle = 90; break;
                case 2: angle = 180; break;
                case 3: angle = 270; break;
            }
            // status is passed through unchanged as WXWindowShowStatus next to the angle, and both
            // go out as quoted values through AddCountEvent.
            Dictionary<string, int> dic = new Dictionary<string, int>() {
                {"angle",angle},{"WXWindowShowStatus",status}
            };
            AddCountEvent(click_screenRotate, dic);
        }
        /// <summary>
        /// Uses the same index-to-degrees mapping as the overload above but without the window
        /// status, so only the angle pair is added.
        /// </summary>
        public static void AddRotate(int Rotation)
        {
            int angle = 0;
            switch (Rotation)
            {
                case 0: angle = 0; break;
                case 1: angle = 90; break;
                case 2: angle = 180; break;
                case 3: angle = 270; break;
            }
            Dictionary<string, int> dic = new Dictionary<string, int>() {
                {"angle",angle}
            };
            AddCountEvent(click_screenRotate, dic);
        }

        public static void AddMinScreen()
        {
            AddCount(click_window_screenMin, 1);
        }

        public static void AddFullScreen()
        {
            AddCount(click_window_screenFull, 1);
        }

        public static void AddFullScreenExit()
        {
            AddCount(click_screenFull_Exit, 1);
        }

        public static void AddClose()
        {
            AddCount(click_window_screenClose, 1);
        }

        /// <summary>
        /// Uses a key distinct from AddFullScreenExit, so Esc exits and button exits are counted
        /// separately.
        /// </summary>
        public static void AddEscapeExit()
        {
            AddCount(click_screenFull_EscExit, 1);
        }

        #endregion

        #region Submit

        private static void SubmitData(string str)
        {
            // FormatData returns an empty string when it fails, so this check makes a failed
            // format send nothing rather than a blank record. The two trailing empty arguments are
            // passed as they are.
            if (!string.IsNullOrEmpty(str))
            {
                CommUtilities.Native.SubmitUserBehaviorService.SubmitUserBehaviorData(str, "", "");
            }
        }
        #endregion

        #region 私有方法
        private static string FormatData(string key, int value)
        {
            // Any exception while reading the account, settings or OS values is swallowed and ""
            // is returned, which SubmitData then ignores.
            try
            {
                // The value is formatted without quotes, which gives a JSON number such as
                // "click_screenshot":1.
                string formatStr = string.Format("\"{0}\":{1}", key, value);
                string userId = string.Format("\"dormemexId\":{0}", Account.IsLogged ? Account.UserId : "0");
                string appType = string.Format("\"channel\":\"{0}\"", AppSettings.AppType);
                string appVersion = string.Format("\"version\":\"{0}\"", App.ShortVersion);
                string language = string.Format("\"language\":\"{0}\"", AppSettings.Language);
                string osVersion = string.Format("\"osVersion\":\"{0}\"", GetOSVersion());
                string userType = string.Format("\"userType\":\"{0}\"", Account.UserType);
                string osgid = string.Format("\"UserUUID\":\"{0}\"", CommUtilities.Utils.GetOSGUID());
                string timestamp = string.Format("\"timestamp\":{0}", GetTimeStamp());
                // Nine placeholders: the key/value pair first, then the same context fields in the
                // same order that AddEvent writes them.
                return String.Format("{{\"items\":[{{{0},{1},{2},{3},{4},{5},{6},{7},{8}}}]}}", formatStr, userId, appType, appVersion, language, osVersion, userType, osgid, timestamp);
            }
            catch { }
            return "";
        }

        private static string GetOSVersion()
        {
            // The full VersionString is the fallback for any major.minor pair not listed in the
            // switch.
            string OSstr = Environment.OSVersion.VersionString;
            // Builds "major.minor" for the switch. For example, version 6.1.7601 gives "6.1",
            // which is reported as "Windows7".
            string os = Environment.OSVersion.Version.Major.ToString() + "." + Environment.OSVersion.Version.Minor.ToString();
            switch (os)
            {
                case "5.0":
                    OSstr = "Windows2000";
                    break;
                case "5.1":
                    OSstr = "WindowsXP";
                    break;
                case "5.2":
                    OSstr = "Windows2003";
                    break;
                case "6.0":
                    OSstr = "Windows2008";
                    break;
                case "6.1":
                    OSstr = "Windows7";
                    break;
                // Versions 6.2 and 6.3 both report as "Windows8".
                case "6.2":
                case "6.3":
                    OSstr = "Windows8";
                    break;
                case "10.0":
                    // Windows 10 and 11 both report version 10.0, so the build number separates
                    // them: build 19045 gives "Windows10", and build 22000 or higher gives
                    // "Windows11".
                    OSstr = Environment.OSVersion.Version.Build >= 22000 ? "Windows11" : "Windows10";
                    break;
            }
            return OSstr;
        }

        private static string FormatData(string key, string value)
        {
            try
            {
                // In this string overload the value is wrapped in quotes. For example, key
                // click_drawingBrush_Colors with "green" gives
                // "click_drawingBrush_Colors":"green". The rest matches the int overload.
                string formatStr = string.Format("\"{0}\":\"{1}\"", key, value);
                string userId = string.Format("\"dormemexId\":{0}", Account.IsLogged ? Account.UserId : "0");
                string appType = string.Format("\"channel\":\"{0}\"", AppSettings.AppType);
                string appVersion = string.Format("\"version\":\"{0}\"", App.ShortVersion);
                string language = string.Format("\"language\":\"{0}\"", AppSettings.Language);
                string osVersion = string.Format("\"osVersion\":\"{0}\"", GetOSVersion());
                string userType = string.Format("\"userType\":\"{0}\"", Account.UserType);
                string osgid = string.Format("\"UserUUID\":\"{0}\"", CommUtilities.Utils.GetOSGUID());
                string timestamp = string.Format("\"timestamp\":{0}", GetTimeStamp());
                return String.Format("{{\"items\":[{{{0},{1},{2},{3},{4},{5},{6},{7},{8}}}]}}", formatStr, userId, appType, appVersion, language, osVersion, userType, osgid, timestamp);
            }
            catch { }
            return "";
        }

        private static long GetTimeStamp()
        {
            // This is the Unix epoch. Subtracting it from UtcNow gives elapsed time that does not
            // depend on the local time zone.
            DateTime startTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            // Convert.ToInt64 rounds the fractional seconds to the nearest whole number instead of
            // truncating, so 1700000000.6 seconds becomes 1700000001.
            return Convert.ToInt64((DateTime.UtcNow - startTime).TotalSeconds);
        }
        #endregion
    }
}
