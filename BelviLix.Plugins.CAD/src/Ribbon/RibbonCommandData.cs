/*
 * Holds the text, images and style for one ribbon command. The three bitmaps are converted once,
 * at construction, into WPF image sources for the ribbon button. Every property except ButtonStyle
 * is read-only after construction.
 */
using System.Drawing;
using System.Windows.Media;
using Bricscad.Windows;
using BelviLix.Plugins.Application.Converters;

namespace BelviLix.Plugins.CAD.Ribbon
{
    public class RibbonCommandData
    {
        public RibbonCommandData(string executeCommand, string commandName, string expandedTooltip, string shortTooltip, Bitmap largeImage, Bitmap smallImage, Bitmap tooltipImage, RibbonButtonStyle buttonStyle = RibbonButtonStyle.LargeWithText)
        {
            ExecCommand = executeCommand;
            CommandName = commandName;
            ExpandedTooltip = expandedTooltip;
            ShortTooltip = shortTooltip;
            // Each bitmap goes through BitmapToImageSource, so the ribbon gets ImageSource values
            // rather than Bitmap objects.
            LargeImage = BitmapToImageSource.Convert(largeImage);
            SmallImage = BitmapToImageSource.Convert(smallImage);
            TooltipImage = BitmapToImageSource.Convert(tooltipImage);
            ButtonStyle = buttonStyle;
        }

        public string ExecCommand { get; }
        public string CommandName { get; }
        public string ExpandedTooltip { get; }
        public string ShortTooltip { get; }
        public ImageSource LargeImage { get; }
        public ImageSource SmallImage { get; }
        public ImageSource TooltipImage { get; }
        /// <summary>
        /// The only settable property; it defaults to LargeWithText when no style is given.
        /// </summary>
        public RibbonButtonStyle ButtonStyle { get; set; }
    }
}
