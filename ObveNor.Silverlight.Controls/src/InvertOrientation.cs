/*
 * Binding converter that swaps Horizontal and Vertical and returns any non-Orientation value
 * unchanged; converting back is not supported.
 */
#region Using Directives

using System;
using System.Windows.Data;
using System.Windows.Controls;

#endregion

namespace ObveNor.Silverlight.Controls
{
    public class InvertOrientation : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(value is Orientation)) return value;
            var o = (Orientation)value;
            // For example, Vertical becomes Horizontal.
            return o == Orientation.Horizontal ? Orientation.Vertical : Orientation.Horizontal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
