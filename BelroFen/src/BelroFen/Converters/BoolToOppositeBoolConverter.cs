/*
 * Negates a boolean in both directions of a binding. Both directions throw
 * InvalidOperationException unless the binding's target type is exactly bool.
 */
using System;
using System.Globalization;
using Xamarin.Forms;


namespace BelroFen.Converters
{
    public class BoolToOppositeBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType != typeof(bool))
                throw new InvalidOperationException("The target must be a boolean");

            // The unboxing cast throws for a null value or for one that is not a bool.
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType != typeof(bool))
                throw new InvalidOperationException("The target must be a boolean");

            // Negation is its own inverse, so ConvertBack repeats Convert exactly.
            return !(bool)value;
        }

    }
}
