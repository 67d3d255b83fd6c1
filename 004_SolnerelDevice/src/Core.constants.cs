/*
 * Holds shared enums for port direction and I/O type, plus fixed port numbers grouped by channel
 * kind, with two bounded ranges for unicast base ports.
 */
namespace Solnerel.Device
{
    public enum PortDirection
    {
        /// <summary>
        /// Being first, Uninitialized is the zero default, as Unknown is for IOType.
        /// </summary>
        Uninitialized,
        Input,
        Output,
    }

    public enum IOType
    {
        Unknown,
        Input,
        Output
    }

    public static class PortInventory
    {
        public const int BasePortMulticast = 9223;
        public const int UnicastBasePortByUnit = 30;

        public const int BasePortDedicatedNetChannel = 6090;
        public const int ChannelPortDedicatedNetChannel = 8884;

        public const int BasePortForAudioBackChannel = 6804;
        public const int ChannelPortForAudioBackChannel = 8886;

        public const int BasePortDummy = 7130;

        /// <summary>
        /// The two unicast ranges leave a gap: the first ends at 12752 and the second starts at
        /// 13401.
        /// </summary>
        public const int FirstRangeLowerBoundOfBasePortUnicast = 12346;
        public const int FirstRangeUpperBoundBasePortUnicast = 12752;

        public const int SecondRangeLowerBoundOfBasePortUnicast = 13401;
        public const int SecondRangeUpperBoundBasePortUnicast = 13719;
    }
}
