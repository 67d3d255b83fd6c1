/*
 * Holds an RGBA color as four bytes, parses six-digit hex RGB text, and converts to a Gdk color
 * that carries no alpha.
 */
namespace Solnerel.Rx
{
  public class Color
  {
    public Color(byte r, byte g, byte b, byte a)
    {
      Red = r;
      Green = g;
      Blue = b;
      Alpha = a;
    }

    public byte Red { get; set; }
    public byte Green { get; set; }
    public byte Blue { get; set; }
    public byte Alpha { get; set; }

    /// <summary>
    /// Reads the number as 0xRRGGBB, taking bytes from the low end. For example, "FF8000" gives Red
    /// 255, Green 128, Blue 0 with alpha 255. Any other input returns false with opaque black.
    /// </summary>
    public static bool TryParseRGB(string rgb, out Color color)
    {
      color = new Color(0, 0, 0, 255);
      uint rgbNum;
      if (rgb?.Length == 6 && uint.TryParse(rgb, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out rgbNum))
      { 
        color.Blue = (byte)(rgbNum & 0xff);
        rgbNum >>= 8; 
        color.Green = (byte)(rgbNum & 0xff);
        rgbNum >>= 8;
        color.Red = (byte)(rgbNum & 0xff);
        return true;
      }

      return false;
    }

    public Gdk.Color ToGdkColor()
    {
      return new Gdk.Color(Red, Green, Blue);
    }
  }
}
