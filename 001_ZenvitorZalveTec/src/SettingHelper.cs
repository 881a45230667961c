/*
 * Holds default setting values, the fixed option lists for setting pickers, and small helpers that
 * convert a picker's index into the string stored in configuration. The localized lists are
 * rebuilt on every call through LangEx.Get, so they reflect the language in effect at that moment.
 * The index helpers fall back to a default value for indexes they do not recognise.
 */
using Zenvitor.ZalveTec.Localization;
using System.Collections.Generic;

namespace Zenvitor.ZalveTec
{
    public static class SettingHelper
    {
        /// <summary>
        /// Selects the mapping used in GetBehaviorStr; the numbers are explicit, so reordering the
        /// members does not change them.
        /// </summary>
        public enum SettingType
        {
            ImageFormate = 0,
            ImageQuality = 1,
            VideoFormat = 2,
            VideoQuality = 3,
            PC2OtherSound = 4,
            PC2OtherRes = 5,
            IOSRes = 6,
        }

        /// <summary>
        /// 是否为自动启动
        /// </summary>
        public static readonly bool DefaultAutoStart = false;
        /// <summary>
        /// 退出确认
        /// </summary>
        public static readonly bool DefaultCloseConfirm = true;

        /// <summary>
        /// 主窗口置顶
        /// </summary>
        public static readonly bool DefaultTopMost = false;

        /// <summary>
        /// 硬件解码
        /// </summary>
        public static readonly bool DefaultHardDecode = false;

        /// <summary>
        /// 视频播放器
        /// </summary>
        public static List<string> renderingModeList = new List<string>() { "D3DX", "D3D", "GDI" };

        /// <summary>
        /// 默认的图片格式
        /// </summary>
        public static List<string> imgFormatLists = new List<string>() { "PNG", "JPG"};

        /// <summary>
        /// 默认的图片保存方式
        /// </summary>
        public static List<string> imgSaveModeLists = new List<string>() { "Computer", "Clipbrd" };

        /// <summary>
        /// 默认的视频格式
        /// </summary>
        public static List<string> videoExtLists = new List<string>() { "MP4", "MOV", "FLV" };

        /// <summary>
        /// 默认的快捷键
        /// </summary>
        public static readonly string DefaultHotKeyFullScreen = "Ctrl + J";
        public static readonly string DefaultHotKeyScreenShot = "Ctrl + K";
        public static readonly string DefaultHotKeyTopMost = "Ctrl + D";
        public static readonly string DefaultHotKeySimpleMode = "Ctrl + E";

        /// <summary>
        /// 获取PC2OSound的list
        /// </summary>
        public static List<string> GetAudioInputList()
        {
            // The order matches GetBehaviorStr for PC2OtherSound when the list position is passed
            // as index: 0 none, 1 system, 2 microphone, 3 both.
            return new List<string>(){
                LangEx.Get("SoundNone"),
                LangEx.Get("SoundSystem"),
                LangEx.Get("SoundMicrophone"),
                LangEx.Get("SoundBoth")
            };
        }

        public static List<string> GetCursorVbList()
        {
            return new List<string>()
            {
                LangEx.Get("mobileShowPCHide"),
                LangEx.Get("allHide"),
                LangEx.Get("allShow")
            };
        }

        /// <summary>
        /// 获取该index对应的string
        /// </summary>
        public static string GetStringFromListByIndex(int index, List<string> list)
        {
            if (index > 0 && index <= list.Count)
                return list[index-1];
            else
                return list[0];
        }

        /// <summary>
        /// Turns negative indexes into 0 and returns all others unchanged; for example, -3 gives 0,
        /// 0 gives 0 and 2 gives 2.
        /// </summary>
        public static int GetModeByIndex(int index)
        {
            if (index - 1 < 0)
                return 0;
            return index;
        }

        /// <summary>
        /// Converts a switch into the stored text "1" for true and "0" for false.
        /// </summary>
        public static string GetBehavior(bool enabled)
        {
            if (enabled == false)
                return "0";
            else
                return "1";
        }

        /// <summary>
        /// 配置获取对应value
        /// </summary>
        public static string GetBehaviorStr(int index, SettingType type)
        {
            switch (type)
            {
                case SettingType.ImageFormate:
                    return (index == 1) ? "jpg" : "png";
                case SettingType.ImageQuality:
                    return (index == 1) ? "MyPc" : "Clipboard";
                case SettingType.VideoFormat:
                    if (index == 1)
                        return "mp4";
                    else if (index == 2)
                        return "mov";
                    else
                        return "flv";
                case SettingType.VideoQuality:
                    return (index == 1) ? "SD":"HD";
                case SettingType.PC2OtherSound:
                    if (index == 1)
                        return "system";
                    else if (index == 2)
                        return "microphone";
                    else if (index == 3)
                        return "both";
                    else
                        return "none";
                case SettingType.PC2OtherRes:
                // PC2OtherRes and IOSRes share one mapping: 1 gives HD, 2 gives Live, and anything
                // else gives SD.
                case SettingType.IOSRes:
                    if (index == 1)
                        return "HD";
                    else if (index == 2)
                        return "Live";
                    else
                        return "SD";
                // Reached only by an integer cast to SettingType that lies outside the seven named
                // members.
                default:
                    return string.Empty;
            }
        }
    }
}
