/*
 * Holds one audio link from a source module to an input port of a destination module, and tracks
 * whether the native connection is up. Connect stores the endpoints and port, then calls
 * Xmsl_ConnectModule; Disconnect and disposal reuse those stored values. While IsConnected is true
 * the endpoints cannot be changed. Connect or Disconnect returns success without a native call
 * when the link is already in the wanted state.
 */
using System;
using System.Runtime.CompilerServices;
using Solnerel.Types;
using Utilities.Device;

namespace Solnerel.Device.XDirect
{
	/// <summary>
	/// Wrapper around <see cref="NativeMethods.Xmsl_ConnectModule"/> and
	/// around <see cref="NativeMethods.Xmsl_DisconnectModule"/>.
	/// </summary>
	public class XAudioLink : IDisposable
	{
		private readonly static LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

		/// <summary>
		/// This is taken from UniqueIDGenerator when the link is created, so each instance gets its
		/// own number for ExtendedName.
		/// </summary>
		public readonly int ID = UniqueIDGenerator.NextID;
		private bool isDisposed;
		private uint portIndex;
		private IXModule source;
		private IXModule destination;

		/// <summary>
		/// This is passed by ref to Xmsl_ConnectModule, and its header is preset to the audio media
		/// type.
		/// </summary>
		public NativeMethods.Xmsl_ModLinkAudioParam Parameters = new NativeMethods.Xmsl_ModLinkAudioParam
		{
			m_oHdr = new NativeMethods.Xmsl_ModLinkParamHdr { m_eType = NativeMethods.Xmsl_MediaType.XmslMediaType_Audio },
		};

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

		/// <summary>
		/// These setters throw while the link is connected, since Disconnect removes the native
		/// link using the stored values.
		/// </summary>
		public IXModule Source
		{
			get { return source; }
			set
			{
				ThrowIfAlreadyConnected();
				source = value;
			}
		}
		public IXModule Destination
		{
			get { return destination; }
			set
			{
				ThrowIfAlreadyConnected();
				destination = value;
			}
		}
		public uint DestinationPortIndex
		{
			get { return portIndex; }
			set
			{
				ThrowIfAlreadyConnected();
				portIndex = value;
			}
		}

		public XAudioLink()
		{
			ExtendedName = $"{GetType().Name} {Name ?? XSession.DefaultModuleName} #{ID}";
		}

		~XAudioLink()
		{
			Dispose(false);
		}

		/// <summary>
		/// The shorter overloads fill missing arguments from the stored fields; for example,
		/// Connect(a, b) uses the port set through DestinationPortIndex.
		/// </summary>
		public LowLevelReturnCode Connect() { return Connect(source, destination, portIndex); }
		public LowLevelReturnCode Connect(IXModule source, IXModule destination)
		{
			return Connect(source, destination, portIndex);
		}
		public LowLevelReturnCode Connect(IXModule source, IXModule destination, uint portIndex)
		{
			using (var watch = new IntervalWatch(ExtendedName + ","
				+ $" {nameof(source)}={source}, {nameof(destination)}={destination}, {nameof(portIndex)}={portIndex}", XSession.EnableTimingLogging))
			{
				// The arguments are not compared with the stored link, so naming other modules
				// here still returns success and changes nothing.
				if (IsConnected)
				{
					Log.Info("[XDirect] " + ExtendedName + ": "
						   + $"Xmsl_ConnectModule() succeeded - {source.ExtendedName} h{source.Handle} "
						   + $"is already connected to {destination.ExtendedName} h{destination.Handle} "
						   + $"on input port {portIndex}");
					return LowLevelReturnCode.XMSL_RET_SUCCESS;
				}

				// These are stored before the native call so Disconnect and the parameterless
				// Connect can use them; the setters' guard passes because IsConnected is false
				// here.
				Source = source;
				Destination = destination;
				DestinationPortIndex = portIndex;

				var rc = NativeMethods.Xmsl_ConnectModule(source.Handle, destination.Handle, portIndex, ref Parameters, IntPtr.Zero);
				if (rc == LowLevelReturnCode.XMSL_RET_SUCCESS)
				{
					Log.Info("[XDirect] " + ExtendedName + ": "
						   + $"Xmsl_ConnectModule() succeeded - {source.ExtendedName} h{source.Handle} "
						   + $"is now connected to {destination.ExtendedName} h{destination.Handle} "
						   + $"on input port {portIndex}");
				}
				else
				{
					Log.Warn("[XDirect] " + ExtendedName + ": "
						   + $"Xmsl_ConnectModule() failed to connect {source.ExtendedName} h{source.Handle} "
						   + $"to {destination.ExtendedName} h{destination.Handle} "
						   + $"on input port {portIndex} - return code is {rc}");
				}
				IsConnected = rc == LowLevelReturnCode.XMSL_RET_SUCCESS;
				return rc;
			}
		}

