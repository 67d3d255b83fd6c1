using Solnerel.Types;
using NLog;

using System;
using System.Diagnostics;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;

using Utilities.Device;

namespace Solnerel.Device
{
	/// <summary>
	/// Static class that centralizes RS232 service control
	/// </summary>
	public static class RS232Controller
	{
		/// <summary>
		/// Unit name passed to systemctl for start, stop and the ActiveState query.
		/// </summary>
		private const string RS232ServiceName  = "qualetro_remote-serial";
		private const string RS232ProcessName  = "remote-serial";
		private const string RS232ConfigFile   = "/rw/config/rs232.conf";
		/// <summary>
		/// Status file read by IsFileStatusCorrect, expected to hold one "initerrorcode=&lt;n&gt;"
		/// pair.
		/// </summary>
		private const string RS232StatusCodeFile = "/tmp/remote-serial.status";

        private const string RS232ErrorCode = "initerrorcode";

        private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

		private static DeviceType deviceType;

		private static Rs232Settings settings = null;

		/// <summary>
		/// Event to be fired when settings are updated, to inform DevicePort that RS232 setting
		///  has been updated. DevicePort will then wait for the completion of the work and
		///  send back SetRS232Settings response when the process is done.
		/// </summary>
		public static event EventHandler RS232SettingsChanged;

		/// <summary>
		/// Flag indicating whether RS232 setting and service must be considered enabled, taken care
		///  of by user configuration. Note that even if setting is enabled, service may not always
		///  be started, for instance when there is no network connection.
		/// </summary>
		public static bool IsEnabled
		{
			get
			{
                return settings?.Enable ?? false;
            }
		}

        /// <summary>
        /// Flag indicating whether RS232 service is up and active.
		/// It could be enabled via device settings but the service could fail to start (bad IP).
        /// </summary>
        public static bool IsStarted { get; private set; } = false;

        /// <summary>
        /// Single queue shared by Start, Stop and SetSettings; the processing thread is its only
        /// consumer, so actions run one at a time.
        /// </summary>
        private static RS232Queue<BaseAction<ActionCode, RS232Priority>> rs232Queue = new RS232Queue<BaseAction<ActionCode, RS232Priority>>();

		/// <summary>
		/// Start the RS232-related thread loops, that is:
		/// 1). Asynchronous dispatch actions
		/// </summary>
		/// <param name="deviceType">Device type</param>
		public static void StartRS232ProcesssingThread(DeviceType deviceType)
		{
        	// Stored before the thread starts, because StartInternal branches on it for Dante and
        	// Encoder.
        	RS232Controller.deviceType = deviceType;
			// Stops a service left running before the new loop begins; it returns early when
			// IsStarted is false.
			StopInternal();

			var thread = new Thread(() =>
             	{
					while (true)
					{
                        // A false return from Consume ends the loop and lets the thread exit.
                        if (!rs232Queue.Consume(out var res))
                            break;

                        var action = res.Value;

                        try
						{
							Result result = null;

							switch (action.Code)
							{
								case ActionCode.Start:
									var startAction = action as StartAction;
									result = StartInternal(startAction.IsRealUnit, startAction.IpAddress);
									break;
								case ActionCode.Stop:
									result = StopInternal();
									break;
								case ActionCode.SetSettings:
									result = SetSettingsInternal((action as SetSettingsAction).Rs232Settings);
									// Raised only after SetSettingsInternal returns, so listeners
									// see finished work; an exception thrown before this line
									// skips the event.
									RS232SettingsChanged?.Invoke(null, EventArgs.Empty);
									break;
								default:
									Log.Warn($"[RS232] Unknown action request {action} - no processing done !");
									break;
							}

							// A null result, as for an unknown code, is logged as failed.
							Log.Warn($"[RS232] {action.Code} RS232 service has {(result != null && result.IsSuccess ? "succeeded" : "failed")}");
						}
						catch (Exception exc)
						{
							Log.Error("[RS232] Exception occurred in async action processing, current action = " + (action?.ToString() ?? "(unknown action)"), exc);
						}
					}
				})
			{
				Name         = "RS232_ProcEvent",
				IsBackground = true
			};

			thread.Start();
		}

		#region Methods

		/// <summary>
		/// Starts RS232 service.
		/// </summary>
		/// <param name="isRealUnit">If we know whether we target a physical transmitter or a DEVA</param>
		/// <param name="transmitterIPAddress">IP address of Unit to which we are connecting to</param>
		public static void Start(bool isRealUnit = false, string transmitterIPAddress = null)
		{
			// Same priority as Stop, so Start and Stop keep their relative order in the queue.
			rs232Queue.EnqueueItem(new StartAction(transmitterIPAddress, isRealUnit), RS232Priority.StopStart);
		}

