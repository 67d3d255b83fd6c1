/*
 * Changes the saturation or lightness of a Gdk.Color by way of HSL. The 16-bit channels are scaled
 * to 0..1 and converted to hue, saturation and lightness. One component is shifted and clamped to
 * 0..1, then the colour is converted back and scaled to 16 bits. The four public extensions only
 * pick the component and the sign.
 */
using System;
using Gdk;

namespace Solnerel.Rx
{
    public static class GdkColorExtension
    {
        public static Gdk.Color IncreaseSaturation(this Gdk.Color color, double increase) => ModifySaturation(color, increase);
        public static Gdk.Color DecreaseSaturation(this Gdk.Color color, double decrease) => ModifySaturation(color, -decrease);
        public static Gdk.Color IncreaseLuminance(this Gdk.Color color, double increase) => ModifyLightness(color, increase);
        public static Gdk.Color DecreaseLuminance(this Gdk.Color color, double decrease) => ModifyLightness(color, -decrease);

        /// <summary>
        /// Hue comes out in degrees 0..360, and saturation and lightness in 0..1. Pure red (1, 0,
        /// 0) gives max 1, min 0, hue 0, lightness 0.5 and saturation (1 - 0.5) / 0.5 = 1.
        /// </summary>
        private static (double h, double s, double l) RgbToHsl((double r, double g, double b) rgbDouble)
        {
            double cHue = 0;
            double cSaturation = 0;
            double cLightness = 0;

            double cMax = Math.Max(rgbDouble.r, Math.Max(rgbDouble.g, rgbDouble.b));
            double cMin = Math.Min(rgbDouble.r, Math.Min(rgbDouble.g, rgbDouble.b));
            // Equal channels mean a gray with no hue, so hue stays 0. Raising the saturation of a
            // gray therefore tints it toward red.
            if (cMax == cMin)
            {
                cHue = 0;
            }
            else if (cMax == rgbDouble.r)
            {
                cHue = 60 * (((rgbDouble.g - rgbDouble.b) / (cMax - cMin)) + 0);
            }
            else if (cMax == rgbDouble.g)
            {
                cHue = 60 * (((rgbDouble.b - rgbDouble.r) / (cMax - cMin)) + 2);
            }
            else if (cMax == rgbDouble.b)
            {
                cHue = 60 * (((rgbDouble.r - rgbDouble.g) / (cMax - cMin)) + 4);
            }
            // The red branch goes negative when blue exceeds green. For example r 1, g 0, b 1
            // gives -60, and adding 360 makes it 300, which keeps hue in 0..360.
            if (cHue < 0)
            {
                cHue += 360;
            }

            cLightness = (cMax + cMin) / 2;
            // For black and white, min(L, 1 - L) is 0, so the formula below would divide by zero.
            if (cMax == 0 || cMin == 1)
            {
                cSaturation = 0;
            }
            else
            {
                cSaturation = (cMax - cLightness) / Math.Min(cLightness, 1 - cLightness);
            }

            return (cHue, cSaturation, cLightness);
        }

        /// <summary>
        /// Each channel is F(n), with n 0, 8 and 4 for red, green and blue. Example: hue 0,
        /// saturation 1 and lightness 0.6 give a = 0.4. For red, k = 0, the clamp term is -1 and
        /// red is 1. For green (k = 8) and blue (k = 4) the term clamps to 1, giving about 0.2
        /// each.
        /// </summary>
        private static (double r, double g, double b) HslToRgb((double h, double s, double l) hslDouble)
        {
            double F(double n)
            {
                var k = (n + (hslDouble.h / 30)) % 12;
                var a = hslDouble.s * Math.Min(hslDouble.l, 1 - hslDouble.l);
                return hslDouble.l - (a * Math.Max(Math.Min(Math.Min(k - 3, 9 - k), 1), -1));
            }

            return (F(0), F(8), F(4));
        }

        private static (double r, double g, double b) GdkColorToRgbDouble(Gdk.Color color)
            => (color.Red / (double)ushort.MaxValue, color.Green / (double)ushort.MaxValue, color.Blue / (double)ushort.MaxValue);

        /// <summary>
        /// The casts truncate toward zero rather than rounding.
        /// </summary>
        private static Gdk.Color RgbDoubleToGdkColor((double r, double g, double b) rgbDouble)
            => new Gdk.Color { Red = (ushort)(rgbDouble.r * ushort.MaxValue),
                           Green = (ushort)(rgbDouble.g * ushort.MaxValue),
                           Blue = (ushort)(rgbDouble.b * ushort.MaxValue) };

        private static Gdk.Color ModifyLightness(Gdk.Color color, double modification)
        {
            var rgbDoubleColor = GdkColorToRgbDouble(color);
            var hslDoubleColor = RgbToHsl(rgbDoubleColor);
            // Lightness is clamped, so 0.95 plus 0.1 becomes 1. Lightness 1 makes a zero in
            // HslToRgb, which always yields white whatever the hue and saturation.
            hslDoubleColor.l += modification;
            if (hslDoubleColor.l > 1)
            {
                hslDoubleColor.l = 1;
            }
            else if (hslDoubleColor.l < 0)
            {
                hslDoubleColor.l = 0;
            }
            rgbDoubleColor = HslToRgb(hslDoubleColor);
            return RgbDoubleToGdkColor(rgbDoubleColor);
        }

        private static Gdk.Color ModifySaturation(Gdk.Color color, double modification)
        {
            var rgbDoubleColor = GdkColorToRgbDouble(color);
            var hslDoubleColor = RgbToHsl(rgbDoubleColor);
            // Saturation is clamped the same way. Saturation 0 makes a zero, so every channel
            // equals the lightness and the result is a gray.
            hslDoubleColor.s += modification;
            if (hslDoubleColor.s > 1)
            {
                hslDoubleColor.s = 1;
            }
            else if (hslDoubleColor.s < 0)
            {
                hslDoubleColor.s = 0;
            }
            rgbDoubleColor = HslToRgb(hslDoubleColor);
            return RgbDoubleToGdkColor(rgbDoubleColor);
        }
    }
}
