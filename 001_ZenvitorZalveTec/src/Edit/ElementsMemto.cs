namespace Zenvitor.ZalveTec.Edit
{
    /// <summary>
    /// Undo record of elements added to or removed from a parent. Restore puts the elements back
    /// (present) or takes them away (not present) without recording history, and returns the
    /// record that reverses it.
    /// </summary>
    public class ElementsMemto : IEditMemto
    {
        private readonly IEditElementParent parent;
        private readonly EditElement[] elements;
        private readonly bool present;

        public ElementsMemto(IEditElementParent parent, EditElement[] elements, bool present)
        {
            this.parent = parent;
            this.elements = elements;
            this.present = present;
        }

        public IEditMemto Restore()
        {
            foreach (EditElement element in elements)
            {
                if (present)
                {
                    parent.AddElement(element, false);
                }
                else
                {
                    parent.RemoveElement(element, false);
                }
            }
            return new ElementsMemto(parent, elements, !present);
        }
    }
}
