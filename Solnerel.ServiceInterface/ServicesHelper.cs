/*
 * Forwards web-service calls to the device controllers that Init was given, and keeps change
 * counters so that polling clients fetch only what changed. Init stores the controllers, sets the
 * device type and boot mark, and subscribes to the controllers' events. Each event bumps a
 * counter, and statistics samples also go into a bounded queue. GenerateContext and the Get
 * methods compare the caller's boot mark and counter with the current ones, return a part only
 * when they differ, and hand back the current counter for the next poll. Jobs the device lacks
 * answer FunctionNotSupported.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

using AppAndDevice;
using NLog;
using ServiceStack;
using Solnerel.Types;
using Utilities.Device;
using Utilities.Device.Core;

namespace Solnerel.ServiceInterface
{
	/// <summary>
	/// The one place through which the web services reach the device: the receiver or transmitter
	/// hands itself over with Init, and each member forwards to IWebControllerCommon,
	/// IWebControllerReceiver or IWebControllerTransmitter. The marks count the changes the device
	/// reports through its events, so a caller that sends back the marks it got only receives the
	/// parts that changed since.
	/// </summary>
	public class ServicesHelper
	{
		private const string LoggedOutByAdminMessageBoxTitle = "LoggedOutByAdminMessageBox_Title";
		private const string LoggedOutByAdminMessageBoxDescription = "LoggedOutByAdminMessageBox_Description";
		/// <summary>
		/// Size of the statistics ring: once it is full, each new sample pushes out the oldest.
		/// </summary>
		private const int StatisticsKept = 10;

		private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

		/// <summary>
		/// Guards the queue so that the event's dequeue-and-enqueue pair and GetStatistics'
		/// snapshot never interleave.
		/// </summary>
		private readonly object statisticsSyncLock = new object();
		private readonly Queue<StatisticSample> statistics = new Queue<StatisticSample>(StatisticsKept);

		private IWebControllerCommon common;
		private IWebControllerReceiver receiver;
		private IWebControllerTransmitter transmitter;

		/// <summary>
		/// Change counters start at 1 and are only ever incremented, so a caller that sends 0 is
		/// always out of date. Interlocked.Read keeps each 64-bit read whole even in a 32-bit
		/// process. infoMark and settingsMark are shared by the receiver and transmitter events.
		/// </summary>
		private long commonInfoMark = 1;
		private long infoMark = 1;
		private long commonSettingsMark = 1;
		private long settingsMark = 1;
		private long statisticsMark = 1;
		private long edidsMark = 1;

		public static ServicesHelper Instance { get; } = new ServicesHelper();

		public DeviceType DeviceType { get; private set; }

		internal IWebControllerReceiver Receiver => receiver;

		internal IWebControllerTransmitter Transmitter => transmitter;

		public long BootMark { get; private set; }

		public bool InitDone { get; private set; }

		public bool IsRebootPending { get; set; }

		public bool IsDefaultAdminPresent { get; set; }

		/// <summary>
		/// Starts at 1 like the counters, but it is set from outside and passed through
		/// GenerateContext as is, with no comparison.
		/// </summary>
		public long UserAccountMark { get; set; } = 1;

		/// <summary>
		/// Returns the boot mark: it grows from one start of the device to the next.
		/// </summary>
		public long Init(IWebControllerCommon common, IWebControllerReceiver receiver, IWebControllerTransmitter transmitter)
		{
			// Any of the three may be null. Members that use ?. or a null check cope with that,
			// and the rest need the controller to be present.
			this.common = common;
			this.receiver = receiver;
			this.transmitter = transmitter;
			// A receiver wins when both are given. With neither, the type is Undefined and
			// GenerateContext fills no device-specific part.
			DeviceType = receiver != null ? DeviceType.Receiver : transmitter != null ? DeviceType.Transmitter : DeviceType.Undefined;
			// UTC ticks, so after a restart every client's stored boot mark fails IsChanged, even
			// if the counter values repeat.
			BootMark = DateTime.UtcNow.Ticks;

			if (common != null)
			{
				// Handlers only bump counters; the data is fetched when a client asks. Autonomous
				// settings changes count the same as requested ones.
				common.CommonInformationChanged += (s, e) => Interlocked.Increment(ref commonInfoMark);
				common.CommonSettingsChanged += (s, e) => Interlocked.Increment(ref commonSettingsMark);
				common.CommonSettingsChangedAutonomously += (s, e) => Interlocked.Increment(ref commonSettingsMark);
				common.StatisticsCreated += OnStatisticsCreated;
			}
			if (receiver != null)
			{
				receiver.ReceiverInformationChanged += (s, e) => Interlocked.Increment(ref infoMark);
				receiver.ReceiverSettingsChanged += (s, e) => Interlocked.Increment(ref settingsMark);
			}
			if (transmitter != null)
			{
				transmitter.TransmitterInformationChanged += (s, e) => Interlocked.Increment(ref infoMark);
				transmitter.TransmitterSettingsChanged += (s, e) => Interlocked.Increment(ref settingsMark);
			}

			InitDone = true;
			return BootMark;
		}

		/// <summary>
		/// With ten samples queued, an eleventh removes the oldest before it is added. The mark is
		/// bumped after the enqueue, so a reader that sees the new mark also finds the sample.
		/// </summary>
		private void OnStatisticsCreated(object sender, EventArgs<StatisticSample> e)
		{
			lock (statisticsSyncLock)
			{
				if (statistics.Count == StatisticsKept)
				{
					statistics.Dequeue();
				}
				statistics.Enqueue(e.Value);
			}
			Interlocked.Increment(ref statisticsMark);
		}

		/// <summary>
		/// True when the caller's marks are not the current ones, i.e. it has to receive the part.
		/// </summary>
		private bool IsChanged(long bootMark, long mark, ref long source, out long currentMark)
		{
			// The counter is read once and handed back, so the caller stores the value the
			// decision was based on. Example: a client holding boot mark B and mark 3, with the
			// counter at 5, gets true and currentMark 5. Asking again with 5 gives false until the
			// next event. A foreign boot mark always gives true.
			currentMark = Interlocked.Read(ref source);
			return bootMark != BootMark || mark != currentMark;
		}

		#region Context

		/// <summary>
		/// The parameters share names with the fields, so the EDID mark must be read through
		/// this.edidsMark. Only that mark goes into the context, not the EDID settings.
		/// </summary>
		public Context GenerateContext(long bootMark, long commonInfoMark, long infoMark, long commonSettingsMark,
			long settingsMark, long statisticsMark, long edidsMark)
		{
			var context = new Context();
			General general = context.General;
			general.BootMark = BootMark;

			context.CommonInformation = GetCommonInformation(bootMark, commonInfoMark, out long mark);
			general.CommonInfoMark = mark;
			context.CommonSettings = GetCommonSettings(bootMark, commonSettingsMark, out mark);
			general.CommonSettingsMark = mark;

			// Only the branch for the device's own kind runs. The other kind's parts, and InfoMark
			// and SettingsMark on an Undefined device, are left unset.
			if (DeviceType == DeviceType.Receiver)
			{
				context.RxInformation = GetRxInformation(bootMark, infoMark, out mark);
				general.InfoMark = mark;
				context.RxSettings = GetRxSettings(bootMark, settingsMark, out mark);
				general.SettingsMark = mark;
			}
			else if (DeviceType == DeviceType.Transmitter)
			{
				context.TxInformation = GetTxInformation(bootMark, infoMark, out mark);
				general.InfoMark = mark;
				context.TxSettings = GetTxSettings(bootMark, settingsMark, out mark);
				general.SettingsMark = mark;
			}

			context.Statistics = GetStatistics(bootMark, statisticsMark, out mark);
			general.StatisticsMark = mark;
			general.EdidSettingsMark = Interlocked.Read(ref this.edidsMark);
			general.UserAccountMark = UserAccountMark;
			general.IsRebootPending = IsRebootPending;
			general.IsAdminPresent = !IsDefaultAdminPresent;

			// One clock read feeds the UTC time, the offset and the daylight-saving flag, so all
			// three describe the same instant.
			DateTime now = DateTime.Now;
			general.UtcTime = new SystemTime(now.ToUniversalTime());
			general.UtcOffset = TimeZoneInfo.Local.GetUtcOffset(now);
			general.IsDaylightSavingTime = TimeZoneInfo.Local.IsDaylightSavingTime(now);
			general.IsDaylightSavingTimeApplicable = TimeZoneInfo.Local.SupportsDaylightSavingTime;

			return context;
		}

		public CommonInformation GetCommonInformation(long bootMark, long mark, out long currentMark)
		{
			// The mark test runs even without a controller; the caller then gets null together
			// with the current mark.
			return IsChanged(bootMark, mark, ref commonInfoMark, out currentMark) ? common?.GetCommonInformationClone() : null;
		}

		public RxInformation GetRxInformation(long bootMark, long mark, out long currentMark)
		{
			return IsChanged(bootMark, mark, ref infoMark, out currentMark) ? receiver?.GetRxInformation() : null;
		}

		public TxInformation GetTxInformation(long bootMark, long mark, out long currentMark)
		{
			return IsChanged(bootMark, mark, ref infoMark, out currentMark) ? transmitter?.GetTxInformationClone() : null;
		}

		public CommonSettings GetCommonSettings(long bootMark, long mark, out long currentMark)
		{
			return IsChanged(bootMark, mark, ref commonSettingsMark, out currentMark) ? common?.GetCommonSettingsClone() : null;
		}

		public RxSettings GetRxSettings(long bootMark, long mark, out long currentMark)
		{
			return IsChanged(bootMark, mark, ref settingsMark, out currentMark) ? receiver?.GetRxSettings() : null;
		}

		public TxSettings GetTxSettings(long bootMark, long mark, out long currentMark)
		{
			return IsChanged(bootMark, mark, ref settingsMark, out currentMark) ? transmitter?.GetTxSettingsClone() : null;
		}

		public Dictionary<int, EdidSettings> GetTxEDIDSettings(long bootMark, long mark, out long currentMark)
		{
			return IsChanged(bootMark, mark, ref edidsMark, out currentMark) ? transmitter?.GetFixedEDIDSettings() : null;
		}

		/// <summary>
		/// The snapshot is taken under the lock, oldest sample first. The array holds the queued
		/// objects themselves, not copies.
		/// </summary>
		public StatisticSample[] GetStatistics(long bootMark, long mark, out long currentMark)
		{
			if (!IsChanged(bootMark, mark, ref statisticsMark, out currentMark))
			{
				return null;
			}
			lock (statisticsSyncLock)
			{
				return statistics.ToArray();
			}
		}

		#endregion Context

		#region Settings

		/// <summary>
		/// Needs a receiver, just as SetTxSettings needs a transmitter; neither falls back to
		/// FunctionNotSupported.
		/// </summary>
		public Tuple<AggregateResult, CommonSettings, RxSettings> SetRxSettings(CommonSettings settings, RxSettings receiverSettings)
		{
			return receiver.SetSettings(settings, receiverSettings);
		}

		public Tuple<AggregateResult, CommonSettings, TxSettings> SetTxSettings(CommonSettings settings, TxSettings transmitterSettings)
		{
			return transmitter.SetSettings(settings, transmitterSettings);
		}

		/// <summary>
		/// Sends null for the device-specific part through whichever controller exists, receiver
		/// first, and drops the third tuple item.
		/// </summary>
		public (AggregateResult, CommonSettings) SetCommonSettings(CommonSettings settings)
		{
			if (receiver != null)
			{
				var result = receiver.SetSettings(settings, null);
				return (result.Item1, result.Item2);
			}
			if (transmitter != null)
			{
				var result = transmitter.SetSettings(settings, null);
				return (result.Item1, result.Item2);
			}
			return (NotSupported(nameof(SetCommonSettings)), null);
		}

		/// <summary>
		/// The EDID mark is bumped whatever the result, so polling clients re-fetch the EDID
		/// settings even after a failed write.
		/// </summary>
		public AggregateResult SetFixedEDIDSettings(Dictionary<int, EdidSettings> edidSettingsByDisplayPortIndex)
		{
			if (transmitter == null)
			{
				return NotSupported(nameof(SetFixedEDIDSettings));
			}
			AggregateResult result = transmitter.SetFixedEDIDSettings(edidSettingsByDisplayPortIndex);
			Interlocked.Increment(ref edidsMark);
			return result;
		}

		#endregion Settings

		#region Audit

		public void GenerateAuditHeader(string userName, string remoteIp)
		{
			// The first text goes out through InfoRaw under [Audit], the second through Info under
			// [User].
			var (auditText, userText) = StringHelper.FormatTextWithUsername("Settings change requested by user '", userName, $"' from {remoteIp}.");
			Log.InfoRaw("[Audit] " + auditText);
			Log.Info("[User] " + userText);
		}

		/// <summary>
		/// Common settings are always audited. Receiver and transmitter parts are audited only when
		/// a before or after value exists.
		/// </summary>
		public void GenerateAuditForUpdateSettings(CommonSettings commonSettings, RxSettings rxSettings, TxSettings txSettings,
			CommonSettings updatedCommonSettings, RxSettings updatedRxSettings, TxSettings updatedTxSettings, CommonSettings requestedCommonSettings)
		{
			GenerateAuditForUpdateCommonSettings(commonSettings, updatedCommonSettings, requestedCommonSettings);
			if (rxSettings != null || updatedRxSettings != null)
			{
				GenerateAuditForUpdateRxSettings(rxSettings, updatedRxSettings);
			}
			if (txSettings != null || updatedTxSettings != null)
			{
				GenerateAuditForUpdateTxSettings(txSettings, updatedTxSettings);
			}
		}

		public void GenerateAuditForUpdateCommonSettings(CommonSettings original, CommonSettings updated, CommonSettings requested)
		{
			// When the device sent back no updated settings, the requested ones are logged as the
			// after state.
			AuditChange("Common settings", original, updated ?? requested);
		}

		public void GenerateAuditForUpdateRxSettings(RxSettings original, RxSettings updated)
		{
			AuditChange("Receiver settings", original, updated);
		}

		public void GenerateAuditForUpdateTxSettings(TxSettings original, TxSettings updated)
		{
			AuditChange("Transmitter settings", original, updated);
		}

		public void GenerateAuditForUpdateFixedEdid(Dictionary<int, EdidSettings> original, Dictionary<int, EdidSettings> requested)
		{
			AuditChange("Fixed EDID settings", original, requested);
		}

		public void GenerateAuditForUpdateTime(string userName, string remoteIp, SystemTime time)
		{
			var (auditText, userText) = StringHelper.FormatTextWithUsername("Time change to " + time.ToJson() + " requested by user '", userName, $"' from {remoteIp}.");
			Log.InfoRaw("[Audit] " + auditText);
			Log.Info("[User] " + userText);
		}

		/// <summary>
		/// Compares the JSON texts, not the objects: equal texts log "unchanged", otherwise both
		/// texts are logged in full.
		/// </summary>
		private static void AuditChange<T>(string what, T original, T updated)
		{
			string before = original.ToJson();
			string after = updated.ToJson();
			Log.InfoRaw(before == after ? $"[Audit] {what} unchanged." : $"[Audit] {what} changed from {before} to {after}.");
		}

		#endregion Audit

		#region Users

		public Result UpdateUsersPasswordCache(List<UserEdition> users, bool removeNotFoundUsers, out bool needToLogOutCurrentUser)
		{
			// The out flag must be set on every path; without a receiver it is false.
			if (receiver == null)
			{
				needToLogOutCurrentUser = false;
				return NotSupported(nameof(UpdateUsersPasswordCache));
			}
			return receiver.UpdateUsersPasswordCache(users, removeNotFoundUsers, out needToLogOutCurrentUser);
		}

		public void CheckIfUserWasDeleted(IEnumerable<string> deletedUsers, out bool isCurrentUserDeleted)
		{
			isCurrentUserDeleted = receiver?.CheckIfCurrentUserWasDeleted(deletedUsers) ?? false;
		}

		public Result RemoteUserLogout()
		{
			// The two constants go to the receiver as the message box title and description.
			return receiver?.LogoutCurrentUserAndShowWarning(LoggedOutByAdminMessageBoxTitle, LoggedOutByAdminMessageBoxDescription)
				?? NotSupported(nameof(RemoteUserLogout));
		}

		public Result LoginAutomaticLoginUser() => receiver == null ? NotSupported(nameof(LoginAutomaticLoginUser))
			: new Result(receiver.AutomaticLogin() ? ResultValue.Success : ResultValue.NOT_FOUND, nameof(LoginAutomaticLoginUser), "Automatic login user");

		public Result SetAutoLoginUserName(string userName)
		{
			return receiver?.SetAutoLoginUserName(userName) ?? NotSupported(nameof(SetAutoLoginUserName));
		}

		public string GetAutoLoginUserName()
		{
			return receiver?.GetAutoLoginUserName();
		}

		public void UpdateDomainList()
		{
			receiver?.UpdateLoginScreen();
		}

		public void UpdateLoginScreen()
		{
			receiver?.UpdateLoginScreen();
		}

		/// <summary>
		/// The device has no network mode to switch to once the first admin
		/// exists; the step is logged.
		/// </summary>
		public void ActivateNetworkMode()
		{
			Log.Info("Network mode activation requested; this device has no network mode switch.");
		}

		#endregion Users

		#region Receiver

		public List<LocaleDetails> GetRxLanguages() => receiver?.GetAvailableLanguages();

		public List<KeyboardLayoutDetails> GetRxKeyboards() => receiver?.GetAvailableKeyboards();

		/// <summary>
		/// A null map, whether from a missing receiver or from the receiver itself, is reported as
		/// FunctionNotSupported.
		/// </summary>
		public Result GetAllDisplayOutputLayoutRegions(out Dictionary<int, DisplayOutputLayoutRegions> regions)
		{
			regions = receiver?.GetAllDisplayOutputLayoutRegions();
			return regions != null ? new Result(ResultValue.Success) : NotSupported(nameof(GetAllDisplayOutputLayoutRegions));
		}

		/// <summary>
		/// The aggregation calls use receiver without a null check, so they need a receiver device.
		/// </summary>
		public List<AggregationConfigDetails> GetAllAggregations(AggregationContentsRequestType requestType) => receiver.GetAllAggregations(requestType);

		public Result GetLocalAggregations(out Dictionary<string, List<AggregationConfigDetails>> localAggregationsPerUser) =>
			receiver.GetLocalAggregations(out localAggregationsPerUser);

		public Result GetAggregation(string aggregationId, out AggregationConfigDetails aggregationDetails) =>
			receiver.GetAggregation(aggregationId, out aggregationDetails);

		public Result DeleteAggregation(string aggregationId) => receiver.DeleteAggregation(aggregationId);

		public Result DeleteAllAggregations() => receiver.DeleteAllAggregations();

		public Result DeleteAllLocalAggregations() => receiver.DeleteAllLocalAggregations();

		public Result UpdateAggregation(string aggregationId, string name, ConnectionMapping mapping) =>
			receiver.UpdateAggregation(aggregationId, name, mapping);

		public Result ReplaceAllAggregations(List<AggregationConfigDetails> aggregationsList) => receiver.ReplaceAllAggregations(aggregationsList);

		public Result AddAggregation(string aggregationId, string name, ConnectionMapping mapping) =>
			receiver.AddAggregation(aggregationId, name, mapping);

		public Result MigrateAggregations() => receiver.MigrateAggregations();

		public Result SetMonitorsPowerSavingState(bool enter) => receiver?.SetMonitorsPowerSavingState(enter) ?? NotSupported(nameof(SetMonitorsPowerSavingState));

		#endregion Receiver

		#region Transmitter

		/// <summary>
		/// The receiver sends its serial number with the kind of its keep-alive ("_PreConnection" or
		/// "_Connection", its KeepAliveInfo); the transmitter knows its receivers by serial number.
		/// </summary>
		public KeepAliveAction HandleRxKeepAlive(string uuid) =>
			transmitter.RxKeepAliveHandler(Regex.Replace(uuid ?? string.Empty, "_(Pre)?Connection$", string.Empty));

		/// <summary>
		/// Each input's capture writes its preview to /tmp/previews/{serial number}_{port}.png; an input
		/// with no preview has no thumbnail.
		/// </summary>
		public Dictionary<int, (ImageFileContent ThumbnailContent, ThumbnailType ThumbnailType)> GetTxThumbnails()
		{
			// Without a common controller the serial number is null, and interpolation leaves the
			// prefix empty. Serial X, port 2 reads /tmp/previews/X_2.png.
			string serialNumber = common?.GetCommonInformationClone().SerialNumber;
			// The keys of ThumbnailRevisionByInput decide the inputs; without a transmitter the
			// result is empty. An input with no file gets a null image and ThumbnailType.None.
			return (transmitter?.GetTxInformationClone().ThumbnailRevisionByInput.Keys ?? Enumerable.Empty<int>()).ToDictionary(port => port, port =>
			{
				string path = $"/tmp/previews/{serialNumber}_{port}.png";
				if (!File.Exists(path))
				{
					return ((ImageFileContent)null, ThumbnailType.None);
				}
				// Width and height are read as big-endian integers at bytes 16 and 20 of the PNG
				// IHDR chunk. The file must hold at least 24 bytes, or the read throws.
				byte[] png = File.ReadAllBytes(path);
				return (new ImageFileContent(png, BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(20)),
					PixelFormat.Unknown, ImageFileFormat.Png), ThumbnailType.Rgb);
			});
		}

		/// <summary>
		/// Builds every thumbnail and then picks one, so a port that is not a key throws
		/// KeyNotFoundException.
		/// </summary>
		public (ImageFileContent ThumbnailContent, ThumbnailType ThumbnailType) GetTxThumbnail(int portIndex) =>
			GetTxThumbnails()[portIndex];

		#endregion Transmitter

		#region Jobs the device does not hold

		/// <summary>
		/// These ignore their arguments and touch no controller.
		/// </summary>
		public Result SetTime(SystemTime time) => NotSupported(nameof(SetTime));

		public Result SetDeviceSecret(DeviceSecretType deviceSecretType, string secret) => NotSupported(nameof(SetDeviceSecret));

		public Result RemoveDeviceSecret(DeviceSecretType deviceSecretType) => NotSupported(nameof(RemoveDeviceSecret));

		public Result StartNetworkBandwidthTest(bool isServer, string serverAddress, int maximumBandwidth) => NotSupported(nameof(StartNetworkBandwidthTest));

		public Result StopNetworkBandwidthTest() => NotSupported(nameof(StopNetworkBandwidthTest));

		public Result GetNetworkBandwidthTestResults(out int measuredPing, out double measuredBandwidth)
		{
			measuredPing = 0;
			measuredBandwidth = 0;
			return NotSupported(nameof(GetNetworkBandwidthTestResults));
		}

		public AggregateResult ActivateWan(bool enableWanMode) => NotSupported(nameof(ActivateWan));

		public Result ReplaceSiblings(DeviceType siblingsType, HashSet<string> siblings) => NotSupported(nameof(ReplaceSiblings));

		public Result RemoteLoginUser(string domain, string userName, string password, CredentialsDetails credentialsDetails) =>
			NotSupported(nameof(RemoteLoginUser));

		public Result RemoteUserLogout(string domain, string userName, CredentialsDetails credentialsDetails) =>
			NotSupported(nameof(RemoteUserLogout));


		/// <summary>
		/// The caller's member name becomes the title. The AggregateResult type also serves methods
		/// that return Result.
		/// </summary>
		private static AggregateResult NotSupported(string source) =>
			new AggregateResult(ResultValue.FunctionNotSupported, source, "Not supported by this device.");

		#endregion
	}
}
