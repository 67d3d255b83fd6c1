/*
 * Runs a ServiceStack web service on Kestrel at a loopback port and reports its liveness to a
 * watchdog listener. Main records startup progress in the shared initProcess and calls Complete
 * once the web host has started. OnIsAlive is passed to the WatchdogListener and reads that same
 * state: before initialization completes it defers to initProcess, and afterwards it queries the
 * running service. An hourly timer forces a garbage collection for as long as the host runs.
 */
using System;
using System.Linq;
using System.Threading;
using AppAndDevice;
using NLog;
using ServiceStack;
using Funq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using System.Diagnostics;
using System.Net;
using Microsoft.Extensions.DependencyInjection;
using Utilities.Device;
using WatchdogListener = Utilities.Device.WatchdogListener;
using ServiceStack.Web;
using ServiceStack.Messaging;

namespace QUALETRO.Device.Command.WebServiceHost
{
    internal class Program
    {
        private static readonly string WaitForDebuggerArg = "--WaitForDebugger";

        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        static WatchdogProcessInit initProcess = new WatchdogProcessInit();

        /// <summary>
        /// After startup, liveness needs a real round trip: an AliveRequest is sent to the local
        /// service, and any exception, such as a refused connection or an error response, counts as
        /// not alive.
        /// </summary>
        public static bool OnIsAlive()
        {
            if (initProcess.InitCompleted)
            {
                using (ServiceStack.JsonServiceClient client = new JsonServiceClient("http://127.0.0.1:8081/"))
                {
                    ServiceInterface.AliveRequest request = new QUALETRO.Device.Command.ServiceInterface.AliveRequest();

                    try
                    {
                        client.Get(request);

                        return true;
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
            }
            else
            {
                return initProcess.IsAlive;
            }
        }

        static private void Main(string[] args)
        {
            // The flag is matched without regard to case, and the loop checks every 500 ms until a
            // debugger attaches, with no time limit.
            if (args.Any(arg => string.Compare(arg, WaitForDebuggerArg, true) == 0))
            {
                while (!Debugger.IsAttached)
                {
                    Thread.Sleep(500);
                }
            }

            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            // Restrict SSL version to TLS.
            var insecureOptionsMask = ~0x3f0;
            // The mask clears bits 0x3f0, which hold the Ssl3, Tls and Tls11 flags, keeps any
            // other flags already set, and then adds TLS 1.2 and 1.3.
            ServicePointManager.SecurityProtocol =
                (SecurityProtocolType)((insecureOptionsMask & (int)ServicePointManager.SecurityProtocol)
                                       | (int)SecurityProtocolType.Tls12 | (int)SecurityProtocolType.Tls13);

            initProcess.StartStep(TimeSpan.FromSeconds(2));

            WatchdogListener host = new WatchdogListener(OnIsAlive);

            //3600000 = 1h
            using (System.Timers.Timer timer = new System.Timers.Timer(3600000))
            {
                timer.Elapsed += (sender, e) =>
                {
                    // Finalizers run first so that the objects they release can be reclaimed in
                    // the same pass. CompactOnce makes only the next collection compact the large
                    // object heap.
                    System.GC.WaitForPendingFinalizers();
                    System.Runtime.GCSettings.LargeObjectHeapCompactionMode = System.Runtime.GCLargeObjectHeapCompactionMode.CompactOnce;
                    System.GC.Collect();
                };
                timer.Start();

                initProcess.StartStep(TimeSpan.FromSeconds(5));

                Licensing.RegisterLicense(ServiceStackLicense.License);
                // Start returns once the server is running, so initProcess.Complete is reached
                // only when the service can answer the probes in OnIsAlive.
                new WebHostBuilder().UseKestrel().UseModularStartup<Startup>().UseUrls("http://127.0.0.1:8081/").Build().Start();

                initProcess.Complete();
                host.Run(CancellationToken.None);

                timer.Stop();
            }
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var ex = e.ExceptionObject as Exception;

            if (ex != null)
            {
                Log.Fatal(ex, "Unhandled exception - process crash");
            }
            else
            {
                Log.Fatal("Unhandled exception, not an exception type: " + e.ToString(), "CurrentDomain_UnhandledException");
            }

            // The process exits with -1 after the crash is logged, whether or not ExceptionObject
            // was an Exception.
            Environment.Exit(-1);
        }

        private class Startup : ModularStartup
        {
            public void ConfigureServices(IServiceCollection services) { }

            public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
            {
                app.UseServiceStack(new AppHost());
            }
        }
    }
}
