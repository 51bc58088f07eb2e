// Stand-in for BricsCAD's .NET API (Teigha.Colors): colours by index (ACI) or RGB, with the
// index palette computed from its hue/brightness layout. Written from the plug-ins' calls.
using System;

namespace Teigha.Colors
{
    /// <summary>
    /// Colours are made by index or by RGB, and each carries red, green and blue taken from a
    /// 256-entry palette that BuildPalette computes once. An RGB colour also gets the palette index
    /// nearest to it by squared RGB distance over indexes 1 to 255. FromColorIndex gives indexes 0
    /// and 256, and any other index outside 1 to 255, the RGB of index 7.
    /// </summary>
    public enum ColorMethod
    {
        /// <summary>
        /// This stub has only these two methods, unlike the library's ColorMethod, which also has
        /// ByLayer, ByBlock and others.
        /// </summary>
        ByColor,
        ByAci
    }

    public sealed class Color
    {
        private static readonly byte[][] Palette = BuildPalette();

        private Color(ColorMethod method, short colorIndex, byte red, byte green, byte blue)
        {
            ColorMethod = method;
            ColorIndex = colorIndex;
            Red = red;
            Green = green;
            Blue = blue;
        }

        public ColorMethod ColorMethod { get; }

        /// <summary>
        /// The colour index; for an RGB colour, the nearest index of the palette.
        /// </summary>
        public short ColorIndex { get; }

        public byte Red { get; }
        public byte Green { get; }
        public byte Blue { get; }

        public static Color FromRgb(byte red, byte green, byte blue) =>
            new Color(ColorMethod.ByColor, NearestIndex(red, green, blue), red, green, blue);

        public static Color FromColor(System.Drawing.Color value) => FromRgb(value.R, value.G, value.B);

        public static Color FromColorIndex(ColorMethod colorMethod, short colorIndex)
        {
            if (colorMethod == ColorMethod.ByAci && (colorIndex < 0 || colorIndex > 256))
                throw new ArgumentOutOfRangeException(nameof(colorIndex));
            byte[] rgb = colorIndex >= 1 && colorIndex <= 255 ? Palette[colorIndex] : Palette[7];
            return new Color(colorMethod, colorIndex, rgb[0], rgb[1], rgb[2]);
        }

        public override string ToString() => ColorMethod == ColorMethod.ByColor ? $"{Red},{Green},{Blue}" : ColorIndex.ToString();

        private static short NearestIndex(byte red, byte green, byte blue)
        {
            short best = 1;
            long bestDistance = long.MaxValue;
            for (short i = 1; i <= 255; i++)
            {
                long dr = red - Palette[i][0], dg = green - Palette[i][1], db = blue - Palette[i][2];
                long distance = dr * dr + dg * dg + db * db;
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    best = i;
                }
            }
            return best;
        }

        /// <summary>
        /// Index 1-7: red, yellow, green, cyan, blue, magenta, white; 8 and 9: dark and light grey.
        /// 10-249: 24 hues 15° apart, each with 5 brightness steps (255, 204, 153, 127, 76), the
        /// even index at full saturation and the odd one at half. 250-255: a grey ramp.
        /// </summary>
        private static byte[][] BuildPalette()
        {
            var palette = new byte[256][];
            palette[0] = new byte[] { 0, 0, 0 };
            byte[][] basic =
            {
                new byte[] { 255, 0, 0 }, new byte[] { 255, 255, 0 }, new byte[] { 0, 255, 0 }, new byte[] { 0, 255, 255 },
                new byte[] { 0, 0, 255 }, new byte[] { 255, 0, 255 }, new byte[] { 255, 255, 255 },
                new byte[] { 128, 128, 128 }, new byte[] { 192, 192, 192 }
            };
            for (int i = 0; i < basic.Length; i++)
                palette[i + 1] = basic[i];
            double[] brightness = { 255, 204, 153, 127, 76 };
            for (int i = 10; i <= 249; i++)
            {
                double hue = (i - 10) / 10 * 15.0;
                int step = (i - 10) % 10;
                double value = brightness[step / 2];
                double[] pure = Hue(hue);
                var rgb = new byte[3];
                for (int c = 0; c < 3; c++)
                {
                    double channel = step % 2 == 0 ? pure[c] * value : value * (0.5 + pure[c] / 2);
                    rgb[c] = (byte)Math.Floor(channel);
                }
                palette[i] = rgb;
            }
            for (int i = 250; i <= 255; i++)
            {
                byte grey = (byte)Math.Floor(51 + (i - 250) * 40.8);
                palette[i] = new byte[] { grey, grey, grey };
            }
            return palette;
        }

        // Fully saturated colour of the hue (degrees) with channels 0..1.
        private static double[] Hue(double degrees)
        {
            double h = degrees / 60.0;
            int sector = (int)Math.Floor(h) % 6;
            double f = h - Math.Floor(h);
            switch (sector)
            {
                case 0: return new[] { 1, f, 0 };
                case 1: return new[] { 1 - f, 1, 0 };
                case 2: return new[] { 0, 1, f };
                case 3: return new[] { 0, 1 - f, 1 };
                case 4: return new[] { f, 0, 1 };
                default: return new[] { 1, 0, 1 - f };
            }
        }
    }
}
