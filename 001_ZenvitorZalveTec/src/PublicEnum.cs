namespace Zenvitor.ZalveTec
{
    /// <summary>
    /// Expander显示页枚举
    /// </summary>
    public enum ExpanderContentEnum
    {
        /// <summary>
        /// The numeric values are explicit; keep them stable if they are stored or passed as ints.
        /// </summary>
        CantConnect = 0, // 配对页
        Guide = 1,  //引导页
        Connect = 2, // 连接页
        Setting = 3, //设置页
        Check = 4, //检查更新也
        PurchaseAbout = 5, //购买 关于
        NULL = 6,
    }

    /// <summary>
    /// 搜索设备类型
    /// </summary>
    public enum SearchDeviceType
    {
        Android = 0,
        IOS = 1,
        Win = 2
    }

    /// <summary>
    /// 系统任务栏位置
    /// </summary>
    public enum TaskBarPos
    {
        Left = 0,
        Top = 1,
        Right = 2,
        Bottom = 3
    };

    /// <summary>
    /// SettingPage
    /// </summary>
    public enum SettingSource
    {
        AirPlayResolutionIndex = 0,
        PcMirrorResolutionIndex = 1,
        BitrateIndex = 2,
        FPSSetIndex = 3,
        DecodeMode = 4,
        RenderMode = 5
    }

    public enum ConnectStatus
    {
        Connecting = 0,
        Connected = 1,
        Disconnected = 2
    }

    public enum ConnectType
    {
        ReceiveFormAmCast = 0,
        ReceiveFormAirplay = 1,
        ReceiveFormMiracast = 2,
        ReceiveFormWXCast = 3,
        ReceiveFormDLNA = 4,
        /// <summary>
        /// The SenderForm values are looked up by DisConnectedAllVNC and IsContainWindowMirror.
        /// </summary>
        SenderFormVNC = 5,
        SenderFormWXCast = 6
    }

    public enum ConnectErrEnum
    {
        Timeout = 0,
        Refused = 1
    }

    public enum CastExFunc
    {
        Preview = 1
    }

    /// 页面类型
    /// Mirror窗口的 大部分图片、视频都让手机端发送
    /// Window窗口的 大部分图片、视频都PC从手机端实时抓
    public enum FrameType
    {
        ModuleChoose = 0,
        SearchAndConnected = 1,
        PinCode = 2,
        Window = 3,
        Mirror = 4,
        Phone = 5,
        DLNA = 6,
        PlugIn = 7,
        WindowMirror = 8,
        RemoteCast = 9,
        Drawing = 10,
        GuidePage = 11,
        PushConnected = 12,
        Remote = 13,
        Usb = 14
    }

    //前进 返回 枚举
    public enum FrameBtnEnable
    {
        None = 0,
        Back = 1,
        Forward = 2,
        Both = 3
    }

    public enum DialogResultLocal
    {
        OK = 0,
        Cancel = 1,
        Close = 2
    }

    public enum ScaleXY
    {
        X = 0,
        Y = 1
    }

    public enum PushError
    {
        SelfPinCode = 0,
        TimeOut = 1,
        Refused = 2,
        /// <summary>
        /// Takes the value 3 implicitly, coming after TimeOut (1) and Refused (2).
        /// </summary>
        ErrorCode,
        NoError = 4
    }

    public enum PaySource
    {
        /// <summary>
        /// 设置-iOS to PC resolution.选中4k并且是试用状态，页面退出时如果选中4K
        /// </summary>
        SettingiOStoPcResolution = 0,
        /// <summary>
        /// 设置-PC to other resolution.选中4k并且是试用状态，页面退出时如果选中4K
        /// </summary>
        SettingPctoOtherResolution = 1,
        /// <summary>
        /// 设置-Video Quality.选中原画并且是试用状态，页面退出时如果选中
        /// </summary>
        SettingVideoQuality = 2,
        /// <summary>
        /// 大厅-Banner续费
        /// </summary>
        QYBanner = 3,
        /// <summary>
        /// 大厅-去企业版中的专业版按钮
        /// </summary>
        QYYearPro = 4,
        /// <summary>
        /// 在线会议-去企业版中的专业版按钮
        /// </summary>
        QYYearEnterprise = 5,
        /// <summary>
        /// 大厅-前往企业版中的专业版按钮
        /// </summary>
        QYMonthPro = 6,
        /// <summary>
        /// 在线会议-去企业版中的专业版按钮
        /// </summary>
        QYMonthEnterprise = 7,
        /// <summary>
        /// 分享页-PC自行分享
        /// </summary>
        SharePagePro = 8,
        /// <summary>
        /// 分享页-开启Window投屏
        /// </summary>
        SharePageWindowShare = 9,
        /// <summary>
        /// 企业版页面-购买按钮
        /// </summary>
        QYButton = 10,
        QYYear = 11,
        QYMonth = 12,
        VipYear = 13,
        VipMonth = 14
    }
}
