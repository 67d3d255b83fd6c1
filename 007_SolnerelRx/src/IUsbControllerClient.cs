using System.Collections.Generic;

using Solnerel.Device;
using Solnerel.Types;

using Utilities.Device;

namespace Solnerel.Rx
{
    public interface IUsbControllerClient
    {
        /// <summary>
        /// This interface is needed to ensure synchronization of values managed by two unrelated threads.
        /// </summary>
        /// <param name="newLinkedDisplayOutputByDigitizerId">Mapping digitizer IDs to display outputs</param>
        void RequestUpdateLinkedDisplayOutputByDigitizerId(Dictionary<string, LinkedDisplayOutput> newLinkedDisplayOutputByDigitizerId);

        /// <summary>
        /// When forceToOSD is true, the device goes to the OSD; the type tells why it is forced.
        /// </summary>
        void RequestForceUsbToOSD(USBDeviceInfo usbDeviceInfo, ForceUsbType forceUsbType, bool forceToOSD);

        void RequestConnect(CompleteConnectionParameters completeConnectionParameters);

        /// <summary>
        /// Takes no arguments, unlike the AV controller's RequestDisconnect.
        /// </summary>
        void RequestDisconnect();


        /// <summary>
        /// Excludes or includes the USB devices for the given transmitter.
        /// </summary>
        void RequestChangeUsbDevicesExclusion(string transmitterUuid, bool exclude);

        /// <summary>
        /// Turns digitizer matching on or off.
        /// </summary>
        void RequestEnableDigitizerMatching(bool enableDigitizerMatching);

        /// <summary>
        /// Request a change in the display focusing
        /// </summary>
        /// <param name="rxDisplayOutputId">New focus receiver display output identifier</param>
        void RequestChangeFocusedDisplay(RxDisplayOutputId rxDisplayOutputId);
    }
}
