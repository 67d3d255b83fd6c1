/*
 * Declares priority enums for command queues and a generic ReactiveQueueBase subclass that sets up
 * one priority list per value of whatever enum TPriority is. InitializeValueTypes compares
 * typeof(TPriority) with known priority enum types and runs the matching initializer; each
 * initializer walks every value of its enum and calls InitializePriorityLists with a count and,
 * for some values, a TimeSpan or a TimeSpan/bool pair. An unrecognized TPriority only logs an
 * error and configures nothing, while an enum value with no case throws NotImplementedException,
 * so adding a value to a priority enum needs a matching case here. GeneralQueueTxPriority,
 * RS232PortSettingPriority and GeneralQueueRxPriority have no branch in this dispatch.
 */
using System;
using NLog;
using AppAndDevice;

namespace Solnerel.Device
{
  #region Command priorities

  #region QueueTx priorities

  /// <summary>
  /// The 'priority' of the queue-item, where smaller value means higher priority.
  /// </summary>
  enum GeneralQueueTxPriority : int
  {
    /// <summary>
    /// Members take values from 0 in declaration order, so Corba_Signaling is 0, the highest
    /// priority, and inserting or reordering members shifts every priority after it.
    /// </summary>
    Corba_Signaling,
    LED_Operation,

    VIDCAP_Apply,
    VIDCAP_ApplyReset,

    BandwidthTest,

    KVMData,
    KVMData_BlankScreen,
    KVMData_DeBlankScreen,
    KVMData_DVI_DDC_LowSpeed,
    KVMData_BlankMouse,
    KVMData_DeBlankMouse,
    KVMData_SwitchOnStreaming,
    KVMData_ToggleColorMode,
    KVMData_SendMessageToRx,
    KVMData_EthernetControl,
    KVMData_PowerControl,

    TxModeSwitch,
    TxFallback,

    USB_Enable,
    USB_Disable,
    USB_PortSetting
  }

  /// <summary>
  /// The 'priority' of the queue-item, where smaller value means higher priority.
  /// </summary>
  enum RS232PortSettingPriority : int
  {
    /// <summary>
    /// The only member, so it has value 0.
    /// </summary>
    Setting
  }

  #endregion QueueTx priorities

  #region QueueRx priorities

  /// <summary>
  /// The 'priority' of the queue-item, where smaller value means higher priority.
  /// </summary>
  enum GeneralQueueRxPriority : int
  {
    /// <summary>
    /// Rx priorities also start at 0 with Corba_Signaling, so declaration order is the priority
    /// order.
    /// </summary>
    Corba_Signaling,
    LED_Operation,
    BandwidthTest,
    ControlPlane,
    Settings,
    RS232PortSetting,
    StatsAndPowerControl
  }

  #endregion QueueRx priorities
  #endregion Command priorities

  /// <summary>
  /// TPriority is constrained to a struct enum, which the boxing casts in each initializer rely on.
  /// </summary>
  internal sealed class BasicImplementationQueue<TPriority, TEntry> : ReactiveQueueBase<TPriority, TEntry> where TPriority : struct, Enum
  {
    #region Constants

    private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

    #endregion Constants

    #region Instance methods/operations

    #region Initialization

    /// <inheritdoc cref="ReactiveQueueBase{TPriority, TEntry}.InitializeValueTypes"/>
    protected sealed override void InitializeValueTypes()
    {
      // typeof values are not compile-time constants, so each arm uses a when guard comparing
      // against the type; the first match wins.
      Action initializer = typeof(TPriority) switch
      {
        var x when x == typeof(LocalConsolePriority) => InitializeLocalConsole,
        var x when x == typeof(CommonInformationPriority) => InitializeCommonInformation,
        var x when x == typeof(TxInformationPriority) => InitializeTxInformation,
        var x when x == typeof(RxInformationPriority) => InitializeRxInformation,
        var x when x == typeof(LedPriority) => InitializeLed,
        var x when x == typeof(EdidPriority) => InitializeEdid,
        var x when x == typeof(RS232Priority) => InitializeRS232,
        var x when x == typeof(StatsPriority) => InitializeStats,
        var x when x == typeof(SettingsPriority) => InitializeSettings,
        var x when x == typeof(AggregationPriority) => InitializeAggregations,
        var x when x == typeof(TxUsbPriority) => InitializeTxUsb,
        var x when x == typeof(AuthenticationPriority) => InitializeUserLogin,
        var x when x == typeof(HotkeysPriority) => InitializationHotkeysController,
        var x when x == typeof(SiblingsPriority) => InitializationSiblingsController,
        _ => (Action)(() => Log.Error($"Unknown type of priority enum: '{typeof(TPriority)}' - initialization failed!")),
      };

      // Exactly one initializer runs per queue; for an unknown TPriority this only logs.
      initializer.Invoke();
    }

