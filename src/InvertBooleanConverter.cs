/*
 * WPF value converter that negates a bool in both directions, so a binding shows the opposite of a
 * flag and writes the opposite back.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace TUPTakenCore
{
    // Converters
    [ValueConversion(typeof(bool), typeof(bool))]
    public class InvertBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
          object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxing throws NullReferenceException for a null value and InvalidCastException for
            // a non-bool; there is no fallback.
            bool v = (bool)value;
            return !v;
        }

        public object ConvertBack(object value, Type targetType,
          object parameter, System.Globalization.CultureInfo culture)
        {
            bool v = (bool)value;
            return !v;
        }
    }
}
