/*
 * Contract for tracking a display output's state message and notification flags, recording
 * connection information, and building header and content text lines for on-screen display.
 */
using System.Collections.Concurrent;

using Solnerel.Device;
using Solnerel.Device.XDirect;
using Solnerel.Types;

using Nito.AsyncEx;

using log4net;
using Utilities.Device;

namespace Solnerel.Rx {
  public interface IDisplayOutputControllerMessages {
    DisplayOutputMessageType MessageType { get; }

    string Uuid { get; }

    DisplayOutputNotification NotificationsFlags { get; }

    MasterConnectionInformations MasterConnectionInformations { get; }

    bool SetStateMessage(DisplayOutputMessageType messageType, string uuid = null);

    void UpdateStateNotification(bool frameSizeMitmatch, bool frameRateMitmatch);

    void UpdateConnectionNotification(ConnectionInformations connectionInformations);

    (string[] resultNotificationsHeader, string[] resultNotificationsContent) GetNotificationsMessages(DisplayOutputNotification notification, MasterConnectionInformations masterConnectionInformations, bool isTemp = false);

    /// <summary>
    /// Its signature matches System.Threading.TimerCallback, so it can be handed directly to a
    /// Timer.
    /// </summary>
    void NotificationsMessageTimerElapsedHandler(object state);

    string[] ComposeStateMessageText();
  }

}
