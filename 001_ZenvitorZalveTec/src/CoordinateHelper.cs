/*
 * Converts between device-independent values (the System.Windows Point, Size and Rect types) and
 * device pixels (the System.Drawing types) by multiplying or dividing by one shared static scale
 * factor. Initialize sets that factor and every conversion reads it, so conversions made before
 * Initialize use 1.0.
 */
using System.Drawing;
using System.Windows;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace Zenvitor.ZalveTec
{
    public static class CoordinateHelper
    {
        /// <summary>
        /// Stays at 1.0 or above because Initialize rejects smaller values, so the inverse
        /// conversions never divide by zero.
        /// </summary>
        static double dpiScaleFactor = 1.0;

        public static void Initialize(double dpiFactor)
        {
            // Values below 1.0, including zero and negatives, are ignored and the previous factor
            // is kept.
            if (dpiFactor >= 1.0)
            {
                dpiScaleFactor = dpiFactor;
            }
        }

        public static int ToDeviceDependent(int value)
        {
            return (int)(value * dpiScaleFactor);
        }

        public static int ToDeviceIndependent(int value)
        {
            // The cast truncates: at factor 1.5, 7 becomes 4.67 and then 4.
            return (int)(value / dpiScaleFactor);
        }

        public static double ToDeviceDependent(double value)
        {
            return value * dpiScaleFactor;
        }

        public static double ToDeviceIndependent(double value)
        {
            return value / dpiScaleFactor;
        }

        public static System.Drawing.Point ToDeviceDependent(Point pt)
        {
            return new System.Drawing.Point((int)ToDeviceDependent(pt.X), (int)ToDeviceDependent(pt.Y));
        }

        public static Point ToDeviceIndependent(System.Drawing.Point pt)
        {
            // pt.X is an int, so the int overload runs and truncates the result before it becomes
            // a double.
            return new Point(ToDeviceIndependent(pt.X), ToDeviceIndependent(pt.Y));
        }

        public static System.Drawing.Size ToDeviceDependent(Size size)
        {
            return new System.Drawing.Size((int)ToDeviceDependent(size.Width), (int)ToDeviceDependent(size.Height));
        }

        public static Size ToDeviceIndependent(System.Drawing.Size size)
        {
            return new Size(ToDeviceIndependent(size.Width), ToDeviceIndependent(size.Height));
        }

        public static Rectangle ToDeviceDependent(Rect rect)
        {
            // Each of the four values is scaled and truncated on its own, so the right edge can be
            // a pixel away from what scaling Right directly would give.
            return new System.Drawing.Rectangle((int)ToDeviceDependent(rect.Left), (int)ToDeviceDependent(rect.Top), (int)ToDeviceDependent(rect.Width), (int)ToDeviceDependent(rect.Height));
        }

        public static Rect ToDeviceIndependent(Rectangle rect)
        {
            return new Rect(ToDeviceIndependent(rect.Left), ToDeviceIndependent(rect.Top), ToDeviceIndependent(rect.Width), ToDeviceIndependent(rect.Height));
        }
    }
}
