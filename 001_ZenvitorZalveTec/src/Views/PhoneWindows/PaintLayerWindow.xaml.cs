using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Zenvitor.ZalveTec.Edit;

namespace Zenvitor.ZalveTec.Views.PhoneWindows
{
    /// <summary>
    /// The drawing layer over a mirror window. The video is a native child window, which WPF
    /// cannot draw over, so the layer is a transparent top-level window placed over it. Each
    /// press-move-release draws one brush stroke; every stroke is recorded for undo.
    /// </summary>
    public partial class PaintLayerWindow : Window, IEditElementParent
    {
        private readonly Stack<IEditMemto> undoStack = new Stack<IEditMemto>();
        private readonly Stack<IEditMemto> redoStack = new Stack<IEditMemto>();
        private EditElement lockingElement;
        private BrushElement drawingElement;
        private EditMode editMode = EditMode.None;

        public event EventHandler EditModeChanged;

        public Color BrushColor { get; set; } = Colors.Red;

        public double BrushThickness { get; set; } = 4;

        public PaintLayerWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Brush while painting; None while the layer is hidden.
        /// </summary>
        public EditMode EditMode
        {
            get { return editMode; }
            set
            {
                if (editMode != value)
                {
                    editMode = value;
                    EditModeChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public bool ElementLock
        {
            get { return lockingElement != null; }
        }

        public bool CanUndo
        {
            get { return undoStack.Count > 0; }
        }

        public bool CanRedo
        {
            get { return redoStack.Count > 0; }
        }

        public Rect EditRegion
        {
            get { return new Rect(0, 0, canvas.ActualWidth, canvas.ActualHeight); }
        }

        /// <summary>
        /// The controls sit in the separate toolbar window, so the whole layer is drawable.
        /// </summary>
        public Rect ControlRegion
        {
            get { return EditRegion; }
        }

        public void SetElementLock(EditElement lockingElement)
        {
            this.lockingElement = lockingElement;
        }

        public void CancelElementLock()
        {
            lockingElement = null;
        }

        public void AddElement(EditElement element, bool canUndo)
        {
            canvas.Children.Add(element);
            if (canUndo)
            {
                MakeUndoable(new ElementsMemto(this, new[] { element }, false));
            }
        }

        public void RemoveElement(EditElement element, bool canUndo)
        {
            canvas.Children.Remove(element);
            if (canUndo)
            {
                MakeUndoable(new ElementsMemto(this, new[] { element }, true));
            }
        }

        public void RemoveAllElements(bool canUndo)
        {
            EditElement[] elements = canvas.Children.OfType<EditElement>().ToArray();
            canvas.Children.Clear();
            if (canUndo && elements.Length > 0)
            {
                MakeUndoable(new ElementsMemto(this, elements, true));
            }
        }

        public void MakeUndoable(IEditMemto memto)
        {
            undoStack.Push(memto);
            redoStack.Clear();
        }

        public void ClearUndoRedoState()
        {
            undoStack.Clear();
            redoStack.Clear();
        }

        /// <summary>
        /// Takes back the last recorded change: after strokes only, the last stroke.
        /// </summary>
        public void Undo()
        {
            if (CanUndo && !ElementLock)
            {
                redoStack.Push(undoStack.Pop().Restore());
            }
        }

        public void Redo()
        {
            if (CanRedo && !ElementLock)
            {
                undoStack.Push(redoStack.Pop().Restore());
            }
        }

        /// <summary>
        /// Removes every stroke. It is not recorded, so undo cannot bring them back.
        /// </summary>
        public void Clear()
        {
            EndStroke();
            RemoveAllElements(false);
            ClearUndoRedoState();
        }

        private void canvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (EditMode != EditMode.Brush || ElementLock)
            {
                return;
            }
            drawingElement = new BrushElement(this, BrushColor, BrushThickness);
            AddElement(drawingElement, true);
            drawingElement.BeginEdit(e.GetPosition(canvas));
            canvas.CaptureMouse();
        }

        private void canvas_MouseMove(object sender, MouseEventArgs e)
        {
            drawingElement?.ContinueEdit(e.GetPosition(canvas));
        }

        private void canvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            EndStroke();
            canvas.ReleaseMouseCapture();
        }

        private void canvas_LostMouseCapture(object sender, MouseEventArgs e)
        {
            EndStroke();
        }

        private void EndStroke()
        {
            if (drawingElement != null)
            {
                drawingElement.EndEdit();
                drawingElement = null;
            }
        }
    }
}
