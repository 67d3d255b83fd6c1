/*
 * Keeps each streaming client's network server fed by the port's audio capture. ConformToState
 * checks whether the server and the audio capture are started. It drops client links whose source
 * is gone or is a different capture object, and rebuilds them through
 * ConnectCaptureToClientServer, which creates the net server and then the link. After any change
 * the client details container is recreated. When either one is stopped, all client data and the
 * container are torn down.
 */
using AppAndDevice;
using Solnerel.Device.XDirect;
using Solnerel.Types;
using NLog;
using System.Runtime.CompilerServices;

namespace Solnerel.Device
{
    public class AudioStreamingServer : StreamingServer
    {
        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());


        /// <summary>
        /// Shared by every instance and passed by reference to CreateNetServer as the frame size,
        /// with zero width and height.
        /// </summary>
        private static NativeMethods.Xmsl_Size defaulAudioFrameSize = new NativeMethods.Xmsl_Size(0u, 0u);


        public AudioStreamingServer(XSession session, int inputPortIndex, bool disableMaQoS, ICaptureClient capture)
            : base(session, inputPortIndex, disableMaQoS, capture)
        { }


        public override void ConformToState()
        {
            if (IsStarted)
            {
                if (Capture.AudioCapture?.IsStarted == true)
                {
                    bool changed = false;

                    foreach (var clientData in ClientDatas)
                    {
                        var connectedSource = clientData.AudioCaptureToNetServerLink?.Source;
                        // Starts true so that a client with no link, or with a link that has no
                        // source, gets a connect attempt.
                        bool reconnectCaptureToServer = true;

                        if (connectedSource != null)
                        {
                            if (connectedSource.Exists)
                            {
                                // A live source with a different handle means the link points at
                                // another capture object.
                                reconnectCaptureToServer = !(connectedSource.Handle == Capture.AudioCapture.Handle);
                                if (reconnectCaptureToServer)
                                {
                                    clientData.ResetServerData();
                                    changed = true;
                                }
                            }
                            else
                            {
                                // The source object no longer exists, so the client data is reset
                                // before reconnecting.
                                clientData.ResetServerData();
                                changed = true;
                            }
                        }

                        if (reconnectCaptureToServer)
                        {
                            // Only a successful connect counts as a change. Any other code, such
                            // as AlreadyConnected, leaves the client untouched until the next
                            // call.
                            if (ConnectCaptureToClientServer(clientData) == LowLevelReturnCode.OK)
                            {
                                changed = true;
                            }
                        }
                    }

                    if (changed)
                    {
                        CreateStreamingClientDetailsContainer();
                    }
                }
                else
                {
                    ResetAllClientData();
                    DestroyStreamingClientDetailsContainer();
                }
            }
            else
            {
                ResetAllClientData();
                DestroyStreamingClientDetailsContainer();
            }
        }

        /// <summary>
        /// Returns Missing when there is no audio capture or no client, and AlreadyConnected while
        /// the client still holds a server or a link. Otherwise it returns the failing
        /// CreateNetServer code or the link's Connect result.
        /// </summary>
        private LowLevelReturnCode ConnectCaptureToClientServer(ClientData clientData)
        {
            if (Capture.AudioCapture == null)
            {
                return LowLevelReturnCode.Missing;
            }
            if (clientData == null)
            {
                return LowLevelReturnCode.Missing;
            }
            if (clientData.NetServer != null
                || clientData.AudioCaptureToNetServerLink != null
                || clientData.AudioCaptureToNetServerLink?.Source != null)
            {
                return LowLevelReturnCode.AlreadyConnected;
            }

            // The name is the one-based port number after an A, e.g. PortIndex 0 gives A1.
            string name = "A" + (PortIndex + 1).ToString();

            var result = CreateNetServer(name, clientData, false, true, ref defaulAudioFrameSize, out var netServer);
            if (result != LowLevelReturnCode.OK)
            {
                Log.Debug($"AudioStreamingServer{PortIndex}: Failed to create net server; target IP {clientData.TargetIpAddress}, " +
                    $"net channel port {clientData.NetChannelPort}");
                return result;
            }
            // This must come before the link is built, because the link's destination is read back
            // from clientData.NetServer.
            clientData.Assign(netServer);

            clientData.AudioCaptureToNetServerLink = CreateAudioCaptureLinkToNetServer();
            clientData.AudioCaptureToNetServerLink.Destination = clientData.NetServer;
            return clientData.AudioCaptureToNetServerLink.Connect();
        }
    }
}
