/*
 * Turns a color string from a binding into a SolidColorBrush. A non-string or unparsable value
 * yields a transparent brush, and conversion back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace JalsaFen
{
    public class HexToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
                              object parameter, CultureInfo culture)
        {
            if (value is string hex)
            {
                // A malformed color such as "#GG0000" throws inside the parse; the exception is
                // swallowed so the binding gets the transparent fallback.
                try { return new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex)); }
                catch { }
            }
            return System.Windows.Media.Brushes.Transparent;
        }

        public object ConvertBack(object value, Type targetType,
                                  object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }
}
