/*
 * Runs the remote-serial systemd unit through a ControllerBase queue. Requests are wrapped as
 * action objects, and ProcessConsumption matches each one by type and calls ProcessStarting,
 * ProcessStopping or ProcessSettingsChange. The current settings are kept in the base class's
 * BaseObject, and after a successful settings change SignalBaseChanges receives
 * BaseObject.DeepClone(). Config and status text go through FileManager, while the queue count,
 * started state and config text are published through WriterAccess. The detailed device type
 * decides whether settings are replaced by listening mode or a transmitter address is needed.
 */
using System;
using System.Threading;
using System.Text;
using NLog;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using AppAndDevice;
using Solnerel.Device.Interfaces;
using Solnerel.Types;
using Utilities.Device;

namespace Solnerel.Device
{
	/// <summary>
	/// Controller handling RS232 service in the system.
	/// </summary>
	public class RS232Controller<TDeviceType> : ControllerBase<Rs232Settings, RS232Priority, object>, IRS232Controller where TDeviceType : class
	{
		/// <summary>
		/// Fixed at construction. ProcessStarting uses it to choose between listening mode and the
		/// receiver checks.
		/// </summary>
		private readonly DetailedDeviceType detailedDeviceType;
		private readonly string serviceName = "qualetro_remote-serial";
		/// <summary>
		/// Key expected on the left of the single '=' in the ConduitInit status content.
		/// </summary>
		private readonly string errorCode = "initerrorcode";

		/// <summary>
		/// Each controller instance gets its own queue.
		/// </summary>
		public RS232Controller(DetailedDeviceType detailedDeviceType) : base(new BasicImplementationQueue<RS232Priority, object>())
		{
			this.detailedDeviceType = detailedDeviceType;
		}

		#region Interface members
		/// <summary>
		/// Updated from systemctl after each start attempt and each stop.
		/// </summary>
		public bool IsStarted { get; private set; }

		/// <summary>
		/// False while BaseObject is null.
		/// </summary>
		public bool IsEnabled => this.BaseObject?.Enable ?? false;

		protected override string ControllerTag => "[RS232]";

		private FileManager FileManager => FileManager.Instance;
		#endregion

		#region Interface implementation
		public void RequestStart(bool isRealUnit = false, string transmitterIPAddress = null)
		{
			EnqueueItem(new StartAction(transmitterIPAddress, isRealUnit), RS232Priority.StopStart);
		}

		public void RequestStop()
		{
			EnqueueItem(new StopAction(), RS232Priority.StopStart);
		}

		public bool IsRS232ServiceActive()
		{
			string output;
			string error;
			DeviceHelper.ExecuteProcess("systemctl", $"show {serviceName} -p ActiveState", ProcessStartType.FireAndForget, out output, false, out error);

			// Both "active" and "activating" count as running.
			return output.Contains("ActiveState=active") || output.Contains("ActiveState=activating");
		}

		public void RxSettingsChangedHandler(object sender, AppAndDevice.EventArgs<RxSettings> e)
		{
			// Only the Rs232 part of the receiver settings is queued, at the SetSettings priority.
			EnqueueItem(new SetSettingsAction(e.Value.Rs232), RS232Priority.SetSettings);
		}
		#endregion
		#region ItemConsumption
		protected override void ProcessConsumption(ReactiveQueueEntry<object> entry)
		{
			// Publishes the queue count each time an entry is consumed.
			WriterAccess.Instance.AddOrUpdate("Controller.RS232Controller.QueueCount", Queue.Count);
			var bSignalBaseChanges = false;
			switch (entry.Value)
			{
				case StartAction startAction:
				ProcessStarting(startAction.IsRealUnit, startAction.IpAddress);
				break;

				case StopAction:
				ProcessStopping();
				break;

				case SetSettingsAction setSettingsAction:
				// Only a settings change whose result IsSuccess leads to a signal; start and stop
				// never do.
				bSignalBaseChanges = ProcessSettingsChange(setSettingsAction.Rs232Settings).IsSuccess;
				break;

				default:
				Log.Warn($"[{ControllerTag}] Unknown action request {entry} - no processing done !");
				break;
			}

			if (bSignalBaseChanges)
			{
				SignalBaseChanges(BaseObject.DeepClone() as Rs232Settings);
			}
		}