    private void InitializeAggregations()
    {
      // Enum.GetValues returns every declared value, so each one either gets a list or makes
      // initialization throw.
      foreach (AggregationPriority prio in Enum.GetValues(typeof(AggregationPriority)))
      {
        // The boxing round trip turns the concrete enum into TPriority; it succeeds because the
        // dispatch ran this method only when TPriority is AggregationPriority.
        TPriority priority = (TPriority)(object)prio;
        switch (prio)
        {
          case AggregationPriority.SignalAggregation:
          case AggregationPriority.SignalFilteredAggregations:
          case AggregationPriority.SignalUserAggregations:
          case AggregationPriority.FilterAggregations:
            // The four signalling and filter values share count 1 and a 300 ms TimeSpan.
            InitializePriorityLists(priority, 1, TimeSpan.FromMilliseconds(300));
            break;
          case AggregationPriority.SaveAggregation:
          case AggregationPriority.DeleteAggregation:
            // Save and delete allow a count of 32 with a 3 s TimeSpan; removing all user
            // aggregations uses count 1 with the same 3 s.
            InitializePriorityLists(priority, 32, TimeSpan.FromSeconds(3));
            break;
          case AggregationPriority.RemoveAllUserAggregations:
            InitializePriorityLists(priority, 1, TimeSpan.FromSeconds(3));
            break;
          case AggregationPriority.UpdateRxSettings:
          case AggregationPriority.UpdateRxInformation:
          case AggregationPriority.UserLogin:
            // These values pass only the count and leave the remaining parameters to the base
            // class defaults.
            InitializePriorityLists(priority, 1);
            break;
          default:
            // Reached only by an AggregationPriority value with no case above.
            throw new NotImplementedException($"{prio} is not correctly initialized.");
        }
      }
    }

    private void InitializeSettings()
    {
      foreach (SettingsPriority prio in Enum.GetValues(typeof(SettingsPriority)))
      {
        TPriority priority = (TPriority)(object)prio;
        switch (prio)
        {
          case SettingsPriority.Initialization:
            // Initialization alone takes count 1 with no TimeSpan.
            InitializePriorityLists(priority, 1);
            break;
          case SettingsPriority.SignalCommonSettings:
          case SettingsPriority.SignalDeviceSettings:
            InitializePriorityLists(priority, 1, TimeSpan.FromMilliseconds(300));
            break;
          case SettingsPriority.SaveCommonSettings:
          case SettingsPriority.SaveDeviceSettings:
            InitializePriorityLists(priority, 1, TimeSpan.FromSeconds(3));
            break;
          case SettingsPriority.Reboot:
            // Reboot passes a (TimeSpan, bool) tuple, so it uses a different
            // InitializePriorityLists overload from the plain TimeSpan calls.
            InitializePriorityLists(priority, 1, (TimeSpan.FromSeconds(1), true));
            break;
          default:
            throw new NotImplementedException($"{prio} is not correctly initialized.");
        }
      }
    }

    private void InitializeLocalConsole()
    {
      foreach (LocalConsolePriority prio in Enum.GetValues(typeof(LocalConsolePriority)))
      {
        TPriority priority = (TPriority)(object)prio;
        switch (prio)
        {
          case LocalConsolePriority.ProcessErrorEx:
            // Error processing gets count 16, while the two stats values get 1.
            InitializePriorityLists(priority, 16);
            break;
          case LocalConsolePriority.RxStats:
          case LocalConsolePriority.TxStats:
            InitializePriorityLists(priority, 1);
            break;
          default:
            throw new NotImplementedException($"{prio} is not correctly initialized.");
        }
      }
    }
    private void InitializeCommonInformation()
    {
      foreach (CommonInformationPriority prio in Enum.GetValues(typeof(CommonInformationPriority)))
      {
        TPriority priority = (TPriority)(object)prio;
        switch (prio)
        {
          case CommonInformationPriority.DeviceSecrets:
            // DeviceSecrets gets count 2 and IOInformation count 6; every other common-information
            // value gets 1.
            InitializePriorityLists(priority, 2);
            break;
          case CommonInformationPriority.IOInformation:
            InitializePriorityLists(priority, 6);
            break;
          case CommonInformationPriority.SignalCommonInformation:
          case CommonInformationPriority.Audio:
          case CommonInformationPriority.Siblings:
            // Signal, audio and siblings share the 300 ms TimeSpan used by the other signal
            // priorities in this file.
            InitializePriorityLists(priority, 1, TimeSpan.FromMilliseconds(300));
            break;
          case CommonInformationPriority.Initialization:
          case CommonInformationPriority.UpdateOperationalMode:
          case CommonInformationPriority.NetworkChange:
          case CommonInformationPriority.NetworkProfiling:
          case CommonInformationPriority.IdentificationBoard:
          case CommonInformationPriority.UpdateNetworkBandwidthTestTimestamp:
            InitializePriorityLists(priority, 1);
            break;
          default:
            throw new NotImplementedException($"{prio} is not correctly initialized.");
        }
      }
    }

