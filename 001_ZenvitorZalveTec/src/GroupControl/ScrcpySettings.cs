/*
 * Holds per-device mirroring options: maximum size, video bitrate in bits per second, maximum
 * frame rate and audio on/off. Their defaults are 0, 2,000,000, 30 and true.
 */
namespace Zenvitor.ZalveTec.GroupControl
{
    public class ScrcpySettings
    {
        public int MaxSize { get; set; } = 0;
        /// <summary>
        /// 视频码率（bit/s）。显示用 <see cref="VideoBitRateDisplay"/>。
        /// </summary>
        public int VideoBitRate { get; set; } = 2000000;
        public static ScrcpySettings CreateDefaultProjection(int maxFps = 30)
        {
            // 默认：MaxFps 由参数指定、码率 2Mbps、音频开启
            return new ScrcpySettings
            {
                MaxSize = 0,
                MaxFps = maxFps,
                VideoBitRate = 2000000,
                AudioEnabled = true
            };
        }

        public string VideoBitRateDisplay
        {
            get
            {
                // Integer division truncates, so 2,500,000 shows as 2M and 1,500,000 as 1M. Values
                // below a million are shown in thousands, for example 800,000 as 800K.
                if (VideoBitRate >= 1000000) return (VideoBitRate / 1000000) + "M";
                return (VideoBitRate / 1000) + "K";
            }
        }
        public int MaxFps { get; set; } = 30;
        public bool AudioEnabled { get; set; } = true;
    }
}
