/*
 * Holds every program setting in static fields backed by config.ini in the user data folder. The
 * static constructor builds the folder paths, creates the folder, opens the file through Ini and
 * calls Load, so the first use of any AppSettings member fills every field before the caller sees
 * it. Getters only return the in-memory field. Most setters assign the field and then write that
 * one key at once. DeviceName and the group control values change only in memory until
 * SaveDeviceName or SaveConfig writes them. Three sections are used: Setting for user choices,
 * Config read once at start and never written here, and Runtime for the main window handle.
 */
using System;
using System.Globalization;
using System.IO;
using log4net;

namespace Zenvitor.ZalveTec
{
    /// <summary>
    /// The program's settings, kept in config.ini in the user data folder through Ini. Setters of
    /// stored settings write through at once; SaveConfig writes every stored setting again. The
    /// [Config] section holds values set by the installer or build and is only read.
    /// </summary>
    public static partial class AppSettings
    {
        /// <summary>
        /// Static field initializers run before the static constructor body, so this logger already
        /// exists when the constructor's catch block uses it.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(AppSettings));

        /// <summary>
        /// Section of user choices; Load reads every key here and SaveConfig writes all of them
        /// back under the same key names.
        /// </summary>
        private const string SettingSection = "Setting";
        /// <summary>
        /// Section that is only read, by Load; nothing in this class writes to it, so SaveConfig
        /// leaves its keys as they were in the file.
        /// </summary>
        private const string ConfigSection = "Config";
        /// <summary>
        /// Section that holds only MainWindowHandle, written and read by its own two methods and
        /// untouched by Load and SaveConfig.
        /// </summary>
        private const string RuntimeSection = "Runtime";

        /// <summary>
        /// Assigned once in the static constructor before Load runs; every read and write-through
        /// in the class goes through this one instance, built on ConfigFilePath.
        /// </summary>
        private static readonly Ini ini;

        #region paths
        /// <summary>
        /// The user data folder, %AppData%\Zenvitor\ZalveTec, without a trailing separator; its
        /// parent is the maker's folder.
        /// </summary>
        public static string UserAppDataPath { get; private set; }

        /// <summary>
        /// The same folder as UserAppDataPath.
        /// </summary>
        public static string UserAppDataDir { get { return UserAppDataPath; } }

        /// <summary>
        /// Where the native libraries write their logs: %LocalAppData%\Zenvitor\ZalveTec.
        /// </summary>
        public static string LocalAppdataPath { get; private set; }

        /// <summary>
        /// Where add-ons are downloaded and installed.
        /// </summary>
        public static string PlugInDir { get; private set; }

        /// <summary>
        /// Fixed once in the static constructor and passed to Ini; nothing else reads it.
        /// </summary>
        private static readonly string ConfigFilePath;
        #endregion

        /// <summary>
        /// The order of steps matters: UserAppDataPath is set before PlugInDir and ConfigFilePath
        /// are built from it, the folder is created before Ini is given the file path, and ini is
        /// assigned before Load calls ini.Get.
        /// </summary>
        static AppSettings()
        {
            UserAppDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Zenvitor", "ZalveTec");
            // Only the path is computed; this class never creates the local folder.
            LocalAppdataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Zenvitor", "ZalveTec");
            // Built from UserAppDataPath, so it must follow that assignment; the Plugins folder
            // itself is not created here.
            PlugInDir = Path.Combine(UserAppDataPath, "Plugins");
            ConfigFilePath = Path.Combine(UserAppDataPath, "config.ini");
            try
            {
                // CreateDirectory also creates missing parent folders and does nothing when the
                // folder already exists, so repeated starts need no existence check.
                Directory.CreateDirectory(UserAppDataPath);
            }
            catch (Exception ex)
            {
                // A failure is only logged and construction goes on, so this step alone cannot
                // stop the class from initialising; an exception from Ini or Load below is not
                // caught and would surface as a TypeInitializationException on first use of
                // AppSettings.
                log.ErrorFormat("create {0} failed: {1}", UserAppDataPath, ex.Message);
            }
            // Ini is handed the file path even when the folder could not be made; how a missing
            // file is treated is up to Ini.
            ini = new Ini(ConfigFilePath);
            // Until this call every backing field holds its type default (null, false or 0);
            // afterwards each holds the stored value or the default given in Load.
            Load();
        }

