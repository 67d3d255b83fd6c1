/*
 * Connects one module's output to an input port of another module through native calls. Source,
 * Destination and DestinationPortIndex can be set only while disconnected. Connect passes their
 * handles with Parameters and Transition to the native layer, and IsConnected records whether that
 * succeeded. Disconnect undoes the link with the same handles and port. Both calls do nothing when
 * the link is already in the requested state, and Dispose or the finalizer disconnects a link that
 * is still connected.
 */
using System;
using System.Runtime.CompilerServices;
using Solnerel.Types;
using Utilities.Device;

namespace Solnerel.Device.XDirect
{
	/// <summary>
	/// Video link between two modules (e.g. a capture and the net server that encodes it), the video
	/// counterpart of <see cref="XAudioLink"/>: <see cref="NativeMethods.Xmsl_ConnectModule"/> and
	/// <see cref="NativeMethods.Xmsl_DisconnectModule"/> with the video link parameters.
	/// </summary>
	public class XVideoLink : IDisposable
	{
		private readonly static LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

		public readonly int ID = UniqueIDGenerator.NextID;
		private bool isDisposed;
		private uint portIndex;
		private IXModule source;
		private IXModule destination;

		/// <summary>Passed by reference to the native connect call; the header marks the link as video.</summary>
		public NativeMethods.Xmsl_ModLinkVideoParam Parameters = new NativeMethods.Xmsl_ModLinkVideoParam
		{
			m_oHdr = new NativeMethods.Xmsl_ModLinkParamHdr { m_eType = NativeMethods.Xmsl_MediaType.XmslMediaType_Video },
		};

		/// <summary>Transition effects of the link (start, stop, duration), handed to the native connect call.</summary>
		public NativeMethods.Xmsl_TransitionParam Transition;

		private string name = XSession.DefaultModuleName;
		public string Name
		{
			get { return name; }
			set
			{
				if (name != value)
				{
					name = value;
					ExtendedName = $"{GetType().Name} {Name ?? XSession.DefaultModuleName} #{ID}";
				}
			}
		}
		public string ExtendedName { get; private set; }
		public bool IsConnected { get; private set; }

		public IXModule Source
		{
			get { return source; }
			// Disconnect reuses these stored endpoints, so changing them while connected would
			// make Disconnect target a link that was never made. The guard throws instead.
			set { ThrowIfAlreadyConnected(); source = value; }
		}
		public IXModule Destination
		{
			get { return destination; }
			set { ThrowIfAlreadyConnected(); destination = value; }
		}
		public uint DestinationPortIndex
		{
			get { return portIndex; }
			set { ThrowIfAlreadyConnected(); portIndex = value; }
		}

		public XVideoLink()
		{
			// The ID field initializer has already run, so the name ends with this link's ID.
			ExtendedName = $"{GetType().Name} {Name ?? XSession.DefaultModuleName} #{ID}";
		}

		~XVideoLink()
		{
			Dispose(false);
		}

		public LowLevelReturnCode Connect()
		{
			// The label includes both endpoints and the port, and the timing covers everything up
			// to the end of the using block.
			using (new IntervalWatch($"{ExtendedName}, {nameof(source)}={source}, {nameof(destination)}={destination}, {nameof(portIndex)}={portIndex}", XSession.EnableTimingLogging))
			{
				if (IsConnected)
				{
					// An already connected link returns success without calling the native layer a
					// second time.
					return LowLevelReturnCode.XMSL_RET_SUCCESS;
				}

				// Source and destination must be set here, because a null endpoint throws
				// NullReferenceException on Handle.
				var rc = NativeMethods.Xmsl_ConnectModule(source.Handle, destination.Handle, portIndex, ref Parameters, ref Transition);
				if (rc == LowLevelReturnCode.XMSL_RET_SUCCESS)
				{
					Log.Info($"[XDirect] {ExtendedName}: Xmsl_ConnectModule() succeeded - {source.ExtendedName} h{source.Handle} is now connected to {destination.ExtendedName} h{destination.Handle} on input port {portIndex}");
				}
				else
				{
					Log.Warn($"[XDirect] {ExtendedName}: Xmsl_ConnectModule() failed to connect {source.ExtendedName} h{source.Handle} to {destination.ExtendedName} h{destination.Handle} on input port {portIndex} - return code is {rc}");
				}
				// The flag becomes true only on success, so a failed Connect leaves the link
				// disconnected and can be retried.
				IsConnected = rc == LowLevelReturnCode.XMSL_RET_SUCCESS;
				return rc;
			}
		}

		public LowLevelReturnCode Disconnect()
		{
			using (new IntervalWatch($"{ExtendedName}, {nameof(source)}={source}, {nameof(destination)}={destination}, {nameof(portIndex)}={portIndex}", XSession.EnableTimingLogging))
			{
				if (!IsConnected)
				{
					return LowLevelReturnCode.XMSL_RET_SUCCESS;
				}

				var rc = NativeMethods.Xmsl_DisconnectModule(source.Handle, destination.Handle, portIndex);
				if (rc == LowLevelReturnCode.XMSL_RET_SUCCESS)
				{
					Log.Info($"[XDirect] {ExtendedName}: Xmsl_DisconnectModule() succeeded - {source.ExtendedName} h{source.Handle} is now disconnected from {destination.ExtendedName} h{destination.Handle} on input port {portIndex}");
					// On failure IsConnected stays true, so a later Disconnect or Dispose tries
					// again.
					IsConnected = false;
				}
				else
				{
					Log.Warn($"[XDirect] {ExtendedName}: Xmsl_DisconnectModule() failed to disconnect {source.ExtendedName} h{source.Handle} from {destination.ExtendedName} h{destination.Handle} on input port {portIndex} - return code is {rc}");
				}
				return rc;
			}
		}

		/// <summary>Clears the flag without a native call, for links already undone on the native side.</summary>
		public void MarkAsDisconnected()
		{
			IsConnected = false;
		}

		/// <summary>Reconnects with the stored endpoints; returns whether the link is connected afterwards.</summary>
		public bool EnsureConnected()
		{
			if (!IsConnected)
				Connect();
			// Returns the flag, not the return code, so the reason for a failed reconnect appears
			// only in the log.
			return IsConnected;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (isDisposed)
				return;

			if (IsConnected)
				Disconnect();
			isDisposed = true;
		}

		private void ThrowIfAlreadyConnected([CallerMemberName] string callSite = "")
		{
			if (IsConnected)
			{
				// Because this is called from a property setter, callSite is the property name,
				// for example "Source".
				var errMsg = ExtendedName + " is currently connected - \"" + callSite + "\" should not be called.";
				Log.Error(errMsg);
				throw new InvalidOperationException(errMsg);
			}
		}
	}
}
