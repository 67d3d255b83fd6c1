/*
 * Defines event-argument types for module and device notifications. Types that concern one module
 * derive from XMSLModuleEventArgs, which holds that module's native handle. The others carry plug
 * states, port indices, addresses or keys directly. Each value is set once in a constructor and
 * exposed through read-only or privately set properties.
 */
using System;

using NativeMethods = Solnerel.Device.NativeMethods;
using LowLevelReturnCode = Solnerel.Types.LowLevelReturnCode;
using Solnerel.Types;
using System.Net;

namespace Solnerel.Device
{
	/// <summary>
	/// Reports a cable being plugged into or unplugged from an analog audio output, identified by
	/// its output port index.
	/// </summary>
	public class XMSLAnalogAoutCableDetectedEventArgs : EventArgs, IEnqueueOnTimer
	{
		public XMSLAnalogAoutCableDetectedEventArgs(bool isPlugged, uint outputPortIndex)
		{
			IsPlugged = isPlugged;
			AudioOutPortIndex = outputPortIndex;
		}

		public bool IsPlugged { get; private set; }
		public uint AudioOutPortIndex { get; private set; }

		public override string ToString()
		{
			return $"{nameof(IsPlugged)} = {IsPlugged}, " +
				   $"{nameof(AudioOutPortIndex)} = {AudioOutPortIndex}, ";
		}

	}

	public class XMSLAudioGlitchedEventArgs : XMSLModuleEventArgs
	{
		/// <summary>
		/// Copies the module handle, glitch type and dropped sample count out of the native event
		/// structure.
		/// </summary>
		public XMSLAudioGlitchedEventArgs(NativeMethods.Xmsl_AudioGlitchEvent eventArg) : base(eventArg.m_hModule)
		{
			Type = eventArg.m_eType;
			SampleDropped = eventArg.m_uiNbSamplesDropped;
		}

		/// <summary>
		/// Builds the same event without a native structure; the dropped sample count defaults to
		/// zero.
		/// </summary>
		public XMSLAudioGlitchedEventArgs(ulong moduleHandle, NativeMethods.Xmsl_AudioGlitchType type, uint sampleDropped = 0) : base(moduleHandle)
		{
			Type = type;
			SampleDropped = sampleDropped;
		}

		public NativeMethods.Xmsl_AudioGlitchType Type { get; private set; }

		public uint SampleDropped { get; private set; }
	}

	/// <summary>
	/// IsOpening tells whether the file at FilePath is being opened or closed, and FileDuration
	/// accompanies it.
	/// </summary>
	public class XMSLFileOpenClosedEventArgs : XMSLModuleEventArgs
	{
		public XMSLFileOpenClosedEventArgs(ulong moduleHandle, bool isOpening, string filePath, TimeSpan fileDuration) : base(moduleHandle)
		{
			IsOpening = isOpening;
			FilePath = filePath;
			FileDuration = fileDuration;
		}

		public bool IsOpening { get; private set; }

		public string FilePath { get; private set; }
		public TimeSpan FileDuration { get; private set; }

	}

