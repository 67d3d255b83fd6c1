/*
 * Defines the immutable argument objects the device layer passes with its events: cable and
 * monitor hot-plug changes, audio glitches, file open and close, first frame ready, latency
 * figures, USB device changes, network client and server state, content-key invalidation, hardware
 * malfunction and low-level return codes. Each class takes its values in the constructor and
 * exposes them through read-only properties. Module-scoped events derive from XMSLModuleEventArgs,
 * which stores the module handle and supplies a default ToString that subclasses may override or
 * extend.
 */
using Solnerel.Device.DBus;
using Solnerel.Device.Interfaces;
using Solnerel.Types;
using System;
using System.Net;
using VitalSignsWriter;

namespace Solnerel.Device
{
    /// <summary>
    /// Reports an analog audio output cable being plugged or unplugged on the given output port
    /// index; ToString lists both values.
    /// </summary>
    public class XMSLAnalogAoutCableDetectedEventArgs : EventArgs
    {
        public XMSLAnalogAoutCableDetectedEventArgs(bool isPlugged, uint outputPortIndex)
        {
            IsPlugged = isPlugged;
            AudioOutPortIndex = outputPortIndex;
        }

        public bool IsPlugged { get; }
        public uint AudioOutPortIndex { get; }

        public override string ToString()
        {
            return $"{nameof(IsPlugged)} = {IsPlugged}, "
                    + $"{nameof(AudioOutPortIndex)} = {AudioOutPortIndex}, ";
        }
    }

    public class XMSLAudioGlitchedEventArgs : XMSLModuleEventArgs
    {
        /// <summary>
        /// Copies straight from the native glitch event struct: its module handle goes to the base
        /// class, and its glitch type and dropped-sample count fill the properties.
        /// </summary>
        public XMSLAudioGlitchedEventArgs(NativeMethods.Xmsl_AudioGlitchEvent eventArg)
            : base(eventArg.m_hModule)
        {
            Type = eventArg.m_eType;
            SampleDropped = eventArg.m_uiNbSamplesDropped;
        }

        /// <summary>
        /// Builds the same event without a native struct; when the caller omits sampleDropped it is
        /// 0.
        /// </summary>
        public XMSLAudioGlitchedEventArgs(ulong moduleHandle, NativeMethods.Xmsl_AudioGlitchType type, uint sampleDropped = 0)
            : base(moduleHandle)
        {
            Type = type;
            SampleDropped = sampleDropped;
        }

        public NativeMethods.Xmsl_AudioGlitchType Type { get; }
        public uint SampleDropped { get; }
    }

    public class XMSLFileOpenClosedEventArgs : XMSLModuleEventArgs
    {
        /// <summary>
        /// One class covers both directions: IsOpening is true for an open and false for a close,
        /// with the path and duration given either way.
        /// </summary>
        public XMSLFileOpenClosedEventArgs(ulong moduleHandle, bool isOpening, string filePath, TimeSpan fileDuration) : base(moduleHandle)
        {
            IsOpening = isOpening;
            FilePath = filePath;
            FileDuration = fileDuration;
        }

        public bool IsOpening { get; }
        public string FilePath { get; }
        public TimeSpan FileDuration { get; }
    }

    public class XMSLFirstFrameReadyEventArgs : XMSLModuleEventArgs
    {
        public XMSLFirstFrameReadyEventArgs(ulong moduleHandle, uint inputIndex, ulong timestamp) : base(moduleHandle)
        {
            InputIndex = inputIndex;
            Timestamp = timestamp;
        }

        public uint InputIndex { get; }
        public ulong Timestamp { get; }

        public override string ToString()
        {
            return $"{nameof(XMSLFirstFrameReadyEventArgs)} {nameof(ModuleHandle)}={ModuleHandle}, "
                    + $"{nameof(InputIndex)}={InputIndex}, {nameof(Timestamp)}={Timestamp}";
        }
    }

    /// <summary>
    /// Carries no data; the event itself is the signal, and ToString returns a fixed message.
    /// </summary>
    public class XMSLHardwareMalfunctionEventArgs : EventArgs
    {
        public override string ToString()
        {
            return "Hardware malfunction.";
        }
    }

    /// <summary>
    /// Carries only the IP address passed in.
    /// </summary>
    public class XMSLInvalidateContentKeyEventArgs : EventArgs
    {
        public XMSLInvalidateContentKeyEventArgs(IPAddress ipAddress)
        {
            IPAddress = ipAddress;
        }

        public IPAddress IPAddress { get; }
    }

    public class XMSLLatencyStatEventArg : XMSLModuleEventArgs
    {
        public XMSLLatencyStatEventArg(ulong moduleHandle, uint latency)
            : base(moduleHandle)
        {
            Latency = latency;
        }

        public uint Latency { get; }
    }

    /// <summary>
    /// Add is true for an arriving device and false for a removed one, which ToString renders as
    /// "Adding" or "Removing" before the device type and bus id.
    /// </summary>
    public class XMSLLocalUsbDeviceEventArgs : EventArgs
    {
        public XMSLLocalUsbDeviceEventArgs(bool add, USBDeviceType deviceType, string busId)
        {
            Add = add;
            DeviceType = deviceType;
            BusId = busId;
        }

