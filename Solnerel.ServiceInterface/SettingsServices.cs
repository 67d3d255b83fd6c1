/*
 * Serves the device's settings over ServiceStack: Get handlers read common, receiver, transmitter,
 * fixed EDID and local console values from the shared ServicesHelper, and Put handlers change
 * them. Every update keeps the same order: read the current settings, submit the change through a
 * Set call, then write an audit header and a before/after audit entry with the session user name
 * and the caller's remote IP. Handlers that change a single field clone the current settings,
 * alter that one field and submit the whole object. The device type held by the helper decides
 * whether receiver or transmitter parts are read or written. Unexpected exceptions are logged as
 * warnings and the handler returns null instead of a response.
 */
using System;
using System.Linq;
using AppAndDevice;
using Solnerel.Types;
using Solnerel.WebServiceModel;
using ServiceStack;
using Utilities.Device;
using Utilities.Device.Core;
using Utilities.Internal.Shared;
using Log = AppAndDevice.LoggerExt;

namespace Solnerel.ServiceInterface
{
    /// <summary>
    /// ServiceStack picks the handler by request DTO type and HTTP verb; the Get handlers carry no
    /// Authenticate attribute, while every Put requires an authenticated session.
    /// </summary>
    public class SettingsServices : Service
    {
        /// <summary>
        /// One logger wrapper per class, shared by all requests; every handler's catch block writes
        /// its warning through it.
        /// </summary>
        private static readonly Log Log = new Log(NLog.LogManager.GetCurrentClassLogger());
        /// <summary>
        /// Every handler goes through this one shared helper instance, which also supplies the
        /// DeviceType used to pick receiver or transmitter branches.
        /// </summary>
        private static readonly ServicesHelper ServicesHelper = ServicesHelper.Instance;

        /// <summary>
        /// Retrieves all common settings and device type specific settings in one request.
        /// </summary>
        /// /// <param name="request">The request to execute.</param>
        /// <returns>The retrieve settings reply to the caller</returns>
        public object Get(RetrieveSettings request)
        {
            try
            {
                // CommonSettings is filled on every device type; the out value of each Get call
                // here and below is discarded.
                var response =
                    new RetrieveSettingsResponse
                    {
                        CommonSettings =
                            ServicesHelper.GetCommonSettings(0, 0, out _)
                    };

                // If receiver or transmitter put the current settings in the response
                if (ServicesHelper.DeviceType == DeviceType.Receiver)
                    response.RxSettings = ServicesHelper.GetRxSettings(0, 0, out _);
                else if (ServicesHelper.DeviceType == DeviceType.Transmitter)
                    response.TxSettings = ServicesHelper.GetTxSettings(0, 0, out _);

                // A device that is neither receiver nor transmitter gets a response holding only
                // CommonSettings.
                return response;
            }
            catch (Exception ex)
            {
                // The warning carries the request DTO type name and the caller's remote IP, so a
                // failure can be matched to the handler and the client that triggered it.
                Log.Warn(
                    $"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from {Request.RemoteIp}",
                    ex);

                // The caller receives null rather than an error result, so the exception detail is
                // only in the log.
                return null;
            }
        }

        /// <summary>
        /// Retrieves all common settings in one request.
        /// </summary>
        /// <param name="request">The request to execute.</param>
        /// <returns>The retrieve common settings reply to the caller</returns>
        public object Get(RetrieveCommonSettings request)
        {
            try
            {
                // Builds the response inline, so an exception from GetCommonSettings skips
                // straight to the catch and no partial response is returned.
                return new RetrieveCommonSettingsResponse
                {
                    CommonSettings =
                        ServicesHelper.GetCommonSettings(0, 0, out _)
                };
            }
            catch (Exception ex)
            {
                Log.Warn(
                    $"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from {Request.RemoteIp}",
                    ex);

                return null;
            }
        }

        /// <summary>
        /// Retrieves the receiver settings.
        /// </summary>
        /// <param name="request">The request to execute.</param>
        /// <returns>The retrieve settings reply to the caller</returns>
        public object Get(RetrieveReceiverSettings request)
        {
            try
            {
                // On a transmitter, or any other device type, the response goes back with
                // RxSettings unset and no error result.
                var response = new RetrieveReceiverSettingsResponse();

                // If receiver put the current settings in the response
                if (ServicesHelper.DeviceType == DeviceType.Receiver)
                    response.RxSettings = ServicesHelper.GetRxSettings(0, 0, out _);

                return response;
            }
            catch (Exception ex)
            {
                Log.Warn(
                    $"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from {Request.RemoteIp}",
                    ex);

                return null;
            }
        }

