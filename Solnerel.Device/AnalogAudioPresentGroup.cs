using System;
using System.Linq;
using NLog;
using Solnerel.Device.XDirect;
using Solnerel.Types;
using Utilities.Device;
using System.Threading;
using System.Diagnostics.CodeAnalysis;

namespace Solnerel.Device
{
    /// <summary>
    /// Ties the headphone and line-out controllers to one network audio client. Either controller
    /// may be null.
    /// </summary>
    public class AnalogAudioPresentGroup : AVPresentGroupBase, IDisposable
    {
        #region members

        private AnalogAudioOutController headphoneController;

        private AnalogAudioOutController lineoutController;

        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        #endregion

        public AnalogAudioPresentGroup(XSession session, INetClientStoreProducer netClientStoreProducer, int portIndex, AnalogAudioOutController headphoneController, AnalogAudioOutController lineoutController, AudioOutputSource outputSource, bool supportsStabilizedLatency)
            : base(session, netClientStoreProducer, portIndex, supportsStabilizedLatency)
        {
            this.headphoneController = headphoneController;
            this.lineoutController = lineoutController;

            AudioOutputSource = outputSource;
            // The request thread is started last, once both controllers and the output source are
            // assigned.
            StartProcessRequestsThread();
        }

        /// <summary>
        /// Gets the audio playback handle of the headphone controller, returns 0 is not instentiated
        /// </summary>
        public ulong HeadphoneAudioPlaybackHandle => (headphoneController?.AudioPlaybackHandle ?? 0);

        /// <summary>
        /// Gets the audio playback handle of the lineout controller, returns 0 is not instentiated
        /// </summary>
        public ulong LineoutAudioPlaybackHandle => (lineoutController?.AudioPlaybackHandle ?? 0);

        #region Base types implementation

        #region Protected 

        protected override void DisplayGuestsListCount(string newDisconnectedGuests, string newConnectedGuests)
        {

        }

        /// <summary>
        /// Gets called when the connection status is updared to update additional information
        /// </summary>
        /// <param name="connectionInformations"></param>
        protected override void UpdateConnectionInformations(ConnectionInformations connectionInformations)
        {

        }

        /// <summary>
        /// Updates any dynamic connection parameters
        /// </summary>
        /// <param name="connectionParameters"></param>
        /// <param name="cancelToken"></param>
        protected override void UpdateConnectionDynamicParameters(ConnectionParameters connectionParameters, UpdatableParameters updatableParameters,
            Types.ConnectionMethod connectionMethod, CancellationToken cancelToken)
        {

        }

        /// <summary>
        /// Set AnalogAudio-specific link parameters
        /// </summary>
        /// <remarks>
        /// The update are done within the instantiate analog controllers
        /// </remarks>
        protected override void UpdateAnalogAudioLink()
        {
            // Only a controller whose Source is Headphones is linked here, so a line-out-sourced
            // controller is not touched on update.
            if ((headphoneController?.Source == AudioOutputSource.Headphones) ||
                (lineoutController?.Source == AudioOutputSource.Headphones))
            {
                // Links are made only while activated and updating. In any other state the call
                // only logs a warning.
                if (State.IsActivatedAndUpdating)
                {
                    if (headphoneController?.Source == AudioOutputSource.Headphones)
                    {
                        headphoneController.CreateLink(NetClient);
                        headphoneController.ConnectLink();

                        Log.Debug($"Group[{PortIndex}: Connected audio playback to NetClient");
                    }

                    if (lineoutController?.Source == AudioOutputSource.Headphones)
                    {
                        lineoutController.CreateLink(NetClient);
                        lineoutController.ConnectLink();

                        Log.Debug($"Group[{PortIndex}: Connected audio playback to NetClient");
                    }
                }
                else
                {
                    Log.Warn($"Calling {nameof(UpdateAnalogAudioLink)} " +
                             $"while the state is {State}. " +
                             $"Not a relevant state - dynamic parameters are not affected.");
                }
            }
        }

        /// <summary>
        /// Activates the group using the given activation parameters
        /// </summary>
        /// <param name="activationParameters">Activation parameters</param>
        /// <remarks>
        /// Must be called by the module pool before connections can be made.
        /// </remarks>
        protected override void ActivateInternal(AVPresentGroupActivationParametersBase activationParameters)
        {
            Log.Info($"Group{PortIndex}: Activating AnalogAudioPresentGroup...");

            // Activation only sets the state. The net client is created later, on connect.
            State = new AVPresentGroupState(AVPresentGroupActivationState.Activated, AVPresentGroupConnectionState.Disconnected);

            Log.Info($"Group{PortIndex}: AnalogAudioPresentGroup activated");
        }