		public LowLevelReturnCode Disconnect()
		{
			using (var watch = new IntervalWatch(ExtendedName + ","
				+ $" {nameof(source)}={source}, {nameof(destination)}={destination}, {nameof(portIndex)}={portIndex}", XSession.EnableTimingLogging))
			{
				if (IsConnected)
				{
					var rc = NativeMethods.Xmsl_DisconnectModule(
						Source.Handle,
						Destination.Handle,
						DestinationPortIndex);
					// On failure IsConnected stays true, so the link still counts as connected and
					// a later Disconnect or Dispose tries again.
					if (rc == LowLevelReturnCode.XMSL_RET_SUCCESS)
					{
						Log.Info("[XDirect] " + ExtendedName + ": "
							   + $"Xmsl_DisconnectModule() succeeded - {Source.ExtendedName} h{Source.Handle} "
							   + $"is now disconnected from {Destination.ExtendedName} h{Destination.Handle} "
							   + $"on input port {DestinationPortIndex}");
						IsConnected = false;
					}
					else
					{
						Log.Warn("[XDirect] " + ExtendedName + ": "
							   + $"Xmsl_DisconnectModule() failed to disconnect {Source.ExtendedName} h{Source.Handle} "
							   + $"from {Destination.GetType().Name} {Destination.ExtendedName} h{Destination.Handle} "
							   + $"on input port {DestinationPortIndex} - return code is {rc}");
					}
					return rc;
				}
				else
				{
					// Null-conditional access is used because Source and Destination may never
					// have been set if no connect happened.
					Log.Info("[XDirect] " + ExtendedName + ": "
						   + $"Xmsl_DisconnectModule() succeeded - {Source?.ExtendedName} h{Source?.Handle} "
						   + $"is already disconnected from {Destination?.ExtendedName} h{Destination?.Handle} "
						   + $"on input port {DestinationPortIndex}");
					return LowLevelReturnCode.XMSL_RET_SUCCESS;
				}
			}
		}

		/// <summary>
		/// This clears only the flag, with no native call, so the next Connect or EnsureConnected
		/// calls Xmsl_ConnectModule again.
		/// </summary>
		public void MarkAsDisconnected()
		{
			IsConnected = false;
		}

		public bool EnsureConnected()
		{
			// The return code of Connect is dropped; the caller learns the outcome only from the
			// returned flag.
			if (!IsConnected)
				Connect();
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

			// Only an explicit Dispose() goes through Disconnect. On the finalizer path, or if
			// that Disconnect failed, the native disconnect is called directly, without logging or
			// clearing the flag.
			if (disposing && IsConnected)
				Disconnect();
			if (IsConnected)
				NativeMethods.Xmsl_DisconnectModule(Source.Handle, Destination.Handle, DestinationPortIndex);

			isDisposed = true;
		}

		private void ThrowIfAlreadyConnected([CallerMemberName]string callSite = "")
		{
			if (IsConnected)
			{
				var errMsg = ExtendedName + " is currently connected - \"" + callSite + "\" should not be called.";
				Log.Error(errMsg);
				throw new InvalidOperationException(errMsg);
			}
		}
	}
}
