using System;
using System.Threading;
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
            // The form ends the process with Environment.Exit, at times inside Application.Exit, which holds
            // the lock of the open forms meanwhile. Mono's finalizer, disposing at exit each form left
            // undisposed (a dialog's, a message box's, the main form), would wait on that lock: exit, which
            // never returns to it, lets it go.
            AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
            {
                while (Monitor.IsEntered(Application.OpenForms))
                {
                    Monitor.Exit(Application.OpenForms);
                }
            };
            Application.Run(new FormUpdaterOverUSB());
        }
    }
}
