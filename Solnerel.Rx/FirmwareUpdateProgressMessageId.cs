/*
 * Identifiers for firmware update progress messages, covering RX and TX updates and their uploads;
 * None is 0.
 */
namespace Solnerel.Rx
{
    public enum FirmwareUpdateProgressMessageId : int
    {
        None = 0,
        FirmwareVersion,
        UpdatingRxFirmware,
        UpdatingTxFirmware,
        FirmwareTxUploadSucceeded,
        FirmwareTxUploadFailed,
        ProgressFirmware,
        FirmwareRxUploadSucceeded,
        FirmwareRxUploadFailed
    }
}
