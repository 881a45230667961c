/*
 * Undo memento whose Restore call yields a further memento in turn.
 */
namespace Zenvitor.ZalveTec.Edit
{
    public interface IEditMemto
    {
        IEditMemto Restore();
    }
}
