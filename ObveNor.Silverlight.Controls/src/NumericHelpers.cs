/*
 * Extension helpers for integer parity, checking whether a value reads as a number, and the
 * taxicab distance between two points.
 */
using System;
using System.Globalization;
using System.Windows;

namespace ObveNor.Silverlight.Controls
{
    public static class NumericHelpers
    {
        /// <summary>
        /// Tests the lowest bit, which also holds for negatives in two's complement: -3 gives odd,
        /// -4 gives even.
        /// </summary>
        public static bool IsEven(this int num)
        {
            return ((num & 1) == 0);
        }

        /// <summary>
        /// The value is turned into invariant-culture text and parsed with NumberStyles.Any, so
        /// "1,000.5" counts as numeric; null gives false.
        /// </summary>
        public static bool IsNumeric(this object expression)
        {
            if (expression == null)
                return false;

            double number;
            return Double.TryParse(Convert.ToString(expression, CultureInfo.InvariantCulture)
                , NumberStyles.Any
                , NumberFormatInfo.InvariantInfo
                , out number);
        }

        /// <summary>
        /// Sum of the axis gaps: (1, 2) to (4, -2) gives 3 + 4 = 7.
        /// </summary>
        public static double ManhattenDistanceTo(this Point from, Point to)
        {
            return Math.Abs(to.X - from.X) + Math.Abs(to.Y - from.Y);
        }
    }
}
