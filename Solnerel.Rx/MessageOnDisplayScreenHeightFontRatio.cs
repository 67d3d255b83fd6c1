/*
 * Divisors of the shorter screen side that give a line's maximum height; larger values mean
 * smaller text.
 */
namespace Solnerel.Rx {

  public enum MessageOnDisplayScreenHeightFontRatio {
    XSmall = 36,
    Small = 24,
    Medium = 18,
    Large = 12,
    XLarge = 6
  }

}
