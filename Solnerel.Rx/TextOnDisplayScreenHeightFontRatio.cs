namespace Solnerel.Rx
{
    /// <summary>
    /// Defines the possible ratio between the screen height and font size
    /// </summary>
    public enum TextOnDisplayScreenHeightFontRatio
    {
        /// <summary>
        /// Display text will have a font size that is about 1 / 36th of the screen height
        /// </summary>
        XSmall = 36,
        /// <summary>
        /// Display text will have a font size that is about 1 / 24th of the screen height
        /// </summary>
        Small = 24,
        /// <summary>
        /// Display text will have a font size that is about 1 / 18th of the screen height
        /// </summary>
        Medium = 18,
        /// <summary>
        /// Display text will have a font size that is about 1 / 12th of the screen height
        /// </summary>
        Large = 12,
        /// <summary>
        /// Display text will have a font size that is about 1 / 6th of the screen height
        /// </summary>
        XLarge = 6
    }
}
