/*
 * Keeps the list of streaming clients for one input port, each keyed by target IP and base port,
 * and owns the native net server and capture links that feed each client. Callers add and remove
 * clients, while derived classes implement ConformToState and use the protected helpers
 * (CreateNetServer, CreateAudioCaptureLinkToNetServer, ClientData.Assign) to build servers.
 * UpdateParameters replaces the shared parameters and tears down the servers of clients that do
 * not override the changed properties. Native callbacks reach a client through its net server
 * handle in DestroyModule and UpdateNetClientConnectionState. Clients with automatic destruction
 * that stay unconnected past their deadline are dropped by DestroyExpiredClient, which raises
 * ServerAutomaticallyDestroyed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppAndDevice;
using Solnerel.Device.XDirect;
using Solnerel.Device.Interfaces;
using Solnerel.Types;
using KVMClient;
using NLog;
using Utilities.Internal.Shared;

namespace Solnerel.Device
{
    public abstract class StreamingServer
    {
        /// <summary>
        /// The MaQoS choice is fixed for the object's lifetime, and the capture client is the
        /// source for the audio links built later.
        /// </summary>
        protected StreamingServer(XSession session, int inputPortIndex, bool disableMaQoS, ICaptureClient capture)
        {
            Session = session;
            PortIndex = inputPortIndex;
            this.disableMaQoS = disableMaQoS;
            Capture = capture;
        }

        /// <summary>
        /// Raised only from DestroyExpiredClient, once per expired client, after that client has
        /// been reset and removed from the list.
        /// </summary>
        public event EventHandler<ServerAutomaticallyDestroyedEventArgs> ServerAutomaticallyDestroyed;

        public abstract void ConformToState();

        /// <summary>
        /// Only the first call while stopped takes effect, and later calls with another address are
        /// ignored until MarkAsStopped. The stored address becomes the net interface of servers
        /// that CreateNetServer builds for non-loopback targets.
        /// </summary>
        public void MarkAsStarted(string address)
        {
            if (!IsStarted)
            {
                Log.Info($"StreamingServer{PortIndex} at {address} is started.", nameof(MarkAsStarted));
                IsStarted = true;
                this.address = address;
            }
        }

        /// <summary>
        /// Clearing the address means servers created after a stop for non-loopback targets get a
        /// null net interface.
        /// </summary>
        public void MarkAsStopped()
        {
            if (IsStarted)
            {
                Log.Info($"StreamingServer{PortIndex} at {this.address} is stopped.", nameof(MarkAsStopped));
                IsStarted = false;
                address = null;
            }
        }

        /// <summary>
        /// A null argument is ignored and the current parameters stay in force.
        /// </summary>
        public void UpdateParameters(StreamingParameters streamingParameters)
        {
            if (streamingParameters == null)
            {
                return;
            }

            PropertyChange change = PropertyChange.None;

            // The result is true when no parameters were set yet, because the null-conditional
            // gives null and null != true, or when Equals reports a difference. In the first case
            // change stays None, so only clients without overrides are torn down:
            // HasToDestroyServerAndLinks returns true for them before it looks at the flags.
            bool hasChange = StreamingParameters?.Equals(streamingParameters, out change) != true;

            if (hasChange)
            {
                StreamingParameters = streamingParameters;

                // Clients stay in the list. Only their server and links are reset, depending on
                // which properties changed and which ones the client overrides.
                foreach (ClientData clientData in ClientDatas)
                {
                    clientData.DestroyServerAndLinks(change);
                }

                Log.Info($"StreamingServer{PortIndex}: Updated parameters: {StreamingParameters.ToString()}",
                         nameof(UpdateParameters));
            }
        }

        /// <summary>
        /// The client key is the pair (targetIpAddress, basePort). If an entry with that key
        /// already exists, it is replaced only when its override parameters (compared with !=) or
        /// its congestion level differ. A different netChannelPort or autoDestroyServer value on
        /// its own leaves the existing entry untouched. No native server is created here; the new
        /// entry starts without a server.
        /// </summary>
        public void AddServer(string targetIpAddress, int basePort, int netChannelPort,
                              bool autoDestroyServer, StreamingParameters streamingParametersToOverwrite,
                              NetworkCongestionControlLevel networkCongestionControl)
        {
            ClientData client = ClientDatas.FirstOrDefault(c =>
                                    c.BasePort == basePort && c.TargetIpAddress == targetIpAddress);
            bool createNewClient = false;

            if (client == null)
            {
                createNewClient = true;
            }
            else if (client.StreamingParametersToOverwrite != streamingParametersToOverwrite)
            {
                Log.Warn(
                    $"StreamingServer{PortIndex}: Removing existing client at {targetIpAddress} to add client with updated parameters streaming.",
                    nameof(AddServer));
                // This two-argument call binds to the public overload, which removes only the
                // exact (IP, base port) match and disposes its server.
                RemoveServer(targetIpAddress, basePort);
                createNewClient = true;
            }
            else if (client.NetworkCongestionControl != networkCongestionControl)
            {
                Log.Warn(
                    $"StreamingServer{PortIndex}: Removing existing client at {targetIpAddress} to add client with updated level of network congestoin control.",
                    nameof(AddServer));
                RemoveServer(targetIpAddress, basePort);
                createNewClient = true;
            }
            else
            {
                Log.Info($"StreamingServer{PortIndex}: Client at {targetIpAddress} with base port {basePort} is already connected",
                         nameof(AddServer));
            }

            if (createNewClient)
            {
                // If auto-destroy is requested, the ClientData constructor starts the 45 s
                // connection deadline at this moment.
                ClientDatas.Add(new ClientData(targetIpAddress, basePort, netChannelPort, autoDestroyServer,
                                               streamingParametersToOverwrite, networkCongestionControl));
                Log.Info(
                    $"StreamingServer{PortIndex}: Client at {targetIpAddress} with base port {basePort} and net channel port {netChannelPort} is added",
                    nameof(AddServer));
            }
        }

        /// <summary>
        /// Removes at most one client, matched on both IP and base port.
        /// </summary>
        public void RemoveServer(string targetIpAddress, int basePort)
        {
            RemoveServer(targetIpAddress, basePort, false);
        }

        /// <summary>
        /// Each address is matched on IP only and removes just the first matching client. An IP
        /// that is present with two base ports loses only one of them per call.
        /// </summary>
        public void RemoveSpecificServers(IEnumerable<string> serverAddresses)
        {
            serverAddresses.ForEach(s => RemoveServer(s, -1, true));
        }

        /// <summary>
        /// Every server is disposed before the list is cleared. Unlike expiry, this raises no
        /// ServerAutomaticallyDestroyed event.
        /// </summary>
        public void RemoveServers()
        {
            foreach (ClientData client in ClientDatas)
            {
                client.ResetServerData();
            }

            ClientDatas.Clear();

            Log.Info($"StreamingServer{PortIndex}: All clients are removed", nameof(RemoveServers));
        }

        /// <summary>
        /// Returns false when no client's net server has this handle. On a match the client stays
        /// registered, but its server and links are dropped and its expiration deadline restarts.
        /// </summary>
        public bool DestroyModule(ulong moduleHandle)
        {
            ClientData client = ClientDatas.FirstOrDefault(c => c.NetServer?.Handle == moduleHandle);

            if (client != null)
            {
                Log.Info($"StreamingServer{PortIndex}: Found module {moduleHandle}, used for client client {client.TargetIpAddress}",
                         nameof(DestroyModule));

                // Even if no error occurred while destroying the server, then
                // it may not be destroyed because the processing equipment waits for a client
                // to closes its streaming port.
                // Therefore, we must set the module pointer (client.NetServer) to null
                // to be sure that the client will create a new server that is connected to an
                // internal device of the streaming session
                client.ResetServerData();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads only the first client's server. Returns null when there are no clients, when that
        /// client has no server, or when the native stats call fails.
        /// </summary>
        public StreamingStatistics CreateStatistics()
        {
            ClientData client = ClientDatas.FirstOrDefault();

            if (client?.NetServer != null && NativeMethods.Xmsl_GetModuleStatsEx(client.NetServer.Handle, out var videoStatistics, out var audioStatistics) == LowLevelReturnCode.Success)
            {
                // The native buffer counts fill VideoFramesEncoded and AudioSamplesEncoded.
                return new StreamingStatistics(videoStatistics.m_uiTimeUsec, videoStatistics.m_uiBufferCount, videoStatistics.m_uiByteCount,
                                               audioStatistics.m_uiTimeUsec, audioStatistics.m_uiBufferCount, audioStatistics.m_uiByteCount);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the stored reference itself rather than a copy. It is null until
        /// CreateStreamingClientDetailsContainer runs and again after
        /// DestroyStreamingClientDetailsContainer.
        /// </summary>
        public Dictionary<ulong, StreamingClientDetails> GetStreamingDetailsByNetServerHandle()
        {
            return immutableClientDetailsByNetServerHandle;
        }

        public void DestroyExpiredClient()
        {
            // ToArray takes a snapshot so that ClientDatas.Remove inside the loop does not
            // invalidate the enumeration.
            foreach (ClientData client in ClientDatas.Where(c => c.IsExpired()).ToArray())
            {
                Log.Info(
                    $"Data for client {client.TargetIpAddress} with base port = {client.BasePort} and net channel port = {client.NetChannelPort} for input {PortIndex} is expired and will be removed.",
                    nameof(DestroyExpiredClient));
                client.ResetServerData();
                ClientDatas.Remove(client);
                ServerAutomaticallyDestroyed?.Invoke(this,
                                                     new ServerAutomaticallyDestroyedEventArgs(client.TargetIpAddress,
                                                                                               client.BasePort,
                                                                                               client.NetChannelPort));
            }
        }

        /// <summary>
        /// Only ConnectionSucceeded counts as connected, and every other state marks the client
        /// disconnected, which makes it eligible for expiry. Returns whether any client owns this
        /// module handle.
        /// </summary>
        public bool UpdateNetClientConnectionState(ulong moduleHandle, NetClientConnectionState clientConnectionState,
                                                   string clientIPaddress)
        {
            var client = ClientDatas.FirstOrDefault(c => c.NetServer?.Handle == moduleHandle);
            bool hasBeenFound = client != null;

            if (hasBeenFound)
            {
                Log.Info(
                    $"StreamingServer{PortIndex} {moduleHandle} for {clientIPaddress} base port {client.BasePort} net channel port {client.NetChannelPort} is {clientConnectionState.ToString()}",
                    nameof(UpdateNetClientConnectionState));
                client.IsClientConnected = clientConnectionState == NetClientConnectionState.ConnectionSucceeded;
            }

            return hasBeenFound;
        }

        /// <summary>
        /// The capacity of 5 is only an initial size, not a limit.
        /// </summary>
        protected List<ClientData> ClientDatas { get; private set; } = new List<ClientData>(5);

        protected bool IsStarted { get; private set; }

        protected XSession Session { get; }

        protected int PortIndex { get; set; }

        protected StreamingParameters StreamingParameters { get; set; }

        protected ICaptureClient Capture { get; set; }

        /// <summary>
        /// Keeps every client registered but drops all servers and links, and restarts each
        /// auto-destroy deadline.
        /// </summary>
        protected void ResetAllClientData()
        {
            ClientDatas.ForEach(c => c.ResetServerData());
        }

        /// <summary>
        /// The read-only view of a client that CreateNetServer needs to configure a server.
        /// </summary>
        protected interface IData
        {
            string TargetIpAddress { get; }

            int BasePort { get; }

            int NetChannelPort { get; }

            StreamingParameters StreamingParametersToOverwrite { get; }

            NetworkCongestionControlLevel NetworkCongestionControl { get; }
        }

        /// <summary>
        /// One registered target. It owns its net server and the capture links into it, together
        /// with the expiry bookkeeping used by DestroyExpiredClient.
        /// </summary>
        protected class ClientData : IData
        {
            public ClientData(string targetIpAddress, int basePort, int netChannelPort, bool autoDestroyServer,
                              StreamingParameters streamingParametersToOverwrite,
                              NetworkCongestionControlLevel networkCongestionControl)
            {
                TargetIpAddress = targetIpAddress;
                BasePort = basePort;
                NetChannelPort = netChannelPort;
                isAutomaticServerDestroyEnabled = autoDestroyServer;
                StreamingParametersToOverwrite = streamingParametersToOverwrite;
                NetworkCongestionControl = networkCongestionControl;

                SetExpirationTime();
            }

            public string TargetIpAddress { get; }

            public int BasePort { get; }

            public int NetChannelPort { get; }

            public StreamingParameters StreamingParametersToOverwrite { get; }

            public NetworkCongestionControlLevel NetworkCongestionControl { get; }

            /// <summary>
            /// Set only through Assign and cleared only by ResetServerData, which disposes it
            /// first.
            /// </summary>
            public XNetServer NetServer { get; private set; }

            public XVideoLink VideoCaptureToNetServerLink { get; set; }

            public XAudioLink AudioCaptureToNetServerLink { get; set; }

            /// <summary>
            /// On a false-to-true change the deadline moves 45 s earlier, so a later disconnect can
            /// expire at once. Example: Assign at 100 s sets the deadline to 145 s; connecting at
            /// 110 s moves it to 100 s; a disconnect reported at 200 s makes IsExpired true.
            /// Without auto-destroy the deadline starts at ulong.MaxValue, so it stays far in the
            /// future.
            /// </summary>
            public bool IsClientConnected
            {
                get => isClientConnected;

                set
                {
                    if (value != isClientConnected)
                    {
                        isClientConnected = value;

                        if (value)
                        {
                            expirationTime -= InitialClientConnectionDelay;
                        }
                    }
                }
            }

            public uint MaxBitRateScaleFactorForEncoder { get; set; }

            public bool AdvancedDisplayModeEnabled { get; set; }

            public EncodingQualityLevel LowestEncodingQualityLevel { get; set; }

            /// <summary>
            /// The deadline restarts from the moment the server is attached, not from when the
            /// client was added.
            /// </summary>
            public void Assign(XNetServer netServer)
            {
                NetServer = netServer;
                SetExpirationTime();
            }

            /// <summary>
            /// The deadline is reset before IsClientConnected is cleared, so the disconnect is
            /// measured from a fresh 45 s window rather than from a shifted one. The links that
            /// feed the server are disposed before the server itself.
            /// </summary>
            public void ResetServerData()
            {
                SetExpirationTime();

                IsClientConnected = false;

                if (AudioCaptureToNetServerLink != null)
                {
                    AudioCaptureToNetServerLink.Dispose();
                    AudioCaptureToNetServerLink = null;
                }

                if (VideoCaptureToNetServerLink != null)
                {
                    VideoCaptureToNetServerLink.Dispose();
                    VideoCaptureToNetServerLink = null;
                }

                // These encoder-related fields return to their starting values so that a rebuilt
                // server does not inherit the previous server's settings.
                MaxBitRateScaleFactorForEncoder = uint.MaxValue;
                AdvancedDisplayModeEnabled = false;
                LowestEncodingQualityLevel = EncodingQualityLevel.Zero;

                if (NetServer != null)
                {
                    NetServer.Dispose();
                    NetServer = null;
                }
            }

            public void DestroyServerAndLinks(PropertyChange propertyChange)
            {
                if (HasToDestroyServerAndLinks(propertyChange))
                {
                    ResetServerData();
                }
            }

            /// <summary>
            /// A connected client never expires. Without auto-destroy the deadline stays near
            /// ulong.MaxValue, so in practice it never expires either.
            /// </summary>
            public bool IsExpired()
            {
                return !IsClientConnected && expirationTime < NativeMethods.Xmsl_GetMonotonicTimeUsec();
            }

            /// <summary>
            /// Does nothing when auto-destroy is off, which leaves the deadline at its current
            /// value.
            /// </summary>
            private void SetExpirationTime()
            {
                if (isAutomaticServerDestroyEnabled)
                {
                    expirationTime = NativeMethods.Xmsl_GetMonotonicTimeUsec() + InitialClientConnectionDelay;
                }
            }

            /// <summary>
            /// A client without overrides is always rebuilt, even for PropertyChange.None. A client
            /// with overrides is rebuilt only if one of the four checked flags changed and that
            /// property is not overridden. Example: change = EncodingQuality | EncryptStream with
            /// only EncodingQuality overridden returns true because of EncryptStream. Changes to
            /// any other flags never rebuild an overriding client.
            /// </summary>
            private bool HasToDestroyServerAndLinks(PropertyChange propertyChange)
            {
                if (StreamingParametersToOverwrite == null)
                {
                    return true;
                }

                if (propertyChange != PropertyChange.None)
                {
                    if (propertyChange.HasFlag(PropertyChange.EncodingQuality) && !StreamingParametersToOverwrite.EncodingQuality.HasValue)
                    {
                        return true;
                    }

                    if (propertyChange.HasFlag(PropertyChange.EncryptStream) && !StreamingParametersToOverwrite.EncryptStream.HasValue)
                    {
                        return true;
                    }

                    if (propertyChange.HasFlag(PropertyChange.IsMaxBitRateReduced) && !StreamingParametersToOverwrite.IsMaxBitRateReduced.HasValue)
                    {
                        return true;
                    }

                    if (propertyChange.HasFlag(PropertyChange.IsAdvancedDisplayModeEnabled) && !StreamingParametersToOverwrite.IsAdvancedDisplayModeEnabled.HasValue)
                    {
                        return true;
                    }
                }

                return false;
            }

            private const ulong InitialClientConnectionDelay = 45 * 1000 * 1000; // = 45s

            private readonly bool isAutomaticServerDestroyEnabled;

            /// <summary>
            /// Stays at ulong.MaxValue when auto-destroy is off. Otherwise the constructor
            /// overwrites it.
            /// </summary>
            private ulong expirationTime = ulong.MaxValue;

            private bool isClientConnected;
        }

        /// <summary>
        /// netServer is assigned before Create runs, so the out value is set whatever code is
        /// returned. The server is not attached to any ClientData here.
        /// </summary>
        protected LowLevelReturnCode CreateNetServer(string streamPath, IData data,
                                                     bool videoPresent, bool audioPresent,
                                                     ref NativeMethods.Xmsl_Size frameSize,
                                                     out XNetServer netServer)
        {
            IPV6Address ipv6Address;
            // The outcome decides whether the 8-element IPv6 array or the 4-byte IPv4 array is
            // filled from the target address.
            bool isIPv6 = IPV6Address.TryParse(data.TargetIpAddress, out ipv6Address);

            netServer = new XNetServer(Session)
            {
                Name = $"NetServer{PortIndex}.{data.TargetIpAddress}"
            };

            netServer.Parameters.m_bEnableVideo = videoPresent;
            netServer.Parameters.m_bEnableAudio = audioPresent;
            netServer.Parameters.m_eProtocol = NativeMethods.Xmsl_NetProtocol.XmslProtocol_RtpNetChannel;
            netServer.Parameters.m_uiRtspPort = 3049;

            netServer.Parameters.m_oFrameSize = frameSize;
            netServer.Parameters.m_szPath = streamPath;
            netServer.Parameters.m_uiNetChannelPort = (UInt16)data.NetChannelPort;
            netServer.Parameters.m_uiBasePort = (UInt16)data.BasePort;
            netServer.Parameters.m_uiMcastTTL = 16;
            netServer.Parameters.m_bUseIPv6 = isIPv6;

            if (isIPv6)
            {
                netServer.Parameters.m_auiMcastAddrIPv6 = new UInt16[8];
                NativeConverters.ParseIpv6AddressString(data.TargetIpAddress, ref netServer.Parameters.m_auiMcastAddrIPv6);
            }
            else
            {
                netServer.Parameters.m_auiMcastAddr = new Byte[4];
                NativeConverters.ParseAddressString(data.TargetIpAddress, ref netServer.Parameters.m_auiMcastAddr);
            }

            bool encryptStream = StreamingParameters.GetValueToUse<bool>(data.StreamingParametersToOverwrite,
                                                                         nameof(StreamingParameters.EncryptStream));

            if (encryptStream)
            {
                // This plain assignment must come before the |= for MaQoS further down. Otherwise
                // it would overwrite that flag.
                netServer.Parameters.m_uiNetChannelOptions = NativeMethods.NetChannelServerOptions.m_bEnableSecureNetwork;
                Log.Debug($"StreamingServer{PortIndex}: Creating NetServer: Stream is encrypted", nameof(CreateNetServer));
            }

            // Only the literal IPv4 loopback text selects the "lo" interface. Every other target,
            // IPv6 loopback included, uses the address stored by MarkAsStarted.
            if (data.TargetIpAddress != "127.0.0.1")
            {
                netServer.Parameters.m_szNetInterface = address;
            }
            else
            {
                netServer.Parameters.m_szNetInterface = "lo";
            }

            Log.Info($"StreamingServer{PortIndex}: Net server created for {data.TargetIpAddress} with base port = {netServer.Parameters.m_uiBasePort} " + 
                     $"and net channel port = {netServer.Parameters.m_uiNetChannelPort} on IP address {netServer.Parameters.m_szNetInterface}", nameof(CreateNetServer));

            if (!disableMaQoS)
            {
                netServer.Parameters.m_uiNetChannelOptions |= NativeMethods.NetChannelServerOptions.m_bEnableMaQoS;
            }

            Log.Debug($"StreamingServer{PortIndex}: Creating NetServer with disableMaQoS = {disableMaQoS}", nameof(CreateNetServer));

            netServer.Parameters.m_oPixFmt = NativeMethods.Xmsl_PixelFormat.XmslPixFmt_YUV444_8;

            NetworkCongestionControlLevel networkCongestionControl = data.NetworkCongestionControl;
            // The parameters are passed by ref, so the calculator edits this server's settings in
            // place according to the client's level.
            NetworkCongestionControlParamCalculator.UpdateNetworkCongestionControlParameters(ref netServer.Parameters, networkCongestionControl);

            Log.Info($"StreamingServer{PortIndex}: Using network congestion control parameters: {networkCongestionControl}", nameof(CreateNetServer));

            return netServer.Create();
        }

        // This has to be created after creating the net server because callbacks will be available after the following step
        protected XAudioLink CreateAudioCaptureLinkToNetServer()
        {
            // Only the name, destination port index and source are set here.
            var link = new XAudioLink()
            {
                Name = $"StreamingServer{PortIndex}.AudioCaptureToNetServer",
                DestinationPortIndex = 1,
                Source = Capture.AudioCapture
            };

            // Sets the bypass-encoding flag as the link's only active parameter.
            link.Parameters.m_uiActiveParams = NativeMethods.ModLinkAudioActiveParams.m_bBypassEncoding;

            return link;
        }

        /// <summary>
        /// Builds a new dictionary and then swaps the reference, so readers of
        /// GetStreamingDetailsByNetServerHandle never see a half-filled map. Clients without a
        /// server (handle 0) are skipped, and if two clients share a handle the later one wins.
        /// </summary>
        protected void CreateStreamingClientDetailsContainer()
        {
            var clientDetailsByNetServerHandle = new Dictionary<ulong, StreamingClientDetails>();

            foreach (var streamingClientData in ClientDatas)
            {
                var handle = streamingClientData.NetServer?.Handle ?? 0;

                if (handle != 0)
                {
                    clientDetailsByNetServerHandle[handle] = new StreamingClientDetails(streamingClientData.TargetIpAddress,
                                                             streamingClientData.BasePort, streamingClientData.NetChannelPort);
                }
            }

            immutableClientDetailsByNetServerHandle = clientDetailsByNetServerHandle;

            Log.Debug($"StreamingServer{PortIndex} Created streaming details", nameof(CreateStreamingClientDetailsContainer));
        }

        /// <summary>
        /// After this call, GetStreamingDetailsByNetServerHandle returns null.
        /// </summary>
        protected void DestroyStreamingClientDetailsContainer()
        {
            immutableClientDetailsByNetServerHandle = null;
        }

        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        private readonly bool disableMaQoS;

        private Dictionary<ulong, StreamingClientDetails> immutableClientDetailsByNetServerHandle;

        /// <summary>
        /// Set by MarkAsStarted and cleared by MarkAsStopped.
        /// </summary>
        private string address;

        private void RemoveServer(string targetIpAddress, int basePort = -1, bool ignoreBasePort = true)
        {
            // With ignoreBasePort, basePort is unused and the first client with a matching IP is
            // chosen. In that case the log line below reports the base port as -1.
            int index = ignoreBasePort
                            ? ClientDatas.FindIndex(c => c.TargetIpAddress == targetIpAddress)
                            : ClientDatas.FindIndex(c => c.BasePort == basePort && c.TargetIpAddress == targetIpAddress);

            if (index != -1)
            {
                // The client is taken out of the list before its server is disposed.
                var client = ClientDatas[index];
                ClientDatas.RemoveAt(index);

                client.ResetServerData();

                Log.Info($"StreamingServer{PortIndex}: Client at {targetIpAddress} with base port {basePort} is removed",
                         nameof(RemoveServer));
            }
        }
    }
}
