/*
 * Tools an edit surface can use; default(EditMode) is None.
 */
namespace Zenvitor.ZalveTec.Edit
{
    public enum EditMode
    {
        None,
        Line,
        Rectangle,
        Highlighter,
        Text,
        Brush,
        Arrow,
        Ellipse
    }
}