		/// <summary>
		/// Enqueues the action and publishes the new queue count.
		/// </summary>
		private void EnqueueItem(object o, RS232Priority priority)
		{
			Queue.EnqueueItem(o, priority);
			WriterAccess.Instance.AddOrUpdate("Controller.RS232Controller.QueueCount", Queue.Count);
		}

		private Result ProcessSettingsChange(Rs232Settings newSettings)
		{
			Log.Debug($"[{ControllerTag}] SetSettingsInternal: newSettings = {newSettings ?? (object) "null"}");

			// A null value returns NoData and leaves BaseObject unchanged.
			if (newSettings == null)
			{
				return new Result(ResultValue.NoData, nameof(ProcessSettingsChange));
			}
			if (this.BaseObject == newSettings)
			{
				return new Result(ResultValue.NoChange, nameof(ProcessSettingsChange));
			}

			// Worked out before BaseObject is replaced. A changed destination blocks the restart
			// below.
			var rs232DestinationChange = this.BaseObject?.RS232Destination != newSettings?.RS232Destination;
			if (rs232DestinationChange)
			{
				Log.Debug($"[{ControllerTag}] Changing RS232 destination from {this.BaseObject?.RS232Destination.ToString() ?? "null"} to {newSettings?.RS232Destination.ToString() ?? "null"}");
			}
			else
			{
				Log.Debug($"[{ControllerTag}] RS232 destination unchanged: {this.BaseObject?.RS232Destination.ToString() ?? "null"}");
			}

			this.BaseObject = newSettings;
			var result = new Result(ResultValue.Success, nameof(ProcessSettingsChange));
			// Read before ProcessStopping updates IsStarted from the live service state.
			var serviceStarted = IsStarted;
			if (serviceStarted)
			{
				Log.Debug($"[{ControllerTag}] RS232 service running. Will proceed to stop it.");
				ProcessStopping();
			}

			string transmitterIPAddress = null;
			var isRealUnit = false;
			try
			{
				var written = WriteConfigFile(newSettings, ref isRealUnit, ref transmitterIPAddress);
				// Restarts only if the config was written, the new settings are enabled, the
				// service was running and the destination is unchanged. For example, if the
				// destination changes while the service runs, it is stopped and left stopped, and
				// the result stays Success.
				if (written && IsEnabled && serviceStarted && !rs232DestinationChange)
				{
					result = ProcessStarting(isRealUnit, transmitterIPAddress);
				}
			}
			catch (Exception e)
			{
				Log.Error($"[{ControllerTag}] Exception occurred in SetSettingsInternal", e);
			}
			return result;
		}

		private Result ProcessStarting(bool isRealUnit = false, string transmitterIPAddress = null)
		{
			Log.Debug($"[{ControllerTag}] StartInternal: isRealUnit = {isRealUnit} transmitterIPAddress = {transmitterIPAddress}");

			// VenueCompanion and Unknown devices always get enabled Listening settings. The
			// receiver checks that follow apply only to the other device types.
			if (this.detailedDeviceType == DetailedDeviceType.VenueCompanion || this.detailedDeviceType == DetailedDeviceType.Unknown)
				this.BaseObject = new Rs232Settings() { Enable = true, TcpMode = RS232TcpMode.Listening };
			else if (this.BaseObject == null || ((this.detailedDeviceType == DetailedDeviceType.ReceiverRealUnit || this.detailedDeviceType == DetailedDeviceType.ReceiverFakeUnit) && string.IsNullOrEmpty(transmitterIPAddress) && !TryExtractInfoFromFile(out transmitterIPAddress, out isRealUnit)) || (this.BaseObject.RS232Destination == RxRS232Destination.NotApplicable && !isRealUnit))
			{
				// Returned when settings are null, when a receiver has no address and the file has
				// no tcphost, or when the destination is NotApplicable and isRealUnit is false.
				return new Result(ResultValue.InvalidInput);
			}

			if (IsStarted)
			{
				// A listening-mode device that is already running returns Success without
				// restarting. Other device types stop, wait 300 ms and start again.
				if(this.detailedDeviceType == DetailedDeviceType.Unknown || this.detailedDeviceType == DetailedDeviceType.VenueCompanion)
				{
					return new Result(ResultValue.Success);
				}
				ProcessStopping();
				Thread.Sleep(300);
			}

			// Write RS232 config file in OE file system : /conduit/conduit.conf
			// Without a written config file the service is not started.
			if (!WriteConfigFile(this.BaseObject, ref isRealUnit, ref transmitterIPAddress))
			{
				return new Result(ResultValue.ActionFailed);
			}

			Log.Debug($"[{ControllerTag}] Attempting to start RS232 client connection with {transmitterIPAddress ?? "null"}");
			DeviceHelper.ExecuteProcess("systemctl", $"start {serviceName}", ProcessStartType.FireAndForget);

			Thread.Sleep(200);
			// Makes up to 10 state checks 200 ms apart and issues start again after each failed
			// check.
			for (int attempt = 0; attempt < 10; attempt++)
			{
				IsStarted = IsRS232ServiceActive();
				if (IsStarted)
				{
					break;
				}
				Thread.Sleep(200);
				Log.Debug($"[{ControllerTag}] Attempting to start RS232 client connection with {transmitterIPAddress ?? "null"}");
				DeviceHelper.ExecuteProcess("systemctl", $"start {serviceName}", ProcessStartType.FireAndForget);
			}

			// Publishes the final state whether or not the start succeeded.
			WriterAccess.Instance.AddOrUpdate("Controller.RS232Controller.IsStarted", IsStarted);

			return !IsStarted ? new Result(ResultValue.ActionFailed) : new Result(ResultValue.Success);
		}

