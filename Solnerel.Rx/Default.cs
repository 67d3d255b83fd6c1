/*
 * A splash screen that always loads splash_screen.gif from the program's local image directory,
 * passing true as the base constructor's second argument.
 */
using System.IO;

namespace Solnerel.Rx
{
    public sealed class Default : SplashScreen
    {
        #region Constants

        private static readonly string DefaultSplashScreenPath =
            System.IO.Path.Combine(Program.LocalImageDir, "splash_screen.gif");

        #endregion

        #region .ctor

        public Default()
            : base(DefaultSplashScreenPath, true)
        {

        }

        #endregion
    }
}
