/*
 * Defines where back-channel audio comes from and which monitor's Tx receives it; both enums use
 * zero for off.
 */
namespace Solnerel.Types
{
    /// <summary>
    /// User-selectable analog audio source modes.
    /// </summary>
    public enum RxBackChannelAudioSource 
    {
        Disabled,
        Microphone,
        LineIn,
        AutoDetect
    }

    public enum RxBackChannelAudioDestination
    {
        None,
        TxOnMonitor1,
        TxOnMonitor2,
        TxOnMonitor3,
        TxOnMonitor4
    }
}
