using System;
using System.Windows.Forms;

namespace Sv2Updater
{
    internal static class Program
    {
        /// <summary>
        /// Opens the updater; FormUpdaterOverUSB reads the switches (/u=a, /g, /ex, /copylogs,
        /// /reboottx, /rebootrx) from the command line itself.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FormUpdaterOverUSB());
        }
    }
}
