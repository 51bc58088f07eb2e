/*
 * Turns a bound System.Drawing.Image into a frozen WPF BitmapImage by saving it as PNG into memory
 * and decoding it from there. Conversion runs one way only.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace BrivoLin.Converters
{
    /// <summary>
    /// Wandelt ein System.Drawing.Image in eine WPF-ImageSource.
    /// </summary>
    public class ImageToImageSource : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            System.Drawing.Image image = value as System.Drawing.Image;
            // Any value that is not a System.Drawing.Image, null included, gives null, so the
            // binding shows no image.
            if (image == null)
            {
                return null;
            }

            using (MemoryStream stream = new MemoryStream())
            {
                image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                // Save leaves the position at the end; without rewinding, the decoder would find
                // no data.
                stream.Position = 0;

                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                // OnLoad decodes the whole stream during EndInit, so the bitmap still works after
                // the using block disposes the stream. Freezing lets other threads use it.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.StreamSource = stream;
                bitmap.EndInit();
                bitmap.Freeze();
                return bitmap;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any binding that writes back to the source throws here.
            throw new NotSupportedException();
        }
    }
}