        /// <summary>
        /// Each key is read with the default passed as the third argument of ini.Get, and each
        /// default has the same type as its field: string, bool, int, or long written as 0L.
        /// </summary>
        private static void Load()
        {
            // These Config values are read only here and exposed through getters without setters,
            // so a change to config.ini while the program runs is seen only after a restart.
            appType = ini.Get(ConfigSection, "AppType", "");
            isExpandVersion = ini.Get(ConfigSection, "IsExpandVersion", false);
            isTestOem = ini.Get(ConfigSection, "IsTestOem", false);
            commonProductNameLoacl = ini.Get(ConfigSection, "CommonProductNameLoacl", "");
            logLevel = ini.Get(ConfigSection, "LogLevel", 0);

            // Until Language has been stored once, this default is worked out again on every start
            // from the current UI culture; after that the stored value wins.
            language = ini.Get(SettingSection, "Language", GetDefaultLanguage());
            deviceName = ini.Get(SettingSection, "DeviceName", "");
            // The defaults of several general options and of the hotkeys come from SettingHelper,
            // so changing them there changes what a fresh config.ini starts with.
            autoStart = ini.Get(SettingSection, "AutoStart", SettingHelper.DefaultAutoStart);
            autoRunExe = ini.Get(SettingSection, "AutoRunExe", false);
            topmost = ini.Get(SettingSection, "Topmost", SettingHelper.DefaultTopMost);
            closeConfirm = ini.Get(SettingSection, "CloseConfirm", SettingHelper.DefaultCloseConfirm);
            hardDecode = ini.Get(SettingSection, "HardDecode", SettingHelper.DefaultHardDecode);
            isMinToTray = ini.Get(SettingSection, "IsMinToTray", false);

            // These are list positions, not the values themselves; AirPlayResolutionIndex and
            // CursorIndex start at 0, most of the others at 1.
            airPlayResolutionIndex = ini.Get(SettingSection, "AirPlayResolutionIndex", 0);
            pcMirrorResolutionIndex = ini.Get(SettingSection, "PcMirrorResolutionIndex", 1);
            bitrateIndex = ini.Get(SettingSection, "BitrateIndex", 1);
            fpsSetIndex = ini.Get(SettingSection, "FPSSetIndex", 1);
            voiceIndex = ini.Get(SettingSection, "VoiceIndex", 1);
            recVoiceIndex = ini.Get(SettingSection, "RecVoiceIndex", 1);
            cursorIndex = ini.Get(SettingSection, "CursorIndex", 0);
            // AllowControl is the one mirroring option that defaults to true.
            allowControl = ini.Get(SettingSection, "AllowControl", true);
            decodeMode = ini.Get(SettingSection, "DecodeMode", 1);
            renderMode = ini.Get(SettingSection, "RenderMode", 1);
            mirrorMode = ini.Get(SettingSection, "MirrorMode", 1);
            picturFormatIndex = ini.Get(SettingSection, "PicturFormatIndex", 1);
            pictureSaveModeIndex = ini.Get(SettingSection, "PictureSaveModeIndex", 1);
            videoFormatIndex = ini.Get(SettingSection, "VideoFormatIndex", 1);
            videoQualityIndex = ini.Get(SettingSection, "VideoQualityIndex", 1);
            videoSaveModeIndex = ini.Get(SettingSection, "VideoSaveModeIndex", 1);
            // The default folders come from Helper.FileDirectoryHelper and are kept as plain
            // strings; nothing here checks that they exist.
            savePicDir = ini.Get(SettingSection, "SavePicDir", Helper.FileDirectoryHelper.DefaultOutputPicDirectory);
            saveVideoDir = ini.Get(SettingSection, "SaveVideoDir", Helper.FileDirectoryHelper.DefaultOutputVideoDirectory);

            // The six tip flags default to true, so each tip counts as switched on while its key
            // is absent.
            airPlayResCloseConfirm = ini.Get(SettingSection, "AirPlayResCloseConfirm", true);
            pcMirrorResCloseConfirm = ini.Get(SettingSection, "PcMirrorResCloseConfirm", true);
            bitrateIndexCloseConfirm = ini.Get(SettingSection, "BitrateIndexCloseConfirm", true);
            fpsSetIndexCloseConfirm = ini.Get(SettingSection, "FPSSetIndexCloseConfirm", true);
            decodeModeCloseConfirm = ini.Get(SettingSection, "DecodeModeCloseConfirm", true);
            renderModeCloseConfirm = ini.Get(SettingSection, "RenderModeCloseConfirm", true);

            // Hotkeys are kept as text in the form of the region's example; the string is stored
            // as given, without parsing.
            hotKeyFullScreen = ini.Get(SettingSection, "HotKeyFullScreen", SettingHelper.DefaultHotKeyFullScreen);
            hotKeyScreenShot = ini.Get(SettingSection, "HotKeyScreenShot", SettingHelper.DefaultHotKeyScreenShot);
            hotKeyTopMost = ini.Get(SettingSection, "HotKeyTopMost", SettingHelper.DefaultHotKeyTopMost);
            hotKeySimpleMode = ini.Get(SettingSection, "HotKeySimpleMode", SettingHelper.DefaultHotKeySimpleMode);

            // First-run and guide flags default to true so that a fresh file shows them; the two
            // guide counters below start at 0.
            isFirstLanuch = ini.Get(SettingSection, "IsFirstLanuch", true);
            showGuideTip = ini.Get(SettingSection, "ShowGuideTip", true);
            showPinCodeGuide = ini.Get(SettingSection, "ShowPinCodeGuide", 0);
            showQrCodeGuide = ini.Get(SettingSection, "ShowQrCodeGuide", 0);
            lockMirrorCode = ini.Get(SettingSection, "LockMirrorCode", false);
            useWifiControl = ini.Get(SettingSection, "UseWifiControl", false);

            showGroupControlHelpTip = ini.Get(SettingSection, "ShowGroupControlHelpTip", true);
            // Group control starts at 2000000 bits per second, that is 2 Mbps, resolution 0 and 30
            // frames per second.
            groupControlBitrate = ini.Get(SettingSection, "GroupControlBitrate", 2000000);
            groupControlResolution = ini.Get(SettingSection, "GroupControlResolution", 0);
            groupControlFps = ini.Get(SettingSection, "GroupControlFps", 30);
            groupControlAudioEnabled = ini.Get(SettingSection, "GroupControlAudioEnabled", true);
            groupControlAuthorized = ini.Get(SettingSection, "GroupControlAuthorized", false);

            // The timestamps default to 0L; read as DateTime ticks that is DateTime.MinValue,
            // earlier than any real time.
            latestShowCouponCode = ini.Get(SettingSection, "LatestShowCouponCode", 0L);
            latestShowTime = ini.Get(SettingSection, "LatestShowTime", 0L);
            latestDisconnectTime = ini.Get(SettingSection, "LatestDisconnectTime", 0L);
        }