        /// <summary>
        /// Retrieves the transmitter settings.
        /// </summary>
        /// <param name="request">The request to execute.</param>
        /// <returns>The retrieve settings reply to the caller</returns>
        public object Get(RetrieveTransmitterSettings request)
        {
            try
            {
                // Mirrors the receiver read: on a non-transmitter device TxSettings stays unset
                // and no error is reported.
                var response = new RetrieveTransmitterSettingsResponse();

                // If transmitter put the current settings in the response
                if (ServicesHelper.DeviceType == DeviceType.Transmitter)
                    response.TxSettings = ServicesHelper.GetTxSettings(0, 0, out _);

                return response;
            }
            catch (Exception ex)
            {
                Log.Warn(
                    $"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from {Request.RemoteIp}",
                    ex);

                return null;
            }
        }

        /// <summary>
        /// Retrieves the fixed edid settings.
        /// </summary>
        /// <param name="request">The request to execute.</param>
        /// <returns>The retrieve fixed edid settings reply to the caller</returns>
        public object Get(RetrieveFixedEdidSettingsRequest request)
        {
            try
            {
                // Unlike the plain settings reads, this reply always carries a Result, so a caller
                // can tell a wrong device type from an empty EDID set.
                var response = new RetrieveFixedEdidSettingsResponse();

                // If transmitter put the current fixed edid settings in the response
                if (ServicesHelper.DeviceType == DeviceType.Transmitter)
                {
                    // The EDID map is returned as the helper builds it, keyed by display port
                    // index.
                    response.EdidsByDisplayPortIndex = ServicesHelper.GetTxEDIDSettings(0, 0, out _);
                    response.Result = new AggregateResult(ResultValue.Success);
                }
                else
                    response.Result = new AggregateResult(ResultValue.FunctionNotSupported,
                        "Only transmitter device support EDID settings retrieval.");

                // On a receiver the reply holds FunctionNotSupported and no EDID data.
                return response;
            }
            catch (Exception ex)
            {
                Log.Warn(
                    $"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from {Request.RemoteIp}",
                    ex);

                return null;
            }
        }

        /// <summary>
        /// Retrieves the local console video San selection.
        /// </summary>
        /// <param name="request">The request to execute.</param>
        /// <returns>The local console video San selection reply to the caller</returns>
        public object Get(RetrieveLocalConsoleInputSelectionRequest request)
        {
            try
            {
                // The same response type is returned by the matching Put handler, so reads and
                // updates give the caller one shape.
                var response = new LocalConsoleInputSelectionResponse();

                // If transmitter put the current local console video San selection in the response
                if (ServicesHelper.DeviceType == DeviceType.Transmitter)
                {
                    // Reads the full transmitter settings and keeps only LocalConsoleInputSource;
                    // a null TxSettings here would throw and end in the catch below.
                    response.LocalConsoleInputSource = ServicesHelper.GetTxSettings(0, 0, out _).LocalConsoleInputSource;
                    response.Result = new AggregateResult(ResultValue.Success);
                }
                else
                    response.Result = new AggregateResult(ResultValue.FunctionNotSupported,
                        "Only transmitter device support local console.");

                // Non-transmitter devices get FunctionNotSupported with no input source set.
                return response;
            }
            catch (Exception ex)
            {
                Log.Warn(
                    $"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from {Request.RemoteIp}",
                    ex);

                return null;
            }
        }

