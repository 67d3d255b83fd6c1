/*
 * Contract the receiver side exposes to the web layer. It has change events and getters for
 * receiver information and settings, and remote connect, switch and disconnect commands. It also
 * covers user login and password caching, language and keyboard lists, and management of saved
 * aggregations. Commands return Result or AggregateResult, and lookups that can fail hand their
 * data back through out parameters next to a Result.
 */
using AppAndDevice;
using Solnerel.Types;
using System;
using System.Collections.Generic;

namespace Solnerel.ServiceInterface
{
    public interface IWebControllerReceiver
    {
        event EventHandler<EventArgs<RxInformation>> ReceiverInformationChanged;

        event EventHandler<EventArgs<RxSettings>> ReceiverSettingsChanged;

        RxInformation GetRxInformation();

        RxSettings GetRxSettings();

        /// <summary>
        /// Applies common and receiver settings in one call; the tuple returns the outcome together
        /// with a CommonSettings and an RxSettings, so the caller gets both settings objects back
        /// with the result.
        /// </summary>
        Tuple<AggregateResult, CommonSettings, RxSettings> SetSettings(CommonSettings settings,
                                                                        RxSettings receiverSettings);

        /// <summary>
        /// Connecting and switching can each target a transmitter serial number or a connection id,
        /// and connecting can also take a full ConnectionMapping.
        /// </summary>
        AggregateResult RemoteConnectToTx(string transmitterSerialNumber);

        AggregateResult RemoteConnect(string connectionId);


        AggregateResult RemoteConnect(ConnectionMapping connectionMapping);

        AggregateResult RemoteDisconnect();

        AggregateResult RemoteSwitchToTx(string transmitterSerialNumber);

        AggregateResult RemoteSwitch(string connectionId);

        AggregateResult SwitchToPointToPoint();

        /// <summary>
        /// Enters (true) or leaves (false) the monitors' power saving.
        /// </summary>
        Result SetMonitorsPowerSavingState(bool enter);

        bool CheckIfCurrentUserWasDeleted(IEnumerable<string> deletedUser);

        Result LogoutCurrentUserAndShowWarning(string messageTitle, string messageDescription, string messageDetail = null);

        /// <summary>
        /// Besides the Result, the out flag tells the caller whether the current user must be
        /// logged out, which LogoutCurrentUserAndShowWarning can then carry out.
        /// </summary>
        Result UpdateUsersPasswordCache(
                List<UserEdition> users, bool removeNotFoundUsers, out bool needToLogOutCurrentUser);

        Result SetAutoLoginUserName(string userName);

        /// <summary>
        /// Logs the automatic login user in; false when there is none or its credentials are unknown.
        /// </summary>
        bool AutomaticLogin();

        string GetAutoLoginUserName();

        void UpdateLoginScreen();

        List<LocaleDetails> GetAvailableLanguages();

        List<KeyboardLayoutDetails> GetAvailableKeyboards();

        List<AggregationConfigDetails> GetAllAggregations(AggregationContentsRequestType requestType);

        /// <summary>
        /// Local aggregations come back grouped in a dictionary keyed by a string per user, unlike
        /// GetAllAggregations, which returns a flat list.
        /// </summary>
        Result GetLocalAggregations(out Dictionary<string, List<AggregationConfigDetails>> localAggregationsPerUser);

        Result GetAggregation(string aggregationId, out AggregationConfigDetails aggregationDetails);

        Result DeleteAggregation(string aggregationId);

        Result DeleteAllAggregations();

        Result DeleteAllLocalAggregations();

        Result UpdateAggregation(string aggregationId, string name, ConnectionMapping mapping);

        Result ReplaceAllAggregations(List<AggregationConfigDetails> aggregationsList);

        Result AddAggregation(string aggregationId, string name, ConnectionMapping mapping);

        Result MigrateAggregations();

        Result RemoteInvokeOsd(bool show, bool hide);

        Dictionary<int, DisplayOutputLayoutRegions> GetAllDisplayOutputLayoutRegions();
    }
}
