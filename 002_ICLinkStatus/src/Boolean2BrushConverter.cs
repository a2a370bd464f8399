/*
 * Converts a bound bool into one of two shared, fixed brushes: true gives redBrush (an opaque
 * orange) and false gives whiteBrush (a dark gray). The conversion is one-way only.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace IC_Link_Status
{
    public class Boolean2BrushConverter : IValueConverter
    {
        private static Brush whiteBrush = new SolidColorBrush(Color.FromArgb(255, 45, 45, 45));
        private static Brush redBrush = new SolidColorBrush(Color.FromArgb(255, 239, 115, 63));
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast throws if the bound value is null or is not a bool.
            bool bValue = (bool)value;
            if (bValue)
            {
                return redBrush;
            }
            else
            {
                return whiteBrush;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
