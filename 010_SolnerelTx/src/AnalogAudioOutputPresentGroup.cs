using System.Diagnostics.CodeAnalysis;
using System.Net.Sockets;

using AppAndDevice;

using Solnerel.Device;
using Solnerel.Device.NativeMethods;
using Solnerel.Device.XDirect;
using Solnerel.Types;

using KVMClient;

using NLog;

namespace Solnerel.Tx
{
    /// <summary>
    /// Class <c>AnalogAudioOutputPresentGroup</c> managing network configuration for present analog audio output port.
    /// </summary>
    internal class AnalogAudioOutputPresentGroup
    {
        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        /// <summary>
        /// Whether <see cref="XNetClient"/> instances disable Multicast At Quality of Service or not.
        /// </summary>
        private readonly bool disableMaQoS;

        /// <summary>
        /// The NMX session.
        /// </summary>
        private readonly XSession session;

        /// <summary>
        /// Current analog audio output port controller.
        /// </summary>
        private AnalogAudioOutputController analogAudioController;

        /// <summary>
        /// Current network client.
        /// </summary>
        private XNetClient netClient;

        /// <summary>
        /// Gets a value indicating whether current analog audio output port controller is activated or not.
        /// </summary>
        public bool IsActivated { get; private set; }

        /// <summary>
        /// IP address of the rx server.
        /// </summary>
        private string serverAddress = string.Empty;

        /// <summary>
        /// IP address of the tx client.
        /// </summary>
        private string clientAddress = string.Empty;

        /// <summary>
        /// Base port number.
        /// </summary>
        private int basePort = -1;

        /// <summary>
        /// Net channel port number.
        /// </summary>
        private int netChannelPort = -1;

        /// <summary>
        /// Whether the data streaming can be attempted or not.
        /// </summary>
        private bool canConnectClient;

        /// <summary>
        /// Whether the data streaming is desired or not.
        /// </summary>
        private bool connectClient;

        /// <summary>
        /// IP address of the current interface.
        /// </summary>
        private string address;

        /// <summary>
        /// Current network congestion control level.
        /// </summary>
        private NetworkCongestionControlLevel networkCongestionControl;

        /// <summary>
        /// Gets the associated port index.
        /// </summary>
        public int PortIndex { get; }

        /// <summary>
        /// Gets the handle of the audio playback module.
        /// </summary>
        public ulong AudioPlaybackHandle => analogAudioController.AudioPlaybackHandle;

        /// <summary>
        /// Initializes a new instance of the <see cref="AnalogAudioOutputPresentGroup"/> class.
        /// </summary>
        /// <param name="portIndex">Port index used to access the device module.</param>
        /// <param name="session">The NMX session.</param>
        /// <param name="disableMaQoS">Whether <see cref="XNetClient"/> instances disable Multicast At Quality of Service or not.</param>
        public AnalogAudioOutputPresentGroup(int portIndex, XSession session, bool disableMaQoS)
        {
            this.session = session;
            this.disableMaQoS = disableMaQoS;

            PortIndex = portIndex;

            this.analogAudioController = new AnalogAudioOutputController(portIndex, session);
        }

        /// <summary>
        /// Activates this instance.
        /// </summary>
        public void Activate()
        {
            // Activate is idempotent; a second call is a no-op until Deactivate clears the flag.
            if (IsActivated)
            {
                return;
            }

            // The low-latency playback parameter is applied only when the controller activated
            // successfully; on failure the instance is still marked activated, so a later Activate
            // will not retry.
            var controllerActivationResult = analogAudioController.Activate();

            if (controllerActivationResult == LowLevelReturnCode.SUCCESS)
            {
                var xmslAudioPlaybackParamEx = new Xmsl_AudioPlaybackParamEx
                {
                    m_uiActiveParams = AudioPlaybackExActiveParams.LOW_LATENCY_BUFFER_USED,
                };

                var audioPlaybackParamExTyped = new Xmsl_AudioPlaybackParamExTyped
                {
                    m_eType = Xmsl_ModuleType.MODULE_TYPE_AUDIO_PLAYBACK,
                    m_oAudioPlaybackParamEx = xmslAudioPlaybackParamEx,
                };

                controllerActivationResult = NativeMethods.Xmsl_SetModuleParamEx(AudioPlaybackHandle, ref audioPlaybackParamExTyped);
            }

            Log.Info($"Analog audio output {PortIndex} activation returned {controllerActivationResult}.");

            // Set regardless of the result, so ConformToState treats the port as usable even after
            // a failed activation.
            IsActivated = true;
        }