        /// <summary>
        /// Simplified Chinese for a Simplified Chinese Windows, English otherwise.
        /// </summary>
        private static string GetDefaultLanguage()
        {
            // CurrentUICulture is the display language of the thread, not the regional format held
            // by CurrentCulture.
            var name = CultureInfo.CurrentUICulture.Name;
            // Examples: zh-CN, zh-SG and zh-Hans-HK give ChineseSimplified; zh-TW, zh-Hant-HK and
            // a bare zh give English.
            if (name == "zh-CN" || name == "zh-SG" || name.StartsWith("zh-Hans"))
                return "ChineseSimplified";
            return "English";
        }

        /// <summary>
        /// Writes every stored setting.
        /// </summary>
        public static void SaveConfig()
        {
            // Writes only the Setting section, under the same key names Load reads; the Config and
            // Runtime keys are left untouched.
            ini.Write(SettingSection, "Language", language);
            // DeviceName and the group control values further down have setters that don't write,
            // so apart from SaveDeviceName this is where they reach the file.
            ini.Write(SettingSection, "DeviceName", deviceName);
            ini.Write(SettingSection, "AutoStart", autoStart);
            ini.Write(SettingSection, "AutoRunExe", autoRunExe);
            ini.Write(SettingSection, "Topmost", topmost);
            ini.Write(SettingSection, "CloseConfirm", closeConfirm);
            ini.Write(SettingSection, "HardDecode", hardDecode);
            ini.Write(SettingSection, "IsMinToTray", isMinToTray);
            ini.Write(SettingSection, "AirPlayResolutionIndex", airPlayResolutionIndex);
            ini.Write(SettingSection, "PcMirrorResolutionIndex", pcMirrorResolutionIndex);
            ini.Write(SettingSection, "BitrateIndex", bitrateIndex);
            ini.Write(SettingSection, "FPSSetIndex", fpsSetIndex);
            ini.Write(SettingSection, "VoiceIndex", voiceIndex);
            ini.Write(SettingSection, "RecVoiceIndex", recVoiceIndex);
            ini.Write(SettingSection, "CursorIndex", cursorIndex);
            ini.Write(SettingSection, "AllowControl", allowControl);
            ini.Write(SettingSection, "DecodeMode", decodeMode);
            ini.Write(SettingSection, "RenderMode", renderMode);
            ini.Write(SettingSection, "MirrorMode", mirrorMode);
            ini.Write(SettingSection, "PicturFormatIndex", picturFormatIndex);
            ini.Write(SettingSection, "PictureSaveModeIndex", pictureSaveModeIndex);
            ini.Write(SettingSection, "VideoFormatIndex", videoFormatIndex);
            ini.Write(SettingSection, "VideoQualityIndex", videoQualityIndex);
            ini.Write(SettingSection, "VideoSaveModeIndex", videoSaveModeIndex);
            ini.Write(SettingSection, "SavePicDir", savePicDir);
            ini.Write(SettingSection, "SaveVideoDir", saveVideoDir);
            ini.Write(SettingSection, "AirPlayResCloseConfirm", airPlayResCloseConfirm);
            ini.Write(SettingSection, "PcMirrorResCloseConfirm", pcMirrorResCloseConfirm);
            ini.Write(SettingSection, "BitrateIndexCloseConfirm", bitrateIndexCloseConfirm);
            ini.Write(SettingSection, "FPSSetIndexCloseConfirm", fpsSetIndexCloseConfirm);
            ini.Write(SettingSection, "DecodeModeCloseConfirm", decodeModeCloseConfirm);
            ini.Write(SettingSection, "RenderModeCloseConfirm", renderModeCloseConfirm);
            ini.Write(SettingSection, "HotKeyFullScreen", hotKeyFullScreen);
            ini.Write(SettingSection, "HotKeyScreenShot", hotKeyScreenShot);
            ini.Write(SettingSection, "HotKeyTopMost", hotKeyTopMost);
            ini.Write(SettingSection, "HotKeySimpleMode", hotKeySimpleMode);
            ini.Write(SettingSection, "IsFirstLanuch", isFirstLanuch);
            ini.Write(SettingSection, "ShowGuideTip", showGuideTip);
            ini.Write(SettingSection, "ShowPinCodeGuide", showPinCodeGuide);
            ini.Write(SettingSection, "ShowQrCodeGuide", showQrCodeGuide);
            ini.Write(SettingSection, "LockMirrorCode", lockMirrorCode);
            ini.Write(SettingSection, "UseWifiControl", useWifiControl);
            ini.Write(SettingSection, "ShowGroupControlHelpTip", showGroupControlHelpTip);
            ini.Write(SettingSection, "GroupControlBitrate", groupControlBitrate);
            ini.Write(SettingSection, "GroupControlResolution", groupControlResolution);
            ini.Write(SettingSection, "GroupControlFps", groupControlFps);
            ini.Write(SettingSection, "GroupControlAudioEnabled", groupControlAudioEnabled);
            ini.Write(SettingSection, "GroupControlAuthorized", groupControlAuthorized);
            ini.Write(SettingSection, "LatestShowCouponCode", latestShowCouponCode);
            ini.Write(SettingSection, "LatestShowTime", latestShowTime);
            ini.Write(SettingSection, "LatestDisconnectTime", latestDisconnectTime);
        }

