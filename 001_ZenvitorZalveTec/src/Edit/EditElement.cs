using System;
using System.Windows;

namespace Zenvitor.ZalveTec.Edit
{
    /// <summary>
    /// Base of an element drawn on an IEditElementParent. The parent forwards the pointer to the
    /// element being drawn, so the element itself takes no input. While it is being drawn the
    /// element holds the parent's lock, so no other element starts editing at the same time.
    /// </summary>
    public abstract class EditElement : FrameworkElement
    {
        protected EditElement(IEditElementParent editParent)
        {
            EditParent = editParent;
            IsHitTestVisible = false;
        }

        public IEditElementParent EditParent { get; private set; }

        public abstract EditMode Mode { get; }

        public bool IsEditing { get; private set; }

        /// <summary>
        /// Returns false, and does not start, while another element holds the lock.
        /// </summary>
        public bool BeginEdit(Point pt)
        {
            if (EditParent.ElementLock)
            {
                return false;
            }
            EditParent.SetElementLock(this);
            IsEditing = true;
            OnBeginEdit(Clamp(pt));
            return true;
        }

        public void ContinueEdit(Point pt)
        {
            if (IsEditing)
            {
                OnContinueEdit(Clamp(pt));
            }
        }

        public void EndEdit()
        {
            if (IsEditing)
            {
                IsEditing = false;
                EditParent.CancelElementLock();
            }
        }

        protected abstract void OnBeginEdit(Point pt);

        protected abstract void OnContinueEdit(Point pt);

        /// <summary>
        /// A point outside the parent's edit region is moved onto its edge.
        /// </summary>
        private Point Clamp(Point pt)
        {
            Rect region = EditParent.EditRegion;
            if (region.IsEmpty)
            {
                return pt;
            }
            return new Point(Math.Min(Math.Max(pt.X, region.Left), region.Right),
                Math.Min(Math.Max(pt.Y, region.Top), region.Bottom));
        }
    }
}
