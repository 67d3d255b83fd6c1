/*
 * Sends connection, switching, disconnection, identification-mode and WAN-mode commands to
 * receiver and transmitter units over their REST service, and reads a unit's automatic-login user
 * name. The methods perform no argument checks of their own. Each method builds one request object
 * and passes it to SendRequestAsync with an HTTP verb, the target unit's UnitUri, credentials and
 * the cancellation token, awaiting with ConfigureAwait(false). WebServiceException and
 * WebException are turned into a Result by WebExceptionsHandler, except in the WAN-mode command,
 * which maps 401 and 403 replies itself. A null reply becomes an ACTION_FAILED Result built from
 * RequestMessageWebResponseEmptyFormat, and the six connect, switch and disconnect methods pass
 * any returned Context to unitsMonitor before returning.
 */
using Solnerel.Types;
using Solnerel.WebServiceModel;
using ServiceStack;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Environment = System.Environment;

namespace KVMClient
{
    /// <summary>
    /// This class represents the Solnerel controller API.
    /// </summary>
    public sealed partial class SV2Controller
    {
    #region No Validation Command Implementations
        /// <summary>
        /// <para>
        /// Command Implementation.
        /// </para>
        /// 
        /// <para>
        /// Connects the specified receiver unit to the specified connection ID.
        /// </para>
        /// </summary>
        /// <param name="receiverUuid">UUID of the receiver to connect.</param>
        /// <param name="receiverUri">URI of the of the receiver to connect.</param>
        /// <param name="connectionId">The ID of the connection to connect to.</param>
        /// <param name="cancelToken">A CancellationToken.</param>
        /// <returns>Command result.</returns>
        private async Task<Result> ConnectNoValidationAsync(string receiverUuid, UnitUri receiverUri, string connectionId, CancellationToken cancelToken)
        {
            // Connects a receiver to an existing connection by id with one PUT of a
            // ConnectionRequest. There are three outcomes: a handled web exception returns
            // WebExceptionsHandler's Result; a null reply returns a synthesized ACTION_FAILED;
            // otherwise the device's own Result is returned, after any Context has been forwarded
            // to unitsMonitor. Exceptions of other types reach the caller unchanged, and so does
            // any exception thrown by the monitor notification.
            Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}Connecting this receiver to {connectionId}", caller:"ConnectNoValidationAsync");

            //-------------------------------------------------------------------------------------
            // Execute the device web call to the REST service.
            //-------------------------------------------------------------------------------------
            var userCredentials = Credentials;

            Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}Calling PutAsync", caller:"ConnectNoValidationAsync");

            // Only the connection id travels in the request. The receiver that acts on it is
            // chosen by receiverUri, not by a field of the request.
            var connectionModificationRequest = new ConnectionRequest
            {
                ConnectionId = connectionId
            };

            // Stays null if SendRequestAsync completes without a response object. That case falls
            // to the ACTION_FAILED branch below instead of being dereferenced.
            ConnectionResponse connectionModificationResponse = null;

