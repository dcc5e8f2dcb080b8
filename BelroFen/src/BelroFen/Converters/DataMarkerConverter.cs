/*
 * Maps true to the image name Circle.png and false to an empty string; ConvertBack returns its
 * input unchanged.
 */
using System;
using System.Globalization;
using Xamarin.Forms;


namespace BelroFen.Converters
{
    /// <summary>
    /// Convertir una imagen según su valor.
    /// </summary>
    public class DataMarkerConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a bool; null or any other type makes the cast throw.
            if ((bool)value)
            {
                return "Circle.png";
            }
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
