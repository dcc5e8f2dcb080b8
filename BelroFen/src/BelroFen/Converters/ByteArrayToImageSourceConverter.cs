/*
 * Turns a byte array into an ImageSource read from a memory stream. A null value yields a null
 * source, and converting back throws NotImplementedException.
 */
using System;
using System.Globalization;
using System.IO;
using Xamarin.Forms;


namespace BelroFen.Converters
{
    /// <summary>
    /// Converter para visualizar una imagen que está contenida en un bytearray
    /// </summary>
    public class ByteArrayToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null;
            // A value that is not a byte[] becomes null here and is not rejected.
            var bytes = value as byte[];
            // The factory builds a fresh MemoryStream over the same array each time the image
            // source asks for a stream.
            return ImageSource.FromStream(() => new MemoryStream(bytes));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
