/*
 * A rectangle with double coordinates that round-trips through text. ToString writes X, Y, Width
 * and Height separated by commas in the invariant culture, and TryParse accepts exactly that shape
 * back.
 */
using System;
using System.Drawing;
using System.Globalization;

namespace Brivono.RCPlus
{
    /// <summary>
    /// 以双精度数表示的矩形，文本形式为 "X,Y,Width,Height"（不变区域性）
    /// </summary>
    public struct RectangleD
    {
        public static readonly RectangleD Empty = new RectangleD();

        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }

        public RectangleD(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        /// <summary>
        /// The integer coordinates of a Rectangle widen to double exactly.
        /// </summary>
        public RectangleD(Rectangle rect)
            : this(rect.X, rect.Y, rect.Width, rect.Height)
        {
        }

        /// <summary>
        /// Every failure returns false with result left as Empty. For example, "1.5, 2,30,40"
        /// parses because each part is trimmed, while "1,2,3" or "1;2;3;4" fails.
        /// NumberStyles.Float allows exponents but not thousands separators, so a comma always
        /// splits values.
        /// </summary>
        public static bool TryParse(string s, out RectangleD result)
        {
            result = Empty;
            if (string.IsNullOrEmpty(s))
                return false;
            var parts = s.Split(',');
            if (parts.Length != 4)
                return false;
            var values = new double[4];
            for (int i = 0; i < 4; i++)
            {
                if (!double.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]))
                    return false;
            }
            result = new RectangleD(values[0], values[1], values[2], values[3]);
            return true;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", X, Y, Width, Height);
        }
    }
}