        /// <summary>
        /// Writes only DeviceName, whose setter keeps the value in memory; call it after setting
        /// DeviceName for the new name to outlast a restart.
        /// </summary>
        public static void SaveDeviceName()
        {
            ini.Write(SettingSection, "DeviceName", deviceName);
        }

        /// <summary>
        /// Stores the main window's handle, so that a second copy of the program can find the
        /// running one (ReadMainWindowHandle) and bring it forward.
        /// </summary>
        public static void SaveMainWindowHandle(IntPtr handle)
        {
            // ToInt64 keeps the full handle in a 64-bit process and widens it in a 32-bit one, so
            // one long key serves both.
            ini.Write(RuntimeSection, "MainWindowHandle", handle.ToInt64());
        }

        /// <summary>
        /// The handle stored by SaveMainWindowHandle, or IntPtr.Zero.
        /// </summary>
        public static IntPtr ReadMainWindowHandle()
        {
            // With no stored handle, the 0L default gives IntPtr.Zero. In a 32-bit process a
            // stored value beyond the Int32 range makes the IntPtr constructor throw
            // OverflowException.
            return new IntPtr(ini.Get(RuntimeSection, "MainWindowHandle", 0L));
        }

        #region read-only config
        /// <summary>
        /// Filled by Load from the Config section; empty when the key is absent.
        /// </summary>
        private static string appType;
        /// <summary>
        /// The distribution channel, e.g. "ads-pin"; empty for none.
        /// </summary>
        public static string AppType { get { return appType; } }

