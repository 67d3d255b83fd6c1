/*
 * Request-style entry points for clients of the AV controller. They add or remove unicast and
 * multicast servers, switch between generic and capture thumbnails, enable or disable thumbnail
 * generation, and connect, update or disconnect the back channel.
 */
using System.Collections.Generic;

using Solnerel.Device;
using Solnerel.Types;

namespace Solnerel.Tx
{
    internal interface IAVControllerClient
    {
        /// <summary>
        /// Unlike the specific-input request below, this takes lower bounds for the ports and has
        /// no autoDestroyServer flag.
        /// </summary>
        void RequestAddUnicastServer(string targetIpAddress, int basePortLowerBound, int netChannelBasePort, StreamingParameters serverStreamingParameters, NetworkCongestionControlLevel networkCongestionControl);
        void RequestAddUnicastServerOnSpecificInput(int portIndex, string targetIpAddress, int basePort, int netChannelPort, bool autoDestroyServer, StreamingParameters streamingParametersToOverwrite, NetworkCongestionControlLevel networkCongestionControl);
        void RequestRemoveUnicastServer(string targetIpAddress, int basePortLowerBound);

        /// <summary>
        /// Takes no NetworkCongestionControlLevel argument, although
        /// ITxPipelinePseudoPrivate.AddServers requires one.
        /// </summary>
        void RequestAddMulticastServers(Dictionary<int, string> targetIpAddressByPort, int basePortLowerBound, int netChannelBasePort, StreamingParameters streamingParametersToOverwrite);
        void RequestRemoveSpecificServers(IEnumerable<string> servers);
        void RequestRemoveServers();

        void UseGenericThumbnail();
        void UseCaptureThumbnail();

        void RequestEnableThumbnailsGeneration();
        void RequestDisableThumbnailsGeneration();

        void RequestConnectBackChannelToClient(string serverAddress, string clientAddress, int basePort, int netChannelPort, NetworkCongestionControlLevel networkCongestionControl);
        void RequestUpdateBackChannelConnection(NetworkCongestionControlLevel networkCongestionControl);
        void RequestDisconnectBackChannelFromClient();
    }
}
