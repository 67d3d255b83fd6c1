/*
 * Stands in for the receiver behind the Rx web services, keeping settings, the auto-login name and
 * aggregations in fields. SetSettings swaps settings and raises the matching changed events, and
 * RaiseStatistics lets a test push a sample to subscribers. Remote control, power saving and login
 * calls record their name and argument in LastCall and report success, so tests can check which
 * call an HTTP route reached. The remaining members throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using AppAndDevice;
using Solnerel.ServiceInterface;
using Solnerel.Types;

namespace WebApi.Tests
{
    /// <summary>
    /// A receiver standing in for Solnerel.Rx's Receiver behind ServicesHelper: it keeps its
    /// settings and aggregations in memory.
    /// </summary>
    public class TestReceiver : IWebControllerCommon, IWebControllerReceiver
    {
        /// <summary>
        /// The context tests search the responses for this friendly name.
        /// </summary>
        private CommonSettings commonSettings = new CommonSettings { FriendlyName = "rx-under-test" };
        private RxSettings rxSettings = new RxSettings();
        /// <summary>
        /// Keyed by aggregation id; adding an id that already exists replaces its entry.
        /// </summary>
        private readonly Dictionary<string, AggregationConfigDetails> aggregations = new Dictionary<string, AggregationConfigDetails>();
        private string autoLoginUserName;

        public event EventHandler<EventArgs<CommonInformation>> CommonInformationChanged;
        public event EventHandler<EventArgs<CommonSettings>> CommonSettingsChangedAutonomously;
        public event EventHandler<EventArgs<CommonSettings>> CommonSettingsChanged;
        public event EventHandler<EventArgs<StatisticSample>> StatisticsCreated;
        public event EventHandler<EventArgs<RxInformation>> ReceiverInformationChanged;
        public event EventHandler<EventArgs<RxSettings>> ReceiverSettingsChanged;

        public CommonInformation GetCommonInformationClone() => new CommonInformation { SerialNumber = "RX0001" };
        /// <summary>
        /// Returns the stored instance, not a copy, so a caller's changes to it show up in later
        /// reads.
        /// </summary>
        public CommonSettings GetCommonSettingsClone() => commonSettings;
        public RxInformation GetRxInformation() => new RxInformation();
        public RxSettings GetRxSettings() => rxSettings;

        /// <summary>
        /// A null argument leaves that part and its event untouched, and the result is always
        /// Success with both current parts. For example, SetSettings(new CommonSettings {
        /// FriendlyName = "renamed" }, null) raises only CommonSettingsChanged and keeps the old
        /// RxSettings.
        /// </summary>
        public Tuple<AggregateResult, CommonSettings, RxSettings> SetSettings(CommonSettings settings, RxSettings receiverSettings)
        {
            if (settings != null)
            {
                commonSettings = settings;
                // The event fires after the field is replaced, so a handler that reads
                // GetCommonSettingsClone sees the new settings.
                CommonSettingsChanged?.Invoke(this, new EventArgs<CommonSettings>(settings));
            }
            if (receiverSettings != null)
            {
                rxSettings = receiverSettings;
                ReceiverSettingsChanged?.Invoke(this, new EventArgs<RxSettings>(receiverSettings));
            }
            return Tuple.Create(new AggregateResult(ResultValue.Success), commonSettings, rxSettings);
        }

        /// <summary>
        /// Nothing is stored; the sample goes only to the handlers subscribed at that moment.
        /// </summary>
        public void RaiseStatistics(StatisticSample sample) => StatisticsCreated?.Invoke(this, new EventArgs<StatisticSample>(sample));

        public Result SetAutoLoginUserName(string userName)
        {
            autoLoginUserName = userName;
            return new Result(ResultValue.Success);
        }

        public string GetAutoLoginUserName() => autoLoginUserName;

        /// <summary>
        /// Ignores the user list and never asks for a logout.
        /// </summary>
        public Result UpdateUsersPasswordCache(List<UserEdition> users, bool removeNotFoundUsers, out bool needToLogOutCurrentUser)
        {
            needToLogOutCurrentUser = false;
            return new Result(ResultValue.Success);
        }

        public bool CheckIfCurrentUserWasDeleted(IEnumerable<string> deletedUser) => false;
        /// <summary>
        /// Goes through Called, so LastCall shows that the remote-logout route was reached.
        /// </summary>
        public Result LogoutCurrentUserAndShowWarning(string messageTitle, string messageDescription, string messageDetail = null) => Called("LogoutCurrentUserAndShowWarning");
        public bool AutomaticLogin() => Called("AutomaticLogin").IsSuccess;
        public void UpdateLoginScreen() { }

        /// <summary>
        /// Returns a new list of the stored values on each call; the request type is not used.
        /// </summary>
        public List<AggregationConfigDetails> GetAllAggregations(AggregationContentsRequestType requestType) => new List<AggregationConfigDetails>(aggregations.Values);

        public Result AddAggregation(string aggregationId, string name, ConnectionMapping mapping)
        {
            aggregations[aggregationId] = new AggregationConfigDetails(name, aggregationId, mapping);
            return new Result(ResultValue.Success);
        }

        /// <summary>
        /// A missing id gives LookupFailed, with the details left at their default.
        /// </summary>
        public Result GetAggregation(string aggregationId, out AggregationConfigDetails aggregationDetails) =>
            aggregations.TryGetValue(aggregationId, out aggregationDetails) ? new Result(ResultValue.Success) : new Result(ResultValue.LookupFailed);

        /// <summary>
        /// Remove reports whether the id existed, and that picks Success or LookupFailed.
        /// </summary>
        public Result DeleteAggregation(string aggregationId) => new Result(aggregations.Remove(aggregationId) ? ResultValue.Success : ResultValue.LookupFailed);

        public void CreateSecureLinkError() => throw new NotSupportedException();
        public void CreateSecureSessionError() => throw new NotSupportedException();
        /// <summary>The last remote control or power saving call, as "Member argument".</summary>
        public string LastCall { get; private set; }

        /// <summary>
        /// Overwrites LastCall, so it only ever shows the latest call, and always reports Success.
        /// </summary>
        private AggregateResult Called(string call)
        {
            LastCall = call;
            return new AggregateResult(ResultValue.Success);
        }

        public AggregateResult RemoteConnectToTx(string transmitterSerialNumber) => Called("RemoteConnectToTx " + transmitterSerialNumber);
        public AggregateResult RemoteConnect(string connectionId) => Called("RemoteConnect " + connectionId);
        /// <summary>
        /// Records the mapping's runtime type name; a null mapping concatenates as empty, which
        /// gives "RemoteConnect ".
        /// </summary>
        public AggregateResult RemoteConnect(ConnectionMapping connectionMapping) => Called("RemoteConnect " + connectionMapping?.GetType().Name);
        public AggregateResult RemoteDisconnect() => Called("RemoteDisconnect");
        public AggregateResult RemoteSwitchToTx(string transmitterSerialNumber) => Called("RemoteSwitchToTx " + transmitterSerialNumber);
        public AggregateResult RemoteSwitch(string connectionId) => Called("RemoteSwitch " + connectionId);
        /// <summary>
        /// A bool formats as True or False, as in "SetMonitorsPowerSavingState True".
        /// </summary>
        public Result SetMonitorsPowerSavingState(bool enter) => Called("SetMonitorsPowerSavingState " + enter);
        public AggregateResult SwitchToPointToPoint() => throw new NotSupportedException();
        public List<LocaleDetails> GetAvailableLanguages() => throw new NotSupportedException();
        public List<KeyboardLayoutDetails> GetAvailableKeyboards() => throw new NotSupportedException();
        public Result GetLocalAggregations(out Dictionary<string, List<AggregationConfigDetails>> localAggregationsPerUser) => throw new NotSupportedException();
        public Result DeleteAllAggregations() => throw new NotSupportedException();
        public Result DeleteAllLocalAggregations() => throw new NotSupportedException();
        public Result UpdateAggregation(string aggregationId, string name, ConnectionMapping mapping) => throw new NotSupportedException();
        public Result ReplaceAllAggregations(List<AggregationConfigDetails> aggregationsList) => throw new NotSupportedException();
        public Result MigrateAggregations() => throw new NotSupportedException();
        public Result RemoteInvokeOsd(bool show, bool hide) => throw new NotSupportedException();
        public Dictionary<int, DisplayOutputLayoutRegions> GetAllDisplayOutputLayoutRegions() => throw new NotSupportedException();
    }
}
