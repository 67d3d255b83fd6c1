namespace Solnerel.Device
{
	using AppAndDevice;
	using NLog;
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Runtime.InteropServices;
	using System.Threading;
	using Types;
	using Utilities.Device;
	using Utilities.Device.Switch.V310;
	using Utilities.Internal.Shared;
	using WebServiceHost.Utils;
	using XDirect;

	/// <summary>
	/// The low-level component abstracts hardware components in a software application point of view.
	/// This has the advantage of decoupling the hardware from the software.
	/// The low-level component handles the error management by providing few custom exceptions.
	/// The low-level component shields the software from complex and specific communication interfaces
	/// (for example: not ourselves the driver implementing a special protocol).
	/// </summary>
	public class LowLevelFrontEnd : IDisposable , ILowLevelFrontEndClient, Interfaces.ILowLevelFrontEndSessionData
	{
		private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());
		/// <summary>
		/// The fail-count file is moved to this backup path by the constructor once a device is
		/// found.
		/// </summary>
		private const string RepairFilePath = "/rw/Extio3FailCount.txt";
	    private const string RepairFileBackupPath = "/rw/Extio3FailCount.txt.bkp";

		// see http://msdn.microsoft.com/en-us/library/ff647790.aspx?PID=223865378
		// TicksPerMillisecond is 10,000 ticks.
		// TicksPerMicrosecond = TicksPerMillisecond / 1000 = 10 ticks.
		private static readonly double TicksPerMicrosecond = TimeSpan.TicksPerMillisecond / 1000;

		/// <summary>
		/// Indicates whether the class has already liberatef its managed or unmanaged resources.
		/// 0 = no ; 1 = yes
		/// </summary>
		private int isDisposed = 0;
		/// <summary>
		/// The delegate associated to the event notifications.
		/// </summary>
		private NativeMethods.Xmsl_EventNotifyCb lowLevelCallbackDelegate = null;
		/// <summary>
		/// Flag indicate whether events threads have been started or not.
		/// </summary>
		private bool areEventsThreadsStarted = false;
		/// <summary>
		/// The number of Solnerel devices found by the low-level library.
		/// </summary>
		private readonly int deviceCount = -1; // must not set it to zero since the log on startup would display "Solnerel device count = 0".
		/// <summary>
		/// Handle of the low-level device (obtained by Xmsl_GetDevice()).
		/// </summary>
		private readonly IntPtr deviceHandle = IntPtr.Zero;
		/// <summary>
		/// The index of the device (between 0 and number of low-level devices minus 1).
		/// It is used as a parmater of Xmsl_GetDevice()).
		/// </summary>
		/// <remarks>
		/// This shall only be set once to eliminate risks of "jumping" over to another device in the "middle".
		/// </remarks>
		public int DeviceIndex { get; }

		/// <summary>
		/// This handle is returned by Xmsl_CreateSession()
		/// </summary>
		private IntPtr sessionHandle = IntPtr.Zero;
		/// <summary>
		/// Centralized sync lock for all the low-level data access (holding low-level responses).
		/// </summary>
		private readonly object lowLevelDataSyncLock = new object();

		private bool hasAnalogAudioInputs = false;
		private bool hasAnalogAudioOutputs = false;
		private readonly Dictionary<int, ValueTuple<int, int, double, double>> gainRangesByInputPortIndex = new Dictionary<int, ValueTuple<int, int, double, double>>(6);
		private readonly Dictionary<int, ValueTuple<int, double, bool>> defaultGainByInputPortIndex = new Dictionary<int, ValueTuple<int, double, bool>>(6);
		private readonly Dictionary<int, ValueTuple<int, int, double, double>> volumeRangesByOutputPortIndex = new Dictionary<int, ValueTuple<int, int, double, double>>(6);
		private readonly Dictionary<int, ValueTuple<int, double, bool>> defaultVolumeByOutputPortIndex = new Dictionary<int, ValueTuple<int, double, bool>>(6);
		private readonly Dictionary<int, NativeMethods.Xmsl_VoutId> videoOutIdByPortIndex = new Dictionary<int, NativeMethods.Xmsl_VoutId>(4);
		private bool hasMicrophoneInput = false;
		private bool hasHeadphoneOutput = false;
		private bool hasLineInInput = false;
		private bool hasLineOutOutput = false;
		private bool isHdcpCapable = false;
		private bool isHdcpEnabled = false;
		NativeMethods.Xmsl_AudioFormat[] supportedMicrophoneCaptureFormats = new NativeMethods.Xmsl_AudioFormat[0];
		int[] analogAudioInputPortIndices = new int[0];
		int[] analogAudioOutputPortIndices = new int[0];
		/// <summary>
		/// A value of -1 means no non-analog audio output was found.
		/// </summary>
		int txDisplayPortAudioOutputPortIndex = -1;
		NativeMethods.Xmsl_AudioFormat[] supportedAnalogInputCaptureFormats = new NativeMethods.Xmsl_AudioFormat[0];
		/// <summary>
		/// These port indices stay -1 until InitSessionData finds the matching port.
		/// </summary>
		int microphoneInputPortIndex = -1;
		int headphoneOutputPortIndex = -1;
		int lineInInputPortIndex = -1;
		int lineOutOutputPortIndex = -1;

		/// <summary>
		/// Thread safe queue to store all low-level events.
		/// </summary>
		private LowLevelFrontEndQueue<EventArgs> lowLevelEventQueue = new LowLevelFrontEndQueue<EventArgs>();
		/// <summary>
		/// Thread safe queue to store all low-level contetn-key-related events.
		/// </summary>
		private BlockingCollection<EventArgs> lowLevelContentKeyEventCollection = new BlockingCollection<EventArgs>();

		/// <summary>
		/// Event triggered when a stop on failure has happened in the low-level library (and module).
		/// </summary>
		public event EventHandler<XMSLModuleReturnCodeEventArgs> StoppedOnFailure = null;
		/// <summary>
		/// Event triggered when the network server object is ready ; which means the server is actually up and running.
		/// </summary>
		public event EventHandler<XMSLNetServerEventArgs> NetServerIsReady = null;
		/// <summary>
		/// Event triggered when the first frame has been received on a network server.
		/// </summary>
		public event EventHandler<XMSLFirstFrameReadyEventArgs> FirstFrameIsReady = null;
		/// <summary>
		/// Event triggered when the network server file has just been opened or when it has been closed.
		/// </summary>
		public event EventHandler<XMSLFileOpenClosedEventArgs> FileWriteOpenClosed = null;
		/// <summary>
		/// Event triggered when a input signal has changed (from no video to valid).
		/// </summary>
		public event EventHandler<InputSignalChangedEventArgs> InputSignalChanged = null;
		/// <summary>
		/// Event triggered when a monitor hot plug has been detected.
		/// </summary>
		public event EventHandler<XMSLMonitorHotPlugDetectedEventArgs> MonitorHotPlugDetected = null;
		/// <summary>
		/// Event triggered when a new content key status has been received.
		/// </summary>
		public event EventHandler<XMSLNewContentKeyEventArgs> NewContentKey = null;
		/// <summary>
		/// Event triggered when a content key status has been invalidated.
		/// </summary>
		public event EventHandler<XMSLInvalidateContentKeyEventArgs> ContentKeyInvalidated = null;
		/// <summary>
		/// Event triggered when a encoding-service's latency statistics have been updated.
		/// </summary>
		public event EventHandler<XMSLLatencyStatEventArg> LatencyStatisticsUpdated = null;
		/// <summary>
		/// Event triggered when the audio has glitched.
		/// </summary>
		public event EventHandler<XMSLAudioGlitchedEventArgs> AudioGlitchDetected = null;
		/// <summary>
		/// Event triggered when a Switch encoder skipped a frame.
		/// </summary>
		public event EventHandler<XMSLSkipFrameEventArgs> FrameSkipped = null;
		/// <summary>
		/// Event triggered when a VIN cable has been plugged.
		/// </summary>
		public event EventHandler<XMSLVinCableDetectedEventArgs> VinCableDetected = null;
		/// <summary>
		/// Event triggered when a Analog AOUT cable has been plugged.
		/// </summary>
		public event EventHandler<XMSLAnalogAoutCableDetectedEventArgs> AnalogAoutCableDetected = null;
		/// <summary>
		/// Event triggered when a Hot-key such as Ctrl + Alt + F2 has received over USB.
		/// </summary>
		public event EventHandler<XMSLReceiveUsbHotkeyEventArgs> HotKeyPressed = null;
		/// <summary>
		/// Event triggered when a usb focus change request has been received over USB
		/// </summary>
		public event EventHandler<XMSLSelectUsbFocusEventArgs> UsbFocusChanged = null;
		/// <summary>
		/// Event triggered when a host has connected/disconnected
		/// </summary>
		public event EventHandler<XMSLUsbHostConnectedEventArgs> HostConnectivityChanged = null;
		/// <summary>
		/// Event triggered when a new client tries to connect to compete with the current one.
		/// </summary>
		public event EventHandler<XMSLTooManyUsbDevicesEventArgs> TooManyUsbDevicesConnected = null;
		/// <summary>
		/// Event triggered when a contact is received by a digitizer.
		/// </summary>
		public event EventHandler<XMSLUsbDigitizerTouchedEventArgs> UsbDigitizerTouched = null;
		/// <summary>
		/// Event triggered when a client has connected or disconnected.
		/// </summary>
		public event EventHandler<XMSLNetClientConnectionEventArgs> NetClientConnectionChanged;
		/// <summary>
		/// Event triggered when a local USB device has been attached or detached.
		/// </summary>
		public event EventHandler<XMSLLocalUsbDeviceEventArgs> LocalUsbDeviceChanged;
		/// <summary>
		/// Event triggered when the hardware has experimented a failure and it is recognizable by the firmware.
		/// </summary>
		public event EventHandler<XMSLHardwareMalfunctionEventArgs> HardwareMalfunctionOccured;
		/// <summary>
		/// Event triggered when the idle time of a virtual USB device has changed.
		/// </summary>
		public event EventHandler<XMSLVirtualUsbDeviceIdleEventArgs> VirtualUsbDeviceIdleUpdated;
		/// <summary>
		/// Event triggered when the selection of a virtual USB device as a focus on the Rx has changed.
		/// </summary>
		public event EventHandler<XMSLRxUsbFocusSelectedEventArgs> RxUsbFocusSelected;

		/// <summary>
		/// Tracks the configuration of the CPU in the Solnerel
		/// </summary>
		public CPUConfiguration CPUConfiguration { get; }

		/// <summary>
		/// Assigned only in the constructor from Xmsl_GetDeviceInfo. Its audio and video counts
		/// drive the port layout in InitSessionData.
		/// </summary>
		public NativeMethods.Xmsl_DeviceInfo DeviceInformation { get; }

		/// <summary>
		/// Obtains the most up-to-date monotonic clock which the low-level uses to know how accurate it is at detecting the "first frame-ready" event.
		/// </summary>
		/// <returns></returns>
		public static TimeSpan GetMonotonicTime()
		{
			// The native clock counts microseconds and one microsecond is 10 ticks, so 1,500,000
			// µs becomes 15,000,000 ticks, which is 1.5 s. TicksPerMicrosecond is 10000 / 1000
			// worked out in integer arithmetic and then widened to double, which is exact here.
			return TimeSpan.FromTicks((long)(NativeMethods.Xmsl_GetMonotonicTimeUsec() * TicksPerMicrosecond));
		}

		public XSession Session
		{
			get;
			private set;	//session is initialized on StartSession from IXApp interface
		}

		public bool HasAnalogAudioInputs
		{
			get
			{
				ThrowIfNoSessioninProgress();
				return hasAnalogAudioInputs;
			}
			private set { hasAnalogAudioInputs = value; }
		}

		public bool HasAnalogAudioOutputs
		{
			get
			{
				ThrowIfNoSessioninProgress();
				return hasAnalogAudioOutputs;
			}
			private set { hasAnalogAudioOutputs = value; }
		}

		/// <summary>
		/// The array is returned without a copy, so writes by the caller change this instance's
		/// state. The dictionaries below are shared the same way.
		/// </summary>
		public int[] AnalogAudioInputPortIndices
		{
			get
			{
				ThrowIfNoSessioninProgress();
				return analogAudioInputPortIndices;
			}
			private set { analogAudioInputPortIndices = value; }
		}

		public int[] AnalogAudioOutputPortIndices
		{
			get
			{
				ThrowIfNoSessioninProgress();
				return analogAudioOutputPortIndices;
			}
			private set { analogAudioOutputPortIndices = value; }
		}
		public int TxDisplayPortAudioOutputPortIndex
		{
			get
			{
				ThrowIfNoSessioninProgress();
				return txDisplayPortAudioOutputPortIndex;
			}
			private set { txDisplayPortAudioOutputPortIndex = value; }
		}

		/// <summary>
		/// Supported analog input capture audio formats.
		/// </summary>
		public NativeMethods.Xmsl_AudioFormat[] SupportedAnalogInputCaptureFormats
		{
			get
			{
				ThrowIfNoSessioninProgress();
				return supportedAnalogInputCaptureFormats;
			}
			private set { supportedAnalogInputCaptureFormats = value; }
		}

		/// <summary>
		/// Is microphone input capability.
		/// </summary>
		public bool HasMicrophoneInput
		{
			get
			{
				ThrowIfNoSessioninProgress();
				return hasMicrophoneInput;
			}
			private set { hasMicrophoneInput = value; }
		}
		/// <summary>
		/// Is headphone output capability
		/// </summary>
		public bool HasHeadphoneOutput
		{
			get
			{
				ThrowIfNoSessioninProgress();
				return hasHeadphoneOutput;
			}
			private set { hasHeadphoneOutput = value; }
		}
		/// <summary>
		/// Microphone input port index (to be able to retrieve gain values for instance)
		/// </summary>
		public int MicrophoneInputPortIndex
		{
			get
			{
				ThrowIfNoSessioninProgress();
				return microphoneInputPortIndex;
			}
			private set { microphoneInputPortIndex = value; }
		}
		/// <summary>
		/// Headphone output port index (to be able to retrieve gain values for instance)
		/// </summary>
		public int HeadphoneOutputPortIndex
		{
			get
			{
				ThrowIfNoSessioninProgress();
				return headphoneOutputPortIndex;
			}
			private set { headphoneOutputPortIndex = value; }
		}

		/// <summary>
		/// Has line-in input capability.
		/// </summary>
		public bool HasLineInInput
		{
			get
			{
				ThrowIfNoSessioninProgress();
				return hasLineInInput;
			}
			private set { hasLineInInput = value; }
		}

		/// <summary>
		/// Is line-out output capability
		/// </summary>
		public bool HasLineOutOutput
		{
			get
			{
				ThrowIfNoSessioninProgress();
				return hasLineOutOutput;
			}
			private set { hasLineOutOutput = value; }
		}

		/// <summary>
		/// Line-in input port index
		/// </summary>
		public int LineInInputPortIndex
		{
			get
			{
				ThrowIfNoSessioninProgress();
				return lineInInputPortIndex;
			}
			private set { lineInInputPortIndex = value; }
		}
		/// <summary>
		/// Line-out output port index
		/// </summary>
		public int LineOutOutputPortIndex
		{
			get
			{
				ThrowIfNoSessioninProgress();
				return lineOutOutputPortIndex;
			}
			private set { lineOutOutputPortIndex = value; }
		}

		/// <summary>
		/// Supported microphone capture audio formats.
		/// </summary>
		public NativeMethods.Xmsl_AudioFormat[] SupportedMicrophoneCaptureFormats
		{
			get
			{
				ThrowIfNoSessioninProgress();
				return supportedMicrophoneCaptureFormats;
			}
			private set { supportedMicrophoneCaptureFormats = value; }
		}

		/// <summary>
		/// Returns Gain range and db equivalent per input index
		/// tuple maps as follows IntX = {1 = Min Gain, 2 = Max Gain, 3 = equivalent MinGain in DB, 4 = equivalent MaxGain in DB}
		/// </summary>
		public Dictionary<int, ValueTuple<int, int, double, double>> GainRangesByInputPortIndex
		{
			get
			{
				ThrowIfNoSessioninProgress();
				return gainRangesByInputPortIndex;
			}
		}
		/// <summary>
		/// Returns Default Gain and db equivalent per input index
		/// tuple maps as follows {1 = Gain, 2 = equivalent Gain in DB, 3 = Mute}
		/// </summary>
		public Dictionary<int, ValueTuple<int, double, bool>> DefaultGainByInputPortIndex
		{
			get
			{
				ThrowIfNoSessioninProgress();
				return defaultGainByInputPortIndex;
			}
		}
		/// <summary>
		/// Returns Volume range and db equivalent per input index
		/// tuple maps as follows IntX = {1 = Min Volume, 2 = Max Volume, 3 = equivalent MinVolume in DB, 4 = equivalent MaxVolume in DB}
		/// </summary>
		public Dictionary<int, ValueTuple<int, int, double, double>> VolumeRangesByOutputPortIndex
		{
			get
			{
				ThrowIfNoSessioninProgress();
				return volumeRangesByOutputPortIndex;
			}
		}
		/// <summary>
		/// Returns Default Volume and db equivalent per input index
		/// tuple maps as follows {1 = Volume, 2 = equivalent Volume in DB, 3 = Mute}
		/// </summary>
		public Dictionary<int, ValueTuple<int, double, bool>> DefaultVolumeByOutputPortIndex
		{
			get
			{
				ThrowIfNoSessioninProgress();
				return defaultVolumeByOutputPortIndex;
			}
		}

		public bool IsHdcpCapable
		{
			get
			{
				ThrowIfNoSessioninProgress();
				return isHdcpCapable;
			}
			private set { isHdcpCapable = value; }
		}
		public bool IsHdcpEnabled
		{
			get
			{
				ThrowIfNoSessioninProgress();
				return isHdcpEnabled;
			}
			private set { isHdcpEnabled = value; }
		}

		private void InitSessionData()
		{
			IsHdcpCapable = NativeMethods.Xmsl_IsHdcpCapable(sessionHandle);
			IsHdcpEnabled = NativeMethods.Xmsl_IsHdcpEnabled(sessionHandle);
			// The loop below probes the flags 1 << 0 up to 1 << (count - 1), one bit per enum
			// member. With 5 members it tests 1, 2, 4, 8 and 16.
			uint maxAudioSampleRates = (uint)Enum.GetValues(typeof(NativeMethods.Xmsl_AudioFormat)).Length;
			//This is used only for the device UI task
			HasAnalogAudioInputs = HasLineInInput = (AnalogAudioInputPortIndices = new int[Math.Max((int)(DeviceInformation.m_uiAinCount - DeviceInformation.m_uiVinCount), 0)]).Length != 0;
			HasAnalogAudioOutputs = HasLineOutOutput = (AnalogAudioOutputPortIndices = new int[Math.Max((int)(DeviceInformation.m_uiAoutCount - DeviceInformation.m_uiVoutCount), 0)]).Length != 0;
			if (HasAnalogAudioInputs)
			{
				// A microphone input is assumed only when the device has no video inputs.
				HasMicrophoneInput = (DeviceInformation.m_uiVinCount == 0);
				//Gather Input capability and default states
				for (int idx = 0; idx < AnalogAudioInputPortIndices.Length; idx++)
				{
					// Analog input ports come after the video-input ports. With 2 video inputs,
					// analog slots 0 and 1 become ports 2 and 3.
					int inputPortIndex = idx + (int)DeviceInformation.m_uiVinCount;
					AnalogAudioInputPortIndices[idx] = inputPortIndex;
					NativeMethods.Xmsl_AudioVolumeInfo info;
					if (NativeMethods.Xmsl_GetAudioVolume(sessionHandle, true, (uint)inputPortIndex, out info) == LowLevelReturnCode.XmslSuccess)
					{
						// The native dB fields are in hundredths of a dB, so -1250 becomes -12.5.
						// A zero field gives 0.0 either way.
						ValueTuple<int, int, double, double> inputRange = new ValueTuple<int, int, double, double>((int)info.m_uiMinVolume, (int)info.m_uiMaxVolume, (info.m_iMinVolumeGainDb != 0) ? (info.m_iMinVolumeGainDb / 100.0) : 0.0, (info.m_iMaxVolumeGainDb != 0) ? (info.m_iMaxVolumeGainDb / 100.0) : 0.0);
						gainRangesByInputPortIndex.Add(inputPortIndex, inputRange);
						ValueTuple<int, double, bool> currentStateForInput = new ValueTuple<int, double, bool>((int)info.m_uiCurVolume, (info.m_iCurVolumeGainDb != 0) ? (info.m_iCurVolumeGainDb / 100.0) : 0.0, info.m_bMuted);
						defaultGainByInputPortIndex.Add(inputPortIndex, currentStateForInput);
					}
					else
					{
						// A failed volume query still stores an all-zero entry. Every analog input
						// index therefore has a key in both dictionaries.
						gainRangesByInputPortIndex.Add(inputPortIndex, new ValueTuple<int, int, double, double>(0, 0, 0, 0));
						defaultGainByInputPortIndex.Add(inputPortIndex, new ValueTuple<int, double, bool>(0, 0, false));
					}
				}
				// The same ioInfo is passed by ref to both the microphone query and the line-in
				// query. The second call starts from whatever the first one wrote.
				NativeMethods.Xmsl_IoInfo ioInfo = new NativeMethods.Xmsl_IoInfo()
				{ m_eType = NativeMethods.Xmsl_IoInfoType.XmslIoInfoType_AudioIn };
				if (HasMicrophoneInput) //LineIn is 0 and Microphone port
				{
					//Mic In Port is always after the Line-In ports so we can obtain the index by using the LineIn count
					MicrophoneInputPortIndex = (int)DeviceInformation.m_uiVinCount;
					if (NativeMethods.Xmsl_GetIoInfo(sessionHandle, (uint)MicrophoneInputPortIndex, ref ioInfo) == LowLevelReturnCode.XmslSuccess)
					{
						//Mic-In is always stereo I use a list incase we need it for future models
						List<NativeMethods.Xmsl_AudioFormat> Microphone_supported_capture_format = new List<NativeMethods.Xmsl_AudioFormat>();
						for (int idx = 0; idx < (int)maxAudioSampleRates; idx++)
						{
							NativeMethods.Xmsl_AudioFormat format = (NativeMethods.Xmsl_AudioFormat)(1 << idx);
							// Stereo 96 kHz is excluded from the microphone formats even when the
							// port reports it. The line-in list below keeps it.
							if (ioInfo.m_oAudio.m_flSupportedFormats.HasFlag(format) && format != NativeMethods.Xmsl_AudioFormat.XmslAudioFormat_16BitStereo96000Hz)
							{
								Microphone_supported_capture_format.Add(format);
							}
						}
						SupportedMicrophoneCaptureFormats = Microphone_supported_capture_format.ToArray();
					}
				}
				if (HasLineInInput)
				{
					LineInInputPortIndex = (int)DeviceInformation.m_uiVinCount;
					// When a microphone is present it occupies port VinCount, which moves line-in
					// to the next port.
					if (HasMicrophoneInput) { LineInInputPortIndex += 1; }
					if (NativeMethods.Xmsl_GetIoInfo(sessionHandle, (uint)LineInInputPortIndex, ref ioInfo) == LowLevelReturnCode.XmslSuccess)
					{
						List<NativeMethods.Xmsl_AudioFormat> analogInputCaptureFormats = new List<NativeMethods.Xmsl_AudioFormat>();
						for (int idx = 0; idx < (int)maxAudioSampleRates; idx++)
						{
							NativeMethods.Xmsl_AudioFormat format = (NativeMethods.Xmsl_AudioFormat)(1 << idx);
							if (ioInfo.m_oAudio.m_flSupportedFormats.HasFlag(format))
							{
								analogInputCaptureFormats.Add(format);
							}
						}
						SupportedAnalogInputCaptureFormats = analogInputCaptureFormats.ToArray();
					}
				}
			}
			if (HasAnalogAudioOutputs)
			{
				// A headphone output is tied to the same no-video-inputs condition as the
				// microphone.
				HasHeadphoneOutput = (DeviceInformation.m_uiVinCount == 0);
				//in case it is a TX we can have 2 HDMI and 2 DP outputs; we obtain the AOUT port first and increase the output index of 2
				List<int> analog_output_port_indicies = new List<int>();
				NativeMethods.Xmsl_IoInfo ioInfo = new NativeMethods.Xmsl_IoInfo()
				{ m_eType = NativeMethods.Xmsl_IoInfoType.XmslIoInfoType_AudioOut };
				// The loop covers all AoutCount ports, offset by VoutCount. If GetIoInfo fails,
				// the port is neither listed nor skipped, and its volume is still queried.
				for (uint aoutPort = 0; aoutPort < DeviceInformation.m_uiAoutCount; aoutPort++)
				{
					uint port = aoutPort + DeviceInformation.m_uiVoutCount;
					if (NativeMethods.Xmsl_GetIoInfo(sessionHandle, port, ref ioInfo) == LowLevelReturnCode.XmslSuccess)
					{
						if (ioInfo.m_oAudio.m_eType == NativeMethods.Xmsl_AudioIoType.XmslAudioIoType_Analog)
						{
							analog_output_port_indicies.Add((int)port);
						}
						else
						{
							// A non-analog output records its position among the audio outputs
							// (aoutPort), not the absolute port number. It gets no volume entry.
							TxDisplayPortAudioOutputPortIndex = (int)aoutPort;
							continue;
						}
					}
					NativeMethods.Xmsl_AudioVolumeInfo analog_output_info;
					if (NativeMethods.Xmsl_GetAudioVolume(sessionHandle, false, port, out analog_output_info) == LowLevelReturnCode.XmslSuccess)
					{
						ValueTuple<int, int, double, double> analog_output_range = new ValueTuple<int, int, double, double>((int)analog_output_info.m_uiMinVolume, (int)analog_output_info.m_uiMaxVolume,
						 (analog_output_info.m_iMinVolumeGainDb != 0) ? (analog_output_info.m_iMinVolumeGainDb / 100.0) : 0.0, (analog_output_info.m_iMaxVolumeGainDb != 0) ? (analog_output_info.m_iMaxVolumeGainDb / 100.0) : 0.0);
						volumeRangesByOutputPortIndex.Add((int)port, analog_output_range);
						ValueTuple<int, double, bool> currentStateForAoutInput = new ValueTuple<int, double, bool>((int)analog_output_info.m_uiCurVolume,
						 (analog_output_info.m_iCurVolumeGainDb != 0) ? (analog_output_info.m_iCurVolumeGainDb / 100.0) : 0.0, analog_output_info.m_bMuted);
						defaultVolumeByOutputPortIndex.Add((int)port, currentStateForAoutInput);
					}
					else
					{
						volumeRangesByOutputPortIndex.Add((int)port, new ValueTuple<int, int, double, double>(0, 0, 0, 0));
						defaultVolumeByOutputPortIndex.Add((int)port, new ValueTuple<int, double, bool>(0, 0, false));
					}
				}
				if (HasHeadphoneOutput)
				{ HeadphoneOutputPortIndex = (int)DeviceInformation.m_uiVoutCount; }
				// With a headphone, line-out is the port after it. With no video outputs, ports
				// start at 0, so the last listed analog port is Count - 1. Otherwise
				// LineOutOutputPortIndex keeps -1.
				if (HasLineOutOutput)
				{
					if (HasHeadphoneOutput)
					{ LineOutOutputPortIndex = (int)DeviceInformation.m_uiVoutCount + 1; }
					else if (DeviceInformation.m_uiVoutCount == 0)
					{ LineOutOutputPortIndex = analog_output_port_indicies.Count - 1; }
				}
				// If no analog port was found, the zero-filled array sized earlier from AoutCount
				// - VoutCount is kept.
				if (analog_output_port_indicies.Count > 0)
				{ AnalogAudioOutputPortIndices = analog_output_port_indicies.ToArray(); }
			}
		}

		/// <summary>
		/// The constructor is setting up the class for encoder management.
		/// The device index is validated against the number of Solnerel devices available in the host to prevent usage of invalid indices.
		/// Then the low-level file logging, is enabled (/var/log/liberatus.log).
		/// The log level and log location are configurable through simple-settings (Xmsl_LogLevel, Xmsl_LogLocation).
		/// </summary>
		/// <param name="deviceIndex">
		/// Positional number of the device in the list of the low-level devices.
		/// </param>
		/// <exception cref="ArgumentOutOfRangeException">
		/// Device index specified is either negative or greater than the number of Solnerel devices found in the host.
		/// </exception>
		/// <exception cref="LowLevelException">
		/// The call to the low-level library returned a non-zero value.
		/// </exception>
		public LowLevelFrontEnd(int deviceIndex)
		{
			if (deviceIndex < 0)
			{
				ArgumentOutOfRangeException argumentOutOfRangeEx = new ArgumentOutOfRangeException("deviceIndex", deviceIndex, $"deviceIndex < 0");
				Log.Error(argumentOutOfRangeEx.Message, argumentOutOfRangeEx);
				throw argumentOutOfRangeEx;
			}

			// The index is checked against the Xmsl device count before any library is loaded or
			// device handle taken. For an out-of-range index nothing native is held.
			deviceCount = (int)NativeMethods.Xmsl_GetDeviceCount();
			if (deviceIndex >= deviceCount)
			{
				ArgumentOutOfRangeException argumentOutOfRangeEx=new ArgumentOutOfRangeException("deviceIndex", deviceIndex, $"{nameof(deviceIndex)} out of range - {deviceCount} devices detected");
				Log.Error(argumentOutOfRangeEx.Message, argumentOutOfRangeEx);
				throw argumentOutOfRangeEx;
			}

			DeviceIndex = deviceIndex;

			NativeMethods.Liberatus_Load();
			NativeMethods.XtoEdid_Load();

			// Once Liberatus reports at least one device, the fail-count file is moved aside to
			// the backup path. The old backup is deleted first because File.Move throws
			// IOException when the destination exists.
			if ((NativeMethods.Liberatus_GetDeviceCount() != 0) && File.Exists(RepairFilePath))
			{
				Log.Info("XMSL init succeeded - deleting repair count file");
				if(File.Exists(RepairFileBackupPath))
				{
					File.Delete(RepairFileBackupPath);
				}
				File.Move(RepairFilePath, RepairFileBackupPath);
			}
			deviceHandle = NativeMethods.Liberatus_GetDevice((uint)deviceIndex);
			if (deviceHandle == IntPtr.Zero)
			{
				string message = $"{nameof(NativeMethods.Liberatus_GetDevice)} for device {deviceIndex} returned {deviceHandle}";
				Log.Error(message);
				throw new LowLevelException(message, LowLevelReturnCode.XmslFailure);
			}

			Console.WriteLine("XMSL Log Level = " + SimpleSettings.XmslLogLevel.ToString());
			Console.WriteLine("XMSL Log sent to file = " + SimpleSettings.IsXmslLogSentToFile.ToString());
			// The log options come from simple-settings and are applied before the
			// Xmsl_GetDeviceInfo call below.
			NativeMethods.Xmsl_SetMsgLogOptions(SimpleSettings.XmslLogLevel, SimpleSettings.IsXmslLogSentToFile);

			NativeMethods.Xmsl_DeviceInfo deviceInformation = new NativeMethods.Xmsl_DeviceInfo();
			LowLevelReturnCode returnCode = NativeMethods.Xmsl_GetDeviceInfo((uint)deviceIndex, ref deviceInformation);
			// CPUConfiguration and DeviceInformation are get-only and assigned only here. A
			// failure throws, so a constructed instance always has both.
			if (returnCode == LowLevelReturnCode.XmslSuccess)
			{
				CPUConfiguration = CPUConfigurationFromDeviceInfo(ref deviceInformation);
				DeviceInformation = deviceInformation;
			}
			else
			{
				string message = $"{nameof(NativeMethods.Xmsl_GetDeviceInfo)} for device {deviceIndex} returned {returnCode}";
				Log.Error(message);
				throw new LowLevelException(message, returnCode);
			}
		}

		/// <summary>
		/// Finalizer of the wrapper around the low-level library for the back-end of an encoder aka backend.
		/// </summary>
		~LowLevelFrontEnd()
		{
			this.Dispose(false);
		}

		/// <summary>
		/// Releases all the resources used by this instance of the wrapper around the low-level library for the back-end
		/// of an encoder aka backend.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// This method is static but calls XtoEdid, which is loaded by the constructor, so at least
		/// one instance must have been built first.
		/// </summary>
		public static Result ValidateOutputMode(int outputIndex, VideoParameters videoParametersToValidate, out VideoParameters recommendedVideoParameters)
		{
			if (videoParametersToValidate == null)
			{
				recommendedVideoParameters = null;
				return new Result(ResultValue.InvalidParameter, nameof(ValidateOutputMode), nameof(videoParametersToValidate));
			}

			//Convert video parameters from the XMSL to Liberatus and vice versa to be able to validate the EDID with the Liberatus library to 
			//only then return the supported recommended values to the caller where the values obtained from the Liberatus library are then converted
			//once again from Liberatus to XMSL values.
			NativeMethods.LVideo_VidParam liberatusParameters= NativeConverters.XmslToLiberatusNative(NativeConverters.ToNative(videoParametersToValidate));
			var result = NativeMethods.XtoEdid_ValidateVidParam((uint)outputIndex, ref liberatusParameters, out var recommendedNativeVideoParameters);

			// The recommended parameters are converted and returned even when validation fails.
			// Callers get a suggestion alongside the failure result.
			recommendedVideoParameters = NativeConverters.ToManaged(NativeConverters.LiberatusToXmslNative(recommendedNativeVideoParameters));

			if (result)
			{
				return new Result(ResultValue.Success);
			}

			return new LowLevelResult(LowLevelReturnCode.XtoEdidValidationFailed);
		}

		/// <summary>
		/// Starts the session with the low-level software and registers a callback delegate to receive the low-level event notifications.
		/// This is necessary to set-up the low-level software before to be able to initialize the encoder.
		/// This must be the first statement executed calling the low-level library.
		/// </summary>
		/// <exception cref="LowLevelException">
		/// The call to the low-level library returned a non-zero value.
		/// </exception>
		public void StartSession()
		{
			LowLevelReturnCode llrc = LowLevelReturnCode.XmslFailure;
			IntPtr temporarySessionHandle = IntPtr.Zero;
			// A second StartSession does not create a new session. It reuses the existing handle,
			// builds a new XSession around it and runs InitSessionData again.
			if (sessionHandle == IntPtr.Zero)
			{
				// per msdn, we need to keep a reference to the delegate to prevent garbage collection collecting it
				lowLevelCallbackDelegate = LowLevelEventCallback;
				const int _maxRetries = 3;
				bool _bHasBeenAccessed = false;
				// At most three CreateSession attempts are made, with a one-second sleep after
				// each SessionAlreadyCreated result, including the third. Any other failure breaks
				// out at once. After a success the remaining iterations skip the call because the
				// condition is false.
				for (int nRetry = 0; nRetry < _maxRetries; nRetry++)
				{
					//Retrying since we could have gotten SessionAlreadyCreatedError - which by spec can be tried 3 times max
					//with a period of a second between polling.
					if (llrc == LowLevelReturnCode.XmslSessionAlreadyCreatedError || _bHasBeenAccessed == false)
					{
						_bHasBeenAccessed = true;
						llrc = NativeMethods.Xmsl_CreateSession(out temporarySessionHandle, (uint)DeviceIndex, lowLevelCallbackDelegate, IntPtr.Zero);
						if (llrc == LowLevelReturnCode.XmslSessionAlreadyCreatedError)
						{
							Log.Warn($"{nameof(NativeMethods.Xmsl_CreateSession)} on device {DeviceIndex} returned {llrc}. Low-level library is unusable! Retrying...");
							Thread.Sleep(TimeSpan.FromSeconds(1));
							continue;
						}
						else if (llrc != LowLevelReturnCode.XmslSuccess)
						{
							break;
						}
					}
				}
			}
			else
			{
				llrc = LowLevelReturnCode.XmslSuccess;
			}

			if (llrc == LowLevelReturnCode.XmslSuccess)
			{
				if (sessionHandle == IntPtr.Zero)
				{
					// The handle is stored only on success, so a failed start leaves sessionHandle
					// at zero and every session-data getter keeps throwing.
					sessionHandle = temporarySessionHandle;
				}
				Session = new XSession(sessionHandle);
				// InitSessionData fills dictionaries with Add, which throws on a port index
				// already present. Those dictionaries are cleared first, so a repeated start
				// populates them afresh.
				gainRangesByInputPortIndex.Clear();
				defaultGainByInputPortIndex.Clear();
				volumeRangesByOutputPortIndex.Clear();
				defaultVolumeByOutputPortIndex.Clear();
				InitSessionData();
			}
			else
			{
				string message = $"{nameof(NativeMethods.Xmsl_CreateSession)} on device {DeviceIndex} returned {llrc}. Low-level library is unusable!";
				Log.Fatal(message);
				throw new LowLevelException(message, llrc);
			}
		}

		/// <summary>
		/// Starts the threads responsible for asynchronous processing of the low-level events.
		/// </summary>
		public void StartLowLevelEventProcessingThreads()
		{
			// Without a session there are no callbacks to consume, so the threads are not started.
			// Events queued after session creation wait in the queue until they are.
			if (sessionHandle == IntPtr.Zero)
			{
				return;
			}

			if (!areEventsThreadsStarted)
			{
				//The thread is started by the "consuming" queue thread.
				StartProcessLowLevelEventsThreads();
				areEventsThreadsStarted = true;
			}
		}

		/// <summary>
		/// Obtains the low-level video output ID (as a function of the input #) as it changes based on the real hardware EDID content.
		/// </summary>
		/// <param name="inputPortIndex">
		/// Input number as presented in the API.
		/// </param>
		/// <returns>
		/// Returns the monitor-specific video-out ID.
		/// </returns>
		public NativeMethods.Xmsl_VoutId GetVideoOutId(int inputPortIndex)
		{
			lock (lowLevelDataSyncLock)
			{
				NativeMethods.Xmsl_VoutId videoOutId;
				// A port without a hot-plug event yet gives the default (zeroed) VoutId rather
				// than an error. The map is filled only from MonitorHotPlugDetected events.
				videoOutIdByPortIndex.TryGetValue(inputPortIndex, out videoOutId);
				return videoOutId;
			}
		}

		/// <summary>
		/// Extracts video out information.
		/// </summary>
		/// <param name="videoOutId">
		/// Identifier of the video output.
		/// </param>
		/// <param name="modelName">
		/// Model name.
		/// </param>
		/// <param name="manufacturerName">
		/// Manufacturer name.
		/// </param>
		/// <param name="serialNumber">
		/// Serial number.
		/// </param>
		/// <param name="preferredMode">
		/// Preferred (best) video format.
		/// </param>
		/// <param name="isHdcpCapable">
		/// Is the monitor EDID looking for HDCP compatibility.
		/// </param>
		/// <param name="isAudioPresent">
		/// Is EDID audio is present.
		/// </param>
		/// <param name="edidSize">
		/// Supported EDID size.
		/// </param>
		/// <param name="edidArray">
		/// Keeps track of the enhanced display device identification and configuration ¨C one of the VESA standards.
		/// </param>
		/// <exception cref="LowLevelException">
		/// The call to the low-level library returned a non-zero value.
		/// </exception>
		public void GetVideoOutputInformation(NativeMethods.Xmsl_VoutId videoOutId, out string modelName,
		out string manufacturerName, out string serialNumber, out VideoMode preferredMode,
		out bool isHdcpCapable, out bool isAudioPresent, out uint edidSize, out byte[] edidArray)
		{
			// All out values start empty or null, so after three failed attempts the caller gets
			// empty names, a null array and size 0.
			modelName = string.Empty;
			manufacturerName = string.Empty;
			serialNumber = string.Empty;

			edidSize = 0;
			edidArray = null;
			preferredMode = new VideoMode
			{
				FrameRate = new FrameRate(),
				FrameSize = new Size(),
				IsInterlaced = false
			};
			isHdcpCapable = false;
			isAudioPresent = false;

			bool edidIsBad = false;
			uint retryCount = 0;
			// Up to three reads are made back to back with no delay. The loop stops at the first
			// EDID that parses.
			do
			{
				edidIsBad = true;
				
				NativeMethods.Xmsl_MonitorInfoEx monitorInfo;
				// Session is null until StartSession, so this method needs a started session.
				LowLevelReturnCode monitorInformationRet = NativeMethods.Xmsl_GetMonitorInfoEx(Session.Handle,
				 ref videoOutId, out monitorInfo);
				if (monitorInformationRet == LowLevelReturnCode.XmslSuccess)
				{
					if (monitorInfo.m_bIsConnected)
					{
						// get the edid from RAM instead of from the hdmi / displayport connector
						// it has been possibly modified by our QUALETRO application, and this modification
						// has not been written to the hardware yet.
						bool isOverride = monitorInfo.m_bEdidOverrideSupported && monitorInfo.m_uiEdidOverrideSize != 0;
						// The RAM override is read only when it is supported and non-empty.
						// Otherwise the connector EDID is read, and a size of 0 skips the read
						// entirely.
						uint size = isOverride ? monitorInfo.m_uiEdidOverrideSize : monitorInfo.m_uiEdidSize;
						if (size > 0)
						{
							byte[] buffer1 = new byte[size];
							LowLevelReturnCode llrc = NativeMethods.Xmsl_GetMonitorEdid(Session.Handle,
							 ref videoOutId, isOverride, size, buffer1);
							if (llrc == LowLevelReturnCode.XmslSuccess)
							{
								// ExtractInfoFromEdidBuffer returns true on parse failure, so the
								// negation selects a good EDID. Only then are the size, the buffer
								// and the HDCP flag published and the retry loop ended.
								if (!ExtractInfoFromEdidBuffer(buffer1, out modelName, out manufacturerName, out serialNumber, out preferredMode, out isAudioPresent))
								{
									edidSize = monitorInfo.m_uiEdidSize;
									edidArray = buffer1;
									isHdcpCapable = monitorInfo.m_uiFlags.HasFlag(NativeMethods.MonitorInfoExFlags.m_bIsHdcp);
									edidIsBad = false;
								}
								else
								{
									Log.Warn($"{nameof(EdidParser.EdidParser)} for output port {videoOutId.m_uiVoutIndex} : Invalid monitor EDID (monitorInfo=[{monitorInfo}], EDID buffer = [{string.Join("-", buffer1)}]).");
								}
							}
							else
							{
								Log.Warn($"{nameof(NativeMethods.Xmsl_GetMonitorEdid)} for output port {videoOutId.m_uiVoutIndex} : Failed and returned code {llrc} (monitorInfo=[{monitorInfo}])");
							}
						}
						else
						{
							Log.Warn($"{nameof(NativeMethods.Xmsl_GetMonitorInfo)} for output port {videoOutId.m_uiVoutIndex} : No EDID usable (monitorInfo=[{monitorInfo}]).");
						}
					}
					else
					{
						Log.Warn($"{nameof(NativeMethods.Xmsl_GetMonitorInfo)} for output port {videoOutId.m_uiVoutIndex} : Monitor is not connected (monitorInfo=[{monitorInfo}]).");
					}
				}
				else
				{
					Log.Warn($"{nameof(NativeMethods.Xmsl_GetMonitorInfo)} for output port {videoOutId.m_uiVoutIndex} : Failed and returned code {monitorInformationRet}");
				}

				if (!edidIsBad)
				{
					break;
				}
			}
			while (++retryCount < 3);
		}

		/// <summary>
		/// Releases all the resources used by this instance of the wrapper around the low-level library for the back-end
		/// of an encoder aka backend.
		/// </summary>
		/// <param name="disposing">
		/// Indicates whether to release and destroy the managed resources or not.
		/// The value is true, when the low-level class is explicitly called to dispose itself
		/// but not inside the finalizer, by the garbage collector.
		/// </param>
		protected virtual void Dispose(bool disposing)
		{
			// Interlocked.Exchange lets exactly one of Dispose and the finalizer run the body,
			// even when the two race. Every later call returns here.
			if (Interlocked.Exchange(ref isDisposed, 1) == 1)
			{
				return;
			}

			if (disposing)
			{
				if (lowLevelEventQueue != null)
				{
					// CompleteAdding lets the consumer thread's Consume loop finish. The field is
					// then set to null, so the native callback's null check stops enqueuing while
					// the session is destroyed below.
					lowLevelEventQueue.CompleteAdding();
					lowLevelEventQueue = null;
				}
				if (lowLevelContentKeyEventCollection != null)
				{
					// The content-key collection is only completed here, not nulled. Its consumer
					// thread disposes it and sets it to null in its finally block once the
					// consuming enumerable ends.
					lowLevelContentKeyEventCollection.CompleteAdding();
				}
			}

			if (sessionHandle != IntPtr.Zero)
			{
				NativeMethods.Xmsl_DestroySession(sessionHandle);
				sessionHandle = IntPtr.Zero;
			}
			// The native libraries are unloaded only on the finalizer path. An explicit Dispose
			// destroys the session but leaves Liberatus and XtoEdid loaded.
			if (!disposing)
			{
				NativeMethods.Liberatus_UnLoad();
				NativeMethods.XtoEdid_Unload();
			}
		}

		private bool GetAudioPresence(byte[] edid, out bool isAudioPresent, out NativeMethods.XtoEdid_EdidBuffer edidBuffer)
		{
			edidBuffer = NativeMethods.XtoEdid_EdidBuffer.Populate();
			isAudioPresent = false;
			// BlockCopy throws ArgumentException if the EDID is longer than the native buffer, and
			// shorter input leaves the rest as Populate() set it.
			Buffer.BlockCopy(edid, 0, edidBuffer.m_auiEdidData, 0, edid.Length);
			bool edidReaderResult = NativeMethods.XtoEdid_IsAudioSupported(ref edidBuffer, ref isAudioPresent);
			// Audio is reported present only when both the EDID and the QUALETRO configuration allow
			// it.
			isAudioPresent = isAudioPresent & Sv2Configuration.IsAudioEnabled();
			return edidReaderResult;
		}

		private bool ExtractInfoFromEdidBuffer(byte[] edid, out string modelName, out string manufacturerName, out string serialNumber,
		out VideoMode preferredMode, out bool isAudioPresent)
		{
			NativeMethods.XtoEdid_EdidBuffer edidBuffer;
			// The library result of the audio check is not used here. Only the parse outcome
			// decides the return value.
			GetAudioPresence(edid, out isAudioPresent, out edidBuffer);
			return ExtractInfoFromEdidBuffer(new EdidParser.EdidParser(edid), out modelName, out manufacturerName, out serialNumber, out preferredMode);
		}

		private bool ExtractInfoFromEdidBuffer(EdidParser.EdidParser edidInfo, out string modelName, out string manufacturerName, out string serialNumber,
		out VideoMode preferredMode)
		{
			modelName = string.Empty;
			manufacturerName = string.Empty;
			serialNumber = string.Empty;
			preferredMode = new VideoMode
			{
				FrameRate = new FrameRate(),
				FrameSize = new Size(),
				IsInterlaced = false
			};

			if (!edidInfo.InitializationFailed)
			{
				modelName = edidInfo.ModelName;
				manufacturerName = edidInfo.ManufacturerName;
				serialNumber = edidInfo.SerialNumber;
				// Only the frame-rate numerator is set, and the denominator keeps its default. The
				// cast drops any fractional part of the rate.
				if (edidInfo.PreferredMode != null)
				{
					preferredMode.FrameRate.Numerator = (int)edidInfo.PreferredMode.GetVerticalRateInHz();
					preferredMode.FrameSize.Height = (int)edidInfo.PreferredMode.GetVerticalActive();
					preferredMode.FrameSize.Width = (int)edidInfo.PreferredMode.GetHorizontalActive();
					preferredMode.IsInterlaced = edidInfo.PreferredMode.IsInterlaced();
				}
			}
			// The parser's failure flag is returned as it stands, so true means the EDID could not
			// be parsed and false means the out values were filled. GetVideoOutputInformation
			// accepts a buffer only when this is false.
			return edidInfo.InitializationFailed;
		}

		/// <summary>
		/// Low-level event notification callback delegate.
		/// This method is called each time an event is triggered by some encoder object.
		/// This method might be invoked concurrently in several threads.
		/// </summary>
		/// <param name="sessionHandle">
		/// Session handle which is given when calling Xmsl_CreateSession.
		/// </param>
		/// <param name="eventId">
		/// Event identifier indicate the type of event notified.
		/// </param>
		/// <param name="eventData">
		/// Structure format which depends of the event identifier.
		/// </param>
		/// <param name="userData">
		/// Value which is given when calling Xmsl_CreateSession.
		/// </param>
		private void LowLevelEventCallback(IntPtr sessionHandle, NativeMethods.Xmsl_Event eventId, IntPtr eventData, IntPtr userData)
		{
			// Callback threads are native and start unnamed. Each is named once and marked
			// background so it does not keep the process alive.
			if(Thread.CurrentThread.Name==null)
			{
				Thread.CurrentThread.Name = "LowLev/Callback";
				Thread.CurrentThread.IsBackground = true;
			}
			// Events that leave the args null (EndTransit, NetClientSkipFrame, unknown IDs) are
			// logged at most and never queued.
			EventArgs xmslEventArgs = null;
			LowLevelFrontEndPriority priority = LowLevelFrontEndPriority.NoInterest;
			// InvalidOperationException, including ObjectDisposedException, is swallowed without
			// logging. This covers events that arrive while the queues are being shut down.
			try
			{
				switch (eventId)
				{
					case NativeMethods.Xmsl_Event.XmslEvent_NetServerReady:
						NativeMethods.Xmsl_NetServerReadyEvent netServerReadyEvent =
							(NativeMethods.Xmsl_NetServerReadyEvent)Marshal.PtrToStructure(eventData, typeof(NativeMethods.Xmsl_NetServerReadyEvent));
						xmslEventArgs = new XMSLNetServerEventArgs(netServerReadyEvent.m_hNetServerModule, netServerReadyEvent.m_bIsReady, netServerReadyEvent.m_szUrl, netServerReadyEvent.m_szSdp);
						priority = LowLevelFrontEndPriority.NetServerReady;
						break;
					case NativeMethods.Xmsl_Event.XmslEvent_StoppedOnEos:
						NativeMethods.Xmsl_StoppedOnEosEvent endOfStreamEvent =
							(NativeMethods.Xmsl_StoppedOnEosEvent)Marshal.PtrToStructure(eventData, typeof(NativeMethods.Xmsl_StoppedOnEosEvent));
						xmslEventArgs = new XMSLModuleEventArgs(endOfStreamEvent.m_hModule);
						break;
					case NativeMethods.Xmsl_Event.XmslEvent_StoppedOnFailure:
						NativeMethods.Xmsl_StoppedOnFailureEvent stoppedOnFailureEvent =
							(NativeMethods.Xmsl_StoppedOnFailureEvent)Marshal.PtrToStructure(eventData, typeof(NativeMethods.Xmsl_StoppedOnFailureEvent));
						// Failures are split into three priorities so that IgnoreFailSecureErrors
						// can clear and block the secure-session and secure-link failures along
						// with the generic one.
						priority = LowLevelFrontEndPriority.Failure;
						if (stoppedOnFailureEvent.m_eErrorCode == LowLevelReturnCode.XmslFailSecureSessionError)
						{
							priority = LowLevelFrontEndPriority.FailSecureSession;
						}
						else if (stoppedOnFailureEvent.m_eErrorCode == LowLevelReturnCode.XmslFailSecureLinkError)
						{
							priority = LowLevelFrontEndPriority.FailSecureLink;
						}
						xmslEventArgs = new XMSLModuleReturnCodeEventArgs(stoppedOnFailureEvent.m_hModule, stoppedOnFailureEvent.m_eErrorCode);
						break;
					case NativeMethods.Xmsl_Event.XmslEvent_WrFileClosed:
					case NativeMethods.Xmsl_Event.XmslEvent_WrFileOpened:
						NativeMethods.Xmsl_WrFileOpenCloseEvent fileWriteOpenCloseEvent =
							(NativeMethods.Xmsl_WrFileOpenCloseEvent)Marshal.PtrToStructure(eventData, typeof(NativeMethods.Xmsl_WrFileOpenCloseEvent));
						string filePath = fileWriteOpenCloseEvent.m_szFilePath;
						bool isFileOpened = (eventId == NativeMethods.Xmsl_Event.XmslEvent_WrFileOpened);
						// The duration is meaningful only on close. An open event always carries
						// TimeSpan.Zero.
						TimeSpan fileDuration = isFileOpened ? TimeSpan.Zero : TimeSpan.FromMilliseconds(fileWriteOpenCloseEvent.m_uiFileDurationMsec);
						xmslEventArgs = new XMSLFileOpenClosedEventArgs(fileWriteOpenCloseEvent.m_hWrFileModule, isFileOpened, filePath, fileDuration);
						break;
					case NativeMethods.Xmsl_Event.XmslEvent_VideoInModeChanged:
						NativeMethods.Xmsl_VideoInModeChangedEvent videoInModeChangedEvent =
							(NativeMethods.Xmsl_VideoInModeChangedEvent)Marshal.PtrToStructure(eventData, typeof(NativeMethods.Xmsl_VideoInModeChangedEvent));
						Log.Debug($"[XmslEvent] {nameof(NativeMethods.Xmsl_VideoInModeChangedEvent)}={videoInModeChangedEvent}");
						// The video parameters are converted only for a valid signal. On signal
						// loss handlers receive null.
						xmslEventArgs = new InputSignalChangedEventArgs((int)videoInModeChangedEvent.m_uiPortIndex, videoInModeChangedEvent.m_bValidSignal,
							videoInModeChangedEvent.m_bValidSignal ? NativeConverters.ToManaged(videoInModeChangedEvent.m_oVideoParams) : null, videoInModeChangedEvent.m_uiEventPairUid==0);
						priority = LowLevelFrontEndPriority.SourceChanged;
						break;
					case NativeMethods.Xmsl_Event.XmslEvent_AudioInModeChanged:
						NativeMethods.Xmsl_AudioInModeChangedEvent audioInModeChangedEvent =
							(NativeMethods.Xmsl_AudioInModeChangedEvent)Marshal.PtrToStructure(eventData, typeof(NativeMethods.Xmsl_AudioInModeChangedEvent));
						Log.Debug($"[XmslEvent] {nameof(NativeMethods.Xmsl_AudioInModeChangedEvent)}={audioInModeChangedEvent}");
						xmslEventArgs = new InputSignalChangedEventArgs((int)audioInModeChangedEvent.m_uiPortIndex, audioInModeChangedEvent.m_bValidSignal,
							audioInModeChangedEvent.m_bValidSignal ? NativeConverters.ToManaged(audioInModeChangedEvent.m_oAudioParams) : null, audioInModeChangedEvent.m_uiEventPairUid==0);
						priority = LowLevelFrontEndPriority.SourceChanged;
						break;
					case NativeMethods.Xmsl_Event.XmslEvent_NetClientSkipFrame:
						NativeMethods.Xmsl_NetClientSkipFrameEvent NetClientSkipFrameEvent =
							(NativeMethods.Xmsl_NetClientSkipFrameEvent)Marshal.PtrToStructure(eventData, typeof(NativeMethods.Xmsl_NetClientSkipFrameEvent));
						Log.Debug($"[XmslEventStats]: Event: {nameof(NativeMethods.Xmsl_NetClientSkipFrameEvent)}: {NetClientSkipFrameEvent}");
						break;
					case NativeMethods.Xmsl_Event.XmslEvent_MonitorHotPlugDetected:
						NativeMethods.Xmsl_MonitorHotPlugDetectedEvent monitorHotPlugDetectedEvent =
							(NativeMethods.Xmsl_MonitorHotPlugDetectedEvent)Marshal.PtrToStructure(eventData, typeof(NativeMethods.Xmsl_MonitorHotPlugDetectedEvent));
						// The port-to-VoutId map is updated on the callback thread before the
						// event is queued. GetVideoOutId therefore already returns the new id by
						// the time MonitorHotPlugDetected handlers run.
						lock (lowLevelDataSyncLock)
						{
							videoOutIdByPortIndex[(int)monitorHotPlugDetectedEvent.m_oVoutId.m_uiVoutIndex] = monitorHotPlugDetectedEvent.m_oVoutId;
						}
						xmslEventArgs = new XMSLMonitorHotPlugDetectedEventArgs(monitorHotPlugDetectedEvent.m_bPlugged,
							monitorHotPlugDetectedEvent.m_oVoutId.m_uiVoutIndex, monitorHotPlugDetectedEvent.m_oVoutId);
						priority = LowLevelFrontEndPriority.MonitorHotPlug;
						break;
					case NativeMethods.Xmsl_Event.XmslEvent_NewContentKey:
						NativeMethods.Xmsl_NewContentKeyEvent newContentKeyEvent = (NativeMethods.Xmsl_NewContentKeyEvent)Marshal.PtrToStructure(eventData, typeof(NativeMethods.Xmsl_NewContentKeyEvent));
						// IPAddress(Int64) takes the least significant byte as the first octet, so
						// a value of 0x0100007F gives 127.0.0.1.
						IPAddress ipAddress = new IPAddress(newContentKeyEvent.m_uiIpAddress);
						xmslEventArgs = new XMSLNewContentKeyEventArgs(newContentKeyEvent.m_auiContentKey, ipAddress);
						priority = LowLevelFrontEndPriority.ContentKey;
						break;
					case NativeMethods.Xmsl_Event.XmslEvent_NewContentKeyIPv6:
						NativeMethods.Xmsl_NewContentKeyIPv6Event newContentKeyIpV6Event = (NativeMethods.Xmsl_NewContentKeyIPv6Event)Marshal.PtrToStructure(eventData, typeof(NativeMethods.Xmsl_NewContentKeyIPv6Event));
						IPAddress ipAddressV6 = IPAddress.Parse(newContentKeyIpV6Event.m_szIPv6Addr);
						xmslEventArgs = new XMSLNewContentKeyEventArgs(newContentKeyIpV6Event.m_auiContentKey, ipAddressV6);
						priority = LowLevelFrontEndPriority.ContentKey;
						break;
					case NativeMethods.Xmsl_Event.XmslEvent_InvalidateContentKey:
						NativeMethods.Xmsl_InvalidateContentKeyEvent invalidateContentKeyEvent =
							(NativeMethods.Xmsl_InvalidateContentKeyEvent)Marshal.PtrToStructure(eventData, typeof(NativeMethods.Xmsl_InvalidateContentKeyEvent));
						xmslEventArgs = new XMSLInvalidateContentKeyEventArgs(IPAddress.Parse(invalidateContentKeyEvent.m_szIpAddress));
						priority = LowLevelFrontEndPriority.ContentKey;
						break;
					case NativeMethods.Xmsl_Event.XmslEvent_LatencyStat:
						NativeMethods.Xmsl_LatencyStatEvent latencyStatEvent =
							(NativeMethods.Xmsl_LatencyStatEvent)Marshal.PtrToStructure(eventData, typeof(NativeMethods.Xmsl_LatencyStatEvent));
						Log.Debug($"[XmslEventStats]: Event: {nameof(NativeMethods.Xmsl_Event.XmslEvent_LatencyStat)}: Latency={latencyStatEvent.m_uiLatencyUsec}us");
						xmslEventArgs = new XMSLLatencyStatEventArg(latencyStatEvent.m_hModule, latencyStatEvent.m_uiLatencyUsec);
						priority = LowLevelFrontEndPriority.LatencyStats;
						break;
					case NativeMethods.Xmsl_Event.XmslEvent_AudioGlitch:
						NativeMethods.Xmsl_AudioGlitchEvent audioGlitchEvent =
							(NativeMethods.Xmsl_AudioGlitchEvent)Marshal.PtrToStructure(eventData, typeof(NativeMethods.Xmsl_AudioGlitchEvent));
						Log.Debug($"[XmslEventStats]: Event: Xmsl_AudioGlitchEvent: module eventArgs h{audioGlitchEvent.m_hModule}, " +
						 $"count = {audioGlitchEvent.m_uiNbSamplesDropped}");
						xmslEventArgs = new XMSLAudioGlitchedEventArgs(audioGlitchEvent);
						priority = LowLevelFrontEndPriority.LatencyStats;
						break;
					case NativeMethods.Xmsl_Event.XmslEvent_FrameSkipped:
						NativeMethods.Xmsl_FrameSkippedEvent frameSkippedEvent =
							(NativeMethods.Xmsl_FrameSkippedEvent)Marshal.PtrToStructure(eventData, typeof(NativeMethods.Xmsl_FrameSkippedEvent));
						Log.Debug($"[XmslEventStats]: Event: {nameof(NativeMethods.Xmsl_Event.XmslEvent_FrameSkipped)}: module eventArgs h{frameSkippedEvent.m_hModule}, " +
						 $"count = {frameSkippedEvent.m_uiSkipCount}");
						xmslEventArgs = new XMSLSkipFrameEventArgs(frameSkippedEvent.m_hModule);
						priority = LowLevelFrontEndPriority.LatencyStats;
						break;
					case NativeMethods.Xmsl_Event.XmslEvent_SelectUsbFocus:
						NativeMethods.Xmsl_SelectUsbFocusEvent usbFocusEvent =
							(NativeMethods.Xmsl_SelectUsbFocusEvent)Marshal.PtrToStructure(eventData, typeof(NativeMethods.Xmsl_SelectUsbFocusEvent));
						xmslEventArgs = new XMSLSelectUsbFocusEventArgs(usbFocusEvent.szServerIpAddr);
						priority = LowLevelFrontEndPriority.USB;
						break;
					case NativeMethods.Xmsl_Event.XmslEvent_ReceiveUsbHotkey:
						NativeMethods.Xmsl_ReceiveUsbHotkeyEvent hotKeyEvent =
							(NativeMethods.Xmsl_ReceiveUsbHotkeyEvent)Marshal.PtrToStructure(eventData, typeof(NativeMethods.Xmsl_ReceiveUsbHotkeyEvent));
						xmslEventArgs = new XMSLReceiveUsbHotkeyEventArgs(NativeConverters.ToManaged(hotKeyEvent.m_uiHotkey));
						priority = LowLevelFrontEndPriority.USB;
						break;
					case NativeMethods.Xmsl_Event.XmslEvent_UsbHostConnected:
						NativeMethods.Xmsl_UsbHostConnectedEvent hostConnectedEvent =
							(NativeMethods.Xmsl_UsbHostConnectedEvent)Marshal.PtrToStructure(eventData, typeof(NativeMethods.Xmsl_UsbHostConnectedEvent));
						xmslEventArgs = new XMSLUsbHostConnectedEventArgs(hostConnectedEvent.m_bConnected);
						priority = LowLevelFrontEndPriority.USB;
						break;
					case NativeMethods.Xmsl_Event.XmslEvent_FirstFrameReady:
						NativeMethods.Xmsl_FirstFrameReadyEvent firstFrameReadyEvent =
							(NativeMethods.Xmsl_FirstFrameReadyEvent)Marshal.PtrToStructure(eventData, typeof(NativeMethods.Xmsl_FirstFrameReadyEvent));
						xmslEventArgs = new XMSLFirstFrameReadyEventArgs(firstFrameReadyEvent.m_hModule, firstFrameReadyEvent.m_uiInputIndex,
							firstFrameReadyEvent.m_uiTimestampUsec);
						priority = LowLevelFrontEndPriority.FirstFrameReady;
						break;
					case NativeMethods.Xmsl_Event.XmslEvent_VinCableDetected:
						NativeMethods.Xmsl_VinCableDetectedEvent vinCableDetectedEvent =
							(NativeMethods.Xmsl_VinCableDetectedEvent)Marshal.PtrToStructure(eventData, typeof(NativeMethods.Xmsl_VinCableDetectedEvent));
						xmslEventArgs = new XMSLVinCableDetectedEventArgs(vinCableDetectedEvent.m_bPlugged, vinCableDetectedEvent.m_uiPortIndex);
						priority = LowLevelFrontEndPriority.VinCableDetect;
						break;
					case NativeMethods.Xmsl_Event.XmslEvent_AnalogAoutCableDetected:
						NativeMethods.Xmsl_AnalogAoutCableDetectedEvent analogAoutCableDetectedEvent =
							(NativeMethods.Xmsl_AnalogAoutCableDetectedEvent)Marshal.PtrToStructure(eventData, typeof(NativeMethods.Xmsl_AnalogAoutCableDetectedEvent));
						xmslEventArgs = new XMSLAnalogAoutCableDetectedEventArgs(analogAoutCableDetectedEvent.m_bPlugged, analogAoutCableDetectedEvent.m_uiPortIndex);
						priority = LowLevelFrontEndPriority.AudioOutCableDetect;
						break;
					case NativeMethods.Xmsl_Event.XmslEvent_TooManyUsbDevices:
						NativeMethods.Xmsl_TooManyUsbDevicesEvent usbDevicesEvent =
							(NativeMethods.Xmsl_TooManyUsbDevicesEvent)Marshal.PtrToStructure(eventData, typeof(NativeMethods.Xmsl_TooManyUsbDevicesEvent));
						xmslEventArgs = new XMSLTooManyUsbDevicesEventArgs(usbDevicesEvent.m_szRxIpAddress, usbDevicesEvent.m_szBusId);
						priority = LowLevelFrontEndPriority.USB;
						break;
					case NativeMethods.Xmsl_Event.XmslEvent_UsbDigitizerTouched:
						NativeMethods.Xmsl_UsbDigitizerTouchedEvent usbDigitizerTouchedEvent =
							(NativeMethods.Xmsl_UsbDigitizerTouchedEvent)Marshal.PtrToStructure(eventData, typeof(NativeMethods.Xmsl_UsbDigitizerTouchedEvent));
						xmslEventArgs = new XMSLUsbDigitizerTouchedEventArgs(usbDigitizerTouchedEvent.m_szBusId);
						priority = LowLevelFrontEndPriority.USB;
						break;
					case NativeMethods.Xmsl_Event.XmslEvent_NetClientConnected:
					case NativeMethods.Xmsl_Event.XmslEvent_NetClientConnectFailed:
					case NativeMethods.Xmsl_Event.XmslEvent_NetClientDisconnected:
						NativeMethods.Xmsl_NetClientConnectionEvent netClientConnectionEvent =
							(NativeMethods.Xmsl_NetClientConnectionEvent)Marshal.PtrToStructure(eventData, typeof(NativeMethods.Xmsl_NetClientConnectionEvent));
						NetClientConnectionState connectionState = eventId == NativeMethods.Xmsl_Event.XmslEvent_NetClientConnected ?
							NetClientConnectionState.ConnectionSucceeded : eventId == NativeMethods.Xmsl_Event.XmslEvent_NetClientConnectFailed ?
							NetClientConnectionState.ConnectionFailed : eventId == NativeMethods.Xmsl_Event.XmslEvent_NetClientDisconnected ?
							NetClientConnectionState.DisconnectionSucceeded : NetClientConnectionState.Uninitialized;

						xmslEventArgs = new XMSLNetClientConnectionEventArgs(netClientConnectionEvent.m_hNetServerModule,
							connectionState, netClientConnectionEvent.m_szClientIpAddress, netClientConnectionEvent.m_szClientNodeName);
						priority = LowLevelFrontEndPriority.NetClientConnection;
						break;
					case NativeMethods.Xmsl_Event.XmslEvent_AddLocalUsbDevice:
					case NativeMethods.Xmsl_Event.XmslEvent_RemoveLocalUsbDevice:
						NativeMethods.Xmsl_LocalUsbDeviceEvent usbDeviceEvent =
							(NativeMethods.Xmsl_LocalUsbDeviceEvent)Marshal.PtrToStructure(eventData, typeof(NativeMethods.Xmsl_LocalUsbDeviceEvent));
						xmslEventArgs = new XMSLLocalUsbDeviceEventArgs(eventId == NativeMethods.Xmsl_Event.XmslEvent_AddLocalUsbDevice,
							usbDeviceEvent.m_eType, usbDeviceEvent.m_szBusId);
						priority = LowLevelFrontEndPriority.LocalUsbDevice;
						break;
					case NativeMethods.Xmsl_Event.XmslEvent_HardwareMalfunction:
						xmslEventArgs = new XMSLHardwareMalfunctionEventArgs();
						priority = LowLevelFrontEndPriority.HardwareMalfunction;
						break;
					case NativeMethods.Xmsl_Event.XmslEvent_VirtualUsbDeviceIdle:
						NativeMethods.Xmsl_VirtualUsbDeviceIdleEvent idleEvent =
							(NativeMethods.Xmsl_VirtualUsbDeviceIdleEvent)Marshal.PtrToStructure(eventData, typeof(NativeMethods.Xmsl_VirtualUsbDeviceIdleEvent));
						xmslEventArgs = new XMSLVirtualUsbDeviceIdleEventArgs(idleEvent.m_uiIdleTimeSec);
						priority = LowLevelFrontEndPriority.LocalUsbDevice;
						break;
					case NativeMethods.Xmsl_Event.XmslEvent_RxUsbFocusSelected:
						NativeMethods.Xmsl_RxUsbFocusSelectedEvent rxEvent =
							(NativeMethods.Xmsl_RxUsbFocusSelectedEvent)Marshal.PtrToStructure(eventData, typeof(NativeMethods.Xmsl_RxUsbFocusSelectedEvent));
						xmslEventArgs = new XMSLRxUsbFocusSelectedEventArgs(rxEvent.m_bSelected);
						priority = LowLevelFrontEndPriority.LocalUsbDevice;
						break;
					case NativeMethods.Xmsl_Event.XmslEvent_EndTransitIn:
						break;
					case NativeMethods.Xmsl_Event.XmslEvent_EndTransitOut:
						break;
					default:
						Log.Warn($"Low-level callback received un-handled event ID: {eventId}");
						break;
				}

				if (xmslEventArgs != null)
				{
					// Content-key events bypass the prioritised queue and go to their own
					// collection and thread. The null check covers the window after that thread's
					// finally block has discarded the collection.
					if (priority == LowLevelFrontEndPriority.ContentKey && lowLevelContentKeyEventCollection != null) // Content Key starts here
					{
						try
						{
							// Adding after CompleteAdding throws InvalidOperationException, and
							// adding after the consumer thread disposed the collection throws
							// ObjectDisposedException, which derives from it. Both land in this
							// catch, so a key event that arrives during shutdown is logged and
							// dropped.
							lowLevelContentKeyEventCollection.Add(xmslEventArgs);
							Log.Debug($"[ContentKey]: Queuing {xmslEventArgs.GetType().Name}: {xmslEventArgs}");
						}
						catch (InvalidOperationException)
						{
							Log.Debug($"[ContentKey]: Unable to queue {xmslEventArgs.GetType().Name}: {xmslEventArgs} -  queue is closed!");
						}
					}
					else if (lowLevelEventQueue != null) // Other low-level FE events starts here
					{
						// The queue depth is published after every enqueue.
						lowLevelEventQueue.EnqueueItem(xmslEventArgs, priority);
						WriterAccess.Instance.AddOrUpdate($"LowLevelFrontEnd.QueueCount", lowLevelEventQueue.Count);

						switch (eventId)
						{
							case NativeMethods.Xmsl_Event.XmslEvent_NetClientSkipFrame:
							case NativeMethods.Xmsl_Event.XmslEvent_LatencyStat:
							case NativeMethods.Xmsl_Event.XmslEvent_AudioGlitch:
							case NativeMethods.Xmsl_Event.XmslEvent_FrameSkipped:
								Log.Debug($"[XmslEventStats]: Queuing {xmslEventArgs.GetType().Name}: {xmslEventArgs}");
								break;
							default:
								Log.Debug($"[XmslEvent]: Queuing {xmslEventArgs.GetType().Name}: {xmslEventArgs}");
								break;
						}
					}
				}
			}
			catch (InvalidOperationException)
			{ }
			catch (Exception ex)
			{
				// Any exception other than InvalidOperationException is rethrown into the native
				// caller of this callback. That includes a FormatException from IPAddress.Parse on
				// a malformed address string.
				Log.Error($"LowLevelFrontEnd: low-level callback async handler crashed: propagating back to unmanaged code!", ex);
				throw;
			}
		}

		/// <summary>
		/// Obtains the CPU configuration from the device stats.
		/// </summary>
		/// <param name="deviceInformation">
		/// Obtains the device information, that way we know whether the CPU is inside or outside the XM2-580 or XH-400.
		/// </param>
		/// <returns>
		/// Enumeration representing the possible CPU configurations.
		/// </returns>
		private CPUConfiguration CPUConfigurationFromDeviceInfo(ref NativeMethods.Xmsl_DeviceInfo deviceInformation)
		{
			// Without an on-board system processor the result is None, whatever the
			// external-processor flag says.
			if (deviceInformation.m_bSysProcessorOnBoard)
			{
				// XM2
				if (!deviceInformation.m_bExtProcessorAvailable)
				{
					return CPUConfiguration.Internal;
				}
				return CPUConfiguration.External;
			}
			return CPUConfiguration.None;
		}

		/// <summary>
		/// Thread simply started from low-level class initialization, to process all the incoming low-level events
		/// asynchronously thanks to our wrapper callback and associated event queue.
		/// The thread waits for incoming event and process all of them from the queue (in a low-level event processing queue),
		/// then the thread goes to the low-level processing thread. to process all the low-level events from the queue.
		/// </summary>
		private void StartProcessLowLevelEventsThreads()
		{
			LowLevelFrontEndQueue<EventArgs> eventQueue = lowLevelEventQueue;
			Thread processLowLevelEventsThread = new Thread(new ThreadStart(() =>
			{
				try
				{
					ReactiveQueueEntry<EventArgs> entry;
					// This single thread raises every non-content-key event in queue order.
					// Handlers run here one at a time, and a slow handler delays all the others.
					while (eventQueue.Consume(out entry))
					{
						EventArgs xmslEventArgs = entry.Value;

						Type type = xmslEventArgs.GetType();
						// Statistics events are logged under a separate tag so their volume can be
						// told apart from state-change events.
						if (type == typeof(XMSLSkipFrameEventArgs) || type == typeof(XMSLLatencyStatEventArg) || type == typeof(XMSLAudioGlitchedEventArgs))
						{
							Log.Debug($"[XmslEventStats]: Consuming {type.Name}: {xmslEventArgs}");
						}
						else
						{
							Log.Debug($"[XmslEvent]: Consuming {type.Name}: {xmslEventArgs}");
						}

						try
						{
							if (xmslEventArgs is XMSLModuleReturnCodeEventArgs)
							{
								StoppedOnFailure?.Invoke(this, (XMSLModuleReturnCodeEventArgs)xmslEventArgs);
							}
							else if (xmslEventArgs is XMSLNetServerEventArgs)
							{
								NetServerIsReady?.Invoke(this, (XMSLNetServerEventArgs)xmslEventArgs);
							}
							else if (xmslEventArgs is XMSLFileOpenClosedEventArgs)
							{
								FileWriteOpenClosed?.Invoke(this, (XMSLFileOpenClosedEventArgs)xmslEventArgs);
							}
							else if (xmslEventArgs is InputSignalChangedEventArgs)
							{
								InputSignalChanged?.Invoke(this, (InputSignalChangedEventArgs)xmslEventArgs);
							}
							else if (xmslEventArgs is XMSLMonitorHotPlugDetectedEventArgs)
							{
								MonitorHotPlugDetected?.Invoke(this, (XMSLMonitorHotPlugDetectedEventArgs)xmslEventArgs);
							}
							else if (xmslEventArgs is XMSLLatencyStatEventArg)
							{
								LatencyStatisticsUpdated?.Invoke(this, (XMSLLatencyStatEventArg)xmslEventArgs);
							}
							else if (xmslEventArgs is XMSLAudioGlitchedEventArgs)
							{
								AudioGlitchDetected?.Invoke(this, (XMSLAudioGlitchedEventArgs)xmslEventArgs);
							}
							else if (xmslEventArgs is XMSLSkipFrameEventArgs)
							{
								FrameSkipped?.Invoke(this, (XMSLSkipFrameEventArgs)xmslEventArgs);
							}
							else if (xmslEventArgs is XMSLVinCableDetectedEventArgs)
							{
								VinCableDetected?.Invoke(this, (XMSLVinCableDetectedEventArgs)xmslEventArgs);
							}
							else if (xmslEventArgs is XMSLAnalogAoutCableDetectedEventArgs)
							{
								AnalogAoutCableDetected?.Invoke(this, (XMSLAnalogAoutCableDetectedEventArgs)xmslEventArgs);
							}
							else if (xmslEventArgs is XMSLReceiveUsbHotkeyEventArgs)
							{
								HotKeyPressed?.Invoke(this, (XMSLReceiveUsbHotkeyEventArgs)xmslEventArgs);
							}
							else if (xmslEventArgs is XMSLUsbHostConnectedEventArgs)
							{
								HostConnectivityChanged?.Invoke(this, (XMSLUsbHostConnectedEventArgs)xmslEventArgs);
							}
							else if (xmslEventArgs is XMSLSelectUsbFocusEventArgs)
							{
								UsbFocusChanged?.Invoke(this, (XMSLSelectUsbFocusEventArgs)xmslEventArgs);
							}
							else if (xmslEventArgs is XMSLFirstFrameReadyEventArgs)
							{
								FirstFrameIsReady?.Invoke(this, (XMSLFirstFrameReadyEventArgs)xmslEventArgs);
							}
							else if (xmslEventArgs is XMSLTooManyUsbDevicesEventArgs)
							{
								TooManyUsbDevicesConnected?.Invoke(this, (XMSLTooManyUsbDevicesEventArgs)xmslEventArgs);
							}
							else if (xmslEventArgs is XMSLUsbDigitizerTouchedEventArgs)
							{
								UsbDigitizerTouched?.Invoke(this, (XMSLUsbDigitizerTouchedEventArgs)xmslEventArgs);
							}
							else if (xmslEventArgs is XMSLNetClientConnectionEventArgs)
							{
								NetClientConnectionChanged?.Invoke(this, (XMSLNetClientConnectionEventArgs)xmslEventArgs);
							}
							else if (xmslEventArgs is XMSLLocalUsbDeviceEventArgs)
							{
								LocalUsbDeviceChanged?.Invoke(this, (XMSLLocalUsbDeviceEventArgs)xmslEventArgs);
							}
							else if (xmslEventArgs is XMSLHardwareMalfunctionEventArgs)
							{
								HardwareMalfunctionOccured?.Invoke(this, (XMSLHardwareMalfunctionEventArgs)xmslEventArgs);
							}
							else if (xmslEventArgs is XMSLVirtualUsbDeviceIdleEventArgs)
							{
								VirtualUsbDeviceIdleUpdated?.Invoke(this, (XMSLVirtualUsbDeviceIdleEventArgs)xmslEventArgs);
							}
							else if (xmslEventArgs is XMSLRxUsbFocusSelectedEventArgs)
							{
								RxUsbFocusSelected?.Invoke(this, (XMSLRxUsbFocusSelectedEventArgs)xmslEventArgs);
							}
							else
							{
								Log.Warn($"[XmslEvent]: Unknown event {entry} of type {entry.GetType()} - no processing done !");
							}
						}
						catch (Exception ex)
						{
							// A handler exception is logged and the loop moves on to the next
							// event, so one failing subscriber does not stop dispatch.
							Log.Error($"Exception occured while processing events", ex);
						}
					}
				}
				catch (InvalidOperationException)
				{ }
				catch (OperationCanceledException)
				{ }
			}));
			processLowLevelEventsThread.Name = "LowLev/ProcEvnt";
			processLowLevelEventsThread.IsBackground = true;

			Thread processLowLevelContentKeyEventsThread = new Thread(new ThreadStart(() =>
			{
				try
				{
					// GetConsumingEnumerable blocks until an item arrives and ends once
					// CompleteAdding has been called and the collection is empty.
					foreach (EventArgs xmslEventArgs in lowLevelContentKeyEventCollection.GetConsumingEnumerable())
					{
						Log.Debug($"[ContentKey] Consuming {xmslEventArgs?.GetType().Name}: {xmslEventArgs}");

						try
						{
							var newContentKeyHandler = xmslEventArgs as XMSLNewContentKeyEventArgs;
							if (newContentKeyHandler != null)
							{
								NewContentKey?.Invoke(this, newContentKeyHandler);
							}
							var invalidContentKeyHandler = xmslEventArgs as XMSLInvalidateContentKeyEventArgs;
							if (invalidContentKeyHandler != null)
							{
								ContentKeyInvalidated?.Invoke(this, invalidContentKeyHandler);
							}
						}
						catch (Exception ex)
						{
							const string errorMessage = "Exception occured while processing events.";
							Log.Error($"[ContentKey] {errorMessage}", ex);
							Log.Error($"{errorMessage}", ex);
						}
					}
				}
				catch (InvalidOperationException)
				{ }
				catch (OperationCanceledException)
				{ }
				catch (Exception ex)
				{
					const string errorMessage = "Exception occured while processing events.";
					Log.Error($"[ContentKey] {errorMessage}", ex);
					Log.Error($"{errorMessage}", ex);
				}
				finally
				{
					// The collection is disposed and nulled here rather than in Dispose. The
					// callback's null check then routes nothing further to it.
					lowLevelContentKeyEventCollection.Dispose();
					lowLevelContentKeyEventCollection = null;
				}
			}));
			processLowLevelContentKeyEventsThread.Name = "LowLev/ContKey";
			processLowLevelContentKeyEventsThread.IsBackground = true;

			// The event queue is captured above and the content-key thread reads its field on its
			// own, so both are started only once the queues have been built in the field
			// initialisers.
			processLowLevelContentKeyEventsThread.Start();
			processLowLevelEventsThread.Start();
		}

		/// <summary>
		/// Throws an exception if CreateSession() has not been executed before executing current call.
		/// </summary>
		/// <param name="callerName">
		/// Caller to use as context ; automatically set to caller's function name.
		/// </param>
		/// <exception cref="InvalidOperationException">
		/// CreateSession() has not been executed before current executing call.
		/// </exception>
		private void ThrowIfNoSessioninProgress([System.Runtime.CompilerServices.CallerMemberName] string callerName = "")
		{
			// Every session-data getter goes through here. It throws from construction until
			// StartSession succeeds, and again after Dispose resets the handle.
			if (sessionHandle == IntPtr.Zero)
			{
				throw new InvalidOperationException(callerName + " must not be called before CreateSession()");
			}
		}

		/// <summary>
		/// Set EDID settings.
		/// </summary>
		/// <param name="edidSettings">
		/// EDID settings to apply on the device.
		/// </param>
		/// <param name="decodeBudget">
		/// Maximum number of pixels per second.
		/// </param>
		/// <returns>
		/// <see cref="Result"/> containing <see cref="ResultValue"/>.
		/// </returns>
		public Result SetEdidSettings(Dictionary<int, EdidSettings> edidSettings, int decodeBudget)
		{
			// An empty settings map returns InvalidParameter before anything reaches the native
			// layer.
			if (edidSettings.IsNullOrEmpty())
			{
				return new Result(ResultValue.InvalidParameter);
			}

			Result result;

			NativeMethods.XtoEdid_EdidData edidData = NativeMethods.XtoEdid_EdidData.Populate();
			int edidSize = 0;
			foreach (var kvp in edidSettings)
			{
				bool hasEdidOverride = !kvp.Value.Information.Edid.SequenceEqual(EdidInformation.EmptyEDID);
				// A fixed port counts as connected even without an override EDID. It is then
				// reported connected with no EDID present.
				bool isDeviceConnected = hasEdidOverride || kvp.Value.IsFixed;
				byte[] edidBuffer = null;
				edidSize = hasEdidOverride ? kvp.Value.Information.Edid.Length : 0;

				// Only keys 0 to 3 map to connectors. Connectors missing from the map keep the
				// Populate() defaults.
				switch (kvp.Key)
				{
					case 0:
						edidData.m_bIsMonitorConnected0 = isDeviceConnected;
						edidData.m_bIsEdidPresentOnConnector0 = hasEdidOverride;
						edidBuffer = edidData.m_auiEdidDataConnector0;
						break;
					case 1:
						edidData.m_bIsMonitorConnected1 = isDeviceConnected;
						edidData.m_bIsEdidPresentOnConnector1 = hasEdidOverride;
						edidBuffer = edidData.m_auiEdidDataConnector1;
						break;
					case 2:
						edidData.m_bIsMonitorConnected2 = isDeviceConnected;
						edidData.m_bIsEdidPresentOnConnector2 = hasEdidOverride;
						edidBuffer = edidData.m_auiEdidDataConnector2;
						break;
					case 3:
						edidData.m_bIsMonitorConnected3 = isDeviceConnected;
						edidData.m_bIsEdidPresentOnConnector3 = hasEdidOverride;
						edidBuffer = edidData.m_auiEdidDataConnector3;
						break;
				}

				// Copy the EDID information to the native structure
				if (isDeviceConnected && hasEdidOverride)
				{
					// The copy needs a connector buffer, so an override under a key outside 0 to 3
					// throws ArgumentNullException. An EDID longer than the native array throws
					// ArgumentException.
					Buffer.BlockCopy(kvp.Value.Information.Edid, 0, edidBuffer, 0, edidSize);
				}
			}

			// The budget is reinterpreted as unsigned, so -1 would become 4294967295.
			edidData.m_uiDecoderLimit = (uint)decodeBudget;

			// Log the EDID before modifying it
			Log.Info(string.Empty);
			Log.Info("Applying Edid:");
			Log.Info(edidData.ToString());

			Log.Info($"{nameof(NativeMethods.XtoEdid_FilterAndApplyEdid)} starting...");
			// applyToDevice true writes the filtered EDIDs to the hardware. FilterEdids makes the
			// same call with false as a dry run.
			bool result1 = NativeMethods.XtoEdid_FilterAndApplyEdid(ref edidData, applyToDevice: true);
			if (result1)
			{
				result = new Result(ResultValue.Success);
				Log.Info($"{nameof(NativeMethods.XtoEdid_FilterAndApplyEdid)} succeeded");
			}
			else
			{
				Log.Fatal($"Solnerel_SetEdidOverride returned {result1}.");
				Log.Fatal($"{nameof(NativeMethods.XtoEdid_FilterAndApplyEdid)} failed");
				result = new Result(ResultValue.EdidFilteringFailed);
			}

			return result;
		}

		/// <summary>
		/// Get current EDID settings.
		/// </summary>
		/// <param name="videoInputCount">
		/// Video input count.
		/// </param>
		/// <returns>
		/// All EDID settings keyed by corresponding device output connector index.
		/// </returns>
		public Dictionary<int, EdidSettings> GetEdidSettings(int videoInputCount)
		{
			Dictionary<int, EdidSettings> result = new Dictionary<int, EdidSettings>();
			var edidBuffer = NativeMethods.XtoEdid_EdidData.Populate();
			bool getEdidResult = NativeMethods.XtoEdid_GetCurrentEdid(ref edidBuffer);
			for (int portIndex = 0; portIndex < videoInputCount; portIndex++)
			{
				EdidSettings edidSetting = null;
				// If the native read fails, every requested port gets an empty-EDID entry and no
				// index check is made.
				if (getEdidResult == true)
				{
					bool isDeviceConnected;
					bool isEdidAvailableOnConnector;
					byte[] currentBuffer;

					switch (portIndex)
					{
						case 0:
							isDeviceConnected = edidBuffer.m_bIsMonitorConnected0;
							isEdidAvailableOnConnector = edidBuffer.m_bIsEdidPresentOnConnector0;
							currentBuffer = edidBuffer.m_auiEdidDataConnector0;
							break;
						case 1:
							isDeviceConnected = edidBuffer.m_bIsMonitorConnected1;
							isEdidAvailableOnConnector = edidBuffer.m_bIsEdidPresentOnConnector1;
							currentBuffer = edidBuffer.m_auiEdidDataConnector1;
							break;
						case 2:
							isDeviceConnected = edidBuffer.m_bIsMonitorConnected2;
							isEdidAvailableOnConnector = edidBuffer.m_bIsEdidPresentOnConnector2;
							currentBuffer = edidBuffer.m_auiEdidDataConnector2;
							break;
						case 3:
							isDeviceConnected = edidBuffer.m_bIsMonitorConnected3;
							isEdidAvailableOnConnector = edidBuffer.m_bIsEdidPresentOnConnector3;
							currentBuffer = edidBuffer.m_auiEdidDataConnector3;
							break;
						default:
							// A videoInputCount above 4 throws at index 4, but only when the
							// native read succeeded.
							throw new InvalidDataException(System.String.Format("Index #{0} not supported by Solnerel product", portIndex));
					}

					// Get the maximum length we can process
					int edidSize = currentBuffer.Length;

					// The whole native array length is processed, not the monitor's EDID size, so
					// trailing bytes are included.
					byte[] bufferToProcess = new byte[edidSize];
					// An EDID is built only for a connected port whose EDID is present and differs
					// from the empty EDID.
					if (isDeviceConnected && isEdidAvailableOnConnector && !currentBuffer.SequenceEqual(EdidInformation.EmptyEDID))
					{
						Buffer.BlockCopy(currentBuffer, 0, bufferToProcess, 0, edidSize);

						edidSetting = BuildEdidSettingsFromEdidBuffer(bufferToProcess);
					}
				}

				// A port without a usable EDID still gets an entry, so the result always has keys
				// 0 to videoInputCount - 1.
				if (edidSetting == null)
				{
					edidSetting = new EdidSettings
					{
						Information = new EdidInformation(Types.EdidInformation.EmptyEDID)
					};
				}
				result.Add(portIndex, edidSetting);
			}
			return result;
		}

		/// <summary>
		/// Updates Audio presence settings for current EDIDs
		/// </summary>
		public void UpdateAudioEdidSettings(EdidInformation edidInformation)
		{
			//don't waste time in case of invalid edid
			if (edidInformation?.Edid?.SequenceEqual(EdidInformation.EmptyEDID) ?? true)
			{
				// A null EdidInformation, a null Edid or the empty EDID all end here with no
				// native call.
				return;
			}

			if (GetAudioPresence(edidInformation.Edid, out bool currentIsAudioPresent, out var edidBuffer))
			{
				String apiName = System.String.Empty;
				bool isSuccess = false;
				// Audio is added or removed according to the requested IsAudioPresent, not the
				// state the EDID currently reports.
				if (edidInformation.IsAudioPresent)
				{
					isSuccess = NativeMethods.XtoEdid_AddEdidAudio(ref edidBuffer);
					apiName = nameof(NativeMethods.XtoEdid_AddEdidAudio);
				}
				else
				{
					isSuccess = NativeMethods.XtoEdid_RemoveEdidAudio(ref edidBuffer);
					apiName = nameof(NativeMethods.XtoEdid_RemoveEdidAudio);
				}

				if (System.String.IsNullOrWhiteSpace(apiName))
				{
					Log.Debug("Nothing changed.");
					return;
				}

				if (isSuccess)
				{
					// On success the caller's Edid array is overwritten in place, for its own
					// length only.
					Buffer.BlockCopy(edidBuffer.m_auiEdidData, 0, edidInformation.Edid, 0, edidInformation.Edid.Length);
				}

				Log.Debug($"{apiName} executed with {(isSuccess ? "success" : "failure")}.");
				return;
			}

			Log.Debug($"{nameof(NativeMethods.XtoEdid_IsAudioSupported)} failed.");
		}

		private EdidSettings BuildEdidSettingsFromEdidBuffer(byte[] edidBuffer)
		{
			if (edidBuffer != null && edidBuffer.Length == 0)
			{
				return null;
			}

			string modelName;
			string manufacturerName;
			string serialNumber;
			Types.VideoMode recommendedMode;
			bool isAudioPresent;
			// A parse failure still yields settings, with empty names and a default mode. Only an
			// empty array returns null.
			ExtractInfoFromEdidBuffer(edidBuffer, out modelName, out manufacturerName, out serialNumber, out recommendedMode, out isAudioPresent);

			return new EdidSettings
			{
				Information = new EdidInformation(edidBuffer)
				{
					Manufacturer = manufacturerName,
					Model = modelName,
					RecommendedMode = recommendedMode,
					SerialNumber = serialNumber,
					IsAudioPresent = isAudioPresent
				}
			};
		}

		/// <summary>
		/// Filter Edids.
		/// </summary>
		/// <param name="edidByPortIndex">
		/// EDID information keyd by device connector index.
		/// </param>
		/// <param name="decodeBudget">
		/// Limit decode budget based on decoder throughput.
		/// </param>
		/// <param name="filteredEdidByPortIndex">
		/// Resulting EDID after filtering.
		/// </param>
		/// <returns>
		/// True if resulting EDID succeeded to filter otherwise false.
		/// </returns>
		public bool FilterEdids(Dictionary<int, byte[]> edidByPortIndex, int decodeBudget, out Dictionary<int, byte[]> filteredEdidByPortIndex)
		{
			// A null map gives false and a null output. Null entries inside the map are skipped.
			filteredEdidByPortIndex = null;
			if (edidByPortIndex == null)
			{
				return false;
			}

			NativeMethods.XtoEdid_EdidData edidData = NativeMethods.XtoEdid_EdidData.Populate();
			int edidSize = 0;
			foreach (var kvp in edidByPortIndex)
			{
				byte[] edidBuffer = kvp.Value;

				if (edidBuffer != null)
				{
					// Unlike SetEdidSettings, connected here simply means a non-empty EDID was
					// supplied. There is no fixed-port case.
					bool hasEdidOverride = !edidBuffer.SequenceEqual(EdidInformation.EmptyEDID);
					edidSize = edidBuffer.Length;
					byte[] bufferOut = null;

					switch (kvp.Key)
					{
						case 0:
							edidData.m_bIsMonitorConnected0 = hasEdidOverride;
							edidData.m_bIsEdidPresentOnConnector0 = hasEdidOverride;
							bufferOut = edidData.m_auiEdidDataConnector0;
							break;
						case 1:
							edidData.m_bIsMonitorConnected1 = hasEdidOverride;
							edidData.m_bIsEdidPresentOnConnector1 = hasEdidOverride;
							bufferOut = edidData.m_auiEdidDataConnector1;
							break;
						case 2:
							edidData.m_bIsMonitorConnected2 = hasEdidOverride;
							edidData.m_bIsEdidPresentOnConnector2 = hasEdidOverride;
							bufferOut = edidData.m_auiEdidDataConnector2;
							break;
						case 3:
							edidData.m_bIsMonitorConnected3 = hasEdidOverride;
							edidData.m_bIsEdidPresentOnConnector3 = hasEdidOverride;
							bufferOut = edidData.m_auiEdidDataConnector3;
							break;
					}

					// Copy the EDID information to the native structure
					if (hasEdidOverride)
					{
						Buffer.BlockCopy(edidBuffer, 0, bufferOut, 0, edidSize);
					}
				}
			}

			edidData.m_uiDecoderLimit = (uint)decodeBudget;

			bool result = NativeMethods.XtoEdid_FilterAndApplyEdid(ref edidData, applyToDevice: false);
			if (result)
			{
				// Only connectors the filter marks as present appear in the output, so the result
				// can hold fewer keys than the input.
				filteredEdidByPortIndex = new Dictionary<int, byte[]>();

				if (edidData.m_bIsEdidPresentOnConnector0)
				{
					filteredEdidByPortIndex[0] = edidData.m_auiEdidDataConnector0;
				}
				if (edidData.m_bIsEdidPresentOnConnector1)
				{
					filteredEdidByPortIndex[1] = edidData.m_auiEdidDataConnector1;
				}
				if (edidData.m_bIsEdidPresentOnConnector2)
				{
					filteredEdidByPortIndex[2] = edidData.m_auiEdidDataConnector2;
				}
				if (edidData.m_bIsEdidPresentOnConnector3)
				{
					filteredEdidByPortIndex[3] = edidData.m_auiEdidDataConnector3;
				}

				Log.Info($"{nameof(NativeMethods.XtoEdid_FilterAndApplyEdid)} succeeded");
				return true;
			}
			else
			{
				Log.Info($"{nameof(NativeMethods.XtoEdid_FilterAndApplyEdid)} failed");
				return false;
			}
		}

		/// <summary>
		/// Gets the power recovery policy of the Solnerel.
		/// </summary>
		/// <returns>
		/// Returns the power recovery policy that is currently set in the Solnerel.
		/// If there is an issue in retrieving the value then null is returned.
		/// </returns>
		public PowerRecoveryPolicy GetPowerRecoveryPolicy()
		{
			PowerRecoveryPolicy policy = 0;
			NativeMethods.LBoard_CustomCall_AutoRestartBehaviorState arForm = new NativeMethods.LBoard_CustomCall_AutoRestartBehaviorState();
			// The state is seeded before the call and is overwritten only on success.
			arForm.m_eAutoRestartBehavior = NativeMethods.AutoRestartBehavior.GoToLastRecordedState;
			// The struct size is passed so the native call knows how large the output buffer is.
			NativeMethods.LStatus returnCode = NativeMethods.LBoard_CustomCall_GetAutoRestartBehaviorState(deviceHandle, NativeMethods.LBoardCustomCallID.GetAutoRestartBehaviorState, IntPtr.Zero,
				0, ref arForm, (uint)Marshal.SizeOf(arForm));

			// A negative LStatus is a failure. Zero and positive values are accepted, and a
			// failure leaves the policy at 0.
			if (returnCode >= 0)
			{
				policy = NativeConverters.ToManaged(arForm.m_eAutoRestartBehavior);
			}
			else
			{
				Log.Warn($"{nameof(GetPowerRecoveryPolicy)} returned {returnCode}.");
			}

			return policy;
		}

		/// <summary>
		/// Updates power button state.
		/// </summary>
		/// <param name="enable">
		/// Set to true to enable the button, set to false to disable the button.
		/// </param>
		/// <returns>
		/// True if the update succeeds, false if it does not.
		/// </returns>
		public bool SetPowerButtonState(bool enable)
		{
			bool result = true;

			NativeMethods.LBoard_CustomCall_PowerDownButtonEnableState powerButtonState = new NativeMethods.LBoard_CustomCall_PowerDownButtonEnableState();
			powerButtonState.m_bPowerDownButtonEnable = enable;
			NativeMethods.LStatus returnCode = NativeMethods.LBoard_CustomCall_SetPowerDownButtonEnableState(deviceHandle, NativeMethods.LBoardCustomCallID.SetPowerDownButtonEnableState,
				ref powerButtonState, (uint)Marshal.SizeOf(powerButtonState), IntPtr.Zero, 0);

			if (returnCode < 0)
			{
				result = false;
				Log.Error($"{nameof(NativeMethods.LBoard_CustomCall_SetPowerDownButtonEnableState)} returned {returnCode}.");
			}

			return result;
		}

		/// <summary>
		/// Gets the power button state of the Solnerel.
		/// </summary>
		/// <returns>
		/// Returns the power button state.
		/// If there is an issue in retrieving the value, then the value true is returned.
		/// </returns>
		public bool IsPowerButtonEnabled()
		{
			bool result = true;		// The power button is active by default so assume its active unless told otherwise.
			NativeMethods.LBoard_CustomCall_PowerDownButtonEnableState powerButtonState = new NativeMethods.LBoard_CustomCall_PowerDownButtonEnableState();
			powerButtonState.m_bPowerDownButtonEnable = false;
			NativeMethods.LStatus returnCode = NativeMethods.LBoard_CustomCall_GetPowerDownButtonEnableState(deviceHandle, NativeMethods.LBoardCustomCallID.GetPowerDownButtonEnableState,
				IntPtr.Zero, 0, ref powerButtonState, (uint)Marshal.SizeOf(powerButtonState));

			if (returnCode >= 0)
			{
				result = powerButtonState.m_bPowerDownButtonEnable;
			}
			else
			{
				Log.Error($"{nameof(NativeMethods.LBoard_CustomCall_GetPowerDownButtonEnableState)} returned {returnCode}.");
			}

			return result;
		}

		/// <summary>
		/// Updates Wake On Lan state.
		/// </summary>
		/// <param name="enable">
		/// Set to true to enable the button, set to false to disable the button.
		/// </param>
		/// <returns>
		/// True if the update succeeds, false if it does not.
		/// </returns>
		public bool SetWakeOnLanState(bool enable)
		{
			bool result = true;

			NativeMethods.LBoard_CustomCall_WakeOnLanEnableState state = new NativeMethods.LBoard_CustomCall_WakeOnLanEnableState();
			state.bWakeOnLanEnable = enable;
			NativeMethods.LStatus returnCode = NativeMethods.LBoard_CustomCall_SetWakeOnLanEnableState(deviceHandle, NativeMethods.LBoardCustomCallID.SetWakeOnLanEnableState,
				ref state, (uint)Marshal.SizeOf(state), IntPtr.Zero, 0);

			if (returnCode < 0)
			{
				result = false;
				Log.Error($"{nameof(NativeMethods.LBoard_CustomCall_SetWakeOnLanEnableState)}({enable}) returned {returnCode}.");
			}

			return result;
		}

		/// <summary>
		/// Gets the Wake On Lan state.
		/// </summary>
		/// <returns>
		/// Returns the Wake On Lan state.
		/// If there is an issue in retrieving the value then the value false is returned.
		/// </returns>
		public bool IsWakeOnLanEnabled()
		{
			bool result = false; //Per the control spec, the default state of WOL is false

			NativeMethods.LBoard_CustomCall_WakeOnLanEnableState state = new NativeMethods.LBoard_CustomCall_WakeOnLanEnableState();
			state.bWakeOnLanEnable = false;
			NativeMethods.LStatus returnCode = NativeMethods.LBoard_CustomCall_GetWakeOnLanEnableState(deviceHandle, NativeMethods.LBoardCustomCallID.GetWakeOnLanEnableState,
				IntPtr.Zero, 0, ref state, (uint)Marshal.SizeOf(state));

			if (returnCode >= 0)
			{
				result = state.bWakeOnLanEnable;
			}
			else
			{
				Log.Error($"{nameof(NativeMethods.LBoard_CustomCall_GetWakeOnLanEnableState)} returned {returnCode}.");
			}

			return result;
		}

		/// <summary>
		/// Updates power recovery policy.
		/// </summary>
		/// <param name="policy">
		/// The policy.
		/// </param>
		/// <returns>
		/// True if the update succeeds, false if it does not.
		/// </returns>
		public bool SetPowerRecoveryPolicy(PowerRecoveryPolicy policy)
		{
			// 0 is rejected without a native call. It is also the value GetPowerRecoveryPolicy
			// returns on failure, so that value cannot be written back.
			if (policy == 0)
			{
				return false;
			}

			bool result = true;

			NativeMethods.LBoard_CustomCall_AutoRestartBehaviorState arForm = new NativeMethods.LBoard_CustomCall_AutoRestartBehaviorState();
			arForm.m_eAutoRestartBehavior = NativeConverters.ToNative(policy);
			NativeMethods.LStatus returnCode = NativeMethods.LBoard_CustomCall_SetAutoRestartBehaviorState(deviceHandle, NativeMethods.LBoardCustomCallID.SetAutoRestartBehaviorState,
				ref arForm, (uint)Marshal.SizeOf(arForm), IntPtr.Zero, 0);

			if (returnCode < 0)
			{
				result = false;
				Log.Error($"{nameof(NativeMethods.LBoard_CustomCall_SetAutoRestartBehaviorState)} returned {returnCode}.");
			}

			return result;
		}

		public void IgnoreFailSecureErrors(bool ignore)
		{
			if (ignore)
			{
				// Clearing drops failure events already queued, and blocking stops new ones until
				// UnblockPriority. The queue is null after Dispose, so this must be called before
				// it.
				lowLevelEventQueue.ClearAndBlockPriority(LowLevelFrontEndPriority.Failure);
				lowLevelEventQueue.ClearAndBlockPriority(LowLevelFrontEndPriority.FailSecureLink);
				lowLevelEventQueue.ClearAndBlockPriority(LowLevelFrontEndPriority.FailSecureSession);
			}
			else
			{
				lowLevelEventQueue.UnblockPriority(LowLevelFrontEndPriority.Failure);
				lowLevelEventQueue.UnblockPriority(LowLevelFrontEndPriority.FailSecureLink);
				lowLevelEventQueue.UnblockPriority(LowLevelFrontEndPriority.FailSecureSession);
			}
		}

		public void ForceSecureLinkError()
		{
		}

		public void ForceSecureSessionError()
		{
		}

		public void CreateError(UInt64 moduleHandle, LowLevelReturnCode errorCode)
		{
		}

		/// <summary>
		/// Replicates the EDID information across all channels.
		/// </summary>
		/// <param name="outputInformation">Output information which will have its EDID replicated to all channels.</param>
		/// <returns>A list of output information for the individual channels.</returns>
		public Dictionary<int, OutputInformation> ReplicateEdid(OutputInformation outputInformation)
		{
			// If the size is not currently large enough, then return an empty list.
			if (outputInformation?.Video?.Edid?.Length < 127)
			{
				// An EDID shorter than 127 bytes gives an empty map. A null info, video or EDID
				// does not match this test, and it gives four null entries.
				return new Dictionary<int, OutputInformation>();
			}

			int serialNumberOffset = 12;
			int firstChecksumOffset = 127; // 0x7F

			Dictionary<int, OutputInformation> replicatedOutputInformation = new Dictionary<int, OutputInformation>();
			// Cycle through all input ports and replicate output information with a unique serial number
			for (int portIndex = 0; portIndex < 4; portIndex++)
			{
				// Each port gets its own deep clone, so the edits below touch neither the source
				// nor the other ports.
				OutputInformation outputInformationClone = (outputInformation?.DeepClone() as OutputInformation);
				if (outputInformationClone != null)
				{
					outputInformationClone.PortIndex = portIndex;
					// Byte 12 starts the serial number field of an EDID base block. Port n zeroes
					// byte 12 + n, so each copy differs in its own byte unless that byte was
					// already zero.
					outputInformationClone.Video.Edid[serialNumberOffset+portIndex] = 0;
					// The checksum is recomputed over bytes 0 to 126, so the 128-byte block again
					// sums to 0 mod 256 after the serial change.
					outputInformationClone.Video.Edid[firstChecksumOffset] = Compute8BitsChecksum(firstChecksumOffset, outputInformationClone.Video.Edid.Take(firstChecksumOffset).ToArray());
				}

				replicatedOutputInformation[portIndex] = outputInformationClone;
			}

			return replicatedOutputInformation;
		}

		/// <summary>
		/// Null data gives 0. dataSize must not exceed the array length.
		/// </summary>
		private byte Compute8BitsChecksum(int dataSize, byte[] paui8Data)
		{
			byte result = 0;

			if (paui8Data != null)
			{
				byte checksumBefore = 0;
				for (uint indexChecksumFirstByte = 0; indexChecksumFirstByte < dataSize; indexChecksumFirstByte++)
				{
					// Byte addition wraps, so the sum is taken mod 256.
					checksumBefore += (byte)paui8Data[(int)indexChecksumFirstByte];
				}

				// Two's-complement negation: a sum of 0x3A gives 0xC6, since 0x3A + 0xC6 = 0x100.
				result = (byte)(~checksumBefore + 1);
			}

			return result;
		}

	}
}