        /// <summary>
        /// Execute the wan mode request.
        /// </summary>
        /// <param name="request">The request to execute.</param>
        /// <returns>The wan mode result response to the caller</returns>
        [Authenticate]
        public object Put(WanModeRequest request)
        {
            // This handler has no RequiredRole attribute; the role and account checks are done by
            // hand below.
            try
            {
                // The session is read from the ServiceStack cache for the authenticated request
                // and supplies both the roles and the user name checked next.
                var session = SessionAs<AuthUserSession>();

                // Access needs the Admin role and a user name other than the two listed accounts;
                // for example a session named defaultAdmin that holds Admin is still refused.
                if (!session.Roles.Contains("Admin") || session.UserName == "mtxp2pAdmin" ||
                    session.UserName == "defaultAdmin")
                    throw HttpError.Unauthorized("User not allowed");

                // Execute the request
                var result = ServicesHelper.ActivateWan(request.EnableWanMode);

                // Log lines are written only when activation succeeds; a failed attempt leaves no
                // audit or trace entry here.
                if (result)
                {
                    // The helper builds two texts from the same prefix, user name and suffix; the
                    // first goes to the audit log and the second, tagged User, to the trace file.
                    var (textInfo, textInfoWithUserName) = StringHelper.FormatTextWithUsername(
                        $"Wan mode {(request.EnableWanMode ? "activated" : "deactivated")} as requested by '",
                        session.UserName, $"' from {Request.RemoteIp}.");

                    // Log the new settings
                    //timer audit log
                    Log.InfoRaw($"[Audit] {textInfo}");

                    //tracefile
                    Log.Info($"[User] {textInfoWithUserName}");
                }

                // The activation outcome is returned whether it succeeded or not.
                return new AggregateResultResponse
                {
                    AggregateResult = result
                };
            }
            catch (HttpError)
            {
                // Rethrowing keeps the Unauthorized error as an HTTP error for the client instead
                // of letting the general catch below turn it into a null reply.
                throw;
            }
            catch (Exception ex)
            {
                Log.Warn(
                    $"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from {Request.RemoteIp}",
                    ex);

                // Only non-HTTP exceptions reach this branch, since HttpError is rethrown above.
                return null;
            }
        }

        /// <summary>
        /// Updates both device type specific and common settings.
        /// </summary>
        /// <param name="request">The request to execute.</param>
        /// <returns>The update settings result and new current context response to the caller</returns>
        [Authenticate]
        [RequiredRole("Admin")]
        public UpdateSettingsResponse Put(UpdateSettings request)
        {
            try
            {
                // The session is needed only for the user name in the audit header.
                var session = SessionAs<AuthUserSession>();
                // Result stays unset if the device is neither receiver nor transmitter, while the
                // audit and the context below are still produced.
                var response = new UpdateSettingsResponse();

                // Get the settings just in case we get a different device from the one we expect
                var commonSettings = ServicesHelper.GetCommonSettings(0, 0, out _);
                // These stay null for the branch not taken, and the audit call receives them as
                // null.
                RxSettings rxSettings = null;
                TxSettings txSettings = null;
                RxSettings updatedRxSettings = null;
                TxSettings updatedTxSettings = null;

                // Device type specific settings first
                if (ServicesHelper.DeviceType == DeviceType.Receiver)
                {
                    rxSettings = ServicesHelper.GetRxSettings(0, 0, out _);
                    // Both the common part and the receiver part of the request go to one Set
                    // call; the before values were read on the previous line so the audit can
                    // compare them.
                    var (result, _, updatedSettings) = ServicesHelper.SetRxSettings(request.CommonSettings, request.RxSettings);
                    response.Result = result;
                    updatedRxSettings = updatedSettings;
                }
                else if (ServicesHelper.DeviceType == DeviceType.Transmitter)
                {
                    txSettings = ServicesHelper.GetTxSettings(0, 0, out _);
                    // Same pattern for a transmitter: prior settings read first, then common and
                    // transmitter parts submitted together.
                    var (result, _, updatedSettings) = ServicesHelper.SetTxSettings(request.CommonSettings, request.TxSettings);
                    response.Result = result;
                    updatedTxSettings = updatedSettings;
                }

                // Common settings are read again because the Set call above also received
                // request.CommonSettings, so this gives the after state for the audit.
                var updatedCommonSettings = ServicesHelper.GetCommonSettings(0, 0, out _);

                // The header is written before the detail entry so the audit lines for this change
                // follow the user and IP that made it.
                ServicesHelper.GenerateAuditHeader(session.UserName, Request.RemoteIp);
                ServicesHelper.GenerateAuditForUpdateSettings(commonSettings, rxSettings, txSettings, updatedCommonSettings,
                    updatedRxSettings, updatedTxSettings, request.CommonSettings);

                // Return the new settings in the context
                var context = (RetrieveContextResponse) ResolveService<ContextServices>().Get(new RetrieveContext());
                // The reply carries the device context as it is after the update, not just the Set
                // result.
                response.Context = context.Context;

                return response;
            }
            catch (Exception ex)
            {
                Log.Warn(
                    $"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from {Request.RemoteIp}",
                    ex);

                return null;
            }
        }