        /// <summary>
        /// Like the other Config values, set once by Load and never written by this class.
        /// </summary>
        private static bool isExpandVersion;
        public static bool IsExpandVersion { get { return isExpandVersion; } }

        private static bool isTestOem;
        public static bool IsTestOem { get { return isTestOem; } }

        private static string commonProductNameLoacl;
        public static string CommonProductNameLoacl { get { return commonProductNameLoacl; } }

        private static int logLevel;
        /// <summary>
        /// Native log messages of this level or higher go to the log.
        /// </summary>
        public static int LogLevel { get { return logLevel; } }
        #endregion

        #region runtime only
        /// <summary>
        /// This PC's current mirror code.
        /// </summary>
        public static string PinCode { get; set; } = "";
        /// <summary>
        /// NeedNotifyLogin, NeedExitDirect and CanSetConfig are plain auto-properties: they are
        /// never loaded from or written to config.ini and start false on every run.
        /// </summary>
        public static bool NeedNotifyLogin { get; set; }
        public static bool NeedExitDirect { get; set; }
        public static bool CanSetConfig { get; set; }
        #endregion

        #region general
        private static string language;
        /// <summary>
        /// The language name: English or ChineseSimplified.
        /// </summary>
        public static string Language
        {
            get { return language; }
            // Assigns the field before writing, so a getter call right after the set sees the new
            // value. Every write-through setter in this class follows this order and writes even
            // when the value is unchanged.
            set { language = value; ini.Write(SettingSection, "Language", value); }
        }

        public static bool IsChineseSimplified
        {
            // Calling Equals on the literal gives false instead of throwing when Language is null;
            // the comparison is ordinal and case-sensitive, so only the exact text
            // ChineseSimplified matches.
            get { return "ChineseSimplified".Equals(Language); }
        }

        private static string deviceName;
        /// <summary>
        /// The receiver name phones see; stored by SaveDeviceName.
        /// </summary>
        public static string DeviceName
        {
            get { return deviceName; }
            // No write here, unlike the neighbouring setters: a restart without SaveDeviceName or
            // SaveConfig brings back the old name.
            set { deviceName = value; }
        }

        private static bool autoStart;
        public static bool AutoStart
        {
            get { return autoStart; }
            set { autoStart = value; ini.Write(SettingSection, "AutoStart", value); }
        }

        private static bool autoRunExe;
        public static bool AutoRunExe
        {
            get { return autoRunExe; }
            set { autoRunExe = value; ini.Write(SettingSection, "AutoRunExe", value); }
        }

