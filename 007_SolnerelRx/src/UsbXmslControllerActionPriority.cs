/*
 * Priority values for USB controller actions. No member has an explicit value, so each takes its
 * position in the list, from 0 for CleanUnusedDigitizerListAfterStart to 17 for IdlePeriod.
 * Reordering the members changes those values.
 */
namespace Solnerel.Rx
{
    public enum UsbXmslControllerActionPriority : int
    {
        CleanUnusedDigitizerListAfterStart,
        Osd,
        DigitizerTouched,
        UpdateUsbDevice,
        RxFocusSelected,
        FocusChanged,
        RxSettingsUpdated,
        Registering,
        Exclusion,
        ForceDeviceToOsd,
        EnableUnidentifiedDigitizerDetection,
        EnableDigitizerMatching,
        UpdateLinkedDisplayOutputByDigitizerId,
        EnablePointToPoint,
        ChangeFocus,
        Disconnect,
        Connectivity,
        IdlePeriod
    }
} // namespace Solnerel.Rx
