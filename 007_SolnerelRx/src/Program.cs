/*
 * Serves as the receiver process entry point. The static constructor sets process-wide state
 * before Main runs: it can exit early, hardens TLS, prepares the telemetry writer and unit
 * identifiers, and builds the Receiver. Main wires the watchdog, crash handlers and a one-minute
 * memory and CPU log. It then starts UIManager either headless, with the watchdog running on the
 * calling thread, or under a Gtk main loop. During startup, InitProcess answers the watchdog
 * liveness checks in OnIsAlive. Once StartNormalWatchdog completes it, the Receiver's own IsAlive
 * answers instead. StartAppHost can be called later to host the ServiceStack web service locally
 * through Kestrel. Main disposes that host on exit.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Xml.Linq;
using Solnerel.Device;
using Solnerel.KeepAlive;
using Solnerel.ServiceInterface;
using Solnerel.Types;
using Solnerel.WebServiceHost.Utils;
using GLib;
using Gtk;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using ServiceStack;
using Utilities.Device;
using Exception = System.Exception;
using ExceptionManager = GLib.ExceptionManager;
using DetailedDeviceType = Solnerel.Types.DetailedDeviceType;
using GCSettings = System.Runtime.GCSettings;
using Task = System.Threading.Tasks.Task;
using UnhandledExceptionArgs = GLib.UnhandledExceptionArgs;
using UnhandledExceptionHandler = GLib.UnhandledExceptionHandler;
using Application = Gtk.Application;
using Timer = System.Timers.Timer;
using Thread = System.Threading.Thread;
using Process = System.Diagnostics.Process;

namespace Solnerel.Rx
{
    class Program
    {
        internal static readonly Assembly EntryPointAssembly;
        internal static readonly string LocalDir;
        internal static readonly string LocalImageDir;

        private static readonly AppAndDevice.LoggerExt Log = new AppAndDevice.LoggerExt(NLog.LogManager.GetCurrentClassLogger(), @"C:\Jenkins\jenkinssv2\workspace\QUALETRO-4.12.00\QUALETRO_Build-W_Solnerel_AppLayer\Solnerel.Rx.Core\Program.cs");

        private static readonly Receiver Receiver;

        private static readonly string LoopBackAddress = "http://127.0.0.1:8080/";

        private static readonly WatchdogProcessInit InitProcess = new WatchdogProcessInit();

        private static IWebHost webHost;
        
        private static IUIManagerClient uiManager;

        /// <summary>
        /// The static constructor runs before Main. An Environment.Exit here ends the process
        /// before any watchdog, logging header or UI is set up.
        /// </summary>
        static Program()
        {
            Thread.CurrentThread.Name = "UI Thread";
            
            EntryPointAssembly = Assembly.GetEntryAssembly();
            LocalDir = Path.GetDirectoryName(EntryPointAssembly.Location);
            LocalImageDir = Path.Combine(LocalDir, "Images");

            //check if the last time file is touch less than 15 minutes ago, if that is the case it is likely that systemd restart watchdog for no reason, stop the process now
            if (File.Exists("/rw/lock"))
            {
                DateTime lastTime = File.GetLastWriteTimeUtc("/rw/lock");
                DateTime now = DateTime.UtcNow;
                // Exits with code 0 only when the lock file's write time is not in the future and
                // is under 15 minutes old. For example, a file written 10 minutes ago gives a
                // 10-minute difference, which is less than 15, so the process exits. A write time
                // in the future skips the check entirely.
                if (now >= lastTime)
                {
                    TimeSpan diffTime = (now - lastTime).Duration();
                    if (diffTime < TimeSpan.FromMinutes(15.0))
                    {
                        Environment.Exit(0);
                    }
                }
            }
            
            KVMClient.LoggerManager.Logger2Factory = new KVMClient.Logger2FactoryNet();

            // Clears the SSL 3.0, TLS 1.0 and TLS 1.1 bits, then adds TLS 1.2 and 1.3, leaving any
            // other flags as they were. The default connection limit per endpoint becomes 10.
            System.Net.ServicePointManager.SecurityProtocol &= ~(System.Net.SecurityProtocolType.Ssl3 | System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11);
            System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls12 | System.Net.SecurityProtocolType.Tls13;
            System.Net.ServicePointManager.DefaultConnectionLimit = 10;

            string jsonPath = "/tmp/debug/vital_signs_data";
            // A failure to create the telemetry directory is logged but not fatal. WriterAccess is
            // still created with a path inside that directory.
            try
            {
                if (!Directory.Exists(jsonPath))
                {
                    Directory.CreateDirectory(jsonPath);
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Unable to create {jsonPath}", ex);
            }
            
            WriterAccess.CreateInstance(Path.Combine(jsonPath, "telemetry.json"), TimeSpan.FromSeconds(1));
            
            DevicePersistentInfo device = DevicePersistentInfo.Instance;
            KVMClient.UnitURN.Override(device.TxUrn, device.RxUrn);

            // Receiver is built last, after the TLS settings, the telemetry writer and the unit
            // URN override are in place.
            Receiver = new Receiver();
        }

        /// <summary>
        /// Serves as the liveness callback given to WatchdogListener. It reports
        /// InitProcess.IsAlive until InitCompleted is true, and Receiver.IsAlive from then on.
        /// </summary>
        public static bool OnIsAlive()
        {
            if (InitProcess.InitCompleted)
                return Receiver.IsAlive();
            return InitProcess.IsAlive;
        }

        // Works with absolute paths within the application resource
        public static Gdk.Pixbuf? GetPixbufFromImageResource(string resourceName)
        {
            // Resource names are prefixed with the root namespace; for example "Images.logo.png"
            // becomes "Solnerel.Rx.Images.logo.png". A missing resource gives null, not an
            // exception.
            var stream = EntryPointAssembly.GetManifestResourceStream("Solnerel.Rx." + resourceName);
            if (stream is null)
                return null;
            return new Gdk.Pixbuf(stream);
        }
        /// <summary>
        /// Uses the same root-namespace prefix as GetPixbufFromImageResource. A missing resource
        /// returns null instead of throwing.
        /// </summary>
        public static byte[]? GetImageBitsFromResource(string resourceName)
        {
            var stream = EntryPointAssembly.GetManifestResourceStream("Solnerel.Rx." + resourceName);
            return stream?.ToBytes();
        }

        /// <summary>
        /// Samples a millisecond monotonic clock every 50 ms and never returns, so it needs a
        /// dedicated thread. A gap of more than 100 ms between samples is reported as a block. For
        /// example, a gap of 180 ms prints a block of 180 msec.
        /// </summary>
        internal static void CheckThreadBlocking()
        {
            ulong startingPoint = 0;
            ulong onGoingWarnThreadBlocking = 0;
            ulong lastTime = 0;
            ulong lastThreadBlocking = 0;
            while (true)
            {
                ulong currentTime = Solnerel.Device.NativeMethods.Xmsl_GetMonotonicTimeUsec() / 1000;
                if (startingPoint == 0)
                {
                    startingPoint = currentTime;
                    lastThreadBlocking = currentTime;
                    // The first sample only sets the baseline and schedules the first "no block"
                    // message 30 seconds ahead.
                    onGoingWarnThreadBlocking = currentTime + 30 * 1000;
                }
                else
                {
                    ulong diffTime = (currentTime - lastTime);
                    ulong fromStartingTime = (currentTime - startingPoint);
                    //If we are late more than 100 msec, we are probably blocked
                    if (diffTime > 100)
                    {
                        System.Console.WriteLine("[{0}s] THREAD BLOCKED FOR {1} msec!", fromStartingTime / 1000, diffTime);
                        lastThreadBlocking = currentTime;
                    }
                    else if (diffTime <= 100)
                    {
                        // After more than 30 seconds without a block, a message prints at most
                        // once per 30 seconds. This is enforced by pushing
                        // onGoingWarnThreadBlocking forward each time.
                        ulong sinceLastBlocking = (currentTime - lastThreadBlocking);
                        if (sinceLastBlocking > 30 * 1000)
                        {
                            if (currentTime > onGoingWarnThreadBlocking)
                            {
                                System.Console.WriteLine("[{0}s] No thread block since {1} sec.", fromStartingTime / 1000, sinceLastBlocking / 1000);
                                onGoingWarnThreadBlocking = currentTime + 30 * 1000;
                            }
                        }
                    }
                }

                lastTime = currentTime;

                Thread.Sleep(50);
            }
            // ReSharper disable once FunctionNeverReturns
        }

        /// <summary>
        /// WatchdogListener and the memory timer are using-declared, so both are disposed when Main
        /// returns, after the UI or headless run has ended.
        /// </summary>
        internal static void Main(string[] args)
        {
            FileManager.Instance.RemoveUpnpFile();

            IntervalWatch.WatchOutput = Log.DebugRaw;

            IntervalWatch.Enable = File.Exists("/rw/config/EnableTimingLogging");

            //this is the interface with the watchdog
            using var watchDog = new WatchdogListener(OnIsAlive);

            Log.Info($"Starting application - version {Assembly.GetExecutingAssembly().GetName().Version} ...");
            Log.DebugRaw("[Memory]|Elapsed (seconds)|Process Managed Memory|Process Total Memory|System Memory (%)|Process CPU Usage|Total CPU Usage");
            Log.DebugRaw("[Memory]|Starting application...|0|0|0|0|0");

            // Each StartStep call opens a new startup step with its own time span. The steps occur
            // before the exception handlers, after them, and before certificate and UI startup.
            InitProcess.StartStep(TimeSpan.FromSeconds(2));

            // AppDomain and GLib unhandled exceptions both go to UnhandledExceptionHandler, which
            // ends the process. Unobserved task exceptions are only logged as warnings.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            ExceptionManager.UnhandledException += ExceptionManager_UnhandledException;
            TaskScheduler.UnobservedTaskException += (sender, e) =>
            {
                if (!e.Observed)
                {
                    Log.Warn(e.Exception);
                }
            };
            
            InitProcess.StartStep(TimeSpan.FromSeconds(2));

            var stopwatch = Stopwatch.StartNew();
            var currentProcess = Process.GetCurrentProcess();
            var cpuUsage = new CPUUsage(currentProcess.Id, currentProcess.ProcessName);
            cpuUsage.Update();
            // Every minute the timer writes one pipe-separated line matching the header logged
            // above. System memory is shown as a percentage: for example, 512 used of 2048 total
            // gives 25.
            using var memoryAndCpuLog = new Timer(TimeSpan.FromMinutes(1).TotalMilliseconds);

            // ReSharper disable once AccessToDisposedClosure
            memoryAndCpuLog.Elapsed += (sender, e) =>
            {
                currentProcess.Refresh();
                cpuUsage.Update();
                GC.WaitForPendingFinalizers();
                // Waiting for finalizers and requesting one large-object-heap compaction before
                // GetTotalMemory(true) forces a full collection. The logged managed figure
                // therefore reflects memory still reachable, at the cost of a blocking collection
                // each minute.
                GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
                var managedMemoryUsage = GC.GetTotalMemory(forceFullCollection: true);
                var (totalSystemMemory, usedSystemMemory) = LinuxStatistics.RetrieveUsedSystemMemory();

                Log.DebugRaw($"[Memory]|{stopwatch.Elapsed.TotalSeconds}|{managedMemoryUsage}|{currentProcess.WorkingSet64}|" +
                             $"{(usedSystemMemory * 100) / totalSystemMemory}|{cpuUsage.ProcessCPUUsage}|{cpuUsage.TotalCPUUsage}");
            };
            memoryAndCpuLog.Start();
            
            InitProcess.StartStep(TimeSpan.FromMinutes(1));

            // The client root CA and the ServiceStack license are set up before UIManager starts
            // the receiver.
            LoadClientProvidedRootCA();
            ServiceStack.Licensing.RegisterLicense(ServiceStackLicense.License);

            //UI is not display when in android debug mode
            bool noUI = File.Exists("/rw/config/no_ui");

            // In headless mode the watchdog runs on this thread with StopReceiver as its stop
            // callback. Gtk is never initialized.
            if(noUI)
            {
                uiManager = new UIManager(Receiver, noUI);
                uiManager.LaunchReceiverStart(noUI);

                watchDog.Run(uiManager.StopReceiver);
            }
            else
            {

                // Application.Init must run before any Gtk object is created. The
                // UISynchronizationContext stays alive until Main returns.
                Application.Init();

                // ReSharper disable once UnusedVariable
                using var uiContext = new UISynchronizationContext();

                uiManager = new UIManager(Receiver, noUI);
                uiManager.LaunchReceiverStart(noUI);

                // In UI mode the watchdog runs on its own thread, leaving this thread to
                // Application.Run. Application.Run blocks until the Gtk loop quits.
                watchDog.RunAsThread(uiManager.StopReceiver);

                Application.Run();
            }
            // webHost is non-null only if StartAppHost was called, hence the null-conditional
            // dispose.
            webHost?.Dispose();

            memoryAndCpuLog.Stop();

            Log.Info("Leaving application");
        }

        /// <summary>
        /// Opens a startup step of 15 seconds, then builds and starts a Kestrel host bound to the
        /// loopback URL with the Startup class below. The host is stored in webHost so Main can
        /// dispose it on exit.
        /// </summary>
        internal static void StartAppHost()
        {
            InitProcess?.StartStep(TimeSpan.FromSeconds(15));

            webHost = new WebHostBuilder()
                .UseKestrel()
                .UseModularStartup<Startup>()
                .UseUrls(LoopBackAddress)
                .Build();

            webHost.Start();
        }

        /// <summary>
        /// Completing InitProcess ends the startup phase. OnIsAlive then answers from the Receiver
        /// once InitCompleted is true.
        /// </summary>
        internal static void StartNormalWatchdog()
        {
            InitProcess.Complete();
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            UnhandledExceptionHandler(e.ExceptionObject as Exception, e.ToString());
        }

        private static void ExceptionManager_UnhandledException(UnhandledExceptionArgs args)
        {
            UnhandledExceptionHandler(args.ExceptionObject as Exception, args.ToString());
        }

        /// <summary>
        /// nullMessage is the event arguments' ToString, logged when the thrown object is not an
        /// Exception. The LED crash report and exit code -1 follow in both cases.
        /// </summary>
        private static void UnhandledExceptionHandler(Exception? ex, string nullMessage)
        {
            if (ex != null)
            {
                Log.Fatal($"Unhandled exception - process crash", ex);
            }
            else
            {
                Log.Fatal($"Unhandled exception, not an exception type: {nullMessage}");
            }

            LedController.ReportApplicationCrash();

            Environment.Exit(-1);
        }

        private static void LoadClientProvidedRootCA()
        {
            // When a client-provided CA certificate loads, it is handed to the unit access
            // instance as the signing CA. A null result leaves that setting unchanged.
            var rootCA = FileManager.Instance.Load<System.Security.Cryptography.X509Certificates.X509Certificate2>(null);
            if (rootCA != null)
            {
                // The display name is the friendly name if it is not blank, otherwise the subject
                // name, otherwise "(unknown name)".
                var nameCA = !String.IsNullOrWhiteSpace(rootCA.FriendlyName) ? rootCA.FriendlyName : (rootCA.SubjectName?.Name ?? "(unknown name)");
                Log.Info($"Client-provided signing CA {nameCA} will be used for all TLS certificate validation.");
                KVMClient.UnitAccess.Instance.ClientSigningCACertificate = rootCA;
            }
        }

        private class Startup : ModularStartup
        {
            // Configure your AppHost with the necessary configuration and dependencies your App needs
            public void ConfigureServices(Microsoft.Extensions.DependencyInjection.IServiceCollection services)
            {
                // Enables client-certificate authentication with a cache of 1024 validations that
                // expire after 2 minutes. Gzip and Brotli compression are both set to the fastest
                // level.
                services
                    .AddAuthentication("Certificate")
                    .AddCertificate()
                    .AddCertificateCache(options =>
                    {
                        options.CacheSize = 1024;
                        options.CacheEntryExpiration = TimeSpan.FromMinutes(2);
                    });

                services.Configure<Microsoft.AspNetCore.ResponseCompression.BrotliCompressionProviderOptions>(options =>
                {
                    options.Level = System.IO.Compression.CompressionLevel.Fastest;
                });

                services.Configure<Microsoft.AspNetCore.ResponseCompression.GzipCompressionProviderOptions>(options =>
                {
                    options.Level = System.IO.Compression.CompressionLevel.Fastest;
                });

                services.AddResponseCompression(options =>
                {
                    options.Providers.Add<Microsoft.AspNetCore.ResponseCompression.GzipCompressionProvider>();
                    options.Providers.Add<Microsoft.AspNetCore.ResponseCompression.BrotliCompressionProvider>();
                });
            }

            // Configure the App host and its middleware to start handling requests immediately
            public void Configure(Microsoft.AspNetCore.Builder.IApplicationBuilder app, Microsoft.AspNetCore.Hosting.IWebHostEnvironment env)
            {
                // Middleware runs in registration order, so requests are authenticated, and
                // responses set up for compression, before the ServiceStack app host handles them.
                app.UseAuthentication();
                app.UseResponseCompression();
                app.UseServiceStack(new AppHost("Extio3RxSelfHosted"));
            }
        }
    }
}
