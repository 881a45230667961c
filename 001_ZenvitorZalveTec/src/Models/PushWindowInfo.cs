using System.Windows.Media;

namespace Zenvitor.ZalveTec.Models
{
    /// <summary>
    /// A screen or window that can be shared, as listed by the casting engine.
    /// </summary>
    public class PushWindowInfo
    {
        public bool IsScreen { get; set; }

        public string Name { get; set; }

        public int Screen { get; set; }

        public string WindowName { get; set; }

        public string ThumbPath { get; set; }

        public ImageSource ThumbSource { get; set; }

        /// <summary>
        /// The item chosen for the current share.
        /// </summary>
        public bool IsPushWindow { get; set; }
    }
}