        /// <summary>
        /// Updates the common settings.
        /// </summary>
        /// <param name="request">The request to execute.</param>
        /// <returns>The update common settings result response</returns>
        [Authenticate]
        [RequiredRole("Admin")]
        public UpdateCommonSettingsResponse Put(UpdateCommonSettings request)
        {
            try
            {
                var session = SessionAs<AuthUserSession>();

                // The prior common settings are read before the update so the audit can show what
                // changed.
                var commonSettings = ServicesHelper.GetCommonSettings(0, 0, out _);
                // The helper returns both the outcome and the settings as they stand after the
                // change; the latter, not the request, is the after state for the audit.
                var (result, updatedCommonSettings) = ServicesHelper.SetCommonSettings(request.CommonSettings);

                ServicesHelper.GenerateAuditHeader(session.UserName, Request.RemoteIp);
                // The requested values are passed as well, so the audit sees before, after and
                // what was asked for.
                ServicesHelper.GenerateAuditForUpdateCommonSettings(commonSettings, updatedCommonSettings, request.CommonSettings);

                return new UpdateCommonSettingsResponse
                {
                    Result = result
                };
            }
            catch (Exception ex)
            {
                Log.Warn(
                    $"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from {Request.RemoteIp}",
                    ex);

                return null;
            }
        }

        /// <summary>
        /// Updates the receiver settings.
        /// </summary>
        /// <param name="request">The request to execute.</param>
        /// <returns>The update receiver settings result response</returns>
        [Authenticate]
        [RequiredRole("Admin")]
        public UpdateReceiverSettingsResponse Put(UpdateReceiverSettings request)
        {
            try
            {
                var session = SessionAs<AuthUserSession>();

                var rxSettings = ServicesHelper.GetRxSettings(0, 0, out _);
                // Null is passed in place of common settings, so only the receiver part of the
                // request is handed to the helper.
                var (result, _, updatedSettings) = ServicesHelper.SetRxSettings(null, request.RxSettings);

                ServicesHelper.GenerateAuditHeader(session.UserName, Request.RemoteIp);
                // Audited after the Set call, with the settings read just before it as the prior
                // state.
                ServicesHelper.GenerateAuditForUpdateRxSettings(rxSettings, updatedSettings);

                return new UpdateReceiverSettingsResponse
                {
                    Result = result
                };
            }
            catch (Exception ex)
            {
                Log.Warn(
                    $"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from {Request.RemoteIp}",
                    ex);

                return null;
            }
        }

        /// <summary>
        /// Updates the transmitter settings.
        /// </summary>
        /// <param name="request">The request to execute.</param>
        /// <returns>The update transmitter settings result response</returns>
        [Authenticate]
        [RequiredRole("Admin")]
        public UpdateTransmitterSettingsResponse Put(UpdateTransmitterSettings request)
        {
            try
            {
                var session = SessionAs<AuthUserSession>();

                var txSettings = ServicesHelper.GetTxSettings(0, 0, out _);
                // As with the receiver update, null stands in for the common settings and only
                // TxSettings is submitted.
                var (result, _, updatedSettings) = ServicesHelper.SetTxSettings(null, request.TxSettings);

                ServicesHelper.GenerateAuditHeader(session.UserName, Request.RemoteIp);
                ServicesHelper.GenerateAuditForUpdateTxSettings(txSettings, updatedSettings);

                return new UpdateTransmitterSettingsResponse
                {
                    Result = result
                };
            }
            catch (Exception ex)
            {
                Log.Warn(
                    $"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from {Request.RemoteIp}",
                    ex);

                return null;
            }
        }

        /// <summary>
        /// Update the device friendly name.
        /// </summary>
        /// <param name="request">The request to execute.</param>
        /// <returns>The update friendly name result response</returns>
        [Authenticate]
        [RequiredRole("Admin")]
        public UpdateFriendlyNameResponse Put(UpdateFriendlyName request)
        {
            try
            {
                var session = SessionAs<AuthUserSession>();

                // Only the friendly name changes, yet the whole settings object is resubmitted, so
                // every other field goes back with its current value.
                var orgSettings = ServicesHelper.GetCommonSettings(0, 0, out _);
                // The edit goes to the value DeepClone returns, while orgSettings is what the
                // audit receives as the prior state; if the cast yields null the next line throws
                // and the catch returns null.
                var newSettings = orgSettings.DeepClone() as CommonSettings;

                // Change only the new friendly name value
                newSettings.FriendlyName = request.FriendlyName;

                // After the set, the updated settings, the original and the requested clone are
                // all passed to the audit.
                var (result, updatedCommonSettings) = ServicesHelper.SetCommonSettings(newSettings);

                ServicesHelper.GenerateAuditHeader(session.UserName, Request.RemoteIp);
                ServicesHelper.GenerateAuditForUpdateCommonSettings(orgSettings, updatedCommonSettings, newSettings);

                return new UpdateFriendlyNameResponse
                {
                    Result = result
                };
            }
            catch (Exception ex)
            {
                Log.Warn(
                    $"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from {Request.RemoteIp}",
                    ex);

                return null;
            }
        }

