/*
 * Maintains one CommonInformation object describing the device: its hardware identity, its input
 * and output ports with their audio and video state, its operational mode, its network interfaces
 * and several flags. After each recognised change, it passes a deep-cloned copy to
 * SignalBaseChanges. The constructor builds the object from low-level device data and persistent
 * data, resolves the operational mode from files, and returns the live object to the caller
 * through an out parameter. After that, every public request method and event handler only
 * enqueues a typed item. ProcessConsumption then dispatches each item by its runtime type to a
 * Process method that changes the object, and signals the clone. A static one-shot timer, kept
 * only in point-to-point mode, polls for a downgrade marker file and prepares the device for a
 * settings downgrade when the file appears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using AppAndDevice;
using Solnerel.Types;
using ServiceStack;
using Utilities.Device;

namespace Solnerel.Device
{
    using Solnerel.Device.Interfaces;
    using static System.IO.File;

    /// <summary>
    /// Common information controller of the device.
    /// Keeps the unit information up to date, e.g. IO states, operational mode,
    /// network interfaces etc.
    /// </summary>
    public class CommonInformationController : ControllerBase<CommonInformation, CommonInformationPriority, Object>,
        ICommonInformationController
    {
        #region wrapper classes to store IO information structs in order to indicate input and output responses

        /// <summary>
        /// Wraps one port change so that ProcessConsumption can recognise it by type and
        /// ProcessIOInformationChange can route it to the input or output entry with a matching
        /// port index. The payload is either an IO state object or a gain, dB and mute tuple.
        /// IntValue adds 100 for inputs, so input port 3 gives 103 and output port 3 gives 3;
        /// inputs and outputs get distinct values as long as port indices stay below 100.
        /// </summary>
        internal class IOInformationItem : IMatchIntProperty
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="type"> Type of this item</param>
            /// <param name="portIndex"> Port index of this item</param>
            /// <param name="information"> Any information to be attached with this IO</param>
            public IOInformationItem(IOType type, int portIndex, Object information)
            {
                Type = type;
                PortIndex = portIndex;
                Information = information;
            }

            /// <summary>
            /// IO type
            /// </summary>
            public IOType Type { get; }

            /// <summary>
            /// Port index
            /// </summary>
            public int PortIndex { get; }

            /// <summary>
            /// Extra information
            /// </summary>
            public Object Information { get; }

            /// <summary>
            /// IntValue
            /// </summary>
            public int IntValue => PortIndex + (Type == IOType.Input ? 100 : 0);
        }

        #endregion wrapper classes to store IO information structs in order to indicate input and output responses

        /// <summary>
        /// API version carried this device
        /// </summary>
        private static readonly Version ApiVersion = new Version(1, 0);
        /// <summary>
        /// Like ApiVersion, it is stored on the information object in string form, which is "1.0"
        /// for Version(1, 0).
        /// </summary>
        private static readonly Version DeviceToDeviceApiVersion = new Version(1, 0);

        /// <summary>
        /// Static so that the static timer handler, which has no instance, can log through the same
        /// logger.
        /// </summary>
        private static readonly AppAndDevice.LoggerExt Log =
            new AppAndDevice.LoggerExt(NLog.LogManager.GetCurrentClassLogger());


        /// <summary>
        /// Every other encoder card is an HDMIOUT aka "display" port
        /// </summary>
        public static int TxOnBoardDisplayPortOutputPortIndex => 1;

        // timer to check for settings downgrades
        private static Timer firmwareDowngradeSanitizerTimer;

        /// <summary>
        /// Set on the first Dispose call, so later calls return early and the timer and the base
        /// class are released only once.
        /// </summary>
        private bool isDisposed;

        /// <summary>
        /// Constructor taking the unit type and the LL API wrapper as parameters
        /// </summary>
        public CommonInformationController(DeviceType deviceType, LowLevelFrontEnd lowLevelFrontEnd,
            DevicePersistentInfo persistentInfo, LiberatusBoardInformation liberatusBoardInformation,
            bool isNetworkBondingActive,
            out OperationalMode operationalMode, out IConstantCommonInformation constantCommonInformation) : base(new BasicImplementationQueue<CommonInformationPriority, Object>())
        {
            // Created first because both port builders and every assignment below write into it.
            BaseObject = new CommonInformation();

            // Read once and passed to both port builders. It decides whether HDMI ports get an
            // audio object and AudioVideo support or only Video, and, with the PCB prefix check,
            // whether the single-output layout is used.
            var isAudioEnabled = Sv2Configuration.IsAudioEnabled();

            // Ports must exist before CompleteCommonInformation runs, because it counts
            // video-capable inputs and outputs to choose the detailed device type.
            EnsureFixedInputInfoIsRetrieved(lowLevelFrontEnd, isAudioEnabled);
            EnsureFixedOutputInfoIsRetrieved(lowLevelFrontEnd, isAudioEnabled);

            // Identity fields come straight from the low-level device information; the unsigned
            // native values are cast to int.
            BaseObject.DeviceType = deviceType;
            BaseObject.AVProcCount = (int)lowLevelFrontEnd.DeviceInformation.m_uiChipCount;
            BaseObject.AVProcRevision = (int)lowLevelFrontEnd.DeviceInformation.m_uiAsicRev;
            BaseObject.DeviceID = (int)lowLevelFrontEnd.DeviceInformation.m_uiDeviceId;
            BaseObject.DeviceIndex = (int)lowLevelFrontEnd.DeviceInformation.m_uiChipIndex;

            // Decoders report the Rx firmware version and every other device type reports the Tx
            // version. The decorated revision is that same string with the OEM suffix appended.
            BaseObject.FirmwareRevision = deviceType == DeviceType.Decoder ? persistentInfo.Extio3RxFirmwareVersion : persistentInfo.Extio3TxFirmwareVersion;
            BaseObject.DecoratedFirmwareRevision = BaseObject.FirmwareRevision + persistentInfo.Extio3FirmwareVersionOemSuffix;

            BaseObject.ApiVersion = ApiVersion.ToString();
            BaseObject.DeviceToDeviceApiVersion = DeviceToDeviceApiVersion.ToString();
            // The USB version is only written to the startup log line and is not stored on the
            // information object.
            var usbVersion = deviceType == DeviceType.Decoder ? persistentInfo.UsbRxVersion : persistentInfo.UsbTxVersion;
            Log.Info("Firmware: " + BaseObject.FirmwareRevision + ", API: " + BaseObject.ApiVersion + ", USB: " + usbVersion + ", File system: " + persistentInfo.FileSystemVersion);

            BaseObject.CPUConfiguration = lowLevelFrontEnd.CPUConfiguration;
            BaseObject.LocalMemorySize = (int)lowLevelFrontEnd.DeviceInformation.m_uiLocalMemorySize;
            BaseObject.MaximumApertureSize = (int)lowLevelFrontEnd.DeviceInformation.m_uiMaxApertureSize;
            BaseObject.PCBNumber = lowLevelFrontEnd.DeviceInformation.m_szPcbNumber;
            // The native revision holds the major number in bits 8 to 15 and the minor number in
            // bits 0 to 7. For example, 0x0402 gives major 4 and minor 2, stored as "4.2", which
            // CompleteCommonInformation later parses as a number.
            var pcbRevMajor = (int)(lowLevelFrontEnd.DeviceInformation.m_uiPcbRev >> 8) & 0xff;
            var pcbRevMinor = (int)(lowLevelFrontEnd.DeviceInformation.m_uiPcbRev & 0xff);
            BaseObject.PCBRevision = $"{pcbRevMajor}.{pcbRevMinor}";
            BaseObject.PINSReleaseDate = lowLevelFrontEnd.DeviceInformation.m_szPinsReleaseDate;
            BaseObject.ProductName = persistentInfo.ModelName;
            BaseObject.SerialNumber = persistentInfo.SerialNumber;
            BaseObject.SubsystemID = (int)lowLevelFrontEnd.DeviceInformation.m_uiSubSystemId;
            BaseObject.SystemMemorySize = (int)lowLevelFrontEnd.DeviceInformation.m_uiSystemMemorySize;
            BaseObject.VendorID = (int)lowLevelFrontEnd.DeviceInformation.m_uiVendorId;
            // Encode and decode budgets are copied unchanged from the board information.
            BaseObject.EncodeBudget = liberatusBoardInformation.EncodeBudget;
            BaseObject.DecodeBudget = liberatusBoardInformation.DecodeBudget;

            // Flags are reset to none before the HDCP flag here and the role and PCB-based flags
            // in CompleteCommonInformation are ORed in.
            BaseObject.Components = 0;
            if (lowLevelFrontEnd.IsHdcpCapable)
            {
                BaseObject.Components |= UnitComponents.HdcpEngine;
            }

            // The mode is read from the mode files for this device type. Because it is also the
            // out value, the caller sees the same mode, including the Network replacement below.
            operationalMode = FileManager.Instance.RetrieveOperationModeFromFiles(deviceType);

            if (operationalMode == OperationalMode.PointToPoint && deviceType == DeviceType.Decoder)
            {
                // Each time a decoder starts in point-to-point mode, the admin configuration entry
                // is saved through FileManager with a fixed value.
                FileManager.Instance.Save((FileCode.ConfigurationAdmin, (object)"mtxp2pAdmin"), null, false);
            }

            /* This code is used when the device is in VPN/WAN mode and we downgrade to lower firmware that does not support bonding */
            if (isNetworkBondingActive)
            {
                // A Vpn or Wan mode has its own mode file deleted and a network mode file written.
                // The mode then becomes Network, both on the stored object and in the caller's out
                // parameter.
                if (operationalMode == OperationalMode.Vpn || operationalMode == OperationalMode.Wan)
                {
                    var fileToDelete = (operationalMode == OperationalMode.Vpn) ? "/rw/config/vpn_mode" : "/rw/config/wan_mode";
                    FileManager.Instance.DeleteFile(fileToDelete);
                    FileManager.Instance.CreateNetworkModeFile();
                    operationalMode = OperationalMode.Network;
                }
            }

            // The temporary mode starts as Inactive; only ProcessNetworkProfilerState changes it
            // afterwards.
            BaseObject.TemporaryOperationalMode = TemporaryOperationalMode.Inactive;
            BaseObject.OperationalMode = operationalMode;

            // The list of security-related files is read once here and is not refreshed by any
            // queued request.
            BaseObject.SecurityRelatedFilesOnDevice = FileManager.Instance.RetrieveSecurityRelatedFilesProvidedFromFiles();

            // This must run after the ports, PCB number, PCB revision and device type are set,
            // because it derives flags from all of them. For device types other than Encoder and
            // Decoder it throws NotSupportedException, which aborts construction.
            CompleteCommonInformation();

            // The caller receives the live object, not a copy. Later changes made by the queue
            // consumer are visible through this reference, unlike the deep clones passed to
            // SignalBaseChanges.
            constantCommonInformation = BaseObject;

            // Two empty slots are allocated here; they stay null until the first network change
            // event replaces the whole array.
            BaseObject.EthernetInterfaces = new EthernetInterfaceInformation[2];

            // Default gain and dB values are applied again to every input that has an entry in
            // DefaultGainByInputPortIndex. Inputs without an entry keep the values set by the port
            // builder.
            foreach (var input in BaseObject.InputsInformation)
            {
                if (!lowLevelFrontEnd.DefaultGainByInputPortIndex.TryGetValue(input.PortIndex, out var gainInformation))
                {
                    continue;
                }

                input.Audio.CurrentGain = gainInformation.gain;
                input.Audio.CurrentGainInDb = gainInformation.gainInDb;
            }

            // The initialization marker changes nothing in ProcessConsumption, but it still
            // reaches the clone-and-signal step. The first snapshot of the fully built object is
            // therefore published through the normal queue path.
            EnqueueItem(InitializationString, CommonInformationPriority.Initialization);

            // Starts the downgrade polling timer when the resolved mode is point-to-point, and
            // frees it otherwise.
            ManageFirmwareDowngradeSanitizerTimer();
        }

        /// <summary>
        /// Tag showing this is the Common controller
        /// </summary>
        protected override string ControllerTag => "[CommonInfo]";

        #region Request methods invoked from outside this class

        /// <summary>
        /// Send request to update an audio parameter on the given input/output
        /// </summary>
        /// <param name="e">An enum value that represents a specific audio parameter and an IO index</param>
        public void RequestAudioValueUpdate((Enum ioType, int portIndex, int gain, double gainInDb, bool mute) e)
        {
            // e.ioType must hold an IOType value, because unboxing a boxed enum of any other type
            // throws InvalidCastException. Gain, dB and mute are packed into a three-item tuple
            // that ProcessIOInformationChange matches through its ITuple pattern.
            EnqueueItem(new IOInformationItem((IOType)e.ioType, e.portIndex, (e.gain, e.gainInDb, e.mute)), CommonInformationPriority.Audio);
        }

        /// <summary>
        /// Set new operational mode
        /// </summary>
        /// <param name="operationalMode">An operational mode setting.</param>
        public void RequestOperationModeUpdate(OperationalMode operationalMode)
        {
            // The mode is only queued here. The comparison with the current mode and the mode file
            // write happen on the consumer side in ProcessOperationalModeUpdate.
            EnqueueItem(operationalMode, CommonInformationPriority.UpdateOperationalMode);
        }

        /// <summary>
        /// Set board identification mode
        /// </summary>
        /// <param name="isEnabled">Enable identification mode if true</param>
        public void RequestBoardIdentificationModeUpdate(bool isEnabled)
        {
            // Queued as a plain bool; ProcessConsumption treats every bool entry as an
            // identification mode change.
            EnqueueItem(isEnabled, CommonInformationPriority.IdentificationBoard);
        }

        /// <summary>
        /// Send request to update last network bandwidth test execution timestamp
        /// </summary>
        /// <param name="latestTimeStamp">new timestamp to set for the last network bandwidth test execution event.</param>
        public void RequestNetworkBandwidthTestTimestampUpdate(DateTime latestTimeStamp)
        {
            // Queued as a DateTime, which ProcessConsumption routes to the bandwidth test
            // timestamp. A Completed profiler state writes the same property, and whichever entry
            // is processed last wins.
            EnqueueItem(latestTimeStamp, CommonInformationPriority.UpdateNetworkBandwidthTestTimestamp);
        }

        #endregion Request methods invoked from outside this class

        #region Event handlers

        /// <summary>
        /// IO state has changed event handler
        /// </summary>
        public void IOInformationChangedHandler(object sender, EventArgs e)
        {
            // Event args of any other type are ignored and nothing is queued.
            if (e is IOInformationChangedEventArgs ioInformationChangedEventArgs)
            {
                // Request update
                EnqueueItem(new IOInformationItem(ioInformationChangedEventArgs.Type,
                    ioInformationChangedEventArgs.PortIndex, ioInformationChangedEventArgs.Information),
                    CommonInformationPriority.IOInformation);
            }
        }

        /// <summary> Local TCP/IP network configuration event. </summary>
        public void NetworkChangedHandler(object sender, EventArgs e)
        {
            // Any event args that are not an ethernet interface event are ignored without queuing.
            if (!((object)e is EventArgs<CompleteEthernetInterface> completeEthernetInterface))
            {
                return;
            }

            // A null Value still produces a two-element array of nulls, which replaces the stored
            // interfaces when it is processed.
            var ethernetInterfaceInformation = new[]
            {
                completeEthernetInterface.Value?.EthernetInterface1Information,
                completeEthernetInterface.Value?.EthernetInterface2Information
            };

            EnqueueItem(ethernetInterfaceInformation, CommonInformationPriority.NetworkChange);
        }

        /// <summary> Network profiler state event. </summary>
        public void NetworkProfilerChangedHandler(Object sender, EventArgs e)
        {
            // The args must be EventArgs<NetworkProfilerState>. The null-forgiving operator
            // performs no check, so other args make the as-cast yield null and reading Value
            // throws NullReferenceException on the raising thread.
            EnqueueItem(((e as EventArgs<NetworkProfilerState>)!).Value, CommonInformationPriority.NetworkProfiling);
        }

        /// <summary> Device secret event. </summary>
        public void DeviceSecretChangedHandler(object sender, EventArgs e)
        {
            // Same precondition as the profiler handler: the args must be
            // EventArgs<DeviceSecretType>, otherwise reading Value throws before anything is
            // queued.
            EnqueueItem(((object)e as EventArgs<DeviceSecretType>)!.Value,
                CommonInformationPriority.DeviceSecrets);
        }

        /// <summary> Sibling change event. </summary>
        public void SiblingChangedHandler(Object sender, EventArgs e)
        {
            // Queued as a HashSet<string>, which ProcessConsumption routes to
            // ProcessSiblingsChange; the args must be that generic type.
            EnqueueItem((e as EventArgs<HashSet<string>>)!.Value, CommonInformationPriority.Siblings);
        }

        #endregion Event handlers

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            // Guards against a second Dispose call repeating the timer release and the base
            // disposal.
            if (isDisposed)
            {
                return;
            }

            if (disposing)
            {
                // The timer field is static, so disposing any instance stops the downgrade polling
                // shared by all instances. It is only released on the disposing path.
                FreeFirmwareDowngradeSanitizerTimer();
            }

            isDisposed = true;
            // The flag is set before the base class is disposed, so a call that re-enters Dispose
            // from the base returns at the guard.
            base.Dispose(disposing);
        }

        /// <summary> Dequeued processing of a single item in the queue. </summary>
        protected override void ProcessConsumption(ReactiveQueueEntry<Object> entry)
        {
            // The queue length is published when each item is consumed as well as after each
            // enqueue, so the stored count follows both sides of the queue.
            WriterAccess.Instance.AddOrUpdate("Controller.CommonInformationController.QueueCount", Queue.Count);

            // Entries are dispatched by runtime type, so each request kind needs a distinct type.
            // Every bool is an identification change, every DateTime is a bandwidth timestamp, and
            // every HashSet<string> is a sibling set.
            switch (entry.Value)
            {
                // Nothing to change, but the break still leads to the snapshot being cloned and
                // signalled below.
                case InitializationString:
                    break;

                case OperationalMode operationalModeString:
                    ProcessOperationalModeUpdate(operationalModeString);
                    break;

                case IOInformationItem ioInformationItem:
                    ProcessIOInformationChange(ioInformationItem);
                    break;

                case bool booleanValue:
                    ProcessIdentificationBoardChange(booleanValue);
                    break;

                case EthernetInterfaceInformation[] ethernetInterfaces:
                    ProcessEthernetInterfaceInformationChange(ethernetInterfaces);
                    break;

                case NetworkProfilerState networkProfilerState:
                    ProcessNetworkProfilerState(networkProfilerState);
                    break;

                case DeviceSecretType secretType:
                    ProcessDeviceSecretChange(secretType);
                    break;

                case DateTime lastNetworkBandwidthResultTimestamp:
                    ProcessNetworkBandiwdthTimeStampChanged(lastNetworkBandwidthResultTimestamp);
                    break;

                case HashSet<string> siblings:
                    ProcessSiblingsChange(siblings);
                    break;

                default:
                    // Unknown types return before the clone step, so no snapshot is published for
                    // them.
                    Log.Warn(ControllerTag + " Unknown action request " + entry + " - no processing done !");
                    return;
            }

            // Subscribers get a deep clone, so later changes this consumer makes to BaseObject do
            // not alter snapshots already handed out.
            var copyData = BaseObject.DeepClone() as CommonInformation;

            SignalBaseChanges(copyData);
        }

        #region Process dequeued actions

        private void ProcessEthernetInterfaceInformationChange(EthernetInterfaceInformation[] ethernetInterfaceInformation)
        {
            // Replaces the whole array, including null entries built by NetworkChangedHandler from
            // a null event value.
            BaseObject.EthernetInterfaces = ethernetInterfaceInformation;
        }

        private void ProcessOperationalModeUpdate(OperationalMode operationalMode)
        {
            // A request for the mode already stored writes no file and leaves the timer alone.
            // ProcessConsumption still signals an unchanged snapshot.
            if (operationalMode != BaseObject.OperationalMode)
            {
                BaseObject.OperationalMode = operationalMode;

                // Each supported mode writes its own mode file through FileManager, with null
                // passed for Vpn. Any other mode throws InvalidOperationException before the timer
                // is re-evaluated.
                switch (operationalMode)
                {
                    case OperationalMode.Network:
                        FileManager.Instance.CreateNetworkModeFile();
                        break;

                    case OperationalMode.PointToPoint:
                        FileManager.Instance.CreatePointToPointModeFile();
                        break;

                    case OperationalMode.Wan:
                        FileManager.Instance.CreateWanModeFile();
                        break;

                    case OperationalMode.Vpn:
                        FileManager.Instance.CreateVpnModeFile(null);
                        break;

                    default:
                        throw new InvalidOperationException($"Update the operational mode to {operationalMode} is not supported.");
                }

                // Re-evaluated after every real mode change: switching into point-to-point starts
                // polling, and switching away disposes the timer.
                ManageFirmwareDowngradeSanitizerTimer();
            }
        }

        private void ProcessIOInformationChange(IOInformationItem item)
        {
            // Inputs are looked up by array position, which equals PortIndex for every entry the
            // constructor builds. A port index at or above the array length is ignored.
            if (item.Type == IOType.Input && item.PortIndex < BaseObject.InputsInformation.Length)
            {
                var inputInfo = BaseObject.InputsInformation[item.PortIndex];

                // Common properties
                if (item.Information is IOInformation ioInformation)
                {
                    // Connection state is applied for any IOInformation payload, before the Tx- or
                    // Rx-specific fields below.
                    inputInfo.IsConnected = ioInformation.IsConnected;
                }

                // Tx payloads update audio parameters and presence, and video presence and
                // parameters. Each part is updated only when the input has that object, so a
                // video-only HDMI input with audio disabled gets only the video fields.
                if (item.Information is IOTxInformation txInformation)
                {
                    if (inputInfo.Audio != null)
                    {
                        // Note: eventObservation.AudioInformation.IsAudioSignalCompatible doesn't have a meaningful understanding of what "compatible" means.
                        // Instead it only considers the very specific case of silence, and ignores things like sample rate mismatch etc.
                        inputInfo.Audio.AudioParameters = txInformation.AudioParameters;
                        inputInfo.Audio.IsAudioSignalPresent = txInformation.IsAudioSignalPresent;
                        inputInfo.Audio.IsAudioSignalCompatible = txInformation.IsAudioSignalCompatible;
                    }

                    if (inputInfo.Video != null)
                    {
                        inputInfo.Video.IsVideoSignalPresent = txInformation.IsVideoSignalPresent;
                        inputInfo.Video.VideoParameters = txInformation.VideoParameters;
                    }
                }
                else if (item.Information is IORxInformation rxInformation)
                {
                    // Rx payloads only report whether audio is present, and that single value is
                    // used for both presence and compatibility.
                    if (inputInfo.Audio != null)
                    {
                        inputInfo.Audio.IsAudioSignalPresent = rxInformation.IsAudioPresent;
                        inputInfo.Audio.IsAudioSignalCompatible = rxInformation.IsAudioPresent;
                    }
                }
                else if (item.Information is ITuple { Length: 3 } dspVolumePresent
                         && dspVolumePresent[0] is int gain
                         && dspVolumePresent[1] is double gainInDb
                         && dspVolumePresent[2] is bool mute)
                {
                    // Gain tuples come from RequestAudioValueUpdate. The pattern requires exactly
                    // three items typed int, double and bool in that order; any other payload
                    // changes nothing here.
                    inputInfo.Audio.CurrentGain = gain;
                    inputInfo.Audio.CurrentGainInDb = gainInDb;
                    inputInfo.Audio.Mute = mute;
                }

                // Stats are rebuilt after every change. For a disconnected input the text is
                // empty, both writers below skip, and the last vital-signs entry for that port
                // stays as it was.
                var logText = FormatInputStats(inputInfo);
                VitalSignsInputStats(logText, inputInfo.PortIndex);
                LogStoryInputStats(logText, inputInfo.PortIndex);
            }
            else if (item.Type == IOType.Output)
            {
                // Outputs are matched by PortIndex rather than array position, because the
                // on-board display entry sits in the last slot while reporting PortIndex 1. When
                // several entries share a PortIndex, the first in the array is updated.
                var outputInfo = BaseObject.OutputsInformation.FirstOrDefault(oi => oi.PortIndex == item.PortIndex);

                if (outputInfo != null)
                {
                    // Common properties
                    if (item.Information is IOInformation ioInformation)
                    {
                        // As for inputs, any IOInformation payload sets the connection state
                        // before the specific fields.
                        outputInfo.IsConnected = ioInformation.IsConnected;
                    }

                    if (item.Information is IOTxInformation txInformation)
                    {
                        // Tx and Rx payloads both replace the output's whole video object. Neither
                        // updates the output's audio state.
                        outputInfo.Video = txInformation.VideoInformation;
                    }
                    else if (item.Information is IORxInformation rxInformation)
                    {
                        outputInfo.Video = rxInformation.VideoInformation;
                    }
                    else if (item.Information is ITuple { Length: 3 } dspVolumePresent
                        && dspVolumePresent[0] is int gain
                        && dspVolumePresent[1] is double gainInDb
                        && dspVolumePresent[2] is bool mute)
                    {
                        // Same three-item gain tuple as for inputs; it changes gain, dB value and
                        // mute on the output's audio object.
                        outputInfo.Audio.CurrentGain = gain;
                        outputInfo.Audio.CurrentGainInDb = gainInDb;
                        outputInfo.Audio.Mute = mute;
                    }

                    // As for inputs, an empty text for a disconnected output leaves its previous
                    // vital-signs entry and log untouched.
                    var logText = FormatOutputStats(outputInfo);
                    VitalSignsOutputStats(logText, outputInfo.PortIndex);
                    LogStoryOutputStats(logText, outputInfo.PortIndex);
                }
            }
        }

        private void ProcessIdentificationBoardChange(bool isEnabled)
        {
            // Stored as given without comparing to the current value, so a repeated request still
            // publishes a snapshot.
            BaseObject.IsIdentificationModeEnabled = isEnabled;
        }

        private void ProcessNetworkProfilerState(NetworkProfilerState state)
        {
            // Only InProgress marks the temporary mode as InPlace; every other state, including
            // Completed, sets it back to Inactive.
            BaseObject.TemporaryOperationalMode = state == NetworkProfilerState.InProgress
                ? TemporaryOperationalMode.InPlace
                : TemporaryOperationalMode.Inactive;

            if (state == NetworkProfilerState.Completed)
            {
                // Completion is stamped with the device's local time when the item is processed,
                // which can lag the event by however long the item waited in the queue.
                BaseObject.LastCompletedNetworkBandwidthTestDateTime = DateTime.Now;
            }
        }

        private void ProcessDeviceSecretChange(DeviceSecretType secretType)
        {
            // The secret type is stored as given; any value that reaches the queue is accepted.
            BaseObject.DeviceSecretType = secretType;
        }

        private void ProcessNetworkBandiwdthTimeStampChanged(DateTime lastNetworkBandwidthResultTimestamp)
        {
            // An explicit timestamp request overwrites whatever a Completed profiler state stored
            // before it, and the reverse holds as well.
            BaseObject.LastCompletedNetworkBandwidthTestDateTime = lastNetworkBandwidthResultTimestamp;
        }

        private void ProcessSiblingsChange(HashSet<string> siblings)
        {
            // The set received from the queue is assigned directly to SiblingUnits.
            BaseObject.SiblingUnits = siblings;
        }

        #endregion Process dequeued actions

        /// <summary>
        /// This method is supposed to be called before device configuration gets loaded from files.
        /// </summary>
        /// <param name="lowLevelFrontEnd">Low Level API object.</param>
        /// <param name="isAudioEnabled">Indicate whether audio support is enabled.</param>
        private void EnsureFixedInputInfoIsRetrieved(LowLevelFrontEnd lowLevelFrontEnd, bool isAudioEnabled)
        {
            // The array length is the larger of the video and audio input counts. Slots filled by
            // neither loop stay null, and each analog port index must be below this length or the
            // assignment throws IndexOutOfRangeException.
            BaseObject.InputsInformation = new InputInformation[Math.Max(lowLevelFrontEnd.DeviceInformation.m_uiVinCount, lowLevelFrontEnd.DeviceInformation.m_uiAinCount)];

            // Fill HDMI/VIN inputs
            for (var i = 0; i < lowLevelFrontEnd.DeviceInformation.m_uiVinCount; i++)
            {
                // With audio disabled, HDMI inputs get no audio object and report Video-only
                // support.
                var audioInformation = isAudioEnabled ? new AudioInputInformation() { AudioSignalType = AudioSignalType.Hdmi } : null;

                BaseObject.InputsInformation[i] =
                    new InputInformation
                    {
                        PortIndex = i,
                        AVSupport = isAudioEnabled ? AVCombination.AudioVideo : AVCombination.Video,
                        Video = new VideoInputInformation(),
                        Audio = audioInformation
                    };
            }

            // Fill Analog audio inputs
            if (lowLevelFrontEnd.HasAnalogAudioInputs)
            {
                // Analog port indices come from the low-level front end. When one matches an HDMI
                // slot, the analog entry written later replaces the HDMI entry at that index.
                var StereoAudioPortIndices = lowLevelFrontEnd.AnalogAudioInputPortIndices;

                foreach (var stereoAudioPortIndex in StereoAudioPortIndices)
                {
                    // The microphone port uses the microphone capture formats; every other analog
                    // port uses the general analog input formats.
                    var supportedAudioCaptureFormats =
                        stereoAudioPortIndex == lowLevelFrontEnd.MicrophoneInputPortIndex
                        ? lowLevelFrontEnd.SupportedMicrophoneCaptureFormats
                        : lowLevelFrontEnd.SupportedAnalogInputCaptureFormats;

                    var inputInformation =
                        new InputInformation
                        {
                            PortIndex = stereoAudioPortIndex,
                            AVSupport = AVCombination.Audio,
                            IsConnected = false,
                            Video = null,
                            Audio = new AudioInputInformation()
                            {
                                AudioSignalType = AudioSignalType.StereoAudio,
                                SupportedAudioSamplingFormats = new AudioSamplingFormat[supportedAudioCaptureFormats.Length],
                                IsGainAdjustable = true
                            }
                        };

                    // Each native capture format is converted with ToManaged into the preallocated
                    // array, keeping the same order.
                    for (var i = 0; i < supportedAudioCaptureFormats.Length; i++)
                    {
                        inputInformation.Audio.SupportedAudioSamplingFormats[i] = supportedAudioCaptureFormats[i].ToManaged();
                    }

                    // Gain limits are set only for ports listed in GainRangesByInputPortIndex;
                    // other ports keep the defaults of AudioInputInformation while still being
                    // marked adjustable.
                    if (lowLevelFrontEnd.GainRangesByInputPortIndex.TryGetValue(stereoAudioPortIndex, out var gainInformation))
                    {
                        inputInformation.Audio.MinGain = gainInformation.min;
                        inputInformation.Audio.MaxGain = gainInformation.max;
                        inputInformation.Audio.MinGainInDb = gainInformation.minInDb;
                        inputInformation.Audio.MaxGainInDb = gainInformation.maxInDb;
                    }

                    // Default gain, dB and mute come from DefaultGainByInputPortIndex, the same
                    // dictionary the constructor reads again for gain and dB.
                    if (lowLevelFrontEnd.DefaultGainByInputPortIndex.TryGetValue(stereoAudioPortIndex, out var defaultGainInformation))
                    {
                        inputInformation.Audio.CurrentGain = defaultGainInformation.gain;
                        inputInformation.Audio.CurrentGainInDb = defaultGainInformation.gainInDb;
                        inputInformation.Audio.Mute = defaultGainInformation.mute;
                    }

                    // Stored at the slot equal to its port index, which keeps array position and
                    // PortIndex identical for inputs.
                    BaseObject.InputsInformation[stereoAudioPortIndex] = inputInformation;
                }
            }
        }

        /// <summary>
        /// This method is supposed to be called before device configuration gets loaded from files.
        /// </summary>
        /// <param name="lowLevelFrontEnd">Low Level API object.</param>
        /// <param name="isAudioEnabled">Indicate whether audio support is enabled.</param>
        private void EnsureFixedOutputInfoIsRetrieved(LowLevelFrontEnd lowLevelFrontEnd, bool isAudioEnabled)
        {
            // For TX340: Depending on whether audio is enabled, there might be different TX sub models (or "SKUs") available, each represented by a different PCB revision:
            // - When audio support is available (which is the standard case), then the PCB number is 75191396 (untested HW revision 3.0, tested HW revision 4.0) maintains Output Ports as follows:
            //          - Port 0 [VOUT] -> HDMI Display Port
            //          - Port 1 [AMOUT0] -> Analog Audio Display Port
            //          - Port 2 [VOUT] -> HDMI over-the-air Port
            //
            // - When device configuration says *not to support audio* while it's still a TX340 that is connected, then PCB number is 75190246 (identical to TX140 i.e. 6x4 matrixes) and has following Output Ports:
            //          - Port 0 [VOUT] -> HDMI Display Port
            //          - Port 1 [VOUT] -> HDMI over-the-air Port
            //
            // Possible SKU modifications may apply on an occasional basis, so the following code should remain generic & extensible.
            var isPcbWithAudioSupport = lowLevelFrontEnd.DeviceInformation.m_szPcbNumber.StartsWith("7519");
            // With audio disabled on a PCB that matches the prefix tested above, a single output
            // slot is allocated. Otherwise the array is sized by the larger of the analog and
            // video output counts.
            if (!isAudioEnabled && isPcbWithAudioSupport)
            {
                // SPECIAL CASE 3x1 on a 4x4 PCB: Treat this like a TX140, i.e give the caller what they expect .. a single VOUT.
                BaseObject.OutputsInformation = new OutputInformation[1];
            }
            else
            {
                BaseObject.OutputsInformation = new OutputInformation[Math.Max(lowLevelFrontEnd.DeviceInformation.m_uiAoutCount, lowLevelFrontEnd.DeviceInformation.m_uiVoutCount)];
            }

            // Fill HDMI/VOUT outputs
            for (var i = 0; i < lowLevelFrontEnd.DeviceInformation.m_uiVoutCount; i++)
            {
                // With audio disabled, HDMI outputs get no audio object and report Video-only
                // support; their PortIndex equals their slot.
                var audioInformation = isAudioEnabled ? new AudioOutputInformation() { AudioSignalType = AudioSignalType.Hdmi } : null;

                BaseObject.OutputsInformation[i] =
                    new OutputInformation
                    {
                        PortIndex = i,
                        AVSupport = isAudioEnabled ? AVCombination.AudioVideo : AVCombination.Video, // Note: origEthOutput.AudioChannelCount is unreliable and cannot be used?!
                        Video = new VideoOutputInformation(),
                        Audio = audioInformation,
                    };
            }

            // Fill Analog outputs
            if (lowLevelFrontEnd.HasAnalogAudioOutputs)
            {
                // Analog outputs are stored at the slot equal to their port index and can replace
                // an HDMI entry written by the loop above.
                var analogAudioOutputPortIndices = lowLevelFrontEnd.AnalogAudioOutputPortIndices;
                foreach (var portIndex in analogAudioOutputPortIndices)
                {
                    var outputInformation =
                        new OutputInformation
                        {
                            PortIndex = portIndex,
                            AVSupport = AVCombination.Audio,
                            Audio = new AudioOutputInformation() { AudioSignalType = AudioSignalType.StereoAudio },
                            Video = null,
                        };

                    if (lowLevelFrontEnd.VolumeRangesByOutputPortIndex.TryGetValue(portIndex, out var volumeInformation))
                    {
                        // Only ports with a volume range become gain adjustable, unlike analog
                        // inputs, which are always marked adjustable.
                        outputInformation.Audio.IsGainAdjustable = true;
                        outputInformation.Audio.MinGain = volumeInformation.min;
                        outputInformation.Audio.MaxGain = volumeInformation.max;
                        outputInformation.Audio.MinGainInDb = volumeInformation.minInDb;
                        outputInformation.Audio.MaxGainInDb = volumeInformation.maxInDb;
                    }

                    if (lowLevelFrontEnd.DefaultVolumeByOutputPortIndex.TryGetValue(portIndex, out var defaultVolumeInformation))
                    {
                        // Default volume, dB and mute apply only to ports listed in
                        // DefaultVolumeByOutputPortIndex; other ports keep the defaults of
                        // AudioOutputInformation.
                        outputInformation.Audio.CurrentGain = defaultVolumeInformation.gain;
                        outputInformation.Audio.CurrentGainInDb = defaultVolumeInformation.gainInDb;
                        outputInformation.Audio.Mute = defaultVolumeInformation.mute;
                    }

                    BaseObject.OutputsInformation[portIndex] = outputInformation;
                }
            }

            // For TX340 only -- this sets the "Display" Port: Fill HDMI/VOUT output in a TX340 - aka "the on board display port"
            // Note: this resides at a higher index than the over-the-air port because (hindsight 20/20): the device configuration was designed around stereoAudio ports already being at "known positions", leaving us nowhere "else to go" :-/
            if (isPcbWithAudioSupport && lowLevelFrontEnd.DeviceInformation.m_uiOnBoardVoutCount > 0)
            {
                // The on-board display entry gets an HDMI audio object only when audio is enabled,
                // as for the other HDMI outputs.
                var audioInformation = isAudioEnabled ? new AudioOutputInformation() { AudioSignalType = AudioSignalType.Hdmi } : null;

                // The entry replaces whatever is in the last slot. With three slots it overwrites
                // slot 2 but reports PortIndex 1; with the single-slot layout it overwrites slot
                // 0.
                var highestStereoPortPlusOne = Math.Max(BaseObject.OutputsInformation.Length - 1, 0);

                BaseObject.OutputsInformation[highestStereoPortPlusOne] =
                    new OutputInformation
                    {
                        PortIndex = TxOnBoardDisplayPortOutputPortIndex,
                        AVSupport = isAudioEnabled ? AVCombination.AudioVideo : AVCombination.Video, // Note: origEthOutput.AudioChannelCount is unreliable and cannot be used?!
                        Video = new VideoOutputInformation(),
                        Audio = audioInformation,
                    };
            }
        }

        /// <summary>
        /// Complete common information
        /// </summary>
        private void CompleteCommonInformation()
        {
            // Starts as Unspecified, then ORs in one model flag, one form flag and one role flag.
            var detailedDeviceType = DetailedDeviceType.Unspecified;
            if (BaseObject.DeviceType == DeviceType.Encoder)
            {
                // Encoders always get the Tx component flag, whatever their PCB.
                BaseObject.Components |= UnitComponents.Tx;

                // Counts inputs whose AVSupport includes Video. More than two, for example four
                // HDMI inputs, selects the _240 member; two or fewer selects the _140 member.
                var numberOfVideoInputs = BaseObject.InputsInformation.Count(oi => oi.AVSupport.HasFlag(AVCombination.Video));

                // Tx 100 is the only unit that has PCB revision 2.0, therefore: if the revision is Liberatus 1.0, then it's a Tx 100
                if (BaseObject.PCBNumber.StartsWith("7519")) //Tag the new Tx SKU whose PCB number starts with 75191 as Liberatus2
                {
                    BaseObject.Components |= UnitComponents.Liberatus2;
                }
                else
                {
                    // PCBRevision is the "major.minor" string built in the constructor. For "4.2"
                    // the parse gives 4.2 and the flag is added, while "2.0" gives 2 and no flag.
                    if (double.TryParse(BaseObject.PCBRevision, out var pcbRevision)
                        && pcbRevision >= 3) // 40 series
                    {
                        BaseObject.Components |= UnitComponents.Liberatus;
                    }

                    // IsAppliance is forced to false for every PCB without the prefix. With the
                    // prefix it keeps whatever value the information object already held.
                    BaseObject.IsAppliance = false;
                }

                detailedDeviceType |= numberOfVideoInputs > 2
                    ? DetailedDeviceType.Solnerel_Tx_240
                    : DetailedDeviceType.Solnerel_Tx_140;

                // Appliance or SelfContainedPC follows IsAppliance as it stands after the branch
                // above.
                detailedDeviceType |= BaseObject.IsAppliance
                    ? DetailedDeviceType.Appliance
                    : DetailedDeviceType.SelfContainedPC;

                // Every encoder carries the Stream role flag.
                detailedDeviceType |= DetailedDeviceType.Stream;

                // Assigned here and again after the branches, with the same value both times.
                BaseObject.DetailedDeviceType = detailedDeviceType;
            }
            else if (BaseObject.DeviceType == DeviceType.Decoder)
            {
                // Decoders always get the Rx component flag, whatever their PCB.
                BaseObject.Components |= UnitComponents.Rx;

                if (BaseObject.PCBNumber.StartsWith("7517")) //Tag the new Rx SKU whose PCB number starts with 75171 as Liberatus2
                {
                    BaseObject.Components |= UnitComponents.Liberatus2;
                }
                else
                {
                    // As for encoders, a PCB without the prefix forces IsAppliance to false.
                    BaseObject.IsAppliance = false; // RX 100
                }

                // Counts video-capable outputs, so the on-board display entry counts when present.
                // More than two selects the _240 member.
                var numberOfVideoOutputs = BaseObject.OutputsInformation.Count(oi => oi.AVSupport.HasFlag(AVCombination.Video));

                detailedDeviceType |= numberOfVideoOutputs > 2
                    ? DetailedDeviceType.Solnerel_Rx_240
                    : DetailedDeviceType.Solnerel_Rx_140;

                // Decoders are always tagged Appliance and Receive, regardless of IsAppliance.
                detailedDeviceType |= DetailedDeviceType.Appliance;
                detailedDeviceType |= DetailedDeviceType.Receive;
            }
            else
            {
                // Thrown during construction, so no controller is created for other device types.
                throw new NotSupportedException($"{BaseObject.DeviceType} is not supported.");
            }

            // For decoders this is the only assignment of the detailed type.
            BaseObject.DetailedDeviceType = detailedDeviceType;
        }

        private void ManageFirmwareDowngradeSanitizerTimer()
        {
            // Only point-to-point mode polls. The ??= keeps an existing timer, so repeated calls
            // never create a second one.
            if (BaseObject.OperationalMode == OperationalMode.PointToPoint)
            {
                // Fires once after 500 ms and does not repeat on its own; the handler re-arms it.
                // Its state is the live BaseObject, so the handler reads the mode and detailed
                // type current at firing time.
                firmwareDowngradeSanitizerTimer ??=
                    new Timer(FirmwareDowngradeSanitizerTimerHandler, BaseObject, TimeSpan.FromMilliseconds(500),
                        Timeout.InfiniteTimeSpan);
            }
            else
            {
                FreeFirmwareDowngradeSanitizerTimer();
            }
        }

        private static void FirmwareDowngradeSanitizerTimerHandler(object state)
        {
            // While the marker file is absent, the timer is re-armed for another single 500 ms
            // shot, giving one check every half second.
            if (!Exists("/rw/config/downgrade_settings"))
            {
                // If Free has run in the meantime, re-arming is skipped and polling stops.
                try
                {
                    // ObjectDisposedException is swallowed because the timer can be disposed on
                    // another thread after the null check passes.
                    firmwareDowngradeSanitizerTimer?.Change(TimeSpan.FromMilliseconds(500), Timeout.InfiniteTimeSpan);
                }
                catch (ObjectDisposedException)
                {
                }
                return;
            }

            Log.Warn("Downgrade of settings required. Preparing device for downgrade!");
            // Freed before the downgrade work, so that work runs once. A later switch into
            // point-to-point mode creates a new timer.
            FreeFirmwareDowngradeSanitizerTimer();

            // The state is the object passed by ManageFirmwareDowngradeSanitizerTimer, so the cast
            // yields that CommonInformation.
            var commonInformation = state as CommonInformation;

            // we have to leave the control unit in a state that is downgradeable
            FileManager.Instance.PrepareDeviceForDowngrade(commonInformation.DetailedDeviceType,
                commonInformation.OperationalMode);

            // speed up the write into the writer access to reduce the time needed until power loss. We can't access
            // the queue as this is a static method though
            WriterAccess.Instance.AddOrUpdate(
                "Controller.CommonInformationController.CommonInfo",
                commonInformation.ToJson());
        }

        private static void FreeFirmwareDowngradeSanitizerTimer()
        {
            // Setting the field to null lets ManageFirmwareDowngradeSanitizerTimer create a fresh
            // timer later. With no timer present, the call does nothing.
            firmwareDowngradeSanitizerTimer?.Dispose();
            firmwareDowngradeSanitizerTimer = null;
        }

        private void EnqueueItem(object o, CommonInformationPriority priority)
        {
            // Every enqueue republishes the queue length under the same key that
            // ProcessConsumption updates.
            Queue.EnqueueItem(o, priority);
            WriterAccess.Instance.AddOrUpdate("Controller.CommonInformationController.QueueCount", Queue.Count);
        }


        private void VitalSignsInputStats(string text, int port)
        {
            // Empty text means the formatter saw a disconnected port, so no entry is written and
            // the previous one remains.
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }

            // The key ends with the port in brackets, for example
            // "Controller.CommonInformationController.InputInformation.[2]" for port 2.
            WriterAccess.Instance.AddOrUpdate(
                $"Controller.{nameof(CommonInformationController)}.{nameof(InputInformation)}.[{port}]",
                text);
        }

        private void VitalSignsOutputStats(string text, int port)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }

            // Same layout as the input key, with OutputInformation instead, for example
            // "...OutputInformation.[1]".
            WriterAccess.Instance.AddOrUpdate(
                $"Controller.{nameof(CommonInformationController)}.{nameof(OutputInformation)}.[{port}]",
                text);
        }

        private void LogStoryInputStats(string text, int port)
        {
            // Disconnected ports produce no story line, because their formatted text is empty.
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }

            // The formatted multi-line stats follow the header after a line break.
            Log.Info($"[STORY] Input changed on port {port}: \n" + text);
        }

        private void LogStoryOutputStats(string text, int port)
        {
            // As with inputs, disconnected outputs produce no story line.
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }

            // The formatted multi-line stats follow the header after a line break.
            Log.Info($"[STORY] Output changed on port {port}: \n" + text);
        }

        private string FormatInputStats(InputInformation inputInfo)
        {
            // Disconnected inputs yield an empty string, which makes both the vital-signs writer
            // and the story log skip.
            if (!inputInfo.IsConnected)
            {
                return string.Empty;
            }

            var result = new StringBuilder();

            // The audio section depends on AVSupport; an audio-capable input whose audio object is
            // null is reported as such instead of throwing.
            if (inputInfo.AVSupport.HasFlag(AVCombination.Audio))
            {
                if (inputInfo.Audio != null)
                {
                    result.AppendLine("----- Audio ------");
                    result.AppendLine($"{nameof(inputInfo.Audio.IsAudioSignalPresent)}: {inputInfo.Audio.IsAudioSignalPresent}");
                    result.AppendLine("SupportedAudioSamplingFormats: " + string.Join(", ", inputInfo.Audio.SupportedAudioSamplingFormats));
                    if (inputInfo.Audio.IsAudioSignalPresent) // the restat of these values are only defined if the signal is present, otherwise they stay at a leftover value or are undefined
                    {

                        result.AppendLine($"{nameof(inputInfo.Audio.IsAudioSignalCompatible)}: {inputInfo.Audio.IsAudioSignalCompatible}");
                        result.AppendLine($"{nameof(inputInfo.Audio.AudioSignalType)}: {inputInfo.Audio.AudioSignalType}");
                        result.AppendLine($"{nameof(inputInfo.Audio.CurrentGain)}: {inputInfo.Audio.CurrentGain}");
                        result.AppendLine($"{nameof(inputInfo.Audio.Mute)}: {inputInfo.Audio.Mute}");
                    }
                    // Gain adjustability and range are printed whether or not a signal is present.
                    result.AppendLine($"{nameof(inputInfo.Audio.IsGainAdjustable)}: {inputInfo.Audio.IsGainAdjustable}");
                    result.AppendLine($"Gain range: [{inputInfo.Audio.MinGain}, {inputInfo.Audio.MaxGain}]");
                }
                else
                {
                    result.AppendLine("Audio-capable input but audio data is null");
                }
            }
            else
            {
                result.AppendLine("Input is not audio-capable");
            }

            // The video section follows the same pattern, keyed on the Video flag and a non-null
            // video object.
            if (inputInfo.AVSupport.HasFlag(AVCombination.Video))
            {
                if (inputInfo.Video != null)
                {
                    result.AppendLine("Video:");
                    result.AppendLine("----- Video -----");
                    result.AppendLine($"{nameof(inputInfo.Video.IsVideoSignalPresent)}: {inputInfo.Video.IsVideoSignalPresent}");
                    if (inputInfo.Video.IsVideoSignalPresent)
                    {
                        result.Append("Video mode: ");
                        // A missing parameter set, mode or frame size prints a placeholder instead
                        // of throwing.
                        result.AppendLine((inputInfo.Video.VideoParameters?.Mode?.FrameSize.ToString() ?? "(no FrameSize)") +
                            ", " + (inputInfo.Video.VideoParameters?.Mode?.FrameRate.ToString() ?? "(no FrameRate)") + " Hz");
                    }
                }
                else
                {
                    result.AppendLine("Video-capable input but video data is null");
                }
            }
            else
            {
                result.AppendLine("Input is not video-capable");
            }

            return result.ToString();
        }

        private string FormatOutputStats(OutputInformation outputInfo)
        {
            // Disconnected outputs yield an empty string, so their callers write and log nothing.
            if (!outputInfo.IsConnected)
            {
                return string.Empty;
            }

            var result = new StringBuilder();

            // The audio section is printed for audio-capable outputs, or a note when the audio
            // object is null.
            if (outputInfo.AVSupport.HasFlag(AVCombination.Audio))
            {
                if (outputInfo.Audio != null)
                {
                    result.AppendLine("----- Audio -----");
                    result.AppendLine($"{nameof(outputInfo.Audio.AudioSignalType)}: {outputInfo.Audio.AudioSignalType}");
                    result.AppendLine($"{nameof(outputInfo.Audio.CurrentGain)}: {outputInfo.Audio.CurrentGain}");
                    result.AppendLine($"{nameof(outputInfo.Audio.Mute)}: {outputInfo.Audio.Mute}");
                    result.AppendLine($"{nameof(outputInfo.Audio.IsGainAdjustable)}: {outputInfo.Audio.IsGainAdjustable}");
                    result.AppendLine($"Gain range: [{outputInfo.Audio.MinGain}, {outputInfo.Audio.MaxGain}]");
                }
                else
                {
                    result.AppendLine("Audio-capable output but audio data is null");
                }
            }
            else
            {
                result.AppendLine("Output is not audio-capable");
            }

            if (outputInfo.AVSupport.HasFlag(AVCombination.Video))
            {
                if (outputInfo.Video != null)
                {
                    result.AppendLine("----- Video -----");
                    // Monitor model and manufacturer are concatenated as they are, so null values
                    // print as empty text.
                    result.AppendLine("MonitorModel: " + outputInfo.Video.MonitorModel);
                    result.AppendLine("MonitorManufacturer: " + outputInfo.Video.MonitorManufacturer);
                    result.AppendLine($"{nameof(outputInfo.Video.MonitorRecommendedMode)}: {outputInfo.Video.MonitorRecommendedMode}");
                    result.AppendLine($"{nameof(outputInfo.Video.IsDisplayEnabled)}: {outputInfo.Video.IsDisplayEnabled}");
                    result.AppendLine($"{nameof(outputInfo.Video.IsHdcpCapable)}: {outputInfo.Video.IsHdcpCapable}");
                    result.AppendLine("-----------------");
                    // Unlike the input format, frame size and rate are separated by a space, with
                    // placeholders when the parameters or mode are missing.
                    result.AppendLine("Video mode: " +
                        (outputInfo.Video.VideoParameters?.Mode?.FrameSize?.ToString() ?? "(no FrameSize)") + " " +
                        (outputInfo.Video.VideoParameters?.Mode?.FrameRate.ToString() ?? "(no FrameRate)") + " Hz");
                }
                else
                {
                    result.AppendLine("Video-capable output but video data is null");
                }
            }
            else
            {
                result.AppendLine("Output is not video-capable");
            }

            return result.ToString();
        }
    }
}
