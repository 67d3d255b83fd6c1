/*
 * Runs the transmitter process: it exits early if a recent lock file exists, then configures
 * logging and TLS and starts a watchdog listener. The watchdog's liveness callback follows the
 * staged init process until init completes, then follows the transmitter. A one-minute timer
 * forces garbage collection and logs memory use. After the transmitter and the local HTTP host
 * start, the watchdog listener runs, and the timer stops once it returns.
 */
using Solnerel.Device;
using Solnerel.ServiceInterface;
using ServiceStack;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime;
using System.Threading;
using System.Timers;
using Utilities.Device;
using ServiceStack.Logging;
using System.Net.NetworkInformation;
using Solnerel.Types;

namespace Solnerel.Tx
{
  internal class Program
  {
    /// <summary>
    /// Before init completes, liveness comes from the init process's own state, so a slow startup
    /// stage still counts as alive.
    /// </summary>
    public static bool OnIsAlive()
    {
      /// During init the init process will be the one that satisfies the object's requirements for it to keep alive.
      if (initProcess.InitCompleted)
        return transmitter.IsAlive();
      else
        return initProcess.IsAlive;
    }

    public static void Main(string[] args)
    {
      if (File.Exists("/rw/lock"))
      {
        DateTime lastLock = File.GetLastWriteTimeUtc("/rw/lock");
        DateTime nowUtc = DateTime.UtcNow;
        // The process exits only when the lock was written within the last 15 minutes and not in
        // the future. For example, 10 minutes ago exits, while 20 minutes ago or a future
        // timestamp continues.
        if (nowUtc >= lastLock && (nowUtc - lastLock).Duration() < TimeSpan.FromMinutes(15))
          Environment.Exit(0);
      }

      // Delete the file, if it doesn't exist this is a no-op and does not throw exception
      try { File.Delete("/tmp/upnpethernetpriority"); }
      catch (Exception) {}

      IntervalWatch.WatchOutput = Log.DebugRaw;
      IntervalWatch.Enable = Extio3Device.EnableTimingLogging;

      // Remove SSL3, TLS 1.0 and TLS 1.1
      ServicePointManager.SecurityProtocol = (ServicePointManager.SecurityProtocol &
        ~(SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11)) | SecurityProtocolType.Tls12;

      var watchdogListener = new WatchdogListener(OnIsAlive);

      Log.Info("Starting application...");
      Log.DebugRaw("[Memory] Starting application...");
      // Header row for the semicolon-separated lines that the timer below writes: managed heap
      // bytes, then working set bytes.
      Log.DebugRaw("[Memory];Managed;Total");
      // Each init stage begins with a StartStep call carrying the duration given for that stage.
      initProcess.StartStep(TimeSpan.FromSeconds(2));

      AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

      initProcess.StartStep(TimeSpan.FromSeconds(2));
      // GC every minute
      using (System.Timers.Timer timer = new System.Timers.Timer(60000))
      {
        // Runs every 60 seconds on a timer thread, independent of the init steps and the watchdog
        // loop.
        timer.Elapsed += (sender, e) =>
        {
          GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
          GC.Collect();
          GC.WaitForPendingFinalizers();
          GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
          GC.Collect();
          using (Process process = Process.GetCurrentProcess())
            Log.DebugRaw($"[Memory];{GC.GetTotalMemory(true)};{process.WorkingSet64}");
        };
        timer.Start();

        try
        {
          initProcess.StartStep(TimeSpan.FromSeconds(30));
          if (!transmitter.Init())
            Log.Fatal("Program.transmitter.Init failed");

          initProcess.StartStep(TimeSpan.FromSeconds(2));

          new AppHost("Extio3RxSelfHosted").Init().Start("http://127.0.0.1:8080/");
          transmitter.CompleteInitWhenAppHostIsReady();
          initProcess.StartStep(TimeSpan.FromSeconds(5));
        }
        catch (Exception e)
        {
          // The exception is written to the console and then rethrown, so it leaves Main and also
          // reaches the unhandled-exception handler.
          Console.WriteLine($"\n{e}");
          throw;
        }

        initProcess.Complete();
        watchdogListener.Run(CancellationToken.None);

        timer.Stop();
        Log.Info("Leaving application");
      }
    }

    public static Image GetImageResource(string resourceName)
    {
      Stream resource = Solnerel.Tx.Program.assembly.GetManifestResourceStream($"Solnerel.Tx.{resourceName}");
      // Names are prefixed with the namespace, so "logo.png" looks up "Solnerel.Tx.logo.png". The
      // method returns null when no such resource is embedded.
      return resource == null ? null : Image.FromStream(resource);
    }

    public static Image GetImageFile(string imageName)
    {
      string path = $"{LocalPath}{Path.DirectorySeparatorChar}{imageName}";
      // Joins the name onto the entry assembly's directory. The method returns null instead of
      // throwing when the file is absent.
      return File.Exists(path) ? Image.FromFile(path) : null;
    }

    private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
      if (e.ExceptionObject is Exception exception)
        Log.Fatal("Unhandled exception - process crash", exception);
      else
        Log.Fatal("Unhandled exception, not an exception type: " + e.ToString());

      // Before exiting with code -1, the power LED is set to fast red blink.
      new LedController(transmitter.GetCommonInformationClone().IsAppliance).
        SetExplicitlyPowerAndStatusLed(LedID.Power, LedBlinkMode.FastBlink, LedColor.Red);
      Environment.Exit(-1);
    }

    /// <summary>
    /// Depends on assembly, which is declared later, so it is computed when read.
    /// </summary>
    internal static string LocalPath => Path.GetDirectoryName(assembly.Location);
    private static readonly Log4NetExt Log = new Log4NetExt(log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType));
    private static Assembly assembly = Assembly.GetEntryAssembly();

    /// <summary>
    /// These two objects are created once at class initialization and shared by OnIsAlive, Main and
    /// the crash handler.
    /// </summary>
    private static WatchdogProcessInit initProcess = new WatchdogProcessInit();
    private static Transmitter transmitter = new Transmitter();
  }
}
