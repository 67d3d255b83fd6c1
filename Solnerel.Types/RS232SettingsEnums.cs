/*
 * Serial port settings for TCP mode, data bits, flow control, parity and stop bits, several with
 * aliases.
 */
namespace Solnerel.Types
{
    public enum RS232TcpMode
    {
        NotSpecified,
        Client,
        Server,
        Normal,
        Dante,
        Disabled = NotSpecified,
    }

    public enum RS232DataBits
    {
        /// <summary>
        /// Values equal the bit count, so (int)Use7 is 7; zero stays Uninitialized.
        /// </summary>
        Uninitialized = 0,
        Use5 = 5,
        Use6 = 6,
        Use7 = 7,
        Use8 = 8,
        R5 = Use5,
    }

    public enum RS232FlowControl
    {
        UseNone,
        UseRtsCts,
        None = UseNone,
        RtsCts = UseRtsCts,
        RTSCTS = UseRtsCts,
        HardwareSignaling = UseRtsCts,
    }

    public enum RS232ParityCheck
    {
        UseNone,
        UseOdd,
        UseEven,
        None = UseNone,
        Odd = UseOdd,
        Even = UseEven,
    }

    public enum RS232StopBits
    {
        Uninitialized,
        Use1,
        Use2,
        /// <summary>
        /// Use1 and Use2 equal 1 and 2 by position, but R1Point5 is 3.
        /// </summary>
        R1Point5,
    }
}
