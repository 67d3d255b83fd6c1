using System;

namespace Solnerel.Device
{
    /// <summary>Name of the status LEDs on an Solnerel device. LEDs can be green, amber (green + red) or red.</summary>
	public enum LedID
    {
        /// <summary>No LED Status LED</summary>
        None = -1,

        /// <summary>LEDs named Power</summary>
        Power = 0,

        /// <summary>LEDs named Status</summary>
        Status = 1
    }

    /// <summary>Color state of the status LEDs on an Solnerel device (green, red, amber (green+red) or off</summary>
    public enum LedColor
    {
        /// <summary>
        /// Off is the first member, so a default LedColor value means the LED is off.
        /// </summary>
        Off,
        Green,
        Red,
        Amber
    }

    /// <summary>Behaviour of a status LED (steady on when asserted or blinking when asserted)</summary>
    public enum LedBlinkMode
    {
        /// <summary>
        /// These values are set by hand, so they must not be renumbered. Steady is 1, which means
        /// the zero value is VerySlowBlink, not Steady.
        /// </summary>
        VerySlowBlink = 0,
        Steady        = 1,
        SlowBlink     = 2,
        FastBlink     = 3
    }

    /// <summary>Type of use, affecting behaviour of connection</summary>
    public enum KeepAliveUsing
    {
        /// <summary>Used to keep net servers open before any connection is made.</summary>
        PreConnection = 0,

        /// <summary>Used to keep net servers open after a connection is made.</summary>
        Connection = 1,
    }

    /// <summary>
    /// Quick state check used to filter on features (enabled and/or can be enabled)
    /// </summary>
    [Flags]
    public enum PairStatus
    {
        /// <summary>
        /// These are bit flags that combine. For example, a video-only pair is VideoIsPresent |
        /// IsAPair = 5. Check a feature with a mask test, not with equality.
        /// </summary>
        None = 0,
        VideoIsPresent = 1 << 0,
        AudioIsPresent = 1 << 1,
        IsAPair        = 1 << 2,

        VideoOnly      = VideoIsPresent,
        AudioOnly      = AudioIsPresent,
        VideoAndAudio  = IsAPair
    }
}