        /// <summary>
        /// Connects this instance to a rx network destination.
        /// </summary>
        public void Connect(string serverAddress, string clientAddress, int basePort, int netChannelPort, NetworkCongestionControlLevel networkCongestionControl)
        {
            this.connectClient = true;
            this.serverAddress = serverAddress;
            this.clientAddress = clientAddress;
            this.basePort = basePort;
            this.netChannelPort = netChannelPort;
            this.networkCongestionControl = networkCongestionControl;

            Log.Info($"Analog audio output {PortIndex} is to be connected to {this.serverAddress} with base port {this.basePort}, net channel port {this.netChannelPort}" +
                $"and network congestion control {this.networkCongestionControl}");

            // Connect only records the desired target; streaming starts only if Resume has also
            // supplied an interface address and the port is activated.
            ConformToState();
        }

        /// <summary>
        /// Disconnects this instance from rx network destination.
        /// </summary>
        public void Disconnect()
        {
            this.connectClient = false;
            // Nulls rather than empty strings, so a stale comparison in ConformToState can never
            // match and a later Connect must supply new values.
            this.serverAddress = null;
            this.clientAddress = null;
            this.basePort = -1;
            this.netChannelPort = -1;

            Log.Info($"Analog audio output {PortIndex} is to be disconnected");

            ConformToState();
        }

        /// <summary>
        /// Deactivates this instance.
        /// </summary>
        public void Deactivate()
        {
            if (!IsActivated)
            {
                return;
            }

            Log.Info($"Analog audio output {PortIndex} will be deactivated.");

            // The controller is deactivated before the net client is destroyed; unlike Destroy,
            // the net client here is not disposed and the controller is not disconnected first.
            this.analogAudioController.Deactivate();

            if (this.netClient != null)
            {
                this.netClient.Destroy();
                this.netClient = null;
            }

            IsActivated = false;
        }

        /// <summary>
        /// Updates the network congestion control level parameters.
        /// All host connections need to restart the browsing and streaming to affect the parameter change.
        /// </summary>
        public void UpdateNetworkCongestionControl(NetworkCongestionControlLevel networkCongestionControl)
        {
            // Only a real level change rebuilds the net client, because the level is baked into
            // its parameters at creation.
            if (this.networkCongestionControl != networkCongestionControl)
            {
                this.networkCongestionControl = networkCongestionControl;

                // Destroy runs first so ConformToState creates a fresh net client carrying the new
                // congestion parameters.
                Destroy();
                ConformToState();
            }
        }

        /// <summary>
        /// Conforms to the current desired state.
        /// </summary>
        public void ConformToState()
        {
            // when creating or reestablishing the connection, firstly try to create the netclient
            if (this.canConnectClient && this.connectClient && IsActivated)
            {
                // All three conditions must hold: the interface is resumed, a connection is
                // desired and the port is activated; otherwise everything is torn down.
                bool createNetClient = true;
                if (this.netClient != null)
                {
                    if (this.netClient.Exists)
                    {
                        // Send an IPv4 or an IPv6 address, so we don't know what we received at parameters, and parse both
                        string nativeClientAddress = NativeConverters.FormatAddressString(this.netClient.Parameters.m_auiMcastAddr);
                        // Both the IPv4 and IPv6 forms are formatted because the stored client
                        // address may be either; a match on either counts as unchanged.
                        string nativeIPv6ClientAddress = NativeConverters.FormatIPv6AddressString(this.netClient.Parameters.m_auiMcastAddrIPv6);

                        // if this is the same connection, there is no need to recreate the netclient
                        if ((this.netClient.Parameters.m_szUrl != this.serverAddress && this.netClient.Parameters.m_szUrl != $"[{this.serverAddress}]") ||
                            this.netClient.Parameters.m_uiBasePort != (ushort)this.basePort ||
                            this.netClient.Parameters.m_uiNetChannelPort != (ushort)this.netChannelPort ||
                            this.netClient.Parameters.m_szNetInterface != this.address ||
                            (nativeClientAddress != this.clientAddress && nativeIPv6ClientAddress != this.clientAddress))
                        {
                            // otherwise recreate the netclient
                            Destroy();
                        }
                        else
                        {
                            // An existing client whose URL, ports, interface and multicast address
                            // all match is reused, avoiding a stream interruption on repeated
                            // calls.
                            createNetClient = false;
                        }
                    }
                    else
                    {
                        // A net client object that no longer exists natively is discarded and
                        // rebuilt.
                        Destroy();
                    }
                }

                if (createNetClient)
                {
                    var result = CreateNetClient(out var netClient);

                    if (result == LowLevelReturnCode.SUCCESS)
                    {
                        this.netClient = netClient;
                    }
                    else
                    {
                        this.netClient = null;
                        // On creation failure the method returns without connecting the
                        // controller; a later ConformToState call retries.
                        return;
                    }
                }

                if (this.netClient?.Exists ?? false)
                {
                    if (!this.netClient.IsStarted)
                    {
                        this.netClient.Start();
                    }

                    // The controller is connected on every pass, including when the existing
                    // client was reused.
                    analogAudioController.Connect(this.netClient);
                }
            }
            else
            {
                Destroy();
            }
        }