    private void InitializeTxInformation()
    {
      foreach (TxInformationPriority prio in Enum.GetValues(typeof(TxInformationPriority)))
      {
        TPriority priority = (TPriority)(object)prio;
        switch (prio)
        {
          case TxInformationPriority.Initialization:
            InitializePriorityLists(priority, 1);
            break;
          case TxInformationPriority.SignalTxInformation:
            InitializePriorityLists(priority, 1, TimeSpan.FromMilliseconds(300));
            break;
          case TxInformationPriority.EdidInfo:
          case TxInformationPriority.Settings:
          case TxInformationPriority.Network:
          case TxInformationPriority.Usb:
            InitializePriorityLists(priority, 16);
            break;
          case TxInformationPriority.StreamInfo:
          case TxInformationPriority.ConnectionInfo:
            // StreamInfo and ConnectionInfo pass only the priority, so count and timing both come
            // from the base class defaults.
            InitializePriorityLists(priority);
            break;
          case TxInformationPriority.ThumbnailChanged:
            // A thumbnail at about 1.33Mpx*12bpp*16fps ~= 32 Mbits/sec ~= 4 MBytes/sec.
            // A queue of 4 max. Thumbnail will delay signaling less than 1 second.
            InitializePriorityLists(priority, 4);
            break;
          default:
            throw new NotImplementedException($"{prio} is not correctly initialized.");
        }
      }
    }

    private void InitializeTxUsb()
    {
      foreach (TxUsbPriority prio in Enum.GetValues(typeof(TxUsbPriority)))
      {
        TPriority priority = (TPriority)(object)prio;
        switch (prio)
        {
          case TxUsbPriority.LocalUsbDeviceChange:
            // Local USB device changes get count 8, interdependency and register/unregister 16,
            // and activation 1.
            InitializePriorityLists(priority, 8);
            break;
          case TxUsbPriority.Interdependency:
          case TxUsbPriority.RegisterUnregister:
            InitializePriorityLists(priority, 16);
            break;
          case TxUsbPriority.LocalUsbActivation:
            InitializePriorityLists(priority, 1);
            break;
          default:
            throw new NotImplementedException($"{prio} is not correctly initialized.");
        }
      }
    }

    private void InitializeStats()
    {
      foreach (StatsPriority prio in Enum.GetValues(typeof(StatsPriority)))
      {
        TPriority priority = (TPriority)(object)prio;
        switch (prio)
        {
          case StatsPriority.UpdateAndSignal:
          case StatsPriority.Common:
          case StatsPriority.DeviceSpecific:
            // The update and stats-group values take count 1.
            InitializePriorityLists(priority, 1);
            break;
          case StatsPriority.AudioGlitch:
          case StatsPriority.Latency:
          case StatsPriority.FrameSkipped:
            // Audio glitch, latency and frame-skipped events each get count 32.
            InitializePriorityLists(priority, 32);
            break;
          default:
            throw new NotImplementedException($"{prio} is not correctly initialized.");
        }
      }
    }

    private void InitializeRS232()
    {
      foreach (RS232Priority prio in Enum.GetValues(typeof(RS232Priority)))
      {
        TPriority priority = (TPriority)(object)prio;
        switch (prio)
        {
          case RS232Priority.Clean:
          case RS232Priority.Process:
            // Both RS232 values take count 1 with no TimeSpan.
            InitializePriorityLists(priority, 1);
            break;
          default:
            throw new NotImplementedException($"{prio} is not correctly initialized.");
        }
      }
    }

    private void InitializeLed()
    {
      foreach (LedPriority prio in Enum.GetValues(typeof(LedPriority)))
      {
        TPriority priority = (TPriority)(object)prio;
        switch (prio)
        {
          case LedPriority.Operation:
          case LedPriority.OperationRx:
          case LedPriority.ClearCommandQueue:
          case LedPriority.StopLongLastingOperation:
          case LedPriority.CheckSIM2GA20CableBufferError:
          case LedPriority.CheckSIM2UA30CableBufferError:
            // All six LED values take count 1 with no TimeSpan.
            InitializePriorityLists(priority, 1);
            break;
          default:
            throw new NotImplementedException($"{prio} is not correctly initialized.");
        }
      }
    }