	/// <summary>
	/// Reports which input of a module produced its first frame and the timestamp that came with
	/// it.
	/// </summary>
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
			return $"{nameof(XMSLFirstFrameReadyEventArgs)} {nameof(ModuleHandle)}={ModuleHandle}, " +
				   $"{nameof(InputIndex)}={InputIndex}, {nameof(Timestamp)}={Timestamp}";
		}
	}

	/// <summary>
	/// Carries a latency value reported for one module.
	/// </summary>
	public class XMSLLatencyStatEventArg : XMSLModuleEventArgs
	{
		public XMSLLatencyStatEventArg(ulong moduleHandle, uint latency) : base(moduleHandle)
		{
			Latency = latency;
		}

		public uint Latency { get; private set; }
	}

	/// <summary>
	/// Base for every event tied to a single module, identified by its native handle.
	/// </summary>
	public class XMSLModuleEventArgs : EventArgs
	{
		public XMSLModuleEventArgs(ulong moduleHandle)
		{
			ModuleHandle = moduleHandle;
		}

		public ulong ModuleHandle { get; private set; }
	}

	/// <summary>
	/// Carries the low-level return code a module reported, with a ToString that prints the handle
	/// and the code.
	/// </summary>
	public class XMSLModuleReturnCodeEventArgs : XMSLModuleEventArgs
	{
		public XMSLModuleReturnCodeEventArgs(ulong moduleHandle, LowLevelReturnCode returnCode) : base(moduleHandle)
		{
			ReturnCode = returnCode;
		}

		public LowLevelReturnCode ReturnCode { get; private set; }

		public override string ToString()
		{
			return $"{nameof(XMSLModuleReturnCodeEventArgs)} {nameof(ModuleHandle)}={ModuleHandle}, " +
				   $"{nameof(ReturnCode)}={ReturnCode}";
		}

	}

	/// <summary>
	/// Reports a monitor being plugged or unplugged on a video output, identified by both port
	/// index and output id.
	/// </summary>
	public class XMSLMonitorHotPlugDetectedEventArgs : EventArgs, IEnqueueOnTimer, IMatchProperty
	{
		public XMSLMonitorHotPlugDetectedEventArgs(bool isPlugged, uint outputPortIndex, NativeMethods.Xmsl_VoutId videoOutId)
		{
			IsPlugged = isPlugged;
			VideoOutPortIndex = outputPortIndex;
			VideoOutId = videoOutId;
		}

		public bool IsPlugged { get; private set; }
		public uint VideoOutPortIndex { get; private set; }
		public NativeMethods.Xmsl_VoutId VideoOutId { get; private set; }

		#region IMatchProperty implementation
		public string StringValue => throw new NotImplementedException();
		/// <summary>
		/// Matching by integer uses the video output port index.
		/// </summary>
		public int IntValue       => (int)VideoOutPortIndex;
		public bool KeepSpecificReferenceAfterMatch { get => false; set => throw new NotImplementedException(); }
		public object SpecificReference             { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }

		#endregion

		public override string ToString()
		{
			return $"{nameof(IsPlugged)} = {IsPlugged}, " +
				   $"{nameof(VideoOutPortIndex)} = {VideoOutPortIndex}, " +
				   $"{nameof(VideoOutId)} = {VideoOutId}";
		}

	}

	/// <summary>
	/// Reports a network server module's readiness together with its URL and session protocol.
	/// </summary>
	public class XMSLNetServerEventArgs : XMSLModuleEventArgs
	{
		public XMSLNetServerEventArgs(ulong moduleHandle, bool isReady, string serverURL, string sessionProtocol) : base(moduleHandle)
		{
			IsReady = isReady;
			ServerURL = serverURL;
			SessionProtocol = sessionProtocol;
		}

		public bool IsReady { get; private set; }
		public string ServerURL { get; private set; }
		public string SessionProtocol { get; private set; }

	}

	/// <summary>
	/// Names the IP address whose content key is to be invalidated.
	/// </summary>
	public class XMSLInvalidateContentKeyEventArgs : EventArgs
	{
		public XMSLInvalidateContentKeyEventArgs(IPAddress ipAddress)
		{
			IPAddress = ipAddress;
		}

		public IPAddress IPAddress { get; private set; }
	}

	public class XMSLNewContentKeyEventArgs : EventArgs
	{
		/// <summary>
		/// The key array is stored by reference, so later changes to the caller's array are visible
		/// through ContentKey.
		/// </summary>
		public XMSLNewContentKeyEventArgs(byte[] contentKey, IPAddress ipAddress)
		{
			ContentKey = contentKey;
			IPAddress = ipAddress;
		}

		public byte[] ContentKey { get; private set; }
		public IPAddress IPAddress { get; private set; }
	}

	/// <summary>
	/// Carries the key combination received as a USB hotkey.
	/// </summary>
	public class XMSLReceiveUsbHotkeyEventArgs : EventArgs
	{
		public XMSLReceiveUsbHotkeyEventArgs(KeyCombination key)
		{
			Key = key;
		}

		public KeyCombination Key { get; }
	}

	/// <summary>
	/// Carries the IP address given with a USB focus selection.
	/// </summary>
	public class XMSLSelectUsbFocusEventArgs : EventArgs
	{
		public XMSLSelectUsbFocusEventArgs(string ipAddress)
		{
			IPAddress = ipAddress;
		}

		public string IPAddress { get; }
	}

	/// <summary>
	/// Carries the IP address and USB bus id given when too many USB devices are reported.
	/// </summary>
	public class XMSLTooManyUsbDevicesEventArgs : EventArgs
	{
		public XMSLTooManyUsbDevicesEventArgs(string ipAddress, string busId)
		{
			IpAddress = ipAddress;
			BusId = busId;
		}

		public string IpAddress { get; }
		public string BusId { get; }
	}
}
