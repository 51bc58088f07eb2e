/*
 * Holds the text, panel, method name, enabled state and images of one command, converting GDI+
 * bitmaps to WPF ImageSource objects in the constructor. Each conversion creates a GDI bitmap
 * handle and releases it through the imported DeleteObject before returning.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BelviLix.Plugins.Models
{
	public class CommandData
	{
		/// <summary>
		/// A null bitmap gives a null image, and a failed handle release throws from here, so no
		/// instance is created.
		/// </summary>
		public CommandData(string method, string panel, string name, string description, string tooltip, 
			System.Drawing.Bitmap largeImage, Bitmap smallImage, Bitmap tooltipImage, string splitButtonText = "", bool isButtonEnabled = true)
		{
			MethodName = method;
			PanelName = panel;
			Name = name;
			Description = description;
			Tooltip = tooltip;
			LargeImage = ToImageSource(largeImage);
			SmallImage = ToImageSource(smallImage);
			TooltipImage = ToImageSource(tooltipImage);
			SplitButtonText = splitButtonText;
			IsEnabled = isButtonEnabled;
		}

		/// <summary>
		/// SetLastError lets the Win32Exception thrown in ToImageSource pick up the Windows error
		/// code of a failed DeleteObject.
		/// </summary>
		[DllImport("gdi32.dll", SetLastError = true)]
		private static extern bool DeleteObject(IntPtr handleForObject);
		
		public string Name { get; private set; }
		public string Description { get; private set; }
		public string Tooltip { get; private set; }
		public System.Windows.Media.ImageSource LargeImage { get; private set; }
		public System.Windows.Media.ImageSource SmallImage { get; private set; }
		public System.Windows.Media.ImageSource TooltipImage { get; private set; }
		public string MethodName { get; private set; }
		public string PanelName { get; private set; }
		/// <summary>
		/// This is the only property that can be changed after construction.
		/// </summary>
		public string SplitButtonText { get; set; }
		public bool IsEnabled { get; private set; }

		private System.Windows.Media.ImageSource ToImageSource(Bitmap bitmap)
        {
            if (bitmap == null)
            {
                return null;
            }
            IntPtr hBitmap = bitmap.GetHbitmap();
            System.Windows.Media.ImageSource result = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

            // GetHbitmap allocates a GDI handle that the garbage collector does not free, so it is
            // deleted as soon as the BitmapSource exists.
            var deleted = DeleteObject(hBitmap);
            if (!deleted)
            {
                throw new System.ComponentModel.Win32Exception();
            }
            return result;
		}
	}

}
