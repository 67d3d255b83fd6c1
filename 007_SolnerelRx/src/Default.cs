/*
 * Sealed splash screen that takes the shared default splash image path and shows itself as soon as
 * it is constructed.
 */
using Solnerel.Device.Interfaces;
using Solnerel.Device.SharedResources.Images;

namespace Solnerel.Rx
{
	public sealed class Default : SplashScreen
	{
		private static readonly string DefaultSplashScreenPath = Solnerel.Device.SharedResources.Images.SplashScreen.Path;

		public Default(InitDataSet initDataSet) : base(DefaultSplashScreenPath, initDataSet)
		{
			Show();
		}
	}
}
