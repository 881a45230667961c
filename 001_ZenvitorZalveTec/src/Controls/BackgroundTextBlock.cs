using System.Windows.Controls;

namespace Zenvitor.ZalveTec.Controls
{
    /// <summary>
    /// The text block of the mirror code guide, which a guide tip points at.
    /// </summary>
    public class BackgroundTextBlock : TextBlock
    {
    }
}
