/*
 * Codes carried by UpdateFirmwareResponse.Result; Success is zero, other values name failures.
 */
namespace Solnerel.ServiceInterface.WebServiceModel
{
    public enum CommandResult
    {
        Success = 0,
        NotAdmin = 1,
        LockedByOtherUpdater = 2,
        UpdateInProgress = 3,
        InvalidSessionID = 4,
        Failure = 5
    }
}