        /// <summary>
        /// Sets the fixed edid settings.
        /// </summary>
        /// <param name="request">The request to execute.</param>
        /// <returns>The set fixed edid settings result response to the caller</returns>
        [Authenticate]
        [RequiredRole("Admin")]
        public UpdateFixedEdidSettingsResponse Put(UpdateFixedEdidSettingsRequest request)
        {
            try
            {
                var session = SessionAs<AuthUserSession>();

                // Here the prior EDID settings are read and audited before the new ones are
                // applied, so the audit lists the requested map rather than a read-back after
                // state.
                var orgSettings = ServicesHelper.GetTxEDIDSettings(0, 0, out _);

                ServicesHelper.GenerateAuditHeader(session.UserName, Request.RemoteIp);
                ServicesHelper.GenerateAuditForUpdateFixedEdid(orgSettings, request.EdidByDisplayPortIndex);

                // The Set call runs while the response is built, after the audit has been written;
                // its outcome becomes the Result.
                return new UpdateFixedEdidSettingsResponse
                {
                    Result = ServicesHelper.SetFixedEDIDSettings(request.EdidByDisplayPortIndex)
                };
            }
            catch (Exception ex)
            {
                Log.Warn(
                    $"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from {Request.RemoteIp}",
                    ex);

                return null;
            }
        }

        /// <summary>
        /// Execute the requested remote time update.
        /// </summary>
        /// <param name="request">The request to execute.</param>
        /// <returns>The time result response</returns>
        [Authenticate]
        [RequiredRole("Admin")]
        public object Put(TimeRequest request)
        {
            try
            {
                var session = SessionAs<AuthUserSession>();

                // Log the new settings
                ServicesHelper.GenerateAuditForUpdateTime(session.UserName, Request.RemoteIp, request.Time);
                
                // The reply holds only the outcome of SetTime.
                return new ResultResponse
                {
                    Result = ServicesHelper.SetTime(request.Time)
                };
            }
            catch (Exception ex)
            {
                Log.Warn(
                    $"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from {Request.RemoteIp}",
                    ex);

                return null;
            }
        }

        /// <summary>
        /// Execute the mirror settings request.
        /// </summary>
        /// <param name="request">The request to execute.</param>
        /// <returns>The update mirror settings result response</returns>
        [Authenticate]
        [RequiredRole("mtxp2pAdmin")]
        public AggregateResultResponse Put(WebServiceModel.MirrorSettingsPointToPointRequest request)
        {
            try
            {
                var session = SessionAs<AuthUserSession>();

                var orgSettings = ServicesHelper.GetCommonSettings(0, 0, out _);
                // Cloned so the five mirrored fields can be overwritten while orgSettings keeps
                // the prior values for the audit.
                var newSettings = orgSettings.DeepClone() as CommonSettings;

                // Change only the mirrored value
                newSettings.DisableAudio = request.MirrorSettings.DisableAudio;
                // All five values come from request.MirrorSettings; if that is null the first
                // access throws and the handler returns null.
                newSettings.DisablePowerButton = request.MirrorSettings.DisablePowerButton;
                newSettings.PowerRecoveryPolicy = request.MirrorSettings.PowerRecoveryPolicy;
                newSettings.EnableNetworkBonding = request.MirrorSettings.EnableNetworkBonding;
                newSettings.EnableHdcp = request.MirrorSettings.EnableHdcp;

                // The whole common settings object is resubmitted with only these fields changed.
                var (result, updatedCommonSettings) = ServicesHelper.SetCommonSettings(newSettings);

                ServicesHelper.GenerateAuditHeader(session.UserName, Request.RemoteIp);
                // The original, the updated and the requested settings give the audit before,
                // after and intended values.
                ServicesHelper.GenerateAuditForUpdateCommonSettings(orgSettings, updatedCommonSettings, newSettings);

                return new AggregateResultResponse
                {
                    AggregateResult = result
                };
            }
            catch (Exception ex)
            {
                Log.Warn(
                    $"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from {Request.RemoteIp}",
                    ex);

                return null;
            }
        }

