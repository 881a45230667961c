/*
 * Records a freehand stroke. Each begin and continue edit from the EditElement base appends the
 * pointer position and invalidates the visual. OnRender then redraws the whole list every time, as
 * one polyline with a round-capped pen, or as a dot when there is only one point.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Zenvitor.ZalveTec.Edit
{
    /// <summary>
    /// A freehand stroke in one colour: the points the pointer passed, joined with round caps.
    /// </summary>
    public class BrushElement : EditElement
    {
        private readonly List<Point> points = new List<Point>();
        private readonly Pen pen;

        public BrushElement(IEditElementParent editParent, Color color, double thickness) : base(editParent)
        {
            pen = new Pen(new SolidColorBrush(color), thickness)
            {
                StartLineCap = PenLineCap.Round,
                EndLineCap = PenLineCap.Round,
                LineJoin = PenLineJoin.Round
            };
            // Frozen so it cannot change after construction, and WPF need not track it for changes
            // on each render.
            pen.Freeze();
        }

        public override EditMode Mode
        {
            get { return EditMode.Brush; }
        }

        protected override void OnBeginEdit(Point pt)
        {
            points.Add(pt);
            InvalidateVisual();
        }

        protected override void OnContinueEdit(Point pt)
        {
            points.Add(pt);
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (points.Count == 0)
            {
                return;
            }
            // A click without a move leaves a dot.
            if (points.Count == 1)
            {
                // A filled circle whose radius is half the thickness matches the size of the round
                // caps; thickness 6 gives a radius of 3.
                drawingContext.DrawEllipse(pen.Brush, null, points[0], pen.Thickness / 2, pen.Thickness / 2);
                return;
            }
            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext context = geometry.Open())
            {
                // Open and unfilled, so only the pen stroke is drawn and nothing fills the space
                // between the first and last point.
                context.BeginFigure(points[0], false, false);
                // The two true flags make every segment stroked and smoothly joined.
                context.PolyLineTo(points.Skip(1).ToList(), true, true);
            }
            geometry.Freeze();
            drawingContext.DrawGeometry(null, pen, geometry);
        }
    }
}