		private Result ProcessStopping()
		{
			Log.Debug($"[{ControllerTag}] StopInternal");
			// Returns NoChange without calling systemctl when the service is not marked as
			// started.
			if (!IsStarted)
			{
				return new Result(ResultValue.NoChange, "Stop");
			}

			DeviceHelper.ExecuteProcess("systemctl", $"stop {serviceName}", ProcessStartType.FireAndForget);

			Thread.Sleep(200);
			// Makes one check after 200 ms. If the unit is still active or activating, the result
			// is ActionFailed.
			IsStarted = IsRS232ServiceActive();
			WriterAccess.Instance.AddOrUpdate("Controller.RS232Controller.IsStarted", IsStarted);

			return IsStarted ? new Result(ResultValue.ActionFailed) : new Result(ResultValue.Success);
		}

		// Write RS232 config file in OE file system - /conduit/conduit.conf
		// set tcpmode=listening tcphost=0.0.0.0 ttydevice=/dev/ttyS1 baud=38400 stop=2 parity=none data=8 flow=none isrealunit=false
		// Note that UART flow control RequestToSend/ClearToSend must always be disabled when communicating with VenueCompanion
		private bool WriteConfigFile(Rs232Settings settings, ref bool isRealUnit, ref string transmitterIPAddress)
		{
			// Null or Disabled settings write nothing. Only Active mode needs a host, which comes
			// from the argument or the existing file. The serial line settings are written for
			// every mode that gets this far.
			if (settings == null || settings.TcpMode == RS232TcpMode.Disabled)
			{
				return false;
			}
			var sb = new StringBuilder();
			sb.AppendLine("mode=conduit");
			sb.AppendLine("tcpmode=" + settings.TcpMode.ToString().ToLowerInvariant());
			sb.AppendLine("ttydevice=/dev/ttyS1"); // WARNING - FIXED UART - not connected to external pinout connector. So rates limited to 115200 anyways.
			if (settings.TcpMode == RS232TcpMode.Active)
			{
				// When no address is given, both ref values are filled from the stored config.
				if (string.IsNullOrEmpty(transmitterIPAddress) && !TryExtractInfoFromFile(out transmitterIPAddress, out isRealUnit))
				{
					return false;
				}
				sb.AppendLine("tcphost=" + transmitterIPAddress);
			}
				// Enum members are written as integers using the invariant culture.
				sb.AppendLine("baud=" + ((int)settings.BaudRate).ToString(CultureInfo.InvariantCulture));
				sb.AppendLine("stop=" + ((int)settings.StopBits).ToString(CultureInfo.InvariantCulture));
				// Any parity other than Odd or Even is written as none.
				var parity = "none";
				switch (settings.Parity)
				{
					case RS232ParityCheck.Odd:
					parity = "odd";
					break;

					case RS232ParityCheck.Even:
					parity = "even";
					break;
				}
				sb.AppendLine("parity=" + parity);
				sb.AppendLine("data=" + ((int)settings.DataBits).ToString(CultureInfo.InvariantCulture));
				// Only RequestToClearToSend maps to "hw".
				sb.AppendLine("flow=" + (settings.FlowControl == RS232FlowControl.RequestToClearToSend ? "hw" : "none"));
				// The bool is written as "True" or "False", which TryExtractInfoFromFile compares
				// against.
				sb.AppendLine($"isrealunit={isRealUnit}");

			// Saved under FileCode.ConduitConf. The return value only reports whether FileManager
			// then finds the config file.
			FileManager.Save((FileCode.ConduitConf, (object)sb.ToString()));
			WriterAccess.Instance.AddOrUpdate("Controller.RS232Controller.Config", sb);
			return FileManager.RS232ConfigFileExists();
		}

