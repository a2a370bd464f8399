/*
 * Turns a binding value into a visibility. Any Window hides the target, while null or any
 * non-Window value shows it. ConvertBack throws, so the converter fits one-way bindings only.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace IC_Link
{
    public class Window2VisibilityConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Window window = value as Window;
            return window == null ? Visibility.Visible : Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
