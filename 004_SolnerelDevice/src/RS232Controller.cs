/*
 * Runs the remote-serial systemd service from one background worker thread, which starts, stops
 * and reconfigures it on request. Start, Stop and SetSettings only put action objects on a
 * priority queue. The thread created by StartRS232ProcesssingThread takes each action off the
 * queue and hands it to StartInternal, StopInternal or SetSettingsInternal. Those methods share
 * the static settings, deviceType and IsStarted values. Starting writes rs232.conf through
 * WriteConfigFile, runs systemctl start, and polls systemctl until the unit reports active. When a
 * receiver is given no transmitter address, it reads the host and isrealunit values back from the
 * config file that was written earlier.
 */
using Solnerel.ServiceInterface;
using Solnerel.Types;
using NLog;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Utilities.Device;

namespace Solnerel.Device
{
    #region RS232Controller
    public static class RS232Controller
    {
        #region Event Handlers
        /// <summary>
        /// Raised on the worker thread after every SetSettings action, whether the settings took
        /// effect or not, with a null sender and empty args.
        /// </summary>
        public static event EventHandler RS232SettingsChanged;
        #endregion

        #region Private member variables
        /// <summary>
        /// The systemd unit name used by every systemctl start, stop and show call in this class.
        /// </summary>
        private const string RS232ServiceName = "qualetro_remote-serial";
        private const string RS232ProcessName = "remote-serial";
        private const string RS232ConfigFile = "/rw/config/rs232.conf";
        private const string RS232StatusCodeFile = "/tmp/remote-serial.status";
        /// <summary>
        /// Key expected on the left of the single '=' in the status file, compared after trimming
        /// and lowercasing.
        /// </summary>
        private const string RS232ErrorCode = "initerrorcode";

        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        /// <summary>
        /// Start and Stop share the StopStart priority, while settings changes use the SetSettings
        /// priority. Entries are consumed by the worker thread.
        /// </summary>
        private static readonly BasicImplementationQueue<RS232Priority, BaseAction<ActionCode, RS232Priority>> Rs232Queue = new BasicImplementationQueue<RS232Priority, BaseAction<ActionCode, RS232Priority>>();

        /// <summary>
        /// Set by StartRS232ProcesssingThread. StartInternal uses it to choose between the fixed
        /// transmitter settings and the receiver checks.
        /// </summary>
        private static DeviceType deviceType;
        /// <summary>
        /// Null until a SetSettings action is processed or a transmitter start replaces it with
        /// enabled AlwaysOn settings.
        /// </summary>
        private static Rs232Settings settings = null;
        #endregion

        #region Properties
        /// <summary>
        /// Holds the result of the last systemctl ActiveState check made by StartInternal or
        /// StopInternal, not a live query.
        /// </summary>
        public static bool IsStarted { get; private set; } = false;

        /// <summary>
        /// False while no settings have been stored.
        /// </summary>
        public static bool IsEnabled => settings?.Enable ?? false;
        #endregion

        #region Public methods
        public static void StartRS232ProcesssingThread(DeviceType deviceType)
        {
            RS232Controller.deviceType = deviceType;
            // Runs on the caller's thread before the worker exists. If IsStarted is false,
            // StopInternal returns UnknownError without calling systemctl.
            StopInternal();

            Thread workerThread = new Thread(() =>
            {
                // The loop and the thread end when Consume returns false. Each entry's Value holds
                // the action to run.
                while (Rs232Queue.Consume(out var entry))
                {
                    BaseAction<ActionCode, RS232Priority> action = entry.Value;

                    // Each action has its own catch, so an exception is logged and the thread
                    // moves on to the next entry.
                    try
                    {
                        Result res = null;

                        switch (action.Code)
                        {
                            case ActionCode.Start:
                                // Only StartAction is built with ActionCode.Start, so this cast
                                // matches the code.
                                var start = action as StartAction;
                                res = StartInternal(start.IsRealUnit, start.IpAddress);
                                break;

                            case ActionCode.Stop:
                                res = StopInternal();
                                break;

                            case ActionCode.SetSettings:
                                res = SetSettingsInternal((action as SetSettingsAction).Rs232Settings);

                                // Raised after SetSettingsInternal returns, even when it returned
                                // a failure result.
                                RS232SettingsChanged?.Invoke(null, EventArgs.Empty);
                                break;

                            case ActionCode.Unknown:
                            default:
                                Log.Warn($"[RS232] Unknown action request {action} - no processing done !");
                                break;
                        }

                        // For Unknown or unmatched codes res stays null, so the action is logged
                        // as failed.
                        Log.Warn($"[RS232] {action.Code} RS232 service has {(res != null && res.IsSuccess ? "succeeded" : "failed")}");
                    }
                    catch (Exception ex)
                    {
                        Log.Error("[RS232] Exception occurred in async action processing, current action = " + (action?.ToString() ?? "(unknown action)"), ex);
                    }
                }
            })
            { Name = "RS232_ProcEvent", IsBackground = true };

            workerThread.Start();
        }

