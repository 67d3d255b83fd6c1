/*
 * Contract for on-screen messages bound to a compositor: activate with a rotation, show, hide or
 * keep hidden by flag, and query which are shown.
 */
using Solnerel.Device;

namespace Solnerel.Rx {

  public interface IMessageOnDisplay {

    void Activate(ref Device.XDirect.XCompositor compositor, Device.NativeMethods.Xmsl_Pivot orientation);

    void Deactivate();

    void SetMessagesVisibility(MessageOnDisplayID messageOnDisplayId, bool visible, string[] text = null);

    void KeepMessagesHidden(MessageOnDisplayID messageOnDisplayId, bool keepHidden);

    MessageOnDisplayID MessagesShown();
  }

}
