using Solnerel.Types;

namespace Utilities.Device
{
    /// <summary>
    /// The common settings a receiver mirrors to its transmitter in point-to-point mode.
    /// </summary>
    public class MirrorSettingsInPointToPoint
    {
        public bool DisableAudio { get; set; }

        public bool DisablePowerButton { get; set; }

        public PowerRecoveryPolicy PowerRecoveryPolicy { get; set; }

        public bool EnableNetworkBonding { get; set; }

        public bool EnableHdcp { get; set; }
    }
}