        private static bool topmost;
        public static bool Topmost
        {
            get { return topmost; }
            set { topmost = value; ini.Write(SettingSection, "Topmost", value); }
        }

        private static bool closeConfirm;
        public static bool CloseConfirm
        {
            get { return closeConfirm; }
            set { closeConfirm = value; ini.Write(SettingSection, "CloseConfirm", value); }
        }

        private static bool hardDecode;
        public static bool HardDecode
        {
            get { return hardDecode; }
            set { hardDecode = value; ini.Write(SettingSection, "HardDecode", value); }
        }

        private static bool isMinToTray;
        /// <summary>
        /// Closing the main window hides it to the tray instead of exiting.
        /// </summary>
        public static bool IsMinToTray
        {
            get { return isMinToTray; }
            set { isMinToTray = value; ini.Write(SettingSection, "IsMinToTray", value); }
        }
        #endregion

        #region mirroring
        private static int airPlayResolutionIndex;
        public static int AirPlayResolutionIndex
        {
            get { return airPlayResolutionIndex; }
            // Any int is stored as given; no range check against the option list is done here.
            set { airPlayResolutionIndex = value; ini.Write(SettingSection, "AirPlayResolutionIndex", value); }
        }

        private static int pcMirrorResolutionIndex;
        public static int PcMirrorResolutionIndex
        {
            get { return pcMirrorResolutionIndex; }
            set { pcMirrorResolutionIndex = value; ini.Write(SettingSection, "PcMirrorResolutionIndex", value); }
        }

        private static int bitrateIndex;
        public static int BitrateIndex
        {
            get { return bitrateIndex; }
            // UpBehaviorData reports this index multiplied by 2000.
            set { bitrateIndex = value; ini.Write(SettingSection, "BitrateIndex", value); }
        }

        private static int fpsSetIndex;
        public static int FPSSetIndex
        {
            get { return fpsSetIndex; }
            // UpBehaviorData reports this index multiplied by 30.
            set { fpsSetIndex = value; ini.Write(SettingSection, "FPSSetIndex", value); }
        }

        private static int voiceIndex;
        public static int VoiceIndex
        {
            get { return voiceIndex; }
            set { voiceIndex = value; ini.Write(SettingSection, "VoiceIndex", value); }
        }

        private static int recVoiceIndex;
        public static int RecVoiceIndex
        {
            get { return recVoiceIndex; }
            set { recVoiceIndex = value; ini.Write(SettingSection, "RecVoiceIndex", value); }
        }

        private static int cursorIndex;
        public static int CursorIndex
        {
            get { return cursorIndex; }
            set { cursorIndex = value; ini.Write(SettingSection, "CursorIndex", value); }
        }

        private static bool allowControl;
        public static bool AllowControl
        {
            get { return allowControl; }
            set { allowControl = value; ini.Write(SettingSection, "AllowControl", value); }
        }

        private static int decodeMode;
        public static int DecodeMode
        {
            get { return decodeMode; }
            // DecodeMode, RenderMode and MirrorMode are reported by UpBehaviorData as their raw
            // numbers.
            set { decodeMode = value; ini.Write(SettingSection, "DecodeMode", value); }
        }

        private static int renderMode;
        public static int RenderMode
        {
            get { return renderMode; }
            set { renderMode = value; ini.Write(SettingSection, "RenderMode", value); }
        }

        private static int mirrorMode;
        public static int MirrorMode
        {
            get { return mirrorMode; }
            set { mirrorMode = value; ini.Write(SettingSection, "MirrorMode", value); }
        }
        #endregion

        #region screenshot and recording
        private static int picturFormatIndex;
        public static int PicturFormatIndex
        {
            get { return picturFormatIndex; }
            set { picturFormatIndex = value; ini.Write(SettingSection, "PicturFormatIndex", value); }
        }

        private static int pictureSaveModeIndex;
        public static int PictureSaveModeIndex
        {
            get { return pictureSaveModeIndex; }
            set { pictureSaveModeIndex = value; ini.Write(SettingSection, "PictureSaveModeIndex", value); }
        }

