/*
 * A splash screen showing no_network.gif from the local image directory, with false passed to the
 * SplashScreen base constructor.
 */
using System.IO;
using Solnerel.Types;

namespace Solnerel.Rx {
    using static Program;

    public sealed class NoNetwork : SplashScreen
    {
        private static readonly string NoNetworkSplashScreenPath = System.IO.Path.Combine(LocalImageDir, "no_network.gif");

        public NoNetwork() : base(NoNetworkSplashScreenPath, false)
        {
        }
    }
}