        public PlaybackStatistics CreateStatistics()
        {
            return analogAudioController.CreateStatistics();
        }

        /// <summary>
        /// Suspends this instance.
        /// </summary>
        public void Suspend()
        {
            Log.Info($"Analog audio output {PortIndex} is suspended on IP address {this.address}.");
            this.canConnectClient = false;
            // Clearing the address both blocks reconnection and forces the parameter comparison to
            // fail after Resume with a different address.
            this.address = null;
            ConformToState();
        }

        /// <summary>
        /// Resumes this instance.
        /// </summary>
        public void Resume(string address)
        {
            Log.Info($"Analog audio output {PortIndex} is resumed on IP address {address}.");
            // logic to resume the desired state
            this.canConnectClient = true;
            this.address = address;
            ConformToState();
        }

        public void Destroy()
        {
            // The controller is disconnected before the net client is destroyed so playback never
            // points at a released client.
            this.analogAudioController.Disconnect();

            if (this.netClient != null)
            {
                this.netClient.Destroy();
                this.netClient.Dispose();
                this.netClient = null;
            }
        }

        public void DestroyModule(ulong moduleHandle)
        {
            // Only reacts when the handle belongs to this group's net client; other handles are
            // ignored.
            if (this.netClient?.Handle == moduleHandle)
            {
                Destroy();
            }
        }

        /// <summary>
        /// Creates the network client.
        /// </summary>
        /// <param name="netClient">Output parameter, resulting netclient instance.</param>
        /// <returns>Whether successful or not.</returns>
        private LowLevelReturnCode CreateNetClient(out XNetClient netClient)
        {
            netClient = new XNetClient(this.session);

            netClient.Name = $"NetClient.Analog.{this.PortIndex}";

            // The protocol family follows the local interface address, not the server address; the
            // server and client addresses are expected to be of the same family.
            bool isIPv6 = IPV6Address.TryParse(this.address, out _);

            netClient.Parameters.m_eProtocol = Xmsl_NetProtocol.PROTOCOL_NETCHANNEL;
            netClient.Parameters.m_uiBasePort = (ushort)this.basePort;
            // Zero is written before the congestion calculator runs, which may overwrite it.
            netClient.Parameters.m_uiMaxBitRate = 0;

            if (isIPv6 == false)
            {
                netClient.Parameters.m_auiMcastAddr = new byte[4];
                NativeConverters.ParseAddressString(this.clientAddress, ref netClient.Parameters.m_auiMcastAddr);
                netClient.Parameters.m_szUrl = serverAddress;
            }
            else
            {
                netClient.Parameters.m_auiMcastAddrIPv6 = new ushort[8];
                NativeConverters.ParseIpv6AddressString(this.clientAddress, ref netClient.Parameters.m_auiMcastAddrIPv6);
                // IPv6 server addresses are bracketed in the URL, which is why ConformToState
                // compares against both forms.
                netClient.Parameters.m_szUrl = "[" + this.serverAddress + "]";
            }

            netClient.Parameters.m_bUseIPv6 = isIPv6;
            netClient.Parameters.m_uiNetChannelPort = (ushort)this.netChannelPort;
            netClient.Parameters.m_szNetInterface = this.address;

            Log.Info($"Parameters to create {netClient.Name} for stream {clientAddress} " +
                $"with url = {netClient.Parameters.m_szUrl}, " +
                $"base port = {netClient.Parameters.m_uiBasePort} " +
                $"and net channel port = {netClient.Parameters.m_uiNetChannelPort} " +
                $"on IP address {netClient.Parameters.m_szNetInterface}");

            NetworkCongestionControlParamCalculator.UpdateNetworkCongestionControlParameters(ref netClient.Parameters, this.networkCongestionControl);

            // The static device-wide flag is read here rather than the constructor's disableMaQoS
            // field.
            if (!Extio3Device.DisableMaQoS)
            {
                netClient.Parameters.m_uiNetChannelOptions = NetChannelClientOptions.MAQOS;
            }

            Log.Debug($"{netClient.Name} disableMaQoS {Extio3Device.DisableMaQoS}");

            return netClient.Create();
        }
    }
}