        /// <summary>
        /// Deactivates the group. 
        /// </summary>
        /// <remarks>
        /// Disconnects the audio links and destroys the netclient.
        /// </remarks>
        protected override void DeactivateInternal()
        {
            using (IntervalWatch iw = new IntervalWatch(""))
            {
                Log.Info($"Group{PortIndex}: Deactivating AnalogAudioPresentGroup");

                // A controller is disconnected only when its Source matches this group's
                // AudioOutputSource, so a controller serving another source keeps its link.
                if (headphoneController?.Source == AudioOutputSource)
                {
                    headphoneController.DisconnectLink(true);
                }

                if (lineoutController?.Source == AudioOutputSource)
                {
                    lineoutController.DisconnectLink(true);
                }

                // The net client is destroyed only after the controller links are disconnected, so
                // no link is left pointing at it.
                NetClientStoreProducer.Destroy(NetClient);
                NetClient = null;

                Log.Info($"Group{PortIndex}: AnalogAudioPresent Group Deactivated");

                State = new AVPresentGroupState(AVPresentGroupActivationState.Deactivated, AVPresentGroupConnectionState.Disconnected);
            }
        }
        /// <summary>
        /// Connects the group using the given connection parameters.
        /// </summary>
        /// <param name="connectionParameters"></param>
        protected override void ConnectInternal(ConnectionParameters connectionParameters, UpdatableParameters updatableParameters, bool closeOSD, Solnerel.Types.ConnectionMethod connectionMethod, CancellationToken cancelToken, bool forceToRecreate = false)
        {
            using (IntervalWatch iw = new IntervalWatch($"Group{PortIndex}"))
            {
                try
                {
                    if (connectionParameters == null)
                    {
                        Log.Error($"Group{PortIndex}, '{nameof(connectionParameters)}' parameter is null");
                        throw new ArgumentNullException(nameof(connectionParameters));
                    }

                    // A missing URL or stream address returns without throwing, and the finally
                    // block then records the state from whatever net client exists.
                    if (string.IsNullOrEmpty(connectionParameters.Url) || string.IsNullOrEmpty(connectionParameters.StreamAddress))
                    {
                        Log.Info($"Group{PortIndex}: Stream at {connectionParameters.StreamAddress} " +
                                               "with URL = " + connectionParameters.Url + " is not available - nothing to connect to.");

                        return;
                    }

                    // A net client that already exists is treated as already connected, so calling
                    // connect again does not create a second client.
                    if (NetClient != null)
                    {
                        Log.Info($"Group {PortIndex}: Already connected");
                        return;
                    }

                    Log.Info($"Group {PortIndex}: Connecting to [stream content] at {connectionParameters.Url}");

                    LowLevelReturnCode returnCode = LowLevelReturnCode.SUCCESS;

                    cancelToken.ThrowIfCancellationRequested();

                    string infoString = connectionParameters.ServerAddress;

                    try
                    {
                        NetClient = CreateNetClient(connectionParameters, cancelToken);
                    }
                    catch (OperationCanceledException)
                    {
                        Log.Debug($"Group{PortIndex}: {infoString} at CreateNetClient canceled");
                        throw;
                    }
                    
                    // A client that is null or does not exist is dropped, and the group ends
                    // Disconnected without an exception.
                    if (NetClient?.Exists != true)
                    {
                        NetClient = null;
                        return;
                    }

                    // ok to write to module

                    NativeMethods.Xmsl_VideoContentInfo videoContentInfo = new NativeMethods.Xmsl_VideoContentInfo();
                    videoContentInfo.m_uiActiveParams = NativeMethods.VideoContentInfoActiveParams.m_bAll;

                    NativeMethods.Xmsl_AudioContentInfo audioContentInfo = new NativeMethods.Xmsl_AudioContentInfo();
                    audioContentInfo.m_uiActiveParams = NativeMethods.AudioContentInfoActiveParams.m_bAll;

                    LowLevelReturnCode getContentInfoRet = NativeMethods.Xmsl_GetNetClientContentInfo(NetClient.Handle, ref videoContentInfo, ref audioContentInfo);

                    // Links are created only when the content info call succeeds and reports
                    // audio. Otherwise the client is still started, with no playback linked.
                    if (getContentInfoRet == LowLevelReturnCode.SUCCESS &&
                        audioContentInfo.m_bAudioPresent)
                    {
                        if (headphoneController?.Source == AudioOutputSource.Headphones)
                        {
                            headphoneController.CreateLink(NetClient);
                            returnCode = headphoneController.ConnectLink();

                            Log.Debug($"Group{PortIndex}: Connected audio playback to NetClient: Group {PortIndex}");
                        }

                        // Unlike the headphone check, the line-out controller is linked for either
                        // a Headphones or a Lineout source.
                        if ((lineoutController?.Source == AudioOutputSource.Headphones) ||
                            (lineoutController?.Source == AudioOutputSource.Lineout))
                        {
                            lineoutController.CreateLink(NetClient);
                            returnCode = lineoutController.ConnectLink();

                            Log.Debug($"Group{PortIndex}: Connected audio playback to NetClient: Group {PortIndex}");
                        }
                    }

                    // returnCode is overwritten by each step and is not checked afterwards. The
                    // final state depends only on NetClient.IsStarted.
                    if (!NetClient.IsStarted)
                    {
                        returnCode = NetClient.Start();
                        Log.Debug($"Group{PortIndex}: netClient.Start returned {returnCode}");
                    }

                    // Wait for content info and potential failures
                    try
                    {
                        bool bWaitAborded = false;

                        // Polls every 25 ms until audio data arrives or a failure is queued for
                        // this client. Cancellation is the only other way out.
                        while (!NetClient.CheckForAudioData() && !bWaitAborded)
                        {
                            bWaitAborded = CheckForItemInPriorityQueue(NetClient.Handle, NetClient.Parameters.m_szUrl);

                            if (!bWaitAborded)
                            {
                                if (cancelToken.WaitHandle.WaitOne(25))
                                {
                                    cancelToken.ThrowIfCancellationRequested();
                                }
                            }
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        Log.Debug($"Group{PortIndex}: WaitForAudioData at {infoString} canceled");

                        if (headphoneController?.Source == AudioOutputSource.Headphones)
                        {
                            headphoneController.DisconnectLink(true);
                        }

                        if ((lineoutController?.Source == AudioOutputSource.Headphones) ||
                            (lineoutController?.Source == AudioOutputSource.Lineout))
                        {
                            lineoutController.DisconnectLink(true);
                        }

                        // On cancellation the partly made client is destroyed, so the finally
                        // block records Disconnected.
                        NetClientStoreProducer.Destroy(NetClient);
                        NetClient = null;
                        throw;
                    }

                    Log.Info($"Group{PortIndex}: Connected to [{infoString}] ");
                }
                finally
                {
                    // Connected is reported only when a started client remains, whatever path led
                    // here.
                    AVPresentGroupConnectionState connectionState = NetClient?.IsStarted == true ? 
                        AVPresentGroupConnectionState.Connected : 
                        AVPresentGroupConnectionState.Disconnected;

                    State = new AVPresentGroupState(State, null, connectionState);
                }
            }
        }

        /// <summary>
        /// Disconnects any established connection for this group
        /// </summary>
        /// <param name="showMessage">Whether or not to show the message, using the available OSD. An empty or null message shows the default blank screen</param>
        protected override void Disconnect(bool forceOSDVisible, bool showMessage = false, ConnectionMessageType connectionMessage = ConnectionMessageType.NoMessage, string message = null, Barrier disconnectedRendezVous = null)
        {
            using (IntervalWatch iw = new IntervalWatch($"Group{PortIndex}"))
            {
                try
                {
                    Log.Info($"Group{PortIndex}: Disconnect stream to [backdrop] with force OSD visible = {forceOSDVisible}");

                    /// Destroy netclient and related managers
                    if (NetClient != null)
                    {
                        if (headphoneController?.Source == AudioOutputSource)
                        {
                            headphoneController?.DisconnectLink(true);
                        }

                        if (lineoutController?.Source == AudioOutputSource)
                        {
                            lineoutController?.DisconnectLink(true);
                        }

                        NetClientStoreProducer.Destroy(NetClient);
                        NetClient = null;

                    }


                    var logInfoString = $"Group{PortIndex}: Disconnected [stream content]";
                    Log.Info(logInfoString);
                }
                finally
                {
                    // State is taken from whether NetClient is null, so if Destroy throws and the
                    // client is still set, the group stays Connected.
                    AVPresentGroupConnectionState connectionState = NetClient == null ?
                        AVPresentGroupConnectionState.Disconnected :
                        AVPresentGroupConnectionState.Connected;

                    State = new AVPresentGroupState(State, null, connectionState);
                }
            }
        }
        #endregion Protected

        #region Private
        /// <summary>
        /// If any module matches the given ipaddress of has parent the given module handle then the group is torn down and set to disconnecting
        /// </summary>
        /// <param name="moduleHandle">The module handle in question</param>
        /// <param name="ipAddressInFailure">The ip address in question</param>
        /// <param name="anyModule">If set to trye any module will cause a teardown if the netclient currently exists and has physical connection</param>
        /// <returns>True if a tear down occurred, false otherwise</returns>
        protected override bool ProcessFailure(ulong moduleHandle, string ipAddressInFailure, bool anyModule)
        {
            //Check module handle or ipaddress
            if (NetClient?.Exists == true &&
                (moduleHandle == NetClient.Handle ||
                    anyModule ||
                    (!string.IsNullOrWhiteSpace(ipAddressInFailure) && NetClient.Parameters.m_szUrl?.Contains(ipAddressInFailure) == true)
                )
            )
            {
                Log.Info($"Group{PortIndex}: Processing failure for module {(anyModule ? "any module" : moduleHandle.ToString())}");

                //We are now Disconnecting
                State = new AVPresentGroupState(State, null, AVPresentGroupConnectionState.Disconnecting, true);

                // OK, we have a failure, so we need to tear down stuff

                if (headphoneController?.Source == AudioOutputSource)
                {
                    headphoneController?.DisconnectLink(true);
                }

                if (lineoutController?.Source == AudioOutputSource)
                {
                    lineoutController?.DisconnectLink(true);
                }

                //At this stage the NetClient has no link - so no messages for it - still got its own link of course - next is to create new NetClient
                //It is the netClient link that notifies on error, so xNetClient will set its Status to error.
                //Thereafter GroupLinkObserver.Update will catch any error from the netclient.

                NetClientStoreProducer.Destroy(NetClient);
                // Clearing NetClient allows the next connect attempt to create a fresh client
                // instead of returning early as already connected.
                NetClient = null;

                State = new AVPresentGroupState(State, null, AVPresentGroupConnectionState.Connecting, false);

                Log.Info($"Group{PortIndex}: failure processed for module {(anyModule ? "any module" : moduleHandle.ToString())}");

                return true;
            }

            return false;
        }
        #endregion Private
        #endregion Base types implementation

        /// <summary>
        /// Creates a netclient using the KVM API.
        /// </summary>
        /// <param name="connectionParameters">The parameters of the stream to connect to</param>
        /// <param name="cancelToken">Token to cancel the creation retries</param>
        /// <returns>The netclient</returns>
        private XNetClient CreateNetClient(ConnectionParameters connectionParameters, CancellationToken cancelToken)
        {
            using (IntervalWatch iw = new IntervalWatch($"Group{PortIndex}"))
            {
                XNetClient netClient;

                // XMSL parses the address as Unicast if UDP is zero, otherwise it will treat 
                // it as multicast for which it will require a valid multicast stream address
                ushort receiverUDPFromPort = 0;
                ushort receiverTCPFromPort = 0;

                if (AudioOutputSource == AudioOutputSource.Lineout)
                {
                    // The line-out source uses fixed receiver UDP and TCP ports.
                    receiverUDPFromPort = Extio3Device.BasePortForAudioBackChannel;
                    receiverTCPFromPort = Extio3Device.ChannelPortForAudioBackChannel;
                }

                /// Create netclient and related output manager(s)
                LowLevelReturnCode returnCode = LowLevelReturnCode.SUCCESS;

                // Retries every 100 ms until creation succeeds, a failure is queued for the
                // client, or the token is cancelled. Without a queued failure or a cancellation it
                // never stops.
                do
                {
                    returnCode = NetClientStoreProducer.Create(
                        PortIndex,
                        Session,
                        receiverUDPFromPort, 
                        receiverTCPFromPort, 
                        connectionParameters.Url, 
                        connectionParameters.RoutingScheme, 
                        connectionParameters.StreamAddress,
                        connectionParameters.NetworkInterfaceID,
                        out netClient);

                    if (returnCode != LowLevelReturnCode.SUCCESS)
                    {
                        var returnCodeAsString = returnCode.ToString();
                        Log.Debug($"Group{PortIndex}: NetClient creation failed with return code {returnCodeAsString} - will retry...");

                        // This reads netClient after a failed Create, so it relies on Create
                        // setting the out value on failure too.
                        if (CheckForItemInPriorityQueue(netClient.Handle, netClient.Parameters.m_szUrl))
                        {
                            Log.Warn($"Group{PortIndex}: NetClient creation failed and a failure is reported by XMSL on this module - exiting wait");
                            // On the break path a client whose creation failed is returned, and
                            // the caller checks Exists before using it.
                            break;
                        }

                        if (cancelToken.WaitHandle.WaitOne(100))
                        {
                            cancelToken.ThrowIfCancellationRequested();
                        }
                    }

                }
                while (returnCode != LowLevelReturnCode.SUCCESS);

                return netClient;
            }
        }
    }

    public abstract class AVPresentGroupActivationParametersBase 
    {
        protected AVPresentGroupActivationParametersBase()
        {
        }
    }
}