        public bool Add { get; }
        public USBDeviceType DeviceType { get; }
        public string BusId { get; }

        public override string ToString()
        {
            return $"{(Add ? "Adding" : "Removing")} {DeviceType}, {nameof(BusId)} = {BusId}, ";
        }
    }

    /// <summary>
    /// Base for every module-scoped event; the handle is fixed at construction and its ToString
    /// yields "ModuleHandle = N".
    /// </summary>
    public class XMSLModuleEventArgs : EventArgs
    {
        public XMSLModuleEventArgs(ulong moduleHandle)
        {
            ModuleHandle = moduleHandle;
        }

        public ulong ModuleHandle { get; }

        public override string ToString()
        {
            return $"{nameof(ModuleHandle)} = {ModuleHandle}";
        }
    }

    public class XMSLModuleReturnCodeEventArgs : XMSLModuleEventArgs
    {
        public XMSLModuleReturnCodeEventArgs(ulong moduleHandle, LowLevelReturnCode returnCode) : base(moduleHandle)
        {
            ReturnCode = returnCode;
        }

        public LowLevelReturnCode ReturnCode { get; }

        public override string ToString()
        {
            // By default the description is just the enum member's name.
            var returnCodeDescription = $"{ReturnCode}";
            switch (ReturnCode) {
                // These two codes are framed by three lines of asterisks, starting on a new line,
                // so the printed text becomes a multi-line banner around the code name.
                case LowLevelReturnCode.Mt2IoSourceIsLockedError:
                case LowLevelReturnCode.Mt2IoAudioDataNotLlrReachableError:
                    returnCodeDescription = $@"{Environment.NewLine}********************************{Environment.NewLine}" +
                        $"******** {ReturnCode} ********{Environment.NewLine}" +
                        $"********************************";
                    break;
                // Every other code keeps the plain name, giving one line such as
                // "XMSLModuleReturnCodeEventArgs: ReturnCode=<name>".
                default:
                    break;
            }
            return $"{nameof(XMSLModuleReturnCodeEventArgs)}: ReturnCode={returnCodeDescription}";
        }
    }

    /// <summary>
    /// Reports a monitor being plugged or unplugged on a video output, and implements
    /// IMatchIntProperty by exposing the port index as IntValue.
    /// </summary>
    public class XMSLMonitorHotPlugDetectedEventArgs : EventArgs, IMatchIntProperty
    {
        public XMSLMonitorHotPlugDetectedEventArgs(bool isPlugged, uint outputPortIndex, NativeMethods.Xmsl_VoutId videoOutId)
        {
            IsPlugged = isPlugged;
            VideoOutPortIndex = outputPortIndex;
            VideoOutId = videoOutId;
        }

        /// <summary>
        /// The setters are private, so only the constructor assigns these values.
        /// </summary>
        public bool IsPlugged { get; private set;}
        public uint VideoOutPortIndex { get; private set;}
        public NativeMethods.Xmsl_VoutId VideoOutId { get; private set; }
        /// <summary>
        /// Casts the unsigned port index to int for IMatchIntProperty; for example, port 2 yields
        /// 2.
        /// </summary>
        public int IntValue { get { return (int) VideoOutPortIndex; }}

        public override string ToString()
        {
            return $"{nameof(IsPlugged)} = {IsPlugged}, "
                    + $"{nameof(VideoOutPortIndex)} = {VideoOutPortIndex}, "
                    + $"{nameof(VideoOutId)} = {VideoOutId}";
        }
    }

    public class XMSLNetClientConnectionEventArgs : XMSLModuleEventArgs
    {
        public XMSLNetClientConnectionEventArgs(ulong moduleHandle, NetClientConnectionState connectionState, string clientIPaddress, string clientName) : base(moduleHandle)
        {
            ConnectionState = connectionState;
            IPaddress = clientIPaddress;
            Name = clientName;
        }

        public NetClientConnectionState ConnectionState { get; }
        public string IPaddress { get; }
        public string Name { get; }

        /// <summary>
        /// Starts from the base text "ModuleHandle = N" and appends connection state, client
        /// address and client name.
        /// </summary>
        public override string ToString()
        {
            return base.ToString() 
                    + $"{nameof(ConnectionState)} = {ConnectionState}, "
                    + $"{nameof(IPaddress)} = {IPaddress}, "
                    + $"{nameof(Name)} = {Name}, ";
        }
    }

    public class XMSLNetServerEventArgs : XMSLModuleEventArgs
    {
        /// <summary>
        /// Describes a network server on the module: whether it is ready, its URL and the session
        /// protocol it uses.
        /// </summary>
        public XMSLNetServerEventArgs(ulong moduleHandle, bool isReady, string serverURL, string sessionProtocol) : base(moduleHandle)
        {
            IsReady = isReady;
            ServerURL = serverURL;
            SessionProtocol = sessionProtocol;
        }

        public bool IsReady { get; }
        public string ServerURL { get; }
        public string SessionProtocol { get; }
    }
}
