/*
 * Turns a byte array bound from a model into an image source and yields no image for null or
 * non-array values; conversion runs one way only.
 */
using System;
using System.Globalization;
using System.IO;
using Xamarin.Forms;

namespace Civic
{
    /// <summary>
    /// Shows a picture's bytes as an image source.
    /// </summary>
    public class ByteToImageFieldConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var bytes = value as byte[];
            // The factory opens a new stream over the same bytes each time the image loads.
            return bytes == null ? null : ImageSource.FromStream(() => new MemoryStream(bytes));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