        private static int videoFormatIndex;
        public static int VideoFormatIndex
        {
            get { return videoFormatIndex; }
            set { videoFormatIndex = value; ini.Write(SettingSection, "VideoFormatIndex", value); }
        }

        private static int videoQualityIndex;
        public static int VideoQualityIndex
        {
            get { return videoQualityIndex; }
            set { videoQualityIndex = value; ini.Write(SettingSection, "VideoQualityIndex", value); }
        }

        private static int videoSaveModeIndex;
        public static int VideoSaveModeIndex
        {
            get { return videoSaveModeIndex; }
            set { videoSaveModeIndex = value; ini.Write(SettingSection, "VideoSaveModeIndex", value); }
        }

        private static string savePicDir;
        public static string SavePicDir
        {
            get { return savePicDir; }
            // Any string is stored as given; nothing here checks that the folder exists or creates
            // it.
            set { savePicDir = value; ini.Write(SettingSection, "SavePicDir", value); }
        }

        private static string saveVideoDir;
        public static string SaveVideoDir
        {
            get { return saveVideoDir; }
            set { saveVideoDir = value; ini.Write(SettingSection, "SaveVideoDir", value); }
        }
        #endregion

        #region "show this tip again" flags of the mirroring settings
        private static bool airPlayResCloseConfirm;
        public static bool AirPlayResCloseConfirm
        {
            get { return airPlayResCloseConfirm; }
            set { airPlayResCloseConfirm = value; ini.Write(SettingSection, "AirPlayResCloseConfirm", value); }
        }

        private static bool pcMirrorResCloseConfirm;
        public static bool PcMirrorResCloseConfirm
        {
            get { return pcMirrorResCloseConfirm; }
            set { pcMirrorResCloseConfirm = value; ini.Write(SettingSection, "PcMirrorResCloseConfirm", value); }
        }

        private static bool bitrateIndexCloseConfirm;
        public static bool BitrateIndexCloseConfirm
        {
            get { return bitrateIndexCloseConfirm; }
            set { bitrateIndexCloseConfirm = value; ini.Write(SettingSection, "BitrateIndexCloseConfirm", value); }
        }

        private static bool fpsSetIndexCloseConfirm;
        public static bool FPSSetIndexCloseConfirm
        {
            get { return fpsSetIndexCloseConfirm; }
            set { fpsSetIndexCloseConfirm = value; ini.Write(SettingSection, "FPSSetIndexCloseConfirm", value); }
        }

        private static bool decodeModeCloseConfirm;
        public static bool DecodeModeCloseConfirm
        {
            get { return decodeModeCloseConfirm; }
            set { decodeModeCloseConfirm = value; ini.Write(SettingSection, "DecodeModeCloseConfirm", value); }
        }

        private static bool renderModeCloseConfirm;
        public static bool RenderModeCloseConfirm
        {
            get { return renderModeCloseConfirm; }
            set { renderModeCloseConfirm = value; ini.Write(SettingSection, "RenderModeCloseConfirm", value); }
        }
        #endregion

        #region hotkeys ("Ctrl + Shift + Alt + K")
        private static string hotKeyFullScreen;
        public static string HotKeyFullScreen
        {
            get { return hotKeyFullScreen; }
            // Setting a hotkey here only stores its text; this class does not register it with the
            // system.
            set { hotKeyFullScreen = value; ini.Write(SettingSection, "HotKeyFullScreen", value); }
        }

        private static string hotKeyScreenShot;
        public static string HotKeyScreenShot
        {
            get { return hotKeyScreenShot; }
            set { hotKeyScreenShot = value; ini.Write(SettingSection, "HotKeyScreenShot", value); }
        }

        private static string hotKeyTopMost;
        public static string HotKeyTopMost
        {
            get { return hotKeyTopMost; }
            set { hotKeyTopMost = value; ini.Write(SettingSection, "HotKeyTopMost", value); }
        }

        private static string hotKeySimpleMode;
        public static string HotKeySimpleMode
        {
            get { return hotKeySimpleMode; }
            set { hotKeySimpleMode = value; ini.Write(SettingSection, "HotKeySimpleMode", value); }
        }
        #endregion