		/// <summary>
		/// Stops RS232 service.
		/// Note that Stop/Start requests are enqueued together in the same queue,
		///  to always guarantee settings updates arrive after a previous Stop.
		/// </summary>
		public static void Stop()
		{
			rs232Queue.EnqueueItem(new StopAction(), RS232Priority.StopStart);
		}

		/// <summary>
		/// Settings to change RS232 settings undernath.
		/// Note that Stop/Start requests and Settings requests are enqueued together in
		/// the same queue, to always guarantee settings updates arrive after a previous Stop.
		/// </summary>
		/// <param name="newSettings">New RS232 settings</param>
		public static void SetSettings(Rs232Settings newSettings)
		{
			// Uses its own priority; where it lands relative to Stop/Start depends on RS232Queue
			// ordering.
			rs232Queue.EnqueueItem(new SetSettingsAction(newSettings), RS232Priority.SetSettings);
		}

        /// <summary>
        /// Check whether service activity. Since start is nonblocking,
        ///  caller must know if service is successfully launched, or did fail
        ///  due to wrong user setting (bad IP address this is the only known case for now)
        /// </summary>
        /// <returns></returns>
        public static bool IsRS232ServiceActive()
        {
            // stdout looks like "ActiveState=active".
            DeviceHelper.ExecuteProcess("systemctl", $"show {RS232ServiceName} -p ActiveState", ProcessStartType.Synchronous, out string stdout, false, out _);

            // "activating" counts as active, so a slow start is not treated as a failure and
            // retried.
            return stdout.Contains("ActiveState=active")
                || stdout.Contains("ActiveState=activating");
        }

        #region Internal stuff

        private enum ActionCode
        {
            Unknown,
            Start,
            Stop,
            SetSettings
        }

        /// <summary>
        /// Class used to abstract the Start call to be able to queue it
        /// </summary>
        private class StartAction : BaseAction<ActionCode, RS232Priority>
        {
            public StartAction(string ipAddress, bool isRealUnit) : base(ActionCode.Start, RS232Priority.StopStart)
            {
                IpAddress = ipAddress;
                IsRealUnit = isRealUnit;
            }

            public string IpAddress { get; private set; }
            public bool IsRealUnit { get; private set; }
        }

        /// <summary>
        /// Class used to abstract the SetSettings call to be able to queue it
        /// </summary>
        private class SetSettingsAction : BaseAction<ActionCode, RS232Priority>
        {
            public SetSettingsAction(Rs232Settings rs232Settings) : base(ActionCode.SetSettings, RS232Priority.SetSettings)
			{
                Rs232Settings = rs232Settings;
            }

            public Rs232Settings Rs232Settings { get; private set; }
        }

        /// <summary>
        /// Class used to abstract the Stop call to be able to queue it
        /// </summary>
        private class StopAction : BaseAction<ActionCode, RS232Priority>
        {
			public StopAction() : base(ActionCode.Stop, RS232Priority.StopStart)
			{
            }
		}

        /// <summary>
        /// Handle new rs232 settings. Will reset connection only when settings change, not on connect
        /// </summary>
        /// <param name="newSettings">New settings</param>
        /// <returns>Result of stop/start operations</returns>
        private static Result SetSettingsInternal(Rs232Settings newSettings)
        {
            Log.Debug($"[RS232] SetSettingsInternal: newSettings = {newSettings?.ToString() ?? "null"}");

			// no settings given: we report invalid parameter
			if (newSettings == null)
			{
				return new Result(ResultValue.InvalidParameter, "newSettings");
			}

			// With no previous settings and a non-null new destination, this counts as a change.
			var destinationChanged = settings?.RS232Destination != newSettings?.RS232Destination;
			if (destinationChanged)
			{
				Log.Debug($"[RS232] Changing RS232 destination from {settings?.RS232Destination.ToString() ?? "null"} to {newSettings?.RS232Destination.ToString() ?? "null"}");
			}
			else
            {
                Log.Debug($"[RS232] RS232 destination unchanged: {settings?.RS232Destination.ToString() ?? "null"}");
            }
			
            // we store the settings
            settings = newSettings;

			Result result = new Result(ResultValue.Success, "SetSettings");
			// Captured before StopInternal, which resets IsStarted.
			var isStarted = IsStarted;

            // modify conf only if service is already running
            if (isStarted)
            {
				Log.Debug("[RS232] RS232 service enabled and running. Will proceed to stop it.");
				StopInternal();
			}

            string ipAddress        = null;
            bool   isRealUnitParent = false;

			try
			{
                // The config is rewritten even when the service was stopped; a restart happens
                // only if it ran before and the destination is unchanged. Otherwise result stays
                // Success.
                if (WriteConfigFile(newSettings, ref isRealUnitParent, ref ipAddress) && isStarted && !destinationChanged && IsEnabled)
                {
                    // start service again only if it was running before and destination is unchanged
                    result = StartInternal(isRealUnitParent, ipAddress);
                }
			}
			catch (Exception exc)
			{
				Log.Error("[RS232] Exception occurred in SetSettingsInternal", exc);
			}

			return result;
		}

