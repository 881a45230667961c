using System.Windows.Media;

namespace Zenvitor.ZalveTec.NewModels
{
    /// <summary>
    /// One entry of the toolbar's brush colour list: the three brushes of the colour swatch.
    /// InnerEllipse is the colour the brush draws with.
    /// </summary>
    public class PaintColorModel
    {
        public SolidColorBrush OuterRing { get; set; }

        public SolidColorBrush InnerRing { get; set; }

        public SolidColorBrush InnerEllipse { get; set; }
    }
}
