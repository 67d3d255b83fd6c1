using Solnerel.Types;

namespace Solnerel.Tx
{
  internal partial class StreamingServer
  {
    // The default target of a port is streamed on these ports: the multicast group, or loopback
    // when streaming is unicast.
    private const int DefaultBasePortLowerBound = 6720;
    private const int DefaultNetChannelBasePort = 8809;

    /// <summary>
    /// Adds a client. Its net server and links are created when the servers are next connected
    /// to the capture.
    /// </summary>
    public void AddServer(bool forceUnicast, string targetIpAddress, int basePortLowerBound, int netChannelBasePort)
    {
      if (!clientDataByTargetIps.ContainsKey(targetIpAddress))
      {
        clientDataByTargetIps[targetIpAddress] = new ClientData(targetIpAddress, basePortLowerBound, netChannelBasePort, forceUnicast);
        Log.Info(string.Format("StreamingServer{0}: Client at {1} is added", portIndex, targetIpAddress));
      }
      else
      {
        Log.Info(string.Format("StreamingServer{0}: Client at {1} is already added", portIndex, targetIpAddress));
      }
    }

    /// <summary>
    /// Applies new streaming parameters. A new destination replaces every client by the default
    /// target; other changes destroy the servers, which are created again with the new
    /// parameters when the servers are next connected to the capture.
    /// </summary>
    public void UpdateStreamingParameters(StreamingParameters parameters)
    {
      var previous = streamingParameters;
      streamingParameters = parameters;
      Log.Info(string.Format("StreamingServer{0}: Parameters: Quality = {1}, Congestion control = {2}, Is encrypted = {3}, Routing scheme = {4}, multicast address = {5}",
        portIndex, parameters.EncodingQuality, parameters.NetworkCongestionControl, parameters.EncryptStream, parameters.RoutingScheme, parameters.MulticastAddress ?? "none"));

      if (previous == null || previous.RoutingScheme != parameters.RoutingScheme || previous.MulticastAddress != parameters.MulticastAddress)
      {
        DisconnectServersFromCapture();
        clientDataByTargetIps.Clear();

        var target = parameters.RoutingScheme == RoutingScheme.Multicast ? parameters.MulticastAddress : LoopBackIpAddress;
        if (target != null)
        {
          clientDataByTargetIps[target] = new ClientData(target, DefaultBasePortLowerBound, DefaultNetChannelBasePort);
        }
      }
      else if (previous.EncryptStream != parameters.EncryptStream || previous.EncodingQuality != parameters.EncodingQuality
        || previous.NetworkCongestionControl != parameters.NetworkCongestionControl)
      {
        DisconnectServersFromCapture();
      }
    }
  }
}