    private void InitializeRxInformation()
    {
      foreach (RxInformationPriority prio in Enum.GetValues(typeof(RxInformationPriority)))
      {
        TPriority priority = (TPriority)(object)prio;
        switch (prio)
        {
          case RxInformationPriority.SignalRxInformation:
            // Only SignalRxInformation carries the 300 ms TimeSpan among the Rx information
            // values.
            InitializePriorityLists(priority, 1, TimeSpan.FromMilliseconds(300));
            break;
          case RxInformationPriority.Initialization:
          case RxInformationPriority.NetworkScan:
          case RxInformationPriority.ConnectionInfo:
          case RxInformationPriority.Settings:
          case RxInformationPriority.Usb:
          case RxInformationPriority.Aggregations:
          case RxInformationPriority.Login:
          case RxInformationPriority.OsdLanguage:
          case RxInformationPriority.KeyboardLayout:
          case RxInformationPriority.DetectedTransmitters:
            // These ten values take count 1 with no TimeSpan.
            InitializePriorityLists(priority, 1);
            break;
          case RxInformationPriority.TxMonitor:
          case RxInformationPriority.ListStoreIttem:
            // Transmitter monitoring and list store items get count 32.
            InitializePriorityLists(priority, 32);
            break;
          default:
            throw new NotImplementedException($"{prio} is not correctly initialized.");
        }
      }
    }

    private void InitializeEdid()
    {
      foreach (EdidPriority prio in Enum.GetValues(typeof(EdidPriority)))
      {
        TPriority priority = (TPriority)(object)prio;
        switch (prio)
        {
          case EdidPriority.SignalEdidChanged:
            // Edid follows the same split as settings: signalling with 300 ms, saving with 3 s,
            // both with count 1.
            InitializePriorityLists(priority, 1, TimeSpan.FromMilliseconds(300));
            break;
          case EdidPriority.SaveEdid:
            InitializePriorityLists(priority, 1, TimeSpan.FromSeconds(3));
            break;
          default:
            throw new NotImplementedException($"{prio} is not correctly initialized.");
        }
      }
    }

    private void InitializeUserLogin()
    {
      foreach (AuthenticationPriority prio in Enum.GetValues(typeof(AuthenticationPriority)))
      {
        TPriority priority = (TPriority)(object)prio;
        switch (prio)
        {
          case AuthenticationPriority.AuthenticationRequired:
          case AuthenticationPriority.AuthenticationPending:
          case AuthenticationPriority.SignalAuthenticationPending:
          case AuthenticationPriority.UpdateController:
          case AuthenticationPriority.SignalNewUser:
            // Each authentication value takes count 1 with no TimeSpan.
            InitializePriorityLists(priority, 1);
            break;
          default:
            throw new NotImplementedException($"{prio} is not correctly initialized.");
        }
      }
    }

    private void InitializationHotkeysController()
    {
      foreach (HotkeysPriority prio in Enum.GetValues(typeof(HotkeysPriority)))
      {
        TPriority priority = (TPriority)(object)prio;
        switch (prio)
        {
          case HotkeysPriority.Initialization:
          case HotkeysPriority.HotkeyProcessing:
            InitializePriorityLists(priority, 1);
            break;
          case HotkeysPriority.HotkeyPressed:
            // HotkeyPressed passes only the priority and relies on the base class defaults, unlike
            // the other two hotkey values.
            InitializePriorityLists(priority);
            break;
          default:
            throw new NotImplementedException($"The {prio} enum value is unknown to the initialization code.");
        }
      }
    }

    private void InitializationSiblingsController()
    {
      foreach (SiblingsPriority prio in Enum.GetValues(typeof(SiblingsPriority)))
      {
        TPriority priority = (TPriority)(object)prio;
        switch (prio)
        {
          case SiblingsPriority.SiblingSseStarted:
          case SiblingsPriority.SiblingSsuStarted:
          case SiblingsPriority.SiblingChanged:
          case SiblingsPriority.SiblingSsuActionFinished:
            // Each sibling value takes count 1 with no TimeSpan.
            InitializePriorityLists(priority, 1);
            break;
          default:
            throw new NotImplementedException($"The {prio} enum value is unknown to the initialization code.");
        }
      }
    }

    #endregion Initialization

    #endregion Instance methods/operations
  }
}
