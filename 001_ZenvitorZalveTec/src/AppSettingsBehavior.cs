/*
 * Turns the in-memory settings into three behaviour events, general, mirroring and saving, and
 * hands them to BehaviorData.AddEvent in that order. Each event is a dictionary from a
 * BehaviorData key to a string value. The values come from the AppSettings properties, so nothing
 * is read from the file here, and the static constructor has already run Load.
 */
using System.Collections.Generic;
using Zenvitor.ZalveTec.AppClasses;

namespace Zenvitor.ZalveTec
{
    public static partial class AppSettings
    {
        /// <summary>
        /// Reports the current settings as behaviour events, one event per settings section.
        /// </summary>
        public static void UpBehaviorData()
        {
            // Booleans go through SettingHelper.GetBehavior, so the reported text is whatever that
            // helper maps true and false to.
            BehaviorData.AddEvent(BehaviorData.GeneralSet, new Dictionary<string, string>()
            {
                { BehaviorData.GeneralSet_selfStart, SettingHelper.GetBehavior(AutoStart) },
                { BehaviorData.GeneralSet_windowTop, SettingHelper.GetBehavior(Topmost) },
                { BehaviorData.GeneralSet_closePrompt, SettingHelper.GetBehavior(CloseConfirm) },
                { BehaviorData.GeneralSet_hardcoded, SettingHelper.GetBehavior(HardDecode) }
            });
            // Index settings become text through SettingHelper.GetBehaviorStr with a SettingType
            // naming their list. Bitrate is BitrateIndex times 2000, so index 1 gives "2000" and
            // index 3 gives "6000". Frame rate is FPSSetIndex times 30, so index 0 gives "0" and
            // index 2 gives "60". The three modes are sent as raw numbers.
            BehaviorData.AddEvent(BehaviorData.ScreenProjectionSet, new Dictionary<string, string>()
            {
                { BehaviorData.ScreenProjectionSet_iOStoPcResolution, SettingHelper.GetBehaviorStr(AirPlayResolutionIndex, SettingHelper.SettingType.IOSRes) },
                { BehaviorData.ScreenProjectionSet_PctoOtherResolution, SettingHelper.GetBehaviorStr(PcMirrorResolutionIndex, SettingHelper.SettingType.PC2OtherRes) },
                { BehaviorData.ScreenProjectionSet_codeRate, (BitrateIndex * 2000).ToString() },
                { BehaviorData.ScreenProjectionSet_fps, (FPSSetIndex * 30).ToString() },
                { BehaviorData.ScreenProjectionSet_PctoOtherSound, SettingHelper.GetBehaviorStr(VoiceIndex, SettingHelper.SettingType.PC2OtherSound) },
                { BehaviorData.ScreenProjectionSet_decodMode, DecodeMode.ToString() },
                { BehaviorData.ScreenProjectionSet_renderMode, RenderMode.ToString() },
                { BehaviorData.ScreenProjectionSet_screenMode, MirrorMode.ToString() }
            });
            // Only the image and video format and quality indexes are reported; the save folders
            // and VideoSaveModeIndex are not part of this event.
            BehaviorData.AddEvent(BehaviorData.SaveSet, new Dictionary<string, string>()
            {
                { BehaviorData.SaveSet_imageFormat, SettingHelper.GetBehaviorStr(PicturFormatIndex, SettingHelper.SettingType.ImageFormate) },
                { BehaviorData.SaveSet_imageQuality, SettingHelper.GetBehaviorStr(PictureSaveModeIndex, SettingHelper.SettingType.ImageQuality) },
                { BehaviorData.SaveSet_videoFormat, SettingHelper.GetBehaviorStr(VideoFormatIndex, SettingHelper.SettingType.VideoFormat) },
                { BehaviorData.SaveSet_videoQuality, SettingHelper.GetBehaviorStr(VideoQualityIndex, SettingHelper.SettingType.VideoQuality) }
            });
        }
    }
}