		/// <summary>
		/// Start RS232 service. We assume user wants to enable it, and possibly override destination
		/// settings if the caller is XIO, which does control the transmitter remote
		/// </summary>
		/// <param name="isRealUnit">If target for RS232 is a Transmitter</param>
		/// <param name="transmitterIPAddress">IP Address of target device</param>
		/// <returns>Result of service start request</returns>
		private static Result StartInternal(bool isRealUnit = false, string transmitterIPAddress = null)
        {
            Log.Debug($"[RS232] StartInternal: isRealUnit = {isRealUnit} transmitterIPAddress = {transmitterIPAddress}");

			// Dante replaces the stored settings with a fixed enabled Dante mode and ignores the
			// caller's values.
			if (deviceType == DeviceType.Dante)
			{
				settings = new Rs232Settings() { Enable = true, TcpMode = RS232TcpMode.Dante };
			}
			else if (settings == null ||
					(deviceType == DeviceType.Encoder 
						&& String.IsNullOrEmpty(transmitterIPAddress)
						&& !TryExtractInfoFromFile(out transmitterIPAddress, out isRealUnit)))
			{
				return new Result(ResultValue.InvalidMessage);
			}
			else if (settings.RS232Destination == RxRS232Destination.Unknown && !isRealUnit)
			{
				return new Result(ResultValue.InvalidMessage);
			}

			// stop running RS232 service before applying new config
			if (IsStarted)
			{
				// A running Dante service is left as is and reported as success.
				if (deviceType == DeviceType.Dante)
					return new Result(ResultValue.Success);

				StopInternal();
                // Short pause after stopping before the config is rewritten and the unit is
                // started again.
                Thread.Sleep(TimeSpan.FromMilliseconds(300));
			}
			// The service is not started on a config that was not written.
			if (!WriteConfigFile(settings, ref isRealUnit, ref transmitterIPAddress))
				return new Result(ResultValue.RS232ConfigFileInvalid);

			Log.Debug("[RS232] Attempting to start RS232 client connection with " + (transmitterIPAddress ?? "null"));
			DeviceHelper.ExecuteProcess("systemctl", $"start {RS232ServiceName}", ProcessStartType.Synchronous);

            Thread.Sleep(TimeSpan.FromMilliseconds(200));

			// Wait for up to two seconds while service really starts
			// Attempt service start once more if needed
			for (int i = 0; i < 10; i++)
			{
				IsStarted = IsRS232ServiceActive();
				if (IsStarted)
					break;

				Thread.Sleep(TimeSpan.FromMilliseconds(200));
                Log.Debug("[RS232] Attempting to start RS232 client connection with " + (transmitterIPAddress ?? "null"));
				DeviceHelper.ExecuteProcess("systemctl", $"start {RS232ServiceName}", ProcessStartType.Synchronous);
            }

			// Here we are sure that service has started or not
			if (!IsStarted)
				return new Result(ResultValue.StatusFileNotFound);

			return new Result(ResultValue.Success);
        }

		/// <summary>
		/// Stop RS232 conduit service
		/// </summary>
		/// <returns>Stop service request result</returns>
		private static Result StopInternal()
		{
			// When already stopped this returns Error and runs no systemctl call.
			if (!IsStarted)
				return new Result(ResultValue.Error, "Stop");

			DeviceHelper.ExecuteProcess("systemctl", $"stop {RS232ServiceName}", ProcessStartType.Synchronous);

			// Gives systemd time to change state before IsStarted is re-read.
			Thread.Sleep(TimeSpan.FromMilliseconds(200));

			IsStarted = IsRS232ServiceActive();
			if (IsStarted)
				return new Result(ResultValue.StatusFileNotFound);

			return new Result(ResultValue.Success);
		}