        public static void Start(bool isRealUnit = false, string transmitterIPAddress = null)
        {
            // StartAction takes the address first and the flag second, the reverse of this
            // method's parameter order.
            Rs232Queue.EnqueueItem(new StartAction(transmitterIPAddress, isRealUnit), RS232Priority.StopStart);
        }

        public static void Stop()
        {
            Rs232Queue.EnqueueItem(new StopAction(), RS232Priority.StopStart);
        }

        public static void SetSettings(Rs232Settings newSettings)
        {
            Rs232Queue.EnqueueItem(new SetSettingsAction(newSettings), RS232Priority.SetSettings);
        }

        public static bool IsRS232ServiceActive()
        {
            // Waits for systemctl to exit. Both "active" and "activating" count as running, so a
            // unit that is still coming up is reported as started.
            DeviceHelper.ExecuteProcess("systemctl", $"show {RS232ServiceName} -p ActiveState", ProcessStartType.WaitUntilExit, out string stdout, false, out _);
            return stdout.Contains("ActiveState=active") || stdout.Contains("ActiveState=activating");
        }
        #endregion

        #region Private methods
        private static Result SetSettingsInternal(Rs232Settings newSettings)
        {
            Log.Debug("[RS232] SetSettingsInternal: newSettings = " + (newSettings?.ToString() ?? "null"));

            // A null value is rejected before the stored settings are touched.
            if (newSettings == null)
            {
                return new Result(ResultValue.WrongInputArgument, nameof(newSettings));
            }

            // Only picks the log message; the destination does not affect the steps that follow.
            if (settings?.RS232Destination != newSettings?.RS232Destination)
            {
                Log.Debug("[RS232] Changing RS232 destination from " + (settings?.RS232Destination.ToString() ?? "null") + " to " + (newSettings?.RS232Destination.ToString() ?? "null"));
            }
            else
            {
                Log.Debug("[RS232] RS232 destination unchanged: " + (settings?.RS232Destination.ToString() ?? "null"));
            }

            // Stored before the config file is written, so IsEnabled below already reflects the
            // new settings.
            settings = newSettings;

            Result res = new Result(ResultValue.NoError, nameof(SetSettings));

            // Read before StopInternal, which sets IsStarted from the live service state.
            bool wasEnabledAndStarted = IsStarted;

            if (wasEnabledAndStarted)
            {
                Log.Debug($"[RS232] RS232 service running. Will proceed to stop it.");
                StopInternal();
            }

            // A null ip lets WriteConfigFile fill the host and isRealUnit from the existing config
            // file in AlwaysOff mode.
            string ip = null;
            bool isRealUnit = false;

            try
            {
                // The service is restarted only if it was running before, is still enabled and the
                // config file was written. A disabled TCP mode or a missing host leaves it stopped.
                if (WriteConfigFile(newSettings, ref isRealUnit, ref ip))
                {
                    if (wasEnabledAndStarted && IsEnabled)
                    {
                        res = StartInternal(isRealUnit, ip);
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions from writing the file are logged. The result stays NoError unless
                // StartInternal had already replaced it.
                Log.Error("[RS232] Exception occurred in SetSettingsInternal", e);
            }

            return res;
        }

        private static Result StartInternal(bool isRealUnit = false, string transmitterIPAddress = null)
        {
            Log.Debug($"[RS232] StartInternal: isRealUnit = {isRealUnit} transmitterIPAddress = {transmitterIPAddress}");
            // A transmitter always discards stored settings in favour of enabled AlwaysOn mode.
            // That mode needs no transmitter address.
            if (deviceType == DeviceType.Transmitter)
            {
                settings = new Rs232Settings
                {
                    Enable = true,
                    TcpMode = RS232TcpMode.AlwaysOn
                };
            }
            else
            {
                // For example, a receiver with no address whose config file has no tcphost line
                // gets NoTransmitter. So does any device with settings still null, or with
                // destination None while isRealUnit is false.
                if (settings == null || ((deviceType == DeviceType.Receiver && string.IsNullOrEmpty(transmitterIPAddress) && !TryExtractInfoFromFile(out transmitterIPAddress, out isRealUnit)) || (settings.RS232Destination == RxRS232Destination.None && !isRealUnit)))
                {
                    return new Result(ResultValue.NoTransmitter);
                }
            }

            if (IsStarted)
            {
                // A running transmitter is left as it is. Other device types are stopped and
                // started again so that the new config is used.
                if (deviceType == DeviceType.Transmitter)
                {
                    return new Result(ResultValue.NoError);
                }

                StopInternal();
                // Waits 300 ms between stopping and rewriting the config for the new start.
                Thread.Sleep(300);
            }

            // Fails when TcpMode is Disabled, or in AlwaysOff mode when no host is passed and none
            // is found in the file.
            if (!WriteConfigFile(settings, ref isRealUnit, ref transmitterIPAddress))
            {
                return new Result(ResultValue.ConfigurationFailed);
            }

            Log.Debug($"[RS232] Attempting to start RS232 client connection with {transmitterIPAddress ?? "null"}");
            DeviceHelper.ExecuteProcess("systemctl", $"start {RS232ServiceName}", ProcessStartType.WaitUntilExit);
            // Waits 200 ms before the first state check.
            Thread.Sleep(200);

            // Makes up to 10 checks 200 ms apart and issues systemctl start again after each
            // failed check. That adds about 2.2 s of sleeps before ConfigurationFailed.
            for (int retry = 0; retry < 10; retry++)
            {
                IsStarted = IsRS232ServiceActive();
                if (IsStarted)
                {
                    break;
                }
                Thread.Sleep(200);
                Log.Debug($"[RS232] Attempting to start RS232 client connection with {transmitterIPAddress ?? "null"}");
                DeviceHelper.ExecuteProcess("systemctl", $"start {RS232ServiceName}", ProcessStartType.WaitUntilExit);
            }

            if (!IsStarted)
            {
                return new Result(ResultValue.ConfigurationFailed);
            }

            return new Result(ResultValue.NoError);
        }
        
        // Stop the remote-serial service.
        private static Result StopInternal()
        {
            // Returns UnknownError when the service is not marked as started, without calling
            // systemctl.
            if (!IsStarted)
            {
                return new Result(ResultValue.UnknownError, "Stop");
            }

            DeviceHelper.ExecuteProcess("systemctl", $"stop {RS232ServiceName}", ProcessStartType.WaitUntilExit);
            Thread.Sleep(200);

            // If the unit still reports active or activating after 200 ms, IsStarted stays true
            // and the stop counts as failed.
            IsStarted = IsRS232ServiceActive();
            if (IsStarted)
            {
                return new Result(ResultValue.ConfigurationFailed);
            }

            return new Result(ResultValue.NoError);
        }

        // if an IP is passed in then its that transmitter we are in tcp/IP mode
        private static bool WriteConfigFile(Rs232Settings settings, ref bool isRealUnit, ref string transmitterIPAddress)
        {
            // Disabled mode writes nothing and leaves any earlier file in place. Every other mode
            // writes mode, tcpmode and ttydevice lines, and only AlwaysOff adds the host and
            // serial line settings.
            if (settings != null && settings.TcpMode == RS232TcpMode.Disabled)
            {
                return false;
            }

            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendLine("mode=conduit");
            // The enum name is lowercased, so AlwaysOn becomes "tcpmode=alwayson".
            stringBuilder.AppendLine($"tcpmode={settings.TcpMode.ToString().ToLowerInvariant()}");
            stringBuilder.AppendLine("ttydevice=/dev/ttyS1");

            if (settings.TcpMode == RS232TcpMode.AlwaysOff)
            {
                // When no address is given, both ref values are filled from the existing file, so
                // the caller sees the recovered host and flag.
                if (string.IsNullOrEmpty(transmitterIPAddress) && !TryExtractInfoFromFile(out transmitterIPAddress, out isRealUnit))
                {
                    return false;
                }
                stringBuilder.AppendLine($"tcphost={transmitterIPAddress}");
                // Enum members are written as their integer values, formatted with the invariant
                // culture.
                stringBuilder.AppendLine($"baud={((int)settings.BaudRate).ToString(CultureInfo.InvariantCulture)}");
                stringBuilder.AppendLine($"stop={((int)settings.StopBits).ToString(CultureInfo.InvariantCulture)}");

                // Any parity other than Odd or Even is written as none.
                string parity = "none";
                switch (settings.Parity)
                {
                    case RS232ParityCheck.Odd:
                        parity = "odd";
                        break;
                    case RS232ParityCheck.Even:
                        parity = "even";
                        break;
                }

                stringBuilder.AppendLine($"parity={parity}");
                stringBuilder.AppendLine($"data={((int)settings.DataBits).ToString(CultureInfo.InvariantCulture)}");
                // Only RtsCtsFlowControl maps to "hw"; every other value is written as "none".
                stringBuilder.AppendLine($"flow={(settings.FlowControl == RS232FlowControl.RtsCtsFlowControl ? "hw" : "none")}");
                // The bool is written as "True" or "False". TryExtractInfoFromFile compares
                // against "True" when it reads the file back.
                stringBuilder.AppendLine($"isrealunit={isRealUnit}");
            }

            // Replaces the whole file. The return value only checks that the file exists
            // afterwards.
            File.WriteAllText(RS232ConfigFile, stringBuilder.ToString());

            return File.Exists(RS232ConfigFile);
        }

        /// <summary>
        /// Scans every line, so a repeated key takes its last non-blank value. It keeps the text
        /// between the first and second '='. isRealUnit is true only for exactly "True", and the
        /// method succeeds only when a non-blank host was found.
        /// </summary>
        private static bool TryExtractInfoFromFile(out string ipAddress, out bool isRealUnit)
        {
            ipAddress = string.Empty;
            isRealUnit = false;

            if (!File.Exists(RS232ConfigFile))
            {
                return false;
            }

            foreach (var line in File.ReadAllLines(RS232ConfigFile))
            {
                if (line.StartsWith("tcphost=") || line.StartsWith("isrealunit="))
                {
                    var lineVal = line.Split('=').ElementAtOrDefault(1);
                    if (!string.IsNullOrWhiteSpace(lineVal))
                    {
                        if (line.StartsWith("tcphost="))
                        {
                            ipAddress = lineVal;
                        }
                        else if (line.StartsWith("isrealunit="))
                        {
                            isRealUnit = lineVal == "True";
                        }
                    }
                }
            }

            return !string.IsNullOrWhiteSpace(ipAddress);
        }


        /// <summary>
        /// Polls the status file up to 10 times, 300 ms apart, while the result converts to false.
        /// Codes 1 to 5 map to failure results and polling goes on; any other integer gives NoError
        /// and stops. For example, " InitErrorCode = 3 " is trimmed and lowercased into
        /// CommunicationError, and the file is read again.
        /// </summary>
        private static Result IsFileStatusCorrect()
        {
            Result result = new Result(ResultValue.ConfigurationFailed);
            int errorCode = -1;

            for (int retries = 0; (!result) && retries < 10; retries++)
            {
                if (File.Exists(RS232StatusCodeFile))
                {
                    var content = File.ReadAllText(RS232StatusCodeFile).Split(new string[] { "=" }, StringSplitOptions.RemoveEmptyEntries);
                    // Content with no '=', or with more than one, does not split into exactly two
                    // parts and is skipped for this attempt.
                    if (content.Length == 2)
                    {
                        string key = content[0].Trim().ToLowerInvariant();
                        string val = content[1].Trim();

                        if (key == RS232ErrorCode && int.TryParse(val, out errorCode))
                        {
                            switch (errorCode)
                            {
                                case 1:
                                    result = new Result(ResultValue.PortError, nameof(SetSettings));
                                    break;
                                case 2:
                                    result = new Result(ResultValue.FirmwareMismatch, nameof(SetSettings));
                                    break;
                                case 3:
                                    result = new Result(ResultValue.CommunicationError, nameof(SetSettings));
                                    break;
                                case 4:
                                    result = new Result(ResultValue.ConversionError, nameof(SetSettings));
                                    break;
                                case 5:
                                    result = new Result(ResultValue.InitializationFailed, nameof(SetSettings));
                                    break;
                                default:
                                    result = new Result(ResultValue.NoError, nameof(SetSettings));
                                    break;
                            }
                        }
                    }
                }

                if (!result)
                {
                    Thread.Sleep(300);
                }
            }

            return result;
        }

        #endregion

        /// <summary>
        /// Carries the transmitter address and real-unit flag from Start to the worker thread.
        /// </summary>
        private class StartAction : BaseAction<ActionCode, RS232Priority>
        {
            public StartAction(string ipAddress, bool isRealUnit)
                : base(ActionCode.Start, RS232Priority.StopStart)
            {
                IpAddress = ipAddress;
                IsRealUnit = isRealUnit;
            }

            public string IpAddress { get; private set; }
            public bool IsRealUnit { get; private set; }
        }

        private class SetSettingsAction : BaseAction<ActionCode, RS232Priority>
        {
            public SetSettingsAction(Rs232Settings rs232Settings)
                : base(ActionCode.SetSettings, RS232Priority.SetSettings)
            {
                Rs232Settings = rs232Settings;
            }

            public Rs232Settings Rs232Settings { get; private set; }
        }

        private class StopAction : BaseAction<ActionCode, RS232Priority>
        {
            public StopAction()
                : base(ActionCode.Stop, RS232Priority.StopStart)
            {
            }
        }

        /// <summary>
        /// Unknown is the first member, so a default ActionCode equals Unknown and lands in the
        /// warning branch.
        /// </summary>
        private enum ActionCode
        {
            Unknown,
            Start,
            Stop,
            SetSettings
        }
    }
    #endregion
}
