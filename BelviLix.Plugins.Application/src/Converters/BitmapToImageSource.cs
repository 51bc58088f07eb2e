/*
 * Converts a GDI+ Bitmap into a WPF ImageSource through a GDI bitmap handle, then frees that
 * handle. A null bitmap gives null.
 */
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BelviLix.Plugins.Application.Converters
{
    public static class BitmapToImageSource
    {
        [DllImport("gdi32.dll", SetLastError = true)]
        [return : MarshalAs(UnmanagedType.Bool)]
        private static extern bool DeleteObject(System.IntPtr handleForObject);

        public static ImageSource Convert(Bitmap bitmap)
        {
            if (bitmap == null)
            {
                return null;
            }

            // GetHbitmap creates a GDI object the caller must free with DeleteObject. If that
            // fails, a Win32Exception with the last error code is thrown and the created image is
            // not returned.
            var handle = bitmap.GetHbitmap();
            ImageSource result = Imaging.CreateBitmapSourceFromHBitmap(handle, System.IntPtr.Zero,
                Int32Rect.Empty,
                BitmapSizeOptions.FromEmptyOptions());

            if (!DeleteObject(handle))
            {
                throw new Win32Exception();
            }

            return result;
        }
    }
}