        /// <summary>
        /// Updates the advanced display modes settings
        /// </summary>
        /// <param name="request">The request to execute.</param>
        /// <returns>The update transmitter settings result response</returns>
        [Authenticate]
        [RequiredRole("mtxp2pAdmin")]
        public AggregateResultResponse Put(WebServiceModel.UpdateAdvancedDisplayModesRequest request)
        {
            try
            {
                var session = SessionAs<AuthUserSession>();

                // The current transmitter settings are read and cloned so only the advanced
                // display modes flag differs from what is applied now.
                var orgSettings = ServicesHelper.GetTxSettings(0, 0, out _);
                var newSettings = orgSettings.DeepClone() as TxSettings;

                // Set only the advanced display modes setting
                newSettings.IsAdvancedDisplayModesEnabled = request.IsAdvancedDisplayModesEnabled;
                // Submitted without common settings, passing null like the other transmitter-only
                // updates.
                var (result, _, updatedSettings) = ServicesHelper.SetTxSettings(null, newSettings);

                ServicesHelper.GenerateAuditHeader(session.UserName, Request.RemoteIp);
                // Audited with the prior and resulting transmitter settings.
                ServicesHelper.GenerateAuditForUpdateTxSettings(orgSettings, updatedSettings);

                return new AggregateResultResponse()
                {
                    AggregateResult = result
                };
            }
            catch (Exception ex)
            {
                Log.Warn(
                    $"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from {Request.RemoteIp}",
                    ex);

                return null;
            }
        }

        /// <summary>
        /// Updates the allow local console settings
        /// </summary>
        /// <param name="request">The request to execute.</param>
        /// <returns>The update transmitter settings result response</returns>
        [Authenticate]
        [RequiredRole("mtxp2pAdmin")]
        public AggregateResultResponse Put(WebServiceModel.UpdateAllowLocalConsoleRequest request)
        {
            try
            {
                var session = SessionAs<AuthUserSession>();

                var orgSettings = ServicesHelper.GetTxSettings(0, 0, out _);
                // Same clone, change one field and resubmit pattern as the advanced display modes
                // update.
                var newSettings = orgSettings.DeepClone() as TxSettings;
                newSettings.AllowLocalConsole = request.AllowLocalConsole;
                // The whole transmitter settings object goes back with only AllowLocalConsole
                // changed.
                var (result, _, updatedSettings) = ServicesHelper.SetTxSettings(null, newSettings);

                ServicesHelper.GenerateAuditHeader(session.UserName, Request.RemoteIp);
                // The audit compares the settings read before the change with those returned by
                // the Set call.
                ServicesHelper.GenerateAuditForUpdateTxSettings(orgSettings, updatedSettings);

                return new AggregateResultResponse()
                {
                    AggregateResult = result
                };
            }
            catch (Exception ex)
            {
                Log.Warn(
                    $"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from {Request.RemoteIp}",
                    ex);

                return null;
            }
        }

        /// <summary>
        /// Sets the local console video San used.
        /// </summary>
        /// <param name="request">The request to execute.</param>
        /// <returns>The result response to the caller</returns>
        [Authenticate]
        [RequiredRole("Admin")]
        public object Put(UpdateLocalConsoleInputSelectionRequest request)
        {
            try
            {
                var session = SessionAs<AuthUserSession>();
                
                // Cloning keeps orgSettings as the prior state for the audit while only the input
                // source is changed on the copy.
                var orgSettings = ServicesHelper.GetTxSettings(0, 0, out _);
                var newSettings = orgSettings.DeepClone() as TxSettings;

                // Change only the local console video San setting
                newSettings.LocalConsoleInputSource = request.LocalConsoleInputSource;
                // Submitted as transmitter-only settings with null in place of common settings.
                var (result, _, updatedSettings) = ServicesHelper.SetTxSettings(null, newSettings);

                ServicesHelper.GenerateAuditHeader(session.UserName, Request.RemoteIp);
                // The audit is written after the change, using the helper's returned settings as
                // the after state.
                ServicesHelper.GenerateAuditForUpdateTxSettings(orgSettings, updatedSettings);
                
                // Send back the reply
                return new LocalConsoleInputSelectionResponse
                {
                    LocalConsoleInputSource = updatedSettings.LocalConsoleInputSource,
                    Result = result
                };
            }
            catch (Exception ex)
            {
                // Reached also when updatedSettings is null, since the reply reads its
                // LocalConsoleInputSource.
                Log.Warn(
                    $"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from {Request.RemoteIp}",
                    ex);

                return null;
            }
        }
    }
}
