namespace Solnerel.Types
{
    public partial class CommonSettings
    {
        // Named by the web controller interfaces' using directives.
        public class AudioSettings
        {
        }

        public enum ChannelSpeakersSelection
        {
        }
    }
}
