using System.Windows.Media;

namespace Zenvitor.ZalveTec.Models
{
    /// <summary>
    /// One entry of the mirror-type selector: 0 share, 1 pull, 2 extend.
    /// </summary>
    public class MirrorTypeInfo
    {
        public ImageSource MirrorTypeImage { get; set; }

        public string MirrorTypeName { get; set; }

        public string MirrorTypeDetail { get; set; }

        public ImageSource MirrorTypeDetailImage { get; set; }

        public double ImageWidth { get; set; }

        public double ImageHeight { get; set; }

        public int MirrorType { get; set; }
    }
}
