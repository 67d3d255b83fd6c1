/*
 * Bundles the settings for one connection, set once in the constructor and read-only afterwards,
 * and offers a helper that builds an RTSP URL from an address and an audio/video combination.
 * ToString prints every field, putting "none" in place of text values that are null, empty or
 * whitespace.
 */
using Utilities.Device;
using Solnerel.Types;

namespace Solnerel.Device
{
    public class ConnectionParameters
    {
        public ConnectionParameters(string friendlyName, string serverAddress, string url, string streamAddress, RoutingScheme routingScheme, VideoParameters videoParameters, int netChannelBasePort, string networkInterfaceID)
        {
            FriendlyName = friendlyName;
            ServerAddress = serverAddress;
            StreamAddress = streamAddress;
            RoutingScheme = routingScheme;
            VideoParameters = videoParameters;
            Url = url;
            NetChannelBasePort = netChannelBasePort;
            NetworkInterfaceID = networkInterfaceID;
        }

        public string ServerAddress { get; private set; }
        public string Url { get; private set; }
        public string StreamAddress { get; private set; }
        public string FriendlyName { get; private set; }
        public RoutingScheme RoutingScheme { get; private set; }
        public VideoParameters VideoParameters { get; private set; }
        public int NetChannelBasePort { get; private set; }
        public string NetworkInterfaceID { get; private set; }

        public static string GenerateUrl(AVCombination audioVideoCombination, string ipAddress, int portIndex = -1)
        {
            string url = "rtsp://" + ipAddress + ":3049/";

            // Checked before the Audio case, so any value that includes Video takes the S path
            // even when other flags are set.
            if (audioVideoCombination.HasFlag(AVCombination.Video))
            {
                url += string.Format("S{0}", portIndex + 1);
            }
            else if (audioVideoCombination == AVCombination.Audio)
            {
                url += "A0";
            }

            return url;
        }

        public override string ToString()
        {
            var friendlyName = "none";
            var serverAddress = "none";
            var streamAddress = "none";
            var url = "none";
            var networkInterfaceID = "none";
            if (string.IsNullOrWhiteSpace(FriendlyName) == false) { friendlyName = FriendlyName; }
            if (string.IsNullOrWhiteSpace(ServerAddress) == false) { serverAddress = ServerAddress; }
            if (string.IsNullOrWhiteSpace(StreamAddress) == false) { streamAddress = StreamAddress; }
            if (string.IsNullOrWhiteSpace(Url) == false) { url = Url; }
            if (string.IsNullOrWhiteSpace(NetworkInterfaceID) == false) { networkInterfaceID = NetworkInterfaceID; }

            // NetChannelBasePort is printed as it is, and VideoParameters uses its own ToString,
            // or "none" when null.
            return GetType().Name + ": " +
                $"FriendlyName = {friendlyName}, " +
                $"ServerAddress = {serverAddress}, " +
                $"StreamAddress = {streamAddress}, " +
                $"{nameof(Url)} = {url}, {nameof(NetChannelBasePort)} = {NetChannelBasePort},  " +
                $"{nameof(RoutingScheme)} = {RoutingScheme}, {nameof(VideoParameters)} = {VideoParameters?.ToString() ?? "none"}, " +
                "NetworkInterfaceID = " + networkInterfaceID;
        }
    }
}
