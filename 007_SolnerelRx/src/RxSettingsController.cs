/*
 * Keeps a receiver's settings in step with requested changes. Most public operations take
 * SyncLock, build or clone common and receiver-specific settings, adjust them and hand them to
 * SetSettings. SetSpecificDeviceSettings merges an incoming RxSettings into DeviceSettings field
 * by field, and passes the hotkey, audio, network-scan and OSD groups to private helpers that each
 * report whether anything changed. When any field changed, one clone of the updated settings is
 * enqueued twice, once for reporting and once for saving. Transmitter connection entries are kept
 * keyed by BaseObject.AllowedUnits, and OSD outputs, monitor layout and keyboard get defaults both
 * at creation and when initialization completes.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using AppAndDevice;
using Solnerel.Types;
using KVMClient;
using NLog;
using Utilities.Device;
using Solnerel.Device;
using Solnerel.Device.Interfaces;
using DBus;

namespace Solnerel.Rx
{
  /// <summary>
  /// Receiver specialization of SettingsController. It supplies receiver defaults, the
  /// point-to-point and failure presets, and the merge rules for RxSettings.
  /// </summary>
  public class RxSettingsController : SettingsController<RxSettings>, IRxSettingsController
  {
    /// <summary>
    /// Key under which SetPointToPointSettings stores the connection entry for the point-to-point
    /// link in ConnectionSettingsByTransmitters.
    /// </summary>
    const string PointToPointConnectionSettingsKey = "P2P";
    /// <summary>
    /// Fixed addresses given to the first and second Ethernet interfaces by
    /// SetFailedPointToPointSettings.
    /// </summary>
    const string RxStaticAddress1AfterFailure = "10.0.0.200";
    const string RxStaticAddress2AfterFailure = "10.0.0.202";
    /// <summary>
    /// In this file it is used only when a connection entry arrives without AllowedOutputIndexes.
    /// </summary>
    private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

    public RxSettingsController(OperationalMode operationalMode, DetailedDeviceType detailedDeviceType, UnitComponents components, ILowLevelFrontEndClient lowLevelFrontEnd, ITimeDateController timeDateController, string serialNumber, SecurityRelatedFiles securityRelatedFilesPresent)
      : base(operationalMode, detailedDeviceType, components, lowLevelFrontEnd, timeDateController, serialNumber, securityRelatedFilesPresent)
    {}

    /// <summary>
    /// Receiver values for the base class's point-to-point interface address properties.
    /// </summary>
    protected override string P2PInterface1StaticIP => "10.0.0.101";
    protected override string P2PInterface2StaticIP => "10.0.0.99";

    /// <summary>
    /// Creates an empty marker file and closes its handle at once. It then applies a deep clone of
    /// BaseObject with EnableHdcp off, passing null for the receiver-specific settings. Both steps
    /// run under SyncLock.
    /// </summary>
    public void AutoDisableHdcp()
    {
      lock(SyncLock)
      {
        File.Create("/rw/config/hdcp_auto_disabled").Close();

        // The clone is taken so that the change reaches BaseObject only through SetSettings.
        CommonSettings c = BaseObject.DeepClone() as CommonSettings;
        c.EnableHdcp = false;
        SetSettings(c, null);
      }
    }

    /// <summary>
    /// Builds the point-to-point preset. It starts from the common settings returned by
    /// ConfigureSettingsPointToPointMode and from a clone of the current receiver settings, and
    /// applies both together through one SetSettings call.
    /// </summary>
    public void SetPointToPointSettings()
    {
      lock (SyncLock)
      {
        CommonSettings commonSettingsP2P = ConfigureSettingsPointToPointMode();
        commonSettingsP2P.AllowForceReboot = true;

        RxSettings specificDeviceSettingsP2P = GetDeviceSettingsClone();

        // The headphone and line-out sources, the audio back channel, the OSD quick-invoke hotkey
        // and every per-output USB focus hotkey are all set to None.
        specificDeviceSettingsP2P.HeadphoneAudioSource = AudioOutputSource.None;
        specificDeviceSettingsP2P.LineoutAudioSource = AudioOutputSource.None;
        specificDeviceSettingsP2P.AudioBackChannel = RxBackChannelAudioSource.None;
        specificDeviceSettingsP2P.HotKeys.OSDQuickInvoke = KeyCombination.None;
        // Takes a copy of the keys first, so the loop can write values into the same dictionary it
        // is walking.
        foreach (RxDisplayOutputId key in specificDeviceSettingsP2P.HotKeys.UsbFocusHotkeyPerDisplayOutput.Keys.ToList())
        {
          specificDeviceSettingsP2P.HotKeys.UsbFocusHotkeyPerDisplayOutput[key] = KeyCombination.None;
        }

        // The new entry is sized by the device's video I/O count and uses the Auto connection
        // method.
        var p2pConnectionSettings = new ConnectionSettings(DetailedDeviceType.VideoIOCount())
        {
          ConnectionMethod = ConnectionMethod.Auto
        };
        specificDeviceSettingsP2P.ConnectionSettingsByTransmitters.Add(PointToPointConnectionSettingsKey, p2pConnectionSettings);

        SetSettings(commonSettingsP2P, specificDeviceSettingsP2P);
      }
    }

    /// <summary>
    /// Throws away the current settings in favour of fresh defaults, then pins both interfaces to
    /// manual IPv4. The first interface gets RxStaticAddress1AfterFailure and the second gets
    /// RxStaticAddress2AfterFailure, each with a /24 mask.
    /// </summary>
    public void SetFailedPointToPointSettings()
    {
      lock(SyncLock)
      {
        CommonSettings commonSettings = CreateDefaultCommonSettings();
        RxSettings specificSettings = CreateDefaultSpecificDeviceSettings();

        commonSettings.FirstEthernetInterface.Ipv4Address = RxStaticAddress1AfterFailure;
        commonSettings.FirstEthernetInterface.IPv4Mode = IPv4Mode.Manual;
        commonSettings.FirstEthernetInterface.Ipv4NetMask = "255.255.255.0";
        commonSettings.SecondEthernetInterface.Ipv4Address = RxStaticAddress2AfterFailure;
        commonSettings.SecondEthernetInterface.IPv4Mode = IPv4Mode.Manual;
        commonSettings.SecondEthernetInterface.Ipv4NetMask = "255.255.255.0";

        SetSettings(commonSettings, specificSettings);
      }
    }

    /// <summary>
    /// Validates the interface outside the lock and then stores it. A null interface or an
    /// out-of-range MTU returns a warning without touching any settings. Otherwise the interface
    /// goes into BaseObject and the first result of SetCommonNetworkSettings is returned.
    /// </summary>
    public AggregateResult UpdateEthernetInterface(EthernetInterface updatedEthernetInterface)
    {
      if (updatedEthernetInterface == null)
      {
        return new AggregateResult(ResultValue.warning, "SetSettings", "updatedEthernetInterface is null");
      }

      // Verify the MTU value fits the specifications
      int ethernetMinMTU = (updatedEthernetInterface.IpConfiguration == IpConfiguration.Dhcpv6 ? 1280 : 576);
      // The bounds are inclusive and depend on the configuration. For example, an MTU of 1000
      // passes when IpConfiguration is not Dhcpv6 (minimum 576) but is rejected for Dhcpv6
      // (minimum 1280). Anything above 64000 is always rejected.
      if ((updatedEthernetInterface.MTU < ethernetMinMTU) || (updatedEthernetInterface.MTU > 64000))
      {
        return new AggregateResult(ResultValue.warning, "SetSettings", "MTU is out of range - MTU value must be between 576 (IPv4) or 1280 (IPv6) and 64000");
      }

      lock(SyncLock)
      {
        // Find associated interface to update it
        var selectedInterfaceId = BaseObject.EthernetInterface?.InterfaceID;
        // The slot to overwrite comes from the ID of the interface currently selected in
        // BaseObject, looked up through ConnManController. Index 0 replaces FirstEthernetInterface
        // and index 1 replaces SecondEthernetInterface. Any other index, or no current interface,
        // leaves both slots alone, but EthernetInterface is still replaced.
        if (selectedInterfaceId != null)
        {
          int selectedIndex = ConnManController.Instance.GetNetworkInterfaceIndex(selectedInterfaceId);

          if (selectedIndex == 0)
          {
            BaseObject.FirstEthernetInterface = updatedEthernetInterface;
          }
          else if (selectedIndex == 1)
          {
            BaseObject.SecondEthernetInterface = updatedEthernetInterface;
          }
        }

        BaseObject.EthernetInterface = updatedEthernetInterface;

        return SetCommonNetworkSettings(BaseObject).Item1;
      }
    }

    /// <summary>
    /// SetSettings is called only when the level actually differs, with null for the common
    /// settings. Repeating the same level is a no-op.
    /// </summary>
    public void SetNetworkCongestionControl(NetworkCongestionControlLevel level)
    {
      lock(SyncLock)
      {
        RxSettings specificSettings = GetDeviceSettingsClone();

        if (level != specificSettings.NetworkCongestionControl)
        {
          specificSettings.NetworkCongestionControl = level;

          SetSettings(null, specificSettings);
        }
      }
    }

    /// <summary>
    /// Follows the same compare-then-set pattern as SetNetworkCongestionControl, applied to
    /// SuppressNoKeyboardLedBlinking.
    /// </summary>
    public void SetNoKeyboardLedBlinkingSetting(bool value)
    {
      lock(SyncLock)
      {
        RxSettings specificSettings = GetDeviceSettingsClone();

        if (value != specificSettings.SuppressNoKeyboardLedBlinking)
        {
          specificSettings.SuppressNoKeyboardLedBlinking = value;

          SetSettings(null, specificSettings);
        }
      }
    }

    /// <summary>
    /// Makes the keys of ConnectionSettingsByTransmitters match BaseObject.AllowedUnits. Entries
    /// for units that are not allowed are removed, and each allowed unit without an entry gets a
    /// new ConnectionSettings sized by the video I/O count. Example: allowed {A, B} and entries {B,
    /// C} end up as {A, B}, with B unchanged and A new. A null argument is ignored.
    /// </summary>
    protected override void EditSpecificDeviceSettingsToBeSet(RxSettings deviceSettings)
    {
      if (deviceSettings == null)
      {
        return;
      }

      // Copies the keys with ToList so entries can be removed while iterating.
      foreach (var transmitterSerialNumber in deviceSettings.ConnectionSettingsByTransmitters.Keys.ToList())
      {
        if (!BaseObject.AllowedUnits.Contains(transmitterSerialNumber))
        {
          deviceSettings.ConnectionSettingsByTransmitters.Remove(transmitterSerialNumber);
        }
      }

      foreach (var allowedComponent in BaseObject.AllowedUnits)
      {
        if (!deviceSettings.ConnectionSettingsByTransmitters.ContainsKey(allowedComponent))
        {
          deviceSettings.ConnectionSettingsByTransmitters.Add(allowedComponent, new ConnectionSettings(DetailedDeviceType.VideoIOCount()));
        }
      }
    }

    /// <summary>
    /// Defaults: the helper's default keyboard layout, a monitor layout loaded for this device
    /// type, and OSD on HDMI ports A and B. Ports C and D are added when the device is a quad.
    /// </summary>
    protected override RxSettings CreateDefaultSpecificDeviceSettings()
    {
      RxSettings result = new RxSettings
      {
        DefaultOSDKeyboard = KeyboardLayoutHelper.Instance.DefaultLayout,
        PhysicalMonitorsLayout = FileManager.Instance.Load<PhysicalMonitorsLayout>(null, null, DetailedDeviceType),
        RxDisplayOutputIdsWithOSD = new HashSet<RxDisplayOutputId>
        {
          RxDisplayOutputId.HDMIPortA,
          RxDisplayOutputId.HDMIPortB,
        }
      };

      if (DetailedDeviceType.IsQuad())
      {
        result.RxDisplayOutputIdsWithOSD.Add(RxDisplayOutputId.HDMIPortC);
        result.RxDisplayOutputIdsWithOSD.Add(RxDisplayOutputId.HDMIPortD);
      }

      return result;
    }

    /// <summary>
    /// Merges settingsToSet into DeviceSettings and returns the combined results, a clone of the
    /// resulting settings and a flag. A null input returns notDone with the current reboot-pending
    /// state. A pending reboot refuses every change and returns true. Otherwise the flag is true
    /// only when IsInternetLinkHighBandwidth changed.
    /// </summary>
    protected override (AggregateResult aggregateResult, RxSettings result, bool _isRebootPendingQuery) SetSpecificDeviceSettings(RxSettings settingsToSet)
    {
      if (settingsToSet == null)
      {
        return (new AggregateResult(ResultValue.notDone, nameof(SetSpecificDeviceSettings), "Receiver settings are null"), DeviceSettings.DeepClone() as RxSettings, IsRebootPending);
      }

      if (IsRebootPending)
      {
        return (new AggregateResult(ResultValue.cannotPerformAction, nameof(SetSpecificDeviceSettings), "Unable to apply settings - reboot pending"), DeviceSettings.DeepClone() as RxSettings, true);
      }

      // centralSettingsChanged collects changes from every field and decides at the end whether to
      // enqueue report and save items. isInternetBWChanged becomes the third tuple element.
      bool isInternetBWChanged = false;
      bool centralSettingsChanged = false;
      var resultsList = new List<Result>();

      (var hotKeysSettingsResult, var hksChanged) = SetHotKeySettings(settingsToSet.HotKeys);
      resultsList.AddRange(hotKeysSettingsResult.Results);
      centralSettingsChanged |= hksChanged;

      // The audio helper returns only a change flag, so audio adds nothing to resultsList.
      centralSettingsChanged |= SetAudioSettings(settingsToSet);

      (var networkScanResult, var nscChanged) = SetNetworkScanSettings(settingsToSet);
      resultsList.AddRange(networkScanResult.Results);
      centralSettingsChanged |= nscChanged;

      (var osdResult, var osdChanged) = SetOsdSettings(settingsToSet);
      resultsList.AddRange(osdResult.Results);
      centralSettingsChanged |= osdChanged;

      // From here on, each block copies one field when it differs from DeviceSettings and marks a
      // change. Unchanged fields add no result.
      if (settingsToSet.Rs232 != DeviceSettings.Rs232)
      {
        DeviceSettings.Rs232 = settingsToSet.Rs232;
        centralSettingsChanged = true;
      }

      if (settingsToSet.MaximizeMonitorCompatibility != DeviceSettings.MaximizeMonitorCompatibility)
      {
        DeviceSettings.MaximizeMonitorCompatibility = settingsToSet.MaximizeMonitorCompatibility;
        centralSettingsChanged = true;
      }

      if (settingsToSet.RemoteTransmitterSelectionOnly != DeviceSettings.RemoteTransmitterSelectionOnly)
      {
        DeviceSettings.RemoteTransmitterSelectionOnly = settingsToSet.RemoteTransmitterSelectionOnly;
        centralSettingsChanged = true;
      }

      if (!DeviceSettings.FastSwitchUnits.SetEquals(settingsToSet.FastSwitchUnits))
      {
        DeviceSettings.FastSwitchUnits = new HashSet<string>(settingsToSet.FastSwitchUnits);
        centralSettingsChanged = true;
      }

      // An empty incoming map clears every stored connection entry and counts as a change, even if
      // nothing was stored.
      if (settingsToSet.ConnectionSettingsByTransmitters.Count == 0)
      {
        DeviceSettings.ConnectionSettingsByTransmitters.Clear();
        centralSettingsChanged = true;
      }
      else
      {
        // An entry is dropped here only when its key is gone; changed entries are then updated by
        // the loop below, and entries for units no longer allowed are not re-added.
        var nonExistingKeyValuePairs = DeviceSettings.ConnectionSettingsByTransmitters.Where(p => !settingsToSet.ConnectionSettingsByTransmitters.ContainsKey(p.Key)).ToList();

        nonExistingKeyValuePairs.ForEach(p => DeviceSettings.ConnectionSettingsByTransmitters.Remove(p.Key));

        // Keys that are not allowed are removed from the stored map. For an allowed key whose
        // value differs, one of three rules applies. An existing entry with a non-null
        // AllowedOutputIndexes list is replaced unless that list is empty, which adds a warning
        // and keeps the old entry. A null list is replaced by a new default-sized entry that keeps
        // the requested ConnectionMethod. Anything else is stored as given.
        foreach (var kvp in settingsToSet.ConnectionSettingsByTransmitters)
        {
          if (BaseObject.AllowedUnits.Contains(kvp.Key))
          {
            DeviceSettings.ConnectionSettingsByTransmitters.TryGetValue(kvp.Key, out var deviceConnectionSetting);
            if (kvp.Value != deviceConnectionSetting)
            {
              if (deviceConnectionSetting != null && kvp.Value?.AllowedOutputIndexes != null)
              {
                // This check runs only when an entry already exists. A new key with an empty
                // AllowedOutputIndexes list reaches the plain assignment in the else branch and is
                // stored as given.
                if (kvp.Value?.AllowedOutputIndexes.Count == 0)
                {
                  resultsList.Add(new AggregateResult(ResultValue.warning, nameof(deviceConnectionSetting.AllowedOutputIndexes), $"Cannot disable all displays for {kvp.Key}"));
                  // Skips the change flag for this key only. The remaining keys are still
                  // processed.
                  continue;
                }
                else
                {
                  DeviceSettings.ConnectionSettingsByTransmitters[kvp.Key] = kvp.Value;
                }
              }
              else
              {
                if (kvp.Value.AllowedOutputIndexes == null)
                {
                    Log.Info("AllowedOutputIndexes is null, creating default value with all outputs allowed"); 
                  
                    ConnectionSettings p2pConnectionSettings = new ConnectionSettings(DetailedDeviceType.VideoIOCount())
                    {
                      ConnectionMethod = kvp.Value.ConnectionMethod,
                    };
                    DeviceSettings.ConnectionSettingsByTransmitters[kvp.Key] = p2pConnectionSettings;
                }
                else
                {
                    DeviceSettings.ConnectionSettingsByTransmitters[kvp.Key] = kvp.Value;
                }
              }
              
              centralSettingsChanged = true;
            }
          }
          else
          {
            DeviceSettings.ConnectionSettingsByTransmitters.Remove(kvp.Key);
            centralSettingsChanged = true;
          }
        }
      }

      // The whitelist counts as changed when exactly one side is null or the sequences differ in
      // order or content. If only the incoming list is non-null, the null-mismatch test is already
      // true, so SequenceEqual is never reached. If both are null, the last test yields null,
      // which is not equal to false. All three USB fields are copied together.
      if (settingsToSet.PermitAllUsbHidDevices != DeviceSettings.PermitAllUsbHidDevices ||
        settingsToSet.PermitAllUsbNonHidDevices != DeviceSettings.PermitAllUsbNonHidDevices ||
        (settingsToSet.UsbDevicesWhiteList == null) != (DeviceSettings.UsbDevicesWhiteList == null) ||
        settingsToSet.UsbDevicesWhiteList?.SequenceEqual(DeviceSettings.UsbDevicesWhiteList) == false)
      {
        DeviceSettings.PermitAllUsbHidDevices = settingsToSet.PermitAllUsbHidDevices;
        DeviceSettings.PermitAllUsbNonHidDevices = settingsToSet.PermitAllUsbNonHidDevices;
        DeviceSettings.UsbDevicesWhiteList = settingsToSet.UsbDevicesWhiteList;
        centralSettingsChanged = true;
      }
      

      if (settingsToSet.EnableMonitorPowerSaving != DeviceSettings.EnableMonitorPowerSaving)
      {
        DeviceSettings.EnableMonitorPowerSaving = settingsToSet.EnableMonitorPowerSaving;
        centralSettingsChanged = true;
      }

      if (settingsToSet.MonitorPowerSavingDelay != DeviceSettings.MonitorPowerSavingDelay)
      {
        DeviceSettings.MonitorPowerSavingDelay = settingsToSet.MonitorPowerSavingDelay;
        centralSettingsChanged = true;
      }

      if (settingsToSet.UnmappedDisplayOutputBehaviour != DeviceSettings.UnmappedDisplayOutputBehaviour)
      {
        DeviceSettings.UnmappedDisplayOutputBehaviour = settingsToSet.UnmappedDisplayOutputBehaviour;
        centralSettingsChanged = true;
      }

      if (settingsToSet.KeepOverlayMessagesHidden != DeviceSettings.KeepOverlayMessagesHidden)
      {
        DeviceSettings.KeepOverlayMessagesHidden = settingsToSet.KeepOverlayMessagesHidden;
        centralSettingsChanged = true;
      }

      if (settingsToSet.AutoReconnect != DeviceSettings.AutoReconnect)
      {
        DeviceSettings.AutoReconnect = settingsToSet.AutoReconnect;
        centralSettingsChanged = true;
      }
      
      if (settingsToSet.FilterSourcesList != DeviceSettings.FilterSourcesList)
      {
        DeviceSettings.FilterSourcesList = settingsToSet.FilterSourcesList;
        centralSettingsChanged = true;
      }

      // A null layout in the request leaves the stored layout in place rather than clearing it.
      if (settingsToSet.PhysicalMonitorsLayout != null && settingsToSet.PhysicalMonitorsLayout != DeviceSettings.PhysicalMonitorsLayout)
      {
        DeviceSettings.PhysicalMonitorsLayout = settingsToSet.PhysicalMonitorsLayout;
        centralSettingsChanged = true;
      }

      if (settingsToSet.UseGenericPreview != DeviceSettings.UseGenericPreview)
      {
        DeviceSettings.UseGenericPreview = settingsToSet.UseGenericPreview;
        centralSettingsChanged = true;
      }

      if (settingsToSet.NetworkCongestionControl != DeviceSettings.NetworkCongestionControl)
      {
        DeviceSettings.NetworkCongestionControl = settingsToSet.NetworkCongestionControl;
        centralSettingsChanged = true;
      }

      if (settingsToSet.IsInternetLinkHighBandwidth != DeviceSettings.IsInternetLinkHighBandwidth)
      {
        DeviceSettings.IsInternetLinkHighBandwidth = settingsToSet.IsInternetLinkHighBandwidth;
        centralSettingsChanged = true;
        isInternetBWChanged = true;
      }
      
      if(settingsToSet.IGMPv3 != DeviceSettings.IGMPv3)
      {
        DeviceSettings.IGMPv3 = settingsToSet.IGMPv3;
        centralSettingsChanged = true;
      }

      // This must run before the colour check below. That way, a request that enables the
      // indicator and changes its colour in one call applies both.
      if (settingsToSet.ShowUsbFocusBorderIndicator != DeviceSettings.ShowUsbFocusBorderIndicator)
      {
        DeviceSettings.ShowUsbFocusBorderIndicator = settingsToSet.ShowUsbFocusBorderIndicator;
        centralSettingsChanged = true;
      }

      // The colour is taken only while the indicator is enabled. A colour sent with the indicator
      // off is ignored.
      if (DeviceSettings.ShowUsbFocusBorderIndicator &&
          settingsToSet.UsbFocusBorderIndicatorColor != DeviceSettings.UsbFocusBorderIndicatorColor)
      {
        DeviceSettings.UsbFocusBorderIndicatorColor = settingsToSet.UsbFocusBorderIndicatorColor;
        centralSettingsChanged = true;
      }

      if (settingsToSet.SuppressNoKeyboardLedBlinking != DeviceSettings.SuppressNoKeyboardLedBlinking)
      {
        DeviceSettings.SuppressNoKeyboardLedBlinking = settingsToSet.SuppressNoKeyboardLedBlinking;
        centralSettingsChanged = true;
      }

      if (settingsToSet.EnableAutoLogOutWhenIdle != DeviceSettings.EnableAutoLogOutWhenIdle)
      {
        DeviceSettings.EnableAutoLogOutWhenIdle = settingsToSet.EnableAutoLogOutWhenIdle;
        centralSettingsChanged = true;
      }

      if(settingsToSet.AutoLogOutWhenIdleDuration != DeviceSettings.AutoLogOutWhenIdleDuration)
      {
        DeviceSettings.AutoLogOutWhenIdleDuration = settingsToSet.AutoLogOutWhenIdleDuration;
        centralSettingsChanged = true;
      }

      if (settingsToSet.ShowConnectedVideoSourceName != DeviceSettings.ShowConnectedVideoSourceName)
      {
        DeviceSettings.ShowConnectedVideoSourceName = settingsToSet.ShowConnectedVideoSourceName;
        centralSettingsChanged = true;
      }

      // The same clone is enqueued for reporting and for saving, each with its own priority, and
      // is also returned to the caller. Nothing is enqueued when no field changed.
      var updatedDeviceSettings = GetDeviceSettingsClone();
      if (centralSettingsChanged)
      {
        EnqueueItem((updatedDeviceSettings, ActionCode.Report), SettingsPriority.Report);
        EnqueueItem((updatedDeviceSettings, ActionCode.Save), SettingsPriority.Save);
      }

      return (new AggregateResult(resultsList), updatedDeviceSettings, isInternetBWChanged);
    }

    /// <summary>
    /// Repairs loaded settings so they match what CreateDefaultSpecificDeviceSettings would
    /// produce. An OSD output set that is null or empty becomes ports A and B (plus C and D on a
    /// quad). A null monitor layout is loaded for the device type, and a null keyboard becomes the
    /// default layout. Existing non-empty values are kept.
    /// </summary>
    protected override void CompleteInitSpecificDeviceSettings(bool isPointToPointEnabled, bool isDefaultDeviceSettings)
    {
      var displayOutputIdsWithOSD = DeviceSettings.RxDisplayOutputIdsWithOSD ??= new HashSet<RxDisplayOutputId>();
        
      if (!displayOutputIdsWithOSD.Any())
      {
        displayOutputIdsWithOSD.Add(RxDisplayOutputId.HDMIPortA);
        displayOutputIdsWithOSD.Add(RxDisplayOutputId.HDMIPortB);

        if (DetailedDeviceType.IsQuad())
        {
          displayOutputIdsWithOSD.Add(RxDisplayOutputId.HDMIPortC);
          displayOutputIdsWithOSD.Add(RxDisplayOutputId.HDMIPortD);
        }
      }

      DeviceSettings.PhysicalMonitorsLayout ??= FileManager.Instance.Load<PhysicalMonitorsLayout>(null, null, DetailedDeviceType);
      
      DeviceSettings.DefaultOSDKeyboard ??= KeyboardLayoutHelper.Instance.DefaultLayout;
    }

    /// <summary>
    /// Wraps Queue.EnqueueItem so the queue length is published after each enqueue under a fixed
    /// key.
    /// </summary>
    private void EnqueueItem((object, ActionCode) o, SettingsPriority priority)
    {
      Queue.EnqueueItem(o, priority);
      WriterAccess.Instance.AddOrUpdate("Controller.RxSettingsController.QueueCount", Queue.Count);
    }

    /// <summary>
    /// Applies the hotkeys only when they differ from the stored ones and pass validation. A null
    /// argument yields incorrectParameterType, and an unchanged value yields notDone. Validation
    /// failures produce one applyChangesFailure sub-result per error source, with that source's
    /// errors joined by commas.
    /// </summary>
    private (AggregateResult aggregateResult, bool changed) SetHotKeySettings(HotKeysSettings hotKeysSettings)
    {
      AggregateResult result = null;
      bool changed = false;
      if (hotKeysSettings == null)
      {
        result = new AggregateResult(ResultValue.incorrectParameterType, nameof(RxSettings.HotKeys), "Hotkeys settings are null.");
      }
      else if (hotKeysSettings != DeviceSettings.HotKeys)
      {
        // Validation runs on the object as received, before the per-output map is padded or
        // trimmed below. The padding and trimming change the caller's object itself.
        HotKeysHelper.HotKeysSettingsValidationResponse validationResponse = HotKeysHelper.AreHotKeysSettingsValid(hotKeysSettings);
        // When there are fewer per-output entries than video outputs, missing keys are filled from
        // the default table. When there are more, ports C and D are dropped. Example: a dual
        // device receiving four entries keeps only those for A and B.
        if (hotKeysSettings.UsbFocusHotkeyPerDisplayOutput.Count < DetailedDeviceType.VideoIOCount())
        {
          foreach(var hotkeyPerDisplayoutput in HotKeysSettings.DefaultUSBFocusInvokesByRxDisplayOutputID)
          {          
            if(!hotKeysSettings.UsbFocusHotkeyPerDisplayOutput.ContainsKey(hotkeyPerDisplayoutput.Key))
            {
              hotKeysSettings.UsbFocusHotkeyPerDisplayOutput.Add(hotkeyPerDisplayoutput.Key, hotkeyPerDisplayoutput.Value);
            }
          }
        }
        else if (hotKeysSettings.UsbFocusHotkeyPerDisplayOutput.Count > DetailedDeviceType.VideoIOCount())
        {
          hotKeysSettings.UsbFocusHotkeyPerDisplayOutput.Remove(RxDisplayOutputId.HDMIPortC);
          hotKeysSettings.UsbFocusHotkeyPerDisplayOutput.Remove(RxDisplayOutputId.HDMIPortD);
        }

        if (validationResponse.IsValid)
        {
          DeviceSettings.HotKeys = hotKeysSettings;
          result = new AggregateResult(ResultValue.ok, nameof(HotKeysSettings));
          changed = true;
        }
        else
        {
          var subResults = new List<Result>();
          foreach (var err in validationResponse.ErrorDescriptions)
          {
            subResults.Add(new Result(ResultValue.applyChangesFailure, err.Source, string.Join(", ", err.Errors)));
          }

          result = new AggregateResult(new Result(ResultValue.incorrectParameterValue, nameof(HotKeysSettings), "Hotkeys settings are invalid."), subResults);
        }
      }
      else
      {
        result = new AggregateResult(ResultValue.notDone, nameof(HotKeysSettings));
      }

      return (result, changed);
    }

    /// <summary>
    /// Copies each audio field that differs and reports only whether any of them changed.
    /// </summary>
    private bool SetAudioSettings(RxSettings settingsToSet)
    {
      var changed = false;
      
      if (settingsToSet.AudioBackChannel != DeviceSettings.AudioBackChannel)
      {
        DeviceSettings.AudioBackChannel = settingsToSet.AudioBackChannel;
        changed = true;
      }

      if (settingsToSet.AudioBackChannelDestination != DeviceSettings.AudioBackChannelDestination)
      {
        DeviceSettings.AudioBackChannelDestination = settingsToSet.AudioBackChannelDestination;
        changed = true;
      }

      if (settingsToSet.HeadphoneAudioSource != DeviceSettings.HeadphoneAudioSource)
      {
        DeviceSettings.HeadphoneAudioSource = settingsToSet.HeadphoneAudioSource;
        changed = true;
      }

      if (settingsToSet.LineoutAudioSource != DeviceSettings.LineoutAudioSource)
      {
        DeviceSettings.LineoutAudioSource = settingsToSet.LineoutAudioSource;
        changed = true;
      }

      if (settingsToSet.DisableOSDAudioConfiguration != DeviceSettings.DisableOSDAudioConfiguration)
      {
        DeviceSettings.DisableOSDAudioConfiguration = settingsToSet.DisableOSDAudioConfiguration;
        changed = true;
      }

      if (settingsToSet.MuteDigitalAudioOutWhenHeadphoneConnected != DeviceSettings.MuteDigitalAudioOutWhenHeadphoneConnected)
      {
        DeviceSettings.MuteDigitalAudioOutWhenHeadphoneConnected = settingsToSet.MuteDigitalAudioOutWhenHeadphoneConnected;
        changed = true;
      }

      return changed;
    }

    /// <summary>
    /// Handles the IPv4 address, IPv6 address and IPv4 network lists independently. Each list is
    /// checked in the same order: null gives incorrectParameterType, a set-equal list gives notDone
    /// (order and duplicates are ignored), and one bad entry rejects the whole list with a warning.
    /// Only a fully valid list replaces the stored one.
    /// </summary>
    private (AggregateResult aggregateResult, bool changed) SetNetworkScanSettings(RxSettings settingsToSet)
    {
      var resultsList = new List<Result>();
      var changed = false;

      if (settingsToSet.IPV4AddressesToScan != null)
      {
        if (!DeviceSettings.IPV4AddressesToScan.SetEquals(settingsToSet.IPV4AddressesToScan))
        {
          bool addressListIsValid = true;
          foreach (var address in settingsToSet.IPV4AddressesToScan)
          {
            if (!IPV4Address.TryParse(address, out int _))
            {
              addressListIsValid = false;
            }
          }

          if (addressListIsValid)
          {
            DeviceSettings.IPV4AddressesToScan = settingsToSet.IPV4AddressesToScan;

            changed = true;

            resultsList.Add(new Result(ResultValue.ok, nameof(DeviceSettings.IPV4AddressesToScan)));
          }
          else
          {
            resultsList.Add(new Result(ResultValue.warning, nameof(DeviceSettings.IPV4AddressesToScan), "IPV4AddressesToScan contains one or more invalid IP addresses"));
          }
        }
        else
        {
          resultsList.Add(new Result(ResultValue.notDone, nameof(DeviceSettings.IPV4AddressesToScan)));
        }
      }
      else
      {
        resultsList.Add(new Result(ResultValue.incorrectParameterType, nameof(DeviceSettings.IPV4AddressesToScan), "IPV4AddressesToScan is null"));
      }

      if (settingsToSet.IPV6AddressesToScan != null)
      {
        if (!DeviceSettings.IPV6AddressesToScan.SetEquals(settingsToSet.IPV6AddressesToScan))
        {
          bool addressListIsValid = true;
          foreach (var address in settingsToSet.IPV6AddressesToScan)
          {
            if (!IPV6Address.TryParse(address, out IPV6Address _))
            {
              addressListIsValid = false;
            }
          }

          if (addressListIsValid)
          {
            DeviceSettings.IPV6AddressesToScan = settingsToSet.IPV6AddressesToScan;

            changed = true;

            resultsList.Add(new Result(ResultValue.ok, nameof(DeviceSettings.IPV6AddressesToScan)));
          }
          else
          {
            resultsList.Add(new Result(ResultValue.warning, nameof(DeviceSettings.IPV6AddressesToScan), "IPV6AddressesToScan contains one or more invalid IP addresses"));
          }
        }
        else
        {
          resultsList.Add(new Result(ResultValue.notDone, nameof(DeviceSettings.IPV6AddressesToScan)));
        }
      }
      else
      {
        resultsList.Add(new Result(ResultValue.incorrectParameterType, nameof(DeviceSettings.IPV6AddressesToScan), "IPV6AddressesToScan is null"));
      }

      if (settingsToSet.IPV4NetworksToScan != null)
      {
        if (!DeviceSettings.IPV4NetworksToScan.SetEquals(settingsToSet.IPV4NetworksToScan))
        {
          bool networkListIsValid = true;
          foreach (var network in settingsToSet.IPV4NetworksToScan)
          {
            // The prefix length must be between 1 and 31 inclusive. For example, /24 passes while
            // /0 and /32 reject the whole list.
            if (!IPV4Address.TryParse(network.IPAddress, out IPV4Address _) ||
                network.NetmaskBitCount > 31 ||
                network.NetmaskBitCount < 1)
            {
              networkListIsValid = false;
            }
          }

          if (networkListIsValid)
          {
            DeviceSettings.IPV4NetworksToScan = settingsToSet.IPV4NetworksToScan;

            changed = true;

            resultsList.Add(new Result(ResultValue.ok, nameof(DeviceSettings.IPV4NetworksToScan)));
          }
          else
          {
            resultsList.Add(new Result(ResultValue.warning, nameof(DeviceSettings.IPV4NetworksToScan), "IPV4NetworksToScan contains one or more invalid ranges."));
          }
        }
        else
        {
          resultsList.Add(new Result(ResultValue.notDone, nameof(DeviceSettings.IPV4NetworksToScan)));
        }
      }
      else
      {
        resultsList.Add(new Result(ResultValue.incorrectParameterType, nameof(DeviceSettings.IPV4NetworksToScan), "IPV4NetworksToScan is null"));
      }

      return (new AggregateResult(resultsList), changed);
    }
    
    /// <summary>
    /// Copies the OSD detail and language flags when they differ, and ignores a null keyboard. The
    /// set of outputs that show the OSD is replaced only when the new set differs and is not empty.
    /// </summary>
    private (AggregateResult aggregateResult, bool changed) SetOsdSettings(RxSettings settingsToSet)
    {
      var resultsList = new List<Result>();
      bool changed = false;

      if (settingsToSet.MinimizeOSDDetails != DeviceSettings.MinimizeOSDDetails)
      {
        DeviceSettings.MinimizeOSDDetails = settingsToSet.MinimizeOSDDetails;

        changed = true;
      }
      
      if (settingsToSet.DefaultOSDLanguage != DeviceSettings.DefaultOSDLanguage)
      {
        DeviceSettings.DefaultOSDLanguage = settingsToSet.DefaultOSDLanguage;

        changed = true;
      }
      
      if (settingsToSet.DefaultOSDKeyboard != DeviceSettings.DefaultOSDKeyboard && settingsToSet.DefaultOSDKeyboard != null)
      {
        DeviceSettings.DefaultOSDKeyboard = settingsToSet.DefaultOSDKeyboard;

        changed = true;
      }

      if (settingsToSet.RxDisplayOutputIdsWithOSD != null)
      {
        // Removes RxDisplayOutputId.none from the caller's set before comparing. A request of
        // {none} therefore becomes empty; unless the stored set is also empty, it earns the empty
        // warning and changes nothing.
        settingsToSet.RxDisplayOutputIdsWithOSD.Remove(RxDisplayOutputId.none);

        if (!DeviceSettings.RxDisplayOutputIdsWithOSD.SetEquals(settingsToSet.RxDisplayOutputIdsWithOSD))
        {
          if (settingsToSet.RxDisplayOutputIdsWithOSD.Any())
          {
            DeviceSettings.RxDisplayOutputIdsWithOSD = settingsToSet.RxDisplayOutputIdsWithOSD;

            changed = true; 

            resultsList.Add(new Result(ResultValue.ok, nameof(DeviceSettings.RxDisplayOutputIdsWithOSD)));
          }
          else
          {
            resultsList.Add(new Result(ResultValue.warning, nameof(DeviceSettings.RxDisplayOutputIdsWithOSD), "RxDisplayOutputIdsWithOSD is empty."));
          }
        }
        else
        {
          resultsList.Add(new Result(ResultValue.notDone, nameof(DeviceSettings.RxDisplayOutputIdsWithOSD)));
        }
      }
      else
      {
        // Unlike the network-scan lists, a null set here reports notDone rather than
        // incorrectParameterType.
        resultsList.Add(new Result(ResultValue.notDone, nameof(DeviceSettings.RxDisplayOutputIdsWithOSD),"RxDisplayOutputIdsWithOSD is null, current settings not updated."));
      }

      return (new AggregateResult(resultsList), changed);
    }
  }
}