		/// <summary>
		/// Writes rs232.conf file from rs232 settings structure
		/// </summary>
		/// <param name="settings">RS232 settings structure</param>
		/// <param name="isRealUnit">Target is a Transmitter or not (a Deva)?</param>
		/// <param name="transmitterIPAddress">Intended ip address to apply in file</param>
		/// <returns></returns>
		private static bool WriteConfigFile(Rs232Settings settings, ref bool isRealUnit, ref string transmitterIPAddress)
		{
			// Disabled mode writes nothing and reports false, so callers do not restart.
			if (settings != null && settings.TcpMode == RS232TcpMode.Disabled)
				return false;

			StringBuilder conf = new StringBuilder();
			conf.AppendLine("mode=conduit");
			conf.AppendLine($"tcpmode={settings.TcpMode.ToString().ToLowerInvariant()}");
			conf.AppendLine($"ttydevice=/dev/ttyS1");
			// Only Normal mode writes host and line parameters; other modes get just mode, tcpmode
			// and ttydevice.
			if (settings.TcpMode == RS232TcpMode.Normal)
            {
				if (string.IsNullOrEmpty(transmitterIPAddress) && 
						!TryExtractInfoFromFile(out transmitterIPAddress, out isRealUnit))
					return false;

				conf.AppendLine($"tcphost={transmitterIPAddress}");
				// The numeric value of each enum is written with invariant culture, so no locale
				// separators appear.
				conf.AppendLine($"baud={((int)settings.BaudRate).ToString(CultureInfo.InvariantCulture)}");
                conf.AppendLine($"stop={((int)settings.StopBits).ToString(CultureInfo.InvariantCulture)}");
				var parity = "none";
                switch (settings.Parity)
                {
                    case RS232ParityCheck.Odd:
						parity = "odd";
						break;
                    case RS232ParityCheck.Even:
                        parity = "even";
                        break;
					default:
						break;
                }
				conf.AppendLine($"parity={parity}");
				conf.AppendLine($"data={((int)settings.DataBits).ToString(CultureInfo.InvariantCulture)}");
				conf.AppendLine($"flow={(settings.FlowControl == RS232FlowControl.HardwareSignaling ? "hw" : "none")}");

				// bool.ToString gives "True"/"False"; TryExtractInfoFromFile compares against
				// "True".
				conf.AppendLine($"isrealunit={isRealUnit}");
			}

			// write file
			File.WriteAllText(RS232ConfigFile, conf.ToString());

			return File.Exists(RS232ConfigFile);
		}

		/// <summary>
		/// Check config file to determine last IPAddress setting
		/// </summary>
		/// <param name="ipAddress">Transmitter IP Address</param>
		private static bool TryExtractInfoFromFile(out string ipAddress, out bool isRealUnit)
		{
			ipAddress = String.Empty;
			isRealUnit = false;

			if (!File.Exists(RS232ConfigFile))
				return false;

			var lines = File.ReadAllLines(RS232ConfigFile);
			foreach (var line in lines)
			{
				if (line.StartsWith("tcphost=") || line.StartsWith("isrealunit="))
				{
					// Only the text between the first and second '=' is kept.
					var data = line.Split('=').ElementAtOrDefault(1);
					if (!string.IsNullOrWhiteSpace(data))
					{
						if (line.StartsWith("tcphost="))
							ipAddress = data;
						else if (line.StartsWith("isrealunit="))
							isRealUnit = data == "True" ? true : false;
					}
				}
			}

			// Succeeds only when a host was found; isRealUnit stays false if its line is absent.
			return !string.IsNullOrWhiteSpace(ipAddress);
		}

		/// <summary>
		/// Start/stop changes have to be read from a file that
		/// default start script (in unit's OpenWrt) will watch for.
		/// There is no other way to signal changes in connection status
		/// If file is not there, it will also mean that there has been no
		/// error, so we consider operation as successful.
		/// </summary>
		/// <returns></returns>
		private static Result IsFileStatusCorrect()
		{
			// Starts as a failure so the loop keeps polling until a recognised line is read.
			Result result  = new Result(ResultValue.StatusFileNotFound);
			int    errCode = -1;

			// Wait for up to 10*0.3s = 3 s before considering error, such as time
			// to create file is included
			for (int i = 0; !result && i < 10; i++)
			{
				if (File.Exists(RS232StatusCodeFile))
				{
					var content = File.ReadAllText(RS232StatusCodeFile);
					var codes   = content.Split(new string[] { "=" }, StringSplitOptions.RemoveEmptyEntries);
					if (codes.Length == 2)
					{
						var errName = codes[0].Trim().ToLowerInvariant();
						var errCode2 = codes[1].Trim();

						if (errName == RS232ErrorCode && int.TryParse(errCode2, out errCode))
						{
							switch (errCode)
							{
								case 1:
									result = new Result(ResultValue.RS232ConfigFileNotFound, "SetSettings");
									break;
								case 2:
									result = new Result(ResultValue.RS232InvalidHostAddress, "SetSettings");
									break;
								case 3:
									result = new Result(ResultValue.RS232BaudRateNotSupported, "SetSettings");
									break;
								case 4:
									result = new Result(ResultValue.RS232UnknownTcpMode, "SetSettings");
									break;
								case 5:
									result = new Result(ResultValue.RS232DestinationUnreachable, "SetSettings");
									break;	// destination unreachable
								// Any other numeric code counts as success.
								default:
									result = new Result(ResultValue.Success, "SetSettings");
									break;
							}
						}
					}
				}

                if (!result)
                {
                    Thread.Sleep(TimeSpan.FromMilliseconds(300));
                }
			}

			return result;
		}

		#endregion
	}
}
		#endregion
