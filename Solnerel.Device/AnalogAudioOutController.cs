using System;
using NLog;
using Solnerel.Types;
using Solnerel.Device.XDirect;

namespace Solnerel.Device
{
    /// <summary>
    /// Owns one audio playback bound to an analog output port, plus at most one link feeding it
    /// from a network client. The playback is created in the constructor; the link exists only
    /// after CreateLink.
    /// </summary>
    public class AnalogAudioOutController : IDisposable
    {
        private static readonly AppAndDevice.LoggerExt Log = new AppAndDevice.LoggerExt(LogManager.GetCurrentClassLogger());
        private bool isDisposed = false;

        public AnalogAudioOutController(XSession session, int portIndex)
        {
            Session = session;
            PortIndex = portIndex;

            CreateAudioPlayback();
        }

        public int PortIndex { get; private set; }
        public AudioOutputSource Source { get; set; }
        /// <summary>
        /// Yields 0 once the playback has been disposed and cleared.
        /// </summary>
        public ulong AudioPlaybackHandle => AudioPlayback?.Handle ?? 0;

        protected XSession Session { get; set; }
        protected XAudioPlayback AudioPlayback { get; set; }
        protected XAudioLink NetClientToAudioPlaybackLink { get; set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void CreateLink(XNetClient netClient)
        {
            // Only builds and configures the link; nothing flows until ConnectLink is called.
            CreateNetClientToAudioPlaybackLink(netClient);
        }

        public LowLevelReturnCode ConnectLink()
        {
            // With no link present this returns the enum's default value rather than
            // InvalidAudioPlayback.
            return NetClientToAudioPlaybackLink?.Connect() ?? default(LowLevelReturnCode);
        }

        /// <summary>
        /// Passing isDestroy as false keeps the link object, so ConnectLink can reconnect it without
        /// calling CreateLink again.
        /// </summary>
        public void DisconnectLink(bool isDestroy = true)
        {
            // Disconnect is called only on a link that reports itself connected.
            if (NetClientToAudioPlaybackLink?.IsConnected ?? false)
                NetClientToAudioPlaybackLink.Disconnect();

            // After destroying, ConnectLink returns the default code until CreateLink runs again.
            if (isDestroy)
            {
                NetClientToAudioPlaybackLink?.Dispose();
                NetClientToAudioPlaybackLink = null;
            }
        }

        public LowLevelReturnCode UpdateAudioPlaybackVolume(int volume)
        {
            // Once disposed, both setters report InvalidAudioPlayback instead of throwing.
            return AudioPlayback?.SetVolume(volume) ?? LowLevelReturnCode.InvalidAudioPlayback;
        }

        public LowLevelReturnCode UpdateAudioPlaybackMute(bool muteState)
        {
            return AudioPlayback?.Mute(muteState) ?? LowLevelReturnCode.InvalidAudioPlayback;
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls do nothing after the first.
            if (isDisposed)
                return;

            if (disposing)
            {
                // The link is released before the playback that is its destination.
                NetClientToAudioPlaybackLink?.Dispose();
                NetClientToAudioPlaybackLink = null;
                AudioPlayback?.Dispose();
                AudioPlayback = null;
            }

            isDisposed = true;
        }

        private LowLevelReturnCode CreateAudioPlayback()
        {
            // For PortIndex 2 the name becomes "Group2.AudioPlayback", and the link below becomes
            // "Group2.netClientToAudioPlaybackLink".
            AudioPlayback = new XAudioPlayback(Session)
            {
                Name = $"Group{PortIndex}.AudioPlayback"
            };

            AudioPlayback.Parameters.m_uiPortIndex = (uint)PortIndex; // on which audio out port to play

            return AudioPlayback.Create();
        }

        private void CreateNetClientToAudioPlaybackLink(XNetClient netClient)
        {
            NetClientToAudioPlaybackLink = new XAudioLink()
            {
                Name = $"Group{PortIndex}.netClientToAudioPlaybackLink"
            };

            NetClientToAudioPlaybackLink.Source = netClient;
            NetClientToAudioPlaybackLink.Destination = AudioPlayback;
            // The destination input port is fixed at 0 whatever PortIndex is; PortIndex only
            // selects the output port of the playback.
            NetClientToAudioPlaybackLink.DestinationPortIndex = 0; // on which audio in port to play
        }
    }
}
