/*
 * Holds an RGBA color, parses six-digit hex RGB strings into it, and converts it to a Gdk.Color.
 */
namespace Solnerel.Rx
{
    using System.Globalization;
    using Gdk;

    public class Color
    {
        public Color(byte r, byte g, byte b, byte a)
        {
            this.Red = r;
            this.Green = g;
            this.Blue = b;
            this.Alpha = a;
        }

        public byte Red { get; set; }

        public byte Green { get; set; }

        public byte Blue { get; set; }

        public byte Alpha { get; set; }

        public static bool TryParseRGB(string rgb, out Color color)
        {
            // On failure the out value is still set, to opaque black, and the method returns
            // false.
            color = new Color(0, 0, 0, 255);
            bool result = false;

            // Null fails this length check; a "#" or "0x" prefix fails parsing.
            if (rgb?.Length == 6)
            {
                if (uint.TryParse(
                    rgb,
                    NumberStyles.HexNumber,
                    null,
                    out uint value))
                {
                    // Bytes come off the low end: "FF8000" gives Blue 0x00, Green 0x80, Red 0xFF,
                    // and Alpha stays 255.
                    color.Blue = (byte)(value & 0xff);
                    value >>= 8;
                    color.Green = (byte)(value & 0xff);
                    value >>= 8;
                    color.Red = (byte)(value & 0xff);
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Alpha is dropped.
        /// </summary>
        public Gdk.Color ToGdkColor() => new Gdk.Color(this.Red, this.Green, this.Blue);
    }
}