        #region guides and pages
        private static bool isFirstLanuch;
        public static bool IsFirstLanuch
        {
            get { return isFirstLanuch; }
            // Defaults to true on a fresh file; once set to false it stays so across restarts,
            // because the setter writes at once.
            set { isFirstLanuch = value; ini.Write(SettingSection, "IsFirstLanuch", value); }
        }

        private static bool showGuideTip;
        public static bool ShowGuideTip
        {
            get { return showGuideTip; }
            set { showGuideTip = value; ini.Write(SettingSection, "ShowGuideTip", value); }
        }

        private static int showPinCodeGuide;
        /// <summary>
        /// How many times the mirror code guide has been shown.
        /// </summary>
        public static int ShowPinCodeGuide
        {
            get { return showPinCodeGuide; }
            // A counter rather than a flag: each assignment writes the new count to the file at
            // once.
            set { showPinCodeGuide = value; ini.Write(SettingSection, "ShowPinCodeGuide", value); }
        }

        private static int showQrCodeGuide;
        /// <summary>
        /// How many times the QR code guide has been shown.
        /// </summary>
        public static int ShowQrCodeGuide
        {
            get { return showQrCodeGuide; }
            set { showQrCodeGuide = value; ini.Write(SettingSection, "ShowQrCodeGuide", value); }
        }

        private static bool lockMirrorCode;
        public static bool LockMirrorCode
        {
            get { return lockMirrorCode; }
            set { lockMirrorCode = value; ini.Write(SettingSection, "LockMirrorCode", value); }
        }

        private static bool useWifiControl;
        public static bool UseWifiControl
        {
            get { return useWifiControl; }
            set { useWifiControl = value; ini.Write(SettingSection, "UseWifiControl", value); }
        }
        #endregion

        #region group control (stored by SaveConfig)
        private static bool showGroupControlHelpTip;
        public static bool ShowGroupControlHelpTip
        {
            get { return showGroupControlHelpTip; }
            // Memory only: ending the program without calling SaveConfig drops the change, and the
            // same holds for every setter in this region.
            set { showGroupControlHelpTip = value; }
        }

        private static int groupControlBitrate;
        /// <summary>
        /// Bits per second.
        /// </summary>
        public static int GroupControlBitrate
        {
            get { return groupControlBitrate; }
            // No range check is done; the int is kept as given and written by SaveConfig.
            set { groupControlBitrate = value; }
        }

        private static int groupControlResolution;
        /// <summary>
        /// 0 for automatic, else the longer side in pixels.
        /// </summary>
        public static int GroupControlResolution
        {
            get { return groupControlResolution; }
            set { groupControlResolution = value; }
        }

        private static int groupControlFps;
        public static int GroupControlFps
        {
            get { return groupControlFps; }
            set { groupControlFps = value; }
        }

        private static bool groupControlAudioEnabled;
        public static bool GroupControlAudioEnabled
        {
            get { return groupControlAudioEnabled; }
            set { groupControlAudioEnabled = value; }
        }

        private static bool groupControlAuthorized;
        public static bool GroupControlAuthorized
        {
            get { return groupControlAuthorized; }
            set { groupControlAuthorized = value; }
        }
        #endregion

        #region daily reminders (ticks of the last time shown)
        private static long latestShowCouponCode;
        public static long LatestShowCouponCode
        {
            get { return latestShowCouponCode; }
            // Kept as a long so that a full DateTime.Ticks value fits; it is written through like
            // the other stored settings.
            set { latestShowCouponCode = value; ini.Write(SettingSection, "LatestShowCouponCode", value); }
        }

        private static long latestShowTime;
        public static long LatestShowTime
        {
            get { return latestShowTime; }
            set { latestShowTime = value; ini.Write(SettingSection, "LatestShowTime", value); }
        }

        private static long latestDisconnectTime;
        public static long LatestDisconnectTime
        {
            get { return latestDisconnectTime; }
            set { latestDisconnectTime = value; ini.Write(SettingSection, "LatestDisconnectTime", value); }
        }
        #endregion
    }
}
