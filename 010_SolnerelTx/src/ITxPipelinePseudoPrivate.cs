/*
 * Gathers the pipeline operations in one internal interface. Port-indexed updates cover cable
 * detection, output audio presence and capture state, where capture passes signal presence and
 * detection as AVCombination values along with video and audio parameters. Server creation and
 * removal come in multicast, unicast and specific-input forms. The line-out has connect, update
 * and disconnect calls. Further calls change capture and streaming parameters, switch thumbnails,
 * run periodic work, destroy modules, suspend or restore network access and control the local
 * preview.
 */
using System.Collections.Generic;

using KVM.Types;

using Solnerel.Device;
using Solnerel.Types;
using Utilities.Device;

namespace Solnerel.Tx
{
    internal interface ITxPipelinePseudoPrivate
    {
        void UpdateCableDetected(int portIndex, bool isDetected);
        void UpdateOutputAudioPresence(int portIndex, bool isPresent);
        void UpdateCapture(int portIndex, AVCombination signalPresent, AVCombination detectionPerformed, VideoParameters videoParameters, AudioParameters audioParameters);

        /// <summary>
        /// Takes one target address per int key, plus shared lower bounds for the base and
        /// net-channel ports.
        /// </summary>
        void AddServers(Dictionary<int, string> targetIpAddressByPort, int basePortLowerBound, int netChannelBasePort, StreamingParameters streamingParametersToOverwrite, NetworkCongestionControlLevel networkCongestionControl);
        void AddServer(string targetIpAddress, int basePortLowerBound, int netChannelBasePort, bool autoDestroyServer, StreamingParameters streamingParametersToOverwrite, NetworkCongestionControlLevel networkCongestionControl);
        /// <summary>
        /// Unlike AddServer, this takes exact ports rather than lower bounds, and names the input
        /// with portIndex.
        /// </summary>
        void AddServerOnSpecificInput(int portIndex, string targetIpAddress, int basePort, int netChannelPort, bool autoDestroyServer, StreamingParameters streamingParametersToOverwrite, NetworkCongestionControlLevel networkCongestionControl);
        /// <summary>
        /// Identifies the server by the same address and base-port lower bound that AddServer
        /// takes.
        /// </summary>
        void RemoveServer(string targetIpAddress, int basePortLowerBound);
        void RemoveSpecificServers(IEnumerable<string> servers);
        void RemoveServers();

        void ConnectLineOutToServer(string serverAddress, string clientAddress, int basePort, int netChannelPort, NetworkCongestionControlLevel networkCongestionControl);
        void UpdateLineOut(NetworkCongestionControlLevel networkCongestionControl);
        void DisconnectLineOut();

        void UpdateParameters(VideoCaptureParameters videoCaptureParameters, StreamingParameters streamingParameters);
        void EnableThumbnails();
        void DisableThumbnails();
        void ExecutePeriodicProcessing();

        /// <summary>
        /// The ulong handle here is the same type as the handles that GetNetServerModuleHandles
        /// returns in a HashSet.
        /// </summary>
        void DestroyModule(ulong moduleHandle);
        void SuspendNetworkAccess();
        void RestoreNetworkAccess(string address);
        void DestroyClients();

        void AlwaysExecute();

        void UpdateNetClientState(ulong moduleHandle, NetClientConnectionState clientConnectionState, string clientIPaddress);

        void UpdateLocalPreviewPresence(bool isPresent);
        void UpdateLocalPreviewEnableState(bool isEnabled);
        void UpdateLocalPreviewInputSource(LocalConsoleInputSourceId inputSourceId);
        void MoveToNextInputForLocalPreview();
    }
}
