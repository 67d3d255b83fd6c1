/*
 * Entry point and process-wide services of the receiver application. The static constructor runs
 * first: it exits early if a recent lock file exists, otherwise it sets up logging, TLS and unit
 * identifiers and creates the shared Receiver. Main installs crash handlers, starts a watchdog
 * listener and a periodic memory report, then runs the GTK main loop until the UI quits. The
 * watchdog's liveness check follows initProcess until StartNormalWatchdog marks initialization
 * complete, and after that it asks the Receiver. Other code starts or restarts the local web host
 * through StartAppHost and RestartAppHostForPointToPoint.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Reflection;
using System.Runtime;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Gdk;
using GLib;
using Gtk;
using KVMClient;
using NLog;
using Utilities.Device;
using AppAndDevice;
using Application = Gtk.Application;
using DateTime = System.DateTime;
using Thread = System.Threading.Thread;

namespace Solnerel.Rx
{
	internal class Program
	{
		internal static readonly Assembly EntryPointAssembly = Assembly.GetEntryAssembly();
		internal static readonly string LocalDir = Path.GetDirectoryName(EntryPointAssembly.Location);
		internal static readonly string LocalImageDir = Path.Combine(LocalDir, "Images");

		private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

		internal static Receiver Receiver { get; }

		private static WatchdogProcessInit initProcess = new WatchdogProcessInit();
		private static ServiceStack.ServiceStackHost appHost;
		private static UIManager uIManager;

		static Program()
		{
			if (File.Exists("/rw/lock")) {
				DateTime lockTime = File.GetLastWriteTimeUtc("/rw/lock");
				DateTime now = DateTime.UtcNow;
				// The process exits with code 0 only if the lock file was written less than 15
				// minutes ago and not in the future. For example, a lock written 10 minutes ago
				// stops startup, while one written 20 minutes ago does not.
				if (now >= lockTime && (now - lockTime).Duration() < TimeSpan.FromMinutes(15)) {
					Environment.Exit(0);
				}
			}
			KVMClient.LoggerManager.LoggerFactory = new KVMClient.LoggerFactoryNet();
			// Clears the SSL 3.0, TLS 1.0 and TLS 1.1 bits and adds TLS 1.2, keeping any other
			// protocol bits already set.
			ServicePointManager.SecurityProtocol = (ServicePointManager.SecurityProtocol & ~(SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11)) | SecurityProtocolType.Tls12;
			ServicePointManager.DefaultConnectionLimit = 10;
			var persistentInfo = DevicePersistentInfo.Instance;
			// The URN override is applied before the Receiver is constructed on the next line.
			KVMClient.UnitURN.Override(persistentInfo.TxUrn, persistentInfo.RxUrn);
			Receiver = new Receiver();
		}

		/// <summary>
		/// Liveness callback for the watchdog. Until initProcess.Complete is called it reports the
		/// init process state, and after that it reports the Receiver's own check.
		/// </summary>
		public static bool OnIsAlive()
		{
			if (initProcess.InitCompleted) {
				return Program.Receiver.IsAlive();
			} else {
				return initProcess.IsAlive;
			}
		}

		public static Pixbuf GetPixbufFromImageResource(string resourceName)
		{
			// Resource names get the "Solnerel.Rx." prefix. Returns null when no such resource
			// exists.
			Stream stream = EntryPointAssembly.GetManifestResourceStream("Solnerel.Rx." + resourceName);
			if (stream != null)
				return new Pixbuf(stream);
			return null;
		}

		/// <summary>
		/// Uses the same "Solnerel.Rx." prefix as GetPixbufFromImageResource. It returns null when
		/// no such resource exists.
		/// </summary>
		public static byte[] GetImageBitsFromResource(string resourceName)
		{
			Stream stream = EntryPointAssembly.GetManifestResourceStream("Solnerel.Rx." + resourceName);
			if (stream != null)
				return ServiceStack.StreamExt.ToBytes(stream);
			return null;
		}

		/// <summary>
		/// Never returns, so it has to run on its own thread. It samples a monotonic clock every 50
		/// ms and logs when a gap between samples exceeds 100 ms. After 30 s without a block it
		/// logs a reminder, at most every 30 s. For example, if the loop starts at 0 ms and nothing
		/// blocks, it reports at about 30050 ms and schedules the next report for 30 s later.
		/// </summary>
		internal static void CheckThreadBlocking()
		{
			UInt64 start = 0;
			UInt64 timeLastBlock = 0;
			UInt64 lastTime = 0;
			UInt64 timeLastPrepane = 0;
			while (true) {
				// Converts microseconds to milliseconds, so every threshold below is in
				// milliseconds.
				UInt64 now = Solnerel.Device.NativeMethods.Xmsl_GetMonotonicTimeUsec() / 1000;
				if (start == 0) {
					start = now;
					timeLastPrepane = now;
					timeLastBlock = now + 30000;
				} else {
					UInt64 delta = now - lastTime;
					UInt64 deltaStart = now - start;
					if (delta > 100) {
						Console.WriteLine("[{0}s] THREAD BLOCKED FOR {1} msec!", deltaStart / 1000, delta);
						timeLastPrepane = now;
					} else {
						UInt64 deltaUNoBlock = now - timeLastPrepane;
						if (deltaUNoBlock > 30000 && now > timeLastBlock) {
							Console.WriteLine("[{0}s] No thread block since {1} sec.", deltaStart / 1000, deltaUNoBlock / 1000);
							timeLastBlock = now + 30000;
						}
					}
				}
				lastTime = now;

				Thread.Sleep(50);
			}
		}

		internal static void Main(string[] args)
		{

		   try {
				// this will avoid setting ethernet as default route during boot 
				// (watchdog will remove it later after DHCP will have completed)
				if (File.Exists("/tmp/upnpethernetpriority")) {
					File.Delete("/tmp/upnpethernetpriority");
				}
			} catch (Exception) {
				// not super important - continue
			}

			IntervalWatch.WatchOutput = Log.DebugRaw;
			IntervalWatch.Enable = Device.XDirect.XSession.EnableTimingLogging;

			var watchdog = new WatchdogListener(OnIsAlive);
			Log.Debug("Writer Access Instance Created");

			Log.Info(string.Format("Starting application - version {0} ...", Assembly.GetExecutingAssembly().GetName().Version));
			Log.DebugRaw("[Memory]|Elapsed (seconds)|Managed|Total");
			Log.DebugRaw("[Memory]|Starting application...|0|0");

			initProcess.StartStep(TimeSpan.FromSeconds(2));

			AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
			ExceptionManager.UnhandledException += ExceptionManager_UnhandledException;
			TaskScheduler.UnobservedTaskException += (sender, e) => { if (!e.Observed) { Log.Warn(e.Exception); } };

			initProcess.StartStep(TimeSpan.FromSeconds(2));
			var stopwatch = System.Diagnostics.Stopwatch.StartNew();

			// Every 60 s, the timer forces full collections with one large-object-heap compaction
			// each and logs elapsed seconds, managed memory and working set in the columns of the
			// "[Memory]" header above. CompactOnce is set again before the second collection
			// because the runtime resets it after a compacting collection.
			using (var perpetualTimer = new System.Timers.Timer(60 * 1000))
			{
				perpetualTimer.Elapsed += (object sender, ElapsedEventArgs e) => {
					GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
					GC.Collect();
					GC.WaitForPendingFinalizers();
					GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
					GC.Collect();
					using (var p = System.Diagnostics.Process.GetCurrentProcess())
					{
						Log.DebugRaw(String.Format("[Memory]|{0}|{1}|{2}", stopwatch.Elapsed.TotalSeconds, GC.GetTotalMemory(forceFullCollection: true), p.WorkingSet64));
					}
				};
				perpetualTimer.Start();

            	initProcess.StartStep(TimeSpan.FromMinutes(1));

	            // Application.Run blocks until the GTK main loop quits. The timer is stopped only
	            // after that, when the UI has exited.
	            using (new UISynchronizationContext())
	            {
	               Gtk.Application.Init();

	               uIManager = new UIManager(Receiver);
	               // The watchdog listener runs on a thread that ends through the UI's quit token
	               // and calls uIManager.Exit.
	               watchdog.RunAsThread(uIManager.QuitToken.Token, uIManager.Exit);

	               Gtk.Application.Run();
	            }

				perpetualTimer.Stop();
			}



         Log.Info("Leaving application");
			return;
		}

		/// <summary>
		/// The host listens only on the loopback address, port 8080.
		/// </summary>
		internal static void StartAppHost()
		{
			initProcess.StartStep(TimeSpan.FromSeconds(15));
			appHost = new Solnerel.ServiceInterface.AppHost("Extio3RxSelfHosted").Init().Start("http://127.0.0.1:8080/");
		}

		/// <summary>
		/// Expects StartAppHost and Main's UIManager setup to have run, since it disposes the
		/// current host and uses uIManager. The auth database file is deleted between disposing the
		/// old host and starting the new one, so the new host does not find it. File.Delete does
		/// not throw if the file is already gone.
		/// </summary>
		internal static void RestartAppHostForPointToPoint()
		{
			appHost.Dispose();
			File.Delete("/rw/web/usersauth.db");
			appHost = new Solnerel.ServiceInterface.AppHost("Extio3RxSelfHosted").Init().Start("http://127.0.0.1:8080/");
			uIManager.StartDefaultAdminPollingTimer();
		}

		internal static void StartNormalWatchdog()
		{
			initProcess.Complete();
		}

		static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			UnhandledExceptionHandler(e.ExceptionObject as Exception, e.ToString());
		}

		static void ExceptionManager_UnhandledException(UnhandledExceptionArgs args)
		{
			UnhandledExceptionHandler(args.ExceptionObject as Exception, args.ToString());
		}

		/// <summary>
		/// Both the AppDomain and the GLib unhandled-exception events end here. nullMessage is
		/// logged only when the thrown object is not an Exception. The power LED is set to
		/// fast-blinking red before the process exits with code -1.
		/// </summary>
		static void UnhandledExceptionHandler(Exception ex, string nullMessage)
		{
			if (ex != null) {
				Log.Fatal("Unhandled exception - process crash", ex);
			} else {
				Log.Fatal("Unhandled exception, not an exception type: " + nullMessage);
			}
			Device.LedController ledController = new Device.LedController(Program.Receiver.GetCommonInformationClone().IsAppliance);
			ledController.SetExplicitlyPowerAndStatusLed(Device.LedID.Power, Device.LedBlinkMode.FastBlink, Device.LedColor.Red);
			Environment.Exit(-1);
		}
	}
}
