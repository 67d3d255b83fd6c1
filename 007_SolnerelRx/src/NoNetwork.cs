namespace Solnerel.Rx
{
    using Solnerel.Device;
    using Solnerel.Device.SharedResources;

    /// <summary>
    /// No network status: Show "NoNetwork" image.
    /// </summary>
    public sealed class NoNetwork : SplashScreen
    {
        /// <summary>
        /// Path to broken network image
        /// </summary>
        private static readonly string NoNetworkSplashScreenPath

            = Images.NoNetwork.Path;

        /// <summary>
        /// Initializes a new instance of the <see cref="NoNetwork"/> class.
        /// </summary>
        /// <param name="initDataSet">Data required for object construction.</param>
        public NoNetwork(InitDataSet initDataSet)
            : base(NoNetworkSplashScreenPath, initDataSet)
        {
        }
    }
}
