/*
 * Contract a host gives its edit elements: one element at a time can hold the lock, elements are
 * added or removed with or without undo, and undo state flows through mementos.
 */
using System;
using System.Windows;

namespace Zenvitor.ZalveTec.Edit
{
    public interface IEditElementParent
    {
        event EventHandler EditModeChanged;
        
        bool ElementLock { get; }

        bool CanUndo { get; }

        bool CanRedo { get; }

        Rect EditRegion { get; }

        Rect ControlRegion { get; }

        void SetElementLock(EditElement lockingElement);

        void CancelElementLock();

        void AddElement(EditElement element, bool canUndo);

        void RemoveElement(EditElement element, bool canUndo);

        void RemoveAllElements(bool canUndo);

        /// <summary>
        /// Stores the memento as a step that can be undone.
        /// </summary>
        void MakeUndoable(IEditMemto memto);

        void ClearUndoRedoState();

        Point PointToScreen(Point pt);
    }
}