            try
            {
                // The PUT verb and the request type together select the device operation.
                // ConfigureAwait(false) lets the rest of the method continue on any thread, so
                // nothing after this point may rely on a captured synchronization context.
                connectionModificationResponse =
                    await SendRequestAsync<ConnectionResponse>(connectionModificationRequest, "PUT", receiverUri,
                        userCredentials, cancelToken).ConfigureAwait(false);

                // Logged only when the call returns normally, whether or not the reply is null.
                Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}PutAsync completed", caller:"ConnectNoValidationAsync");
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException)
            {
                // The exception filter limits this handler to WebServiceException and
                // WebException. Any other exception type propagates out of the method without
                // being logged here.
                Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}PutAsync completed with exception", ex, "ConnectNoValidationAsync");

                // The method ends here, so a failed call never notifies the unit monitor. The
                // caller receives whatever Result WebExceptionsHandler builds from the exception.
                return WebExceptionsHandler(ex, "ConnectNoValidationAsync");
            }

            Result result = null;

            // A reply object whose Result is null is not treated as a failure; that null is
            // returned as it is.
            if (connectionModificationResponse != null)
            {
                result = connectionModificationResponse.Result;
                // Context is optional in the reply. When it is null, the monitor is not told
                // anything and the device Result is still returned.
                if (connectionModificationResponse.Context != null)
                {
                    // Awaited before returning, so the caller sees the Result only after the
                    // monitor has processed the change. This call sits outside the try, so its
                    // exceptions are not converted into a Result.
                    await unitsMonitor
                        .NotifyUnitChangedAsync(receiverUuid, receiverUri, connectionModificationResponse.Context)
                        .ConfigureAwait(false);
                }
            }
            else
            {
                Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}PutAsync completed with a null response", caller:"ConnectNoValidationAsync");
                // Reported under the public command label "ConnectAsync". The message is formatted
                // with the receiver UUID and the host of the receiver's primary URI, so
                // receiverUri.Primary must be set for this branch to complete.
                result = new Result(ResultValue.ACTION_FAILED, "ConnectAsync",
                        String.Format(RequestMessageWebResponseEmptyFormat, receiverUuid, receiverUri.Primary.Host));
            }
            return result;
        }
        /// <summary>
        /// <para>
        /// Command Implementation.
        /// </para>
        /// 
        /// <para>
        /// Connects the specified receiver unit to the specified connection mapping.
        /// </para>
        /// </summary>
        /// <param name="receiverUuid">UUID of the receiver to connect.</param>
        /// <param name="receiverUri">URI of the of the receiver to connect.</param>
        /// <param name="connectionMapping">The connection mapping to use.</param>
        /// <param name="cancelToken">A CancellationToken.</param>
        /// <returns>Command result.</returns>
        private async Task<Result> ConnectNoValidationAsync(string receiverUuid, UnitUri receiverUri, ConnectionMapping connectionMapping, CancellationToken cancelToken)
        {
            // Follows the same flow as the connection-id overload, but hands the receiver a whole
            // ConnectionMapping and expects a CreateConnectionToTxResponse. Null replies, web
            // exceptions and Context forwarding are handled the same way.
            Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}Connecting this receiver to passed-in connection mapping.", caller:"ConnectNoValidationAsync");

            //-------------------------------------------------------------------------------------
            // Execute the device web call to the REST service.
            //-------------------------------------------------------------------------------------
            var userCredentials = Credentials;

            Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}Calling PutAsync", caller:"ConnectNoValidationAsync");

            // The mapping is placed in the request without being inspected here, so a null or
            // partly filled mapping reaches SendRequestAsync as given.
            var connectionModificationRequest = new CreateAdvancedConnectionToTxRequest()
            {
                ConnectionMapping = connectionMapping
            };

            CreateConnectionToTxResponse connectionModificationResponse = null;

            try
            {
                // Still a PUT against the receiver's URI; only the request and reply types differ
                // from the other connect overload.
                connectionModificationResponse = await SendRequestAsync<CreateConnectionToTxResponse>(connectionModificationRequest, "PUT", receiverUri, userCredentials, cancelToken).ConfigureAwait(false);

                Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}PutAsync completed", caller:"ConnectNoValidationAsync");
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException)
            {
                Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}PutAsync completed with exception", ex, "ConnectNoValidationAsync");

                // As in the other overload, the failure result comes from WebExceptionsHandler,
                // labelled with this method's name.
                return WebExceptionsHandler(ex, "ConnectNoValidationAsync");
            }

            Result result = null;

            if (connectionModificationResponse != null)
            {
                result = connectionModificationResponse.Result;
                if (connectionModificationResponse.Context != null)
                {
                    // A Context in a CreateConnectionToTxResponse is forwarded exactly like one in
                    // a ConnectionResponse, keyed by the receiver's UUID and URI.
                    await unitsMonitor
                        .NotifyUnitChangedAsync(receiverUuid, receiverUri, connectionModificationResponse.Context)
                        .ConfigureAwait(false);
                }
            }
            else
            {
                Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}PutAsync completed with a null response", caller:"ConnectNoValidationAsync");
                // Both connect overloads use the label "ConnectAsync", so the label alone does not
                // show which overload produced an empty reply.
                result = new Result(ResultValue.ACTION_FAILED, "ConnectAsync",
                        String.Format(RequestMessageWebResponseEmptyFormat, receiverUuid, receiverUri.Primary.Host));
            }
            return result;
        }
        /// <summary>
        /// <para>
        /// Command Implementation
        /// </para>
        /// 
        /// <para>
        /// Switches the specified receiver unit to the specified transmitter.
        /// </para>
        /// </summary>
        /// <param name="receiverUuid">UUID of the receiver to connect.</param>
        /// <param name="receiverUri">URI of the of the receiver to connect.</param>
        /// <param name="transmitterUuid">UUID of the transmitter to switch to.</param>
        /// <param name="transmitterUri">URI of the transmitter to switch to.</param>
        /// <param name="cancelToken">A CancellationToken.</param>
        /// <returns>Command result.</returns>
        [Obsolete("SwitchToTxAsync is deprecated, please use SwitchAsync instead.")]
        private async Task<Result> SwitchToTxNoValidationAsync(string receiverUuid, UnitUri receiverUri, string transmitterUuid, UnitUri transmitterUri, CancellationToken cancelToken)
        {
            // Switches a receiver to a transmitter named by UUID and address instead of by
            // connection id. The Obsolete attribute makes the compiler warn at every call site.
            // The request is still sent to the receiver; the transmitter's UnitUri is read only
            // for its primary host.
            Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}Switching this receiver to transmitter {transmitterUuid}", caller:"SwitchToTxNoValidationAsync");

            //-------------------------------------------------------------------------------------
            // Execute the device web call to the REST service.
            //-------------------------------------------------------------------------------------
            var userCredentials = Credentials;

            Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}Calling PutAsync", caller:"SwitchToTxNoValidationAsync");

            // Address takes the transmitter's primary host and SerialNumber takes the transmitter
            // UUID. A null transmitterUri or Primary therefore throws NullReferenceException here,
            // outside the try, before any network call.
            var connectionModificationRequest = new ModifyConnectionToTx()
            {
                Address = transmitterUri.Primary.Host,
                SerialNumber = transmitterUuid
            };

            // Typed as ModifyConnectionToTxResponse, which exposes the same Result and Context
            // pair that the connect methods read.
            ModifyConnectionToTxResponse connectionModificationResponse = null;

            try
            {
                // A PUT to the receiver, not to the transmitter, even though the payload describes
                // the transmitter.
                connectionModificationResponse = await SendRequestAsync<ModifyConnectionToTxResponse>(connectionModificationRequest, "PUT", receiverUri, userCredentials, cancelToken).ConfigureAwait(false);

                Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}PutAsync completed", caller:"SwitchToTxNoValidationAsync");
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException)
            {
                Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}PutAsync completed with exception", ex, "SwitchToTxNoValidationAsync");

                return WebExceptionsHandler(ex, "SwitchToTxNoValidationAsync");
            }

            Result result = null;

            // The null check, Context forwarding and Result selection below match the connect
            // methods step for step.
            if (connectionModificationResponse != null)
            {
                result = connectionModificationResponse.Result;
                if (connectionModificationResponse.Context != null)
                {
                    await unitsMonitor
                        .NotifyUnitChangedAsync(receiverUuid, receiverUri, connectionModificationResponse.Context)
                        .ConfigureAwait(false);
                }
            }
            else
            {
                Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}PutAsync completed with a null response", caller:"SwitchToTxNoValidationAsync");
                // The failure message names the receiver's UUID and host, not the transmitter's.
                result = new Result(ResultValue.ACTION_FAILED, "SwitchToTxAsync", String.Format(RequestMessageWebResponseEmptyFormat, receiverUuid, receiverUri.Primary.Host));

            }
            return result;
        }
        /// <summary>
        /// <para>
        /// Command Implementation
        /// </para>
        /// 
        /// <para>
        /// Switches the specified receiver unit to the specified connection ID.
        /// </para>
        /// </summary>
        /// <param name="receiverUuid">UUID of the receiver to connect.</param>
        /// <param name="receiverUri">URI of the of the receiver to connect.</param>
        /// <param name="connectionId">The ID of the connection to switch to.</param>
        /// <param name="cancelToken">A CancellationToken.</param>
        /// <returns>Command result.</returns>
        private async Task<Result> SwitchNoValidationAsync(string receiverUuid, UnitUri receiverUri, string connectionId, CancellationToken cancelToken)
        {
            // Switches the receiver to another connection by id with a PUT of
            // ModifyConnectionRequest. It shares the ConnectionResponse reply type with
            // ConnectNoValidationAsync and the same handling of exceptions, null replies and
            // Context.
            Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}Switching this receiver to ID {connectionId}", caller:"SwitchNoValidationAsync");

            //-------------------------------------------------------------------------------------
            // Execute the device web call to the REST service.
            //-------------------------------------------------------------------------------------
            var userCredentials = Credentials;

            Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}Calling PutAsync", caller:"SwitchNoValidationAsync");

            // The target connection id is the only payload; the current connection is not named in
            // the request.
            var connectionModificationRequest = new ModifyConnectionRequest()
            {
                ConnectionId = connectionId
            };

            ConnectionResponse connectionModificationResponse = null;

            try
            {
                // The reply is read as ConnectionResponse, the same type the connect-by-id command
                // expects.
                connectionModificationResponse = await SendRequestAsync<ConnectionResponse>(connectionModificationRequest, "PUT", receiverUri, userCredentials, cancelToken).ConfigureAwait(false);

                Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}PutAsync completed", caller:"SwitchNoValidationAsync");
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException)
            {
                Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}PutAsync completed with exception", ex, "SwitchNoValidationAsync");

                return WebExceptionsHandler(ex, "SwitchNoValidationAsync");
            }

            // Initialized to null and always assigned in one of the two branches below before it
            // is returned.
            Result result = null;

            if (connectionModificationResponse != null)
            {
                result = connectionModificationResponse.Result;
                if (connectionModificationResponse.Context != null)
                {
                    await unitsMonitor
                        .NotifyUnitChangedAsync(receiverUuid, receiverUri, connectionModificationResponse.Context)
                        .ConfigureAwait(false);
                }
            }
            else
            {
                Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}PutAsync completed with a null response", caller:"SwitchNoValidationAsync");
                result = new Result(ResultValue.ACTION_FAILED, "SwitchToTxAsync", String.Format(RequestMessageWebResponseEmptyFormat, receiverUuid, receiverUri.Primary.Host));

            }
            return result;
        }
        /// <summary>
        /// <para>
        /// Command Implementation
        /// </para>
        /// 
        /// <para>
        /// Disconnects the specified receiver unit from the specified transmitter.
        /// </para>
        /// </summary>
        /// <param name="receiverUuid">UUID of the receiver to disconnect.</param>
        /// <param name="receiverUri">URI of the of the receiver to disconnect.</param>
        /// <param name="transmitterUuid">UUID of the transmitter to disconnect from.</param>
        /// <param name="transmitterUri">URI of the transmitter to disconnect from.</param>
        /// <param name="cancelToken">A CancellationToken.</param>
        /// <returns>Command result.</returns>
        [Obsolete("DisconnectFromTxAsync is deprecated, please use DisconnectAsync instead.")]
        private async Task<Result> DisconnectFromTxNoValidationAsync(string receiverUuid, UnitUri receiverUri, string transmitterUuid, UnitUri transmitterUri, CancellationToken cancelToken)
        {
            // Removes a receiver's connection to a transmitter identified by UUID, using DELETE
            // instead of PUT. The Obsolete attribute makes callers receive a compiler warning.
            Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}Disconnecting this receiver from transmitter {transmitterUuid}", caller:"DisconnectFromTxNoValidationAsync");

            //-------------------------------------------------------------------------------------
            // Execute the device web call to the REST service.
            //-------------------------------------------------------------------------------------
            var userCredentials = Credentials;

            Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}Calling DeleteAsync", caller:"DisconnectFromTxNoValidationAsync");

            // Only SerialNumber is set, so the receiver is told which transmitter to drop by its
            // UUID alone.
            var connectionModificationRequest = new DeleteConnectionToTx()
            {
                SerialNumber = transmitterUuid
            };

            // DeleteConnectionToTxResponse carries the Result and Context read below, the same
            // pair the PUT-based commands read.
            DeleteConnectionToTxResponse connectionModificationResponse = null;
            try
            {
                // The DELETE verb is what marks this as a removal; the target is still the
                // receiver's URI.
                connectionModificationResponse = await SendRequestAsync<DeleteConnectionToTxResponse>(connectionModificationRequest, "DELETE", receiverUri, userCredentials, cancelToken).ConfigureAwait(false);

                Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}DeleteAsync completed", caller:"DisconnectFromTxNoValidationAsync");
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException)
            {
                Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}DeleteAsync completed with exception", ex, "DisconnectFromTxNoValidationAsync");

                return WebExceptionsHandler(ex, "DisconnectFromTxNoValidationAsync");
            }

            Result result = null;

            if (connectionModificationResponse != null)
            {
                result = connectionModificationResponse.Result;
                if (connectionModificationResponse.Context != null)
                {
                    // A disconnect can also return Context, and it is forwarded to the monitor the
                    // same way as after a connect.
                    await unitsMonitor
                        .NotifyUnitChangedAsync(receiverUuid, receiverUri, connectionModificationResponse.Context)
                        .ConfigureAwait(false);
                }
            }
            else
            {
                Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}DeleteAsync completed with a null response", caller:"DisconnectFromTxNoValidationAsync");
                // Labelled "DisconnectFromTxAsync", with the receiver's UUID and primary host in
                // the message.
                result = new Result(ResultValue.ACTION_FAILED, "DisconnectFromTxAsync",
                        String.Format(RequestMessageWebResponseEmptyFormat, receiverUuid, receiverUri.Primary.Host));

            }
            return result;
        }
        /// <summary>
        /// <para>
        /// Command Implementation
        /// </para>
        /// 
        /// <para>
        /// Disconnects the specified receiver unit from the specified connection ID.
        /// </para>
        /// </summary>
        /// <param name="receiverUuid">UUID of the receiver to disconnect.</param>
        /// <param name="receiverUri">URI of the of the receiver to disconnect.</param>
        /// <param name="connectionId">The ID of connection to disconnect from.</param>
        /// <param name="cancelToken">A CancellationToken.</param>
        /// <returns>Command result.</returns>
        private async Task<Result> DisconnectNoValidationAsync(string receiverUuid, UnitUri receiverUri, string connectionId, CancellationToken cancelToken)
        {
            // Removes the receiver's connection by id with a DELETE. It reuses ConnectionRequest
            // and ConnectionResponse from ConnectNoValidationAsync, so in this code the verb is
            // the only difference between connecting and disconnecting the same id.
            Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}Disconnecting this receiver from connection ID {connectionId}", caller:"DisconnectNoValidationAsync");

            //-------------------------------------------------------------------------------------
            // Execute the device web call to the REST service.
            //-------------------------------------------------------------------------------------
            var userCredentials = Credentials;

            Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}Calling DeleteAsync", caller:"DisconnectNoValidationAsync");

            // Same request type as the connect-by-id command; only the connection id is set.
            var deleteConnectionRequest = new ConnectionRequest()
            {
                ConnectionId = connectionId
            };

            ConnectionResponse deleteConnectionResponse = null;
            try
            {
                // The DELETE verb with a ConnectionRequest selects the removal on the receiver.
                deleteConnectionResponse = await SendRequestAsync<ConnectionResponse>(deleteConnectionRequest, "DELETE", receiverUri, userCredentials, cancelToken).ConfigureAwait(false);
                Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}DeleteAsync completed", caller:"DisconnectNoValidationAsync");
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException)
            {
                Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}DeleteAsync completed with exception", ex, "DisconnectNoValidationAsync");

                return WebExceptionsHandler(ex, "DisconnectNoValidationAsync");
            }

            Result result = null;

            // The remaining steps match the other connection commands: a device Result when there
            // is a reply, ACTION_FAILED when there is none.
            if (deleteConnectionResponse != null)
            {
                result = deleteConnectionResponse.Result;
                if (deleteConnectionResponse.Context != null)
                {
                    // Forwarded after a successful disconnect so the monitor receives the same
                    // kind of update as after a connect.
                    await unitsMonitor
                        .NotifyUnitChangedAsync(receiverUuid, receiverUri, deleteConnectionResponse.Context)
                        .ConfigureAwait(false);
                }
            }
            else
            {
                Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}DeleteAsync completed with a null response", caller:"DisconnectNoValidationAsync");
                result = new Result(ResultValue.ACTION_FAILED, "DisconnectFromTxAsync",
                    String.Format(RequestMessageWebResponseEmptyFormat, receiverUuid, receiverUri.Primary.Host));

            }
            return result;
        }
        /// <summary>
        /// <para>
        /// Command Implementation.
        /// </para>
        /// 
        /// <para>
        /// Enables the transmitter card billboard/identification mode.
        /// </para>
        ///     
        /// </summary>
        /// <param name="transmitterUuid">Transmitter's UUID.</param>
        /// <param name="transmitterUri">Transmitter's URI.</param>
        /// <param name="cancelToken">A CancellationToken.</param>
        /// <returns>Command result.</returns>
        private async Task<Result> EnableIdentificationModeNoValidationAsync(string transmitterUuid, UnitUri transmitterUri, CancellationToken cancelToken)
        {
            // Turns on identification mode with an empty PUT sent to the transmitter itself, not
            // to a receiver. ResultResponse has no Context read here, so unitsMonitor is never
            // notified. A web exception returns WebExceptionsHandler's Result without a debug log
            // entry.
            Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{(int)LogCategory.ActionAttempted}{Log.Separator}Enabling transmitter {transmitterUuid} identification LED", caller:"EnableIdentificationModeNoValidationAsync");

            var userCredentials = Credentials;
            
            Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{transmitterUuid}{Log.Separator}Calling PutAsync", caller:"EnableIdentificationModeNoValidationAsync");

            // The request has no fields; the request type and verb alone select the operation.
            var request = new EnableBoardIdentificationModeRequest();
            
            ResultResponse response = null;
            // Assigned in exactly one of the two branches after the try, so it is never returned
            // unset.
            Result result = null;

            try
            {
                // Targets transmitterUri, so a transmitter's URI, not a receiver's, must be passed
                // here.
                response = await SendRequestAsync<ResultResponse>(request, "PUT", transmitterUri, userCredentials, cancelToken).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException)
            {
                // Only WebServiceException and WebException are converted; other exception types
                // propagate.
                return WebExceptionsHandler(ex, "EnableIdentificationModeNoValidationAsync");
            }

            if (response != null)
            {
                // The device Result is returned as it is, including a null Result inside a
                // non-null reply.
                result = response.Result;
            }
            else
            {
                Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{transmitterUuid}{Log.Separator}PutAsync completed with a null response", caller:"EnableIdentificationModeNoValidationAsync");
                // Labelled "EnableIdentificationModeAsync", with the transmitter's UUID and
                // primary host in the message.
                result = new Result(ResultValue.ACTION_FAILED, "EnableIdentificationModeAsync", String.Format(RequestMessageWebResponseEmptyFormat, transmitterUuid, transmitterUri.Primary.Host));

            }

            Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{transmitterUuid}{Log.Separator}PutAsync completed", caller:"EnableIdentificationModeNoValidationAsync");
            return result;
        }

        /// <summary>
        /// <para>
        /// Command Implementation to enable/disable WAN mode.
        /// </para>
        /// 
        /// <para>
        /// Enables the Rx card to support WAN cast.
        /// </para>
        ///     
        /// </summary>
        /// <param name="rxUuid">Receiver's UUID.</param>
        /// <param name="rxUri">Receiver's URI.</param>
        /// <param name="enableWanMode">Whether to enable or disable WAN mode.</param>
        /// <param name="cancelToken">A CancellationToken.</param>
        /// <returns>Command result.</returns>
        private async Task<Result> UpdateWanModeNoValidationAsync(string rxUuid, UnitUri rxUri, bool enableWanMode, CancellationToken cancelToken)
        {
            // Enables or disables WAN mode on a receiver. Unlike the other commands it maps
            // authentication failures itself instead of calling WebExceptionsHandler, and it reads
            // an AggregateResultResponse rather than a ResultResponse. No Context is read and
            // unitsMonitor is not notified.
            Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{(int)LogCategory.ActionAttempted}{Log.Separator}Requesting rx {rxUuid} to {(enableWanMode ? "enable" : "disable")} WAN mode", caller:"UpdateWanModeNoValidationAsync");

            var userCredentials = Credentials;

            Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{rxUuid}{Log.Separator}Calling PutAsync", caller:"UpdateWanModeNoValidationAsync");

            // The flag is sent as given; false asks the receiver to disable WAN mode and is still
            // a real request.
            var request = new WanModeRequest()
            {
                EnableWanMode = enableWanMode
            };

            // Holds the aggregate reply, or stays null when the call returns no object.
            AggregateResultResponse response = null;
            Result result = null;
            try
            {
                // A PUT to the receiver's URI carrying the WAN flag.
                response = await SendRequestAsync<AggregateResultResponse>(request, "PUT", rxUri, userCredentials, cancelToken).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException)
            {
                // Two exception shapes are handled. A WebServiceException exposes the HTTP status
                // as an int and the reason in ErrorMessage. A WebException wraps an
                // HttpWebResponse whose StatusCode and StatusDescription fill the same roles.
                if (ex is WebServiceException webE)
                {
                    // 401 and 403 are treated alike; the message, not the code, decides between
                    // the two authentication results.
                    if (webE.StatusCode == 401 || webE.StatusCode == 403) //401 Unauthorized, 403 Forbidden
                    {
                        // A message equal to InvalidCredentialLdapCode means the credentials were
                        // rejected: ValidateCredentials runs, then AUTHENTICATION_FAILED is
                        // returned. For example, a 403 with that message still gives
                        // AUTHENTICATION_FAILED, while a 401 with any other message gives
                        // AUTHENTICATION_PERMISSION_DENIED.
                        if (webE.ErrorMessage == InvalidCredentialLdapCode)
                        {
                            // Runs before the Result is built, and nothing it produces is used in
                            // the returned value.
                            ValidateCredentials();
                            return new Result(ResultValue.AUTHENTICATION_FAILED, "UpdateWanModeNoValidationAsync", //Interaction required
                                String.Format(RequestMessageAuthenticationFailedFormat, rxUuid, rxUri.Primary.Host));
                        }
                        // Any 401 or 403 whose message is not the LDAP credential code ends here
                        // without calling ValidateCredentials.
                        return new Result(ResultValue.AUTHENTICATION_PERMISSION_DENIED, "UpdateWanModeNoValidationAsync",
                            String.Format(RequestMessageAuthenticationPermissionDeniedFormat, rxUuid, rxUri.Primary.Host));
                    }
                }
                else if (ex is WebException webE2)
                {
                    // The as-cast plus type pattern also rejects a null Response, which a
                    // WebException has when no HTTP reply was received. Such an exception skips
                    // the status checks and falls through to the generic failure below.
                    if ((webE2.Response as HttpWebResponse) is HttpWebResponse httpResponse)
                    {
                        if (httpResponse.StatusCode == HttpStatusCode.Unauthorized || httpResponse.StatusCode == HttpStatusCode.Forbidden) //401 Unauthorized, 403 Forbidden
                        {
                            // StatusDescription is compared with the same code string that
                            // ErrorMessage is compared with in the WebServiceException branch, and
                            // the same two outcomes follow.
                            if (httpResponse.StatusDescription == InvalidCredentialLdapCode)
                            {
                                ValidateCredentials();
                                return new Result(ResultValue.AUTHENTICATION_FAILED, "UpdateWanModeNoValidationAsync",
                                    String.Format(RequestMessageAuthenticationFailedFormat, rxUuid, rxUri.Primary.Host));
                            }
                            return new Result(ResultValue.AUTHENTICATION_PERMISSION_DENIED, "UpdateWanModeNoValidationAsync",
                                String.Format(RequestMessageAuthenticationPermissionDeniedFormat, rxUuid, rxUri.Primary.Host));
                        }
                    }
                }
                // Reached for any other status from either exception type, for example a 500, and
                // for a WebException with no HTTP reply. The failure is logged at error level
                // before WEB_SERVICE_CALL_FAILED is returned with the receiver's UUID and host.
                Log.Error($"Failed to update WAN mode", ex, "UpdateWanModeNoValidationAsync");

                return new Result(ResultValue.WEB_SERVICE_CALL_FAILED, "UpdateWanModeNoValidationAsync", //The web service call failed. The following is the error message returned : ###########
                       String.Format(RequestMessageWebServiceCallFailedFormat, rxUuid, rxUri.Primary.Host) ?? "");
            }
            catch (Exception ex) when (ex is SocketException)
            {
                Log.Warn($"UpdateWanModeNoValidationAsync Socket Exception occurred.{Environment.NewLine}{ex}", "UpdateWanModeNoValidationAsync");

                response = new AggregateResultResponse()
                {
                    AggregateResult = new AggregateResult(ResultValue.ACTION_SUCCESSFUL)
                };
            }

            // On a non-null reply, its AggregateResult becomes the method's Result.
            if (response != null)
            {
                result = response.AggregateResult;
            }
            else
            {
                Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{rxUuid}{Log.Separator}PutAsync completed with a null response", caller:"UpdateWanModeNoValidationAsync");
                // Unlike the other commands, this failure is labelled with the private method name
                // rather than a public command name.
                result = new Result(ResultValue.ACTION_FAILED, "UpdateWanModeNoValidationAsync", String.Format(RequestMessageWebResponseEmptyFormat, rxUuid, rxUri.Primary.Host));

            }

            Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{rxUuid}{Log.Separator}PutAsync completed", caller:"UpdateWanModeNoValidationAsync");
            return result;
        }

        /// <summary>
        /// <para>
        /// Command Implementation.
        /// </para>
        /// 
        /// <para>
        /// Disables the transmitter card billboard/identification mode.
        /// </para>
        ///     
        /// </summary>
        /// <param name="transmitterUuid">Transmitter's UUID.</param>
        /// <param name="transmitterUri">Transmitter's URI.</param>
        /// <param name="cancelToken">A CancellationToken.</param>
        /// <returns>Command result.</returns>
        private async Task<Result> DisableIdentificationModeNoValidationAsync(string transmitterUuid, UnitUri transmitterUri, CancellationToken cancelToken)
        {
            // Mirrors EnableIdentificationModeNoValidationAsync: an empty request to the
            // transmitter, but sent with DELETE. The same null-reply and exception handling apply,
            // and the monitor is not notified.
            Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{transmitterUuid}{Log.Separator}Disabling this transmitter identification LED", caller:"DisableIdentificationModeNoValidationAsync");

            var userCredentials = Credentials;
            
            Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{transmitterUuid}{Log.Separator}Calling DeleteAsync", caller:"DisableIdentificationModeNoValidationAsync");

            // Another field-less request; with the DELETE verb it selects the disable operation.
            var request = new DisableBoardIdentificationModeRequest();
            
            ResultResponse response = null;
            Result result = null;

            try
            {
                // DELETE to the transmitter's URI; the reply is read as the same ResultResponse
                // the enable command uses.
                response = await SendRequestAsync<ResultResponse>(request, "DELETE", transmitterUri, userCredentials, cancelToken).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException)
            {
                return WebExceptionsHandler(ex, "DisableIdentificationModeNoValidationAsync");
            }

            // Returns the device Result when there is a reply; otherwise the branch below builds
            // the failure.
            if (response != null)
            {
                result = response.Result;
            }
            else
            {
                Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{transmitterUuid}{Log.Separator}PutAsync completed with a null response", caller:"DisableIdentificationModeNoValidationAsync");
                // Labelled "DisableIdentificationModeAsync", with the transmitter's UUID and
                // primary host.
                result = new Result(ResultValue.ACTION_FAILED, "DisableIdentificationModeAsync", String.Format(RequestMessageWebResponseEmptyFormat, transmitterUuid, transmitterUri.Primary.Host));

            }

            Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{transmitterUuid}{Log.Separator}DeleteAsync completed", caller:"DisableIdentificationModeNoValidationAsync");
            return result;
        }

        /// <summary>
        /// <para>
        /// Retrieve Automatic Login Username from the device.
        /// </para>
        /// </summary>
        /// <param name="uuid">Device UUID</param>
        /// <param name="uri">Device URI</param>
        /// <param name="credentials">Credentials</param>
        /// <param name="cancelToken">Cancellation Token</param>
        /// <returns>Automatic Login Username.</returns>
        private async Task<String> GetAutomaticLoginUserNameNoValidationAsync(String uuid, UnitUri uri, Credentials credentials, CancellationToken cancelToken)
        {
            // Reads the automatic-login user name from a unit with a GET. Unlike the commands
            // above, it uses the credentials argument instead of the Credentials property. It
            // returns null both for an empty reply and for a handled web error, so callers cannot
            // tell those cases apart from the return value.
            var request = new RetrieveAutomaticLoginUserRequest();

            try
            {
                // The whole call and reply handling sit inside the try, so a web exception from
                // SendRequestAsync goes straight to the catch below.
                RetrieveAutomaticLoginUserResponse response = await SendRequestAsync<RetrieveAutomaticLoginUserResponse>(request, "GET", uri, credentials, cancelToken).ConfigureAwait(false);

                if (response != null)
                {
                    // UserName is returned unchanged, so it may itself be null or empty.
                    return response.UserName;
                }
                else
                {
                    // An empty reply is only logged as a warning, because the method returns a
                    // string and has no Result to carry ACTION_FAILED.
                    Log.Warn($"GetAutomaticLoginUserNameAsync: {String.Format(RequestMessageWebResponseEmptyFormat, uuid, uri.Primary.Host)}", "GetAutomaticLoginUserNameNoValidationAsync");
                    return null;
                }
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException)
            {
                // The Result that WebExceptionsHandler returns is discarded; only the handler's
                // own side effects remain, and the caller receives null.
                WebExceptionsHandler(ex, "GetAutomaticLoginUserNameNoValidationAsync");
                return null;
            }
        }
        #endregion
    }
}
