/*
 * Scales design sizes from 96 dpi to the screen. The factor is read once from the desktop's
 * graphics and is shared by R, Pt and Sz.
 */
using System;
using System.Drawing;

namespace LanviRio
{
    /// <summary>
    /// Turns the design's 96-dpi numbers into pixels for the screen's DPI.
    /// </summary>
    internal static class Ui
    {
        private static readonly float scale = ReadScale();

        private static float ReadScale()
        {
            using (Graphics screen = Graphics.FromHwnd(IntPtr.Zero))
            {
                // A 144-dpi screen gives 1.5, so 100 becomes 150.
                return screen.DpiX / 96f;
            }
        }

        private static int Scale(int value)
        {
            // Math.Round rounds halves to even. At 1.25, 3 becomes 3.75 and rounds to 4, while 2
            // becomes 2.5 and rounds to 2.
            return (int)Math.Round(value * scale);
        }

        public static Rectangle R(int x, int y, int width, int height)
        {
            // Each part is rounded on its own, so the right edge can differ by one pixel from
            // scaling x plus width.
            return new Rectangle(Scale(x), Scale(y), Scale(width), Scale(height));
        }

        public static Point Pt(int x, int y)
        {
            return new Point(Scale(x), Scale(y));
        }

        public static Size Sz(int width, int height)
        {
            return new Size(Scale(width), Scale(height));
        }
    }
}