		/// <summary>
		/// Loads the ConduitConf lines and keeps the last non-blank tcphost and isrealunit values,
		/// taking the text between the first and second '='. Succeeds only when a non-blank host
		/// was found.
		/// </summary>
		private bool TryExtractInfoFromFile(out string ipAddress, out bool isRealUnit)
		{
			ipAddress = string.Empty;
			isRealUnit = false;
			if (!FileManager.RS232ConfigFileExists())
			{
				return false;
			}
			var configFile = FileManager.Load<string[]>(FileCode.ConduitConf);
			foreach (var current in configFile)
			{
				if ((current.StartsWith("tcphost=")) || (current.StartsWith("isrealunit=")))
				{
					var parsedGroup = current.Split('=').ElementAtOrDefault(1);
					if (!string.IsNullOrWhiteSpace(parsedGroup))
					{
						if (current.StartsWith("tcphost="))
						{
							ipAddress = parsedGroup;
						}
						else if (current.StartsWith("isrealunit="))
						{
							isRealUnit = (parsedGroup == "True");
						}
					}
				}
			}
			return !string.IsNullOrWhiteSpace(ipAddress);
		}

		/// <summary>
		/// Did the RS232 service start OK ? Evaluated on file.
		/// </summary>
		private Result IsFileStatusCorrect()
		{
			// Polls the ConduitInit content up to 10 times, 300 ms apart, while the result
			// converts to false. Codes 1 to 5 map to the listed results; any other parsed integer
			// gives Success and stops polling.
			var result = new Result(ResultValue.ActionFailed);
			var initErrorCode = -1;
			for (int attempt = 0; attempt < 10 && !(bool)result; attempt++)
			{
				if (FileManager.RS232StatusFileExists())
				{
					var data = FileManager.Load<string>(FileCode.ConduitInit).Split(new string[] { "=" }, StringSplitOptions.RemoveEmptyEntries);
					if (data.Length == 2)
					{
						var key = data[0].Trim().ToLowerInvariant();
						var value = data[1].Trim();
						if ((key == errorCode) && (int.TryParse(value, out initErrorCode)))
						{
							result = initErrorCode == 1 ? new Result(ResultValue.InvalidRS232Configuration, nameof(IsFileStatusCorrect)) :
									 initErrorCode == 2 ? new Result(ResultValue.VenueCompanionEstablishingConnection, nameof(IsFileStatusCorrect)) :
									 initErrorCode == 3 ? new Result(ResultValue.VenueCompanionLinkLost, nameof(IsFileStatusCorrect)) :
									 initErrorCode == 4 ? new Result(ResultValue.VenueCompanionFatalError, nameof(IsFileStatusCorrect)) :
									 initErrorCode == 5 ? new Result(ResultValue.VenueCompanionSelfTestInProgress, nameof(IsFileStatusCorrect)) :
									 new Result(ResultValue.Success, nameof(IsFileStatusCorrect));
						}
					}
				}
				if (!(bool)result)
					Thread.Sleep(300);
			}
			return result;
		}
		#endregion

		private class StartAction : BaseAction<RS232Priority>
		{
			public string IpAddress { get; private set; }
			public bool IsRealUnit { get; private set; }

			public StartAction(string ipAddress, bool isRealUnit) : base(RS232Priority.StopStart)
			{
				this.IpAddress = ipAddress;
				this.IsRealUnit = isRealUnit;
			}
		}

		class SetSettingsAction : BaseAction<RS232Priority>
		{
			public Rs232Settings Rs232Settings { get; private set; }

			public SetSettingsAction(Rs232Settings rs232Settings) : base(RS232Priority.SetSettings)
			{
				this.Rs232Settings = rs232Settings;
			}
		}

		class StopAction : BaseAction<RS232Priority>
		{
			public StopAction() : base(RS232Priority.StopStart) { }
		}

		#region Fields

		private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger(), GetThisSourceDirectory());
		#endregion
	}
}
