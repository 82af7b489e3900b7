/*
 * An immutable pair of integers with an invariant-culture text form, so ToString output parses
 * back to the same value.
 */
using System;
using System.Globalization;

namespace Brivono
{
    /// <summary>
    /// An integer pair; written and parsed as "X,Y".
    /// </summary>
    public struct Point2
    {
        /// <summary>
        /// Equal to default(Point2).
        /// </summary>
        public static readonly Point2 Empty = new Point2(0, 0);

        public Point2(int x, int y)
        {
            this.X = x;
            this.Y = y;
        }

        public int X { get; private set; }

        public int Y { get; private set; }

        public static Point2 Parse(string text)
        {
            if (text == null) throw new ArgumentNullException("text");
            string[] parts = text.Split(',');
            if (parts.Length != 2) throw new FormatException("Point2 must be written as \"X,Y\": " + text);
            // Each part is trimmed, so "3, -4" gives (3, -4). A part that is not an integer makes
            // int.Parse throw FormatException.
            return new Point2(int.Parse(parts[0].Trim(), CultureInfo.InvariantCulture), int.Parse(parts[1].Trim(), CultureInfo.InvariantCulture));
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1}", this.X, this.Y);
        }
    }
}
