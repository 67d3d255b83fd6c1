/*
 * Turns hotkey presses on the receiver into actions: showing the OSD, raising
 * QuickInvokeRequested, connecting locally to a transmitter or moving USB focus to a display
 * output. The three client interfaces are required at construction, and a null one is logged and
 * rejected. The key assignments come from RxSettingsChangedHandler, which replaces
 * HotKeysSettings, and the base class calls ProcessHotkeyPress for each press.
 */
using AppAndDevice;

using Solnerel.Device;
using Solnerel.Device.Interfaces;
using Solnerel.Types;

using System;
using System.Linq;

namespace Solnerel.Rx
{
  internal sealed class RxHotkeysController : HotkeysController, IRxHotkeysController
  {
    #region Message Format

    private const String ArgumentNullMessageFormat = "Argument \"{0}\" is null";

    #endregion //Message Format

    #region Construction

    public RxHotkeysController(DetailedDeviceType detailedDeviceType, IAVControllerUIClient avControllerUIClient, IConnectionControllerLocalClient connectionControllerLocalClient, IUsbControllerClient usbControllerClient)
      : base(detailedDeviceType)
    {
      if (avControllerUIClient == null)
      {
        Log.Error($"{ControllerTag} {String.Format(ArgumentNullMessageFormat, nameof(avControllerUIClient))}.");
        throw new ArgumentNullException(nameof(avControllerUIClient));
      }

      if (connectionControllerLocalClient == null)
      {
        Log.Error($"{ControllerTag} {String.Format(ArgumentNullMessageFormat, nameof(connectionControllerLocalClient))}.");
        throw new ArgumentNullException(nameof(connectionControllerLocalClient));
      }

      if (usbControllerClient == null)
      {
        Log.Error($"{ControllerTag} {String.Format(ArgumentNullMessageFormat, nameof(usbControllerClient))}.");
        throw new ArgumentNullException(nameof(usbControllerClient));
      }

      this.avControllerUIClient = avControllerUIClient;
      this.connectionControllerLocalClient = connectionControllerLocalClient;
      this.usbControllerClient = usbControllerClient;
    }

    #endregion //Construction

    #region IRxHotkeysController

    public event System.EventHandler<EventArgs> QuickInvokeRequested;

    #endregion //IRxHotkeysController

    #region Client API

    public void RxSettingsChangedHandler(Object sender, EventArgs<RxSettings> e)
    {
      // Replaces the whole hotkey map; later presses are matched against the new settings.
      HotKeysSettings = e.Value.HotKeys;
    }

    #endregion //Client API

    #region HotkeysController

    /// <summary>
    /// OSDInvoke is checked first and works in every operational mode. In Fiber mode every other
    /// key is logged as unexpected. Otherwise the checks run in this order: quick invoke,
    /// transmitter hotkeys, then USB focus hotkeys.
    /// </summary>
    protected override void ProcessHotkeyPress(KeyCombination key)
    {
      Boolean shouldLeaveMonitorsPowerSaving = false;
      if (key == HotKeysSettings.OSDInvoke)
      {
        // OSD Invoke hotkey
        shouldLeaveMonitorsPowerSaving = true;
        avControllerUIClient.ShowOSD();
      }
      else if (OperationalMode != OperationalMode.Fiber)
      {
        if (key == HotKeysSettings.OSDQuickInvoke)
        {
          // OSD Quick Invoke hotkey
          shouldLeaveMonitorsPowerSaving = true;
          QuickInvokeRequested?.Invoke(this, EventArgs.Empty);
        }
        else if (HotKeysSettings.TransmitterInvokesByUuid.FirstOrDefault(i => i.Value == key).Key is var transmitterUuid && !String.IsNullOrWhiteSpace(transmitterUuid))
        {
          // TX preview hotkey
          connectionControllerLocalClient.LocalConnectAsync(transmitterUuid);
        }
        else if (HotKeysSettings.UsbFocusHotkeyPerDisplayOutput.FirstOrDefault(i => i.Value == key).Key is var displayOutput && displayOutput != default(RxDisplayOutputId))
        {
          // USB Focus Router hotkey - Request focus change
          usbControllerClient.RequestChangeFocusedDisplay(displayOutput);
        }
        else
        {
          // Unexpected hotkey
          Log.Warn($"{ControllerTag} An unexpected hotkey was pressed. Hotkey = {key}");
        }
      }
      else
      {
        // Unexpected hotkey
        Log.Warn($"{ControllerTag} An unexpected hotkey was pressed. Hotkey = {key}");
      }

      // Only the OSD and quick-invoke keys take the monitors out of power saving; connection and
      // USB focus keys leave them as they are.
      if (shouldLeaveMonitorsPowerSaving)
      {
        avControllerUIClient.LeaveMonitorsPowerSaving(false);
      }
    }

    #endregion //HotkeysController

    #region Private Members

    private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

    private readonly IAVControllerUIClient avControllerUIClient;
    private readonly IConnectionControllerLocalClient connectionControllerLocalClient;
    private readonly IUsbControllerClient usbControllerClient;

    #endregion //Private Members
  }
}
