using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Mail;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

using Nito.AsyncEx;

using NLog;

using ServiceStack;
using ServiceStack.Text;

using Solnerel.Types;
using Solnerel.WebServiceModel;
using ServiceStack.Caching;

namespace KVMClient
{
    /// <summary>
    /// SV2Controller provides the controller internal representation of devices in the system.
    /// The SV2Controller methods are grouped in order to expose functionalities to the upper layers.
    ///
    /// At construction time the following parameters must be specified: serial number, UUID and Uri.
    /// The serial number must equal the serial number and the UUID must equal the uuid reported by
    /// the device; they both work to bind physically the instance to the device and to provide one
    /// instance of SV2Controller for each device on the system. The Uri must indicate the  actual
    ///  network address assigned to the device.
    ///
    /// Each method exposed by the SV2Controller is going to throw an exception in case the instance
    /// contextual information (including Uri and credentials) are not available on account of race
    /// condition happening during the startup phase.
    /// </summary>
    public sealed partial class SV2Controller
    {
        #region aggrgeation

        /// <summary>
        /// Ask to a device for the local stream aggregations.
        /// Works only with Tx or Extender devices.
        /// </summary>
        /// <param name="uuid">uuid of the targeted device</param>
        /// <param name="uri">uri of the targeted device</param>
        /// <param name="cancelToken">token to interrupt the request</param>
        /// <returns>local aggregations/result tuple</returns>
        public Task<Tuple<Result, Dictionary<string, List<AggregationConfigDetails>>>> GetLocalAggregationsAsync(
            string uuid, UnitUri uri, CancellationToken cancelToken)
        {
            // Each public entry point validates its arguments and throws before any request is
            // made. The NoValidation variants assume these checks have already passed.
            if (string.IsNullOrWhiteSpace(uuid))
            {
                var message = "uuid is null, empty or contains only whitespaces";
                Log.Error($"GetLocalAggregationsAsync: {message}; unable to proceed with requested operation");
                throw new ArgumentException(message, nameof(uuid));
            }

            if (uri == null)
            {
                var message = "uri is null";
                Log.Error($"GetLocalAggregationsAsync: {message}; unable to proceed with requested operation");
                throw new ArgumentNullException(nameof(uri));
            }

            return GetLocalAggregationsNoValidationAsync(uuid, uri, cancelToken);
        }

        /// <summary>
        /// Ask to a device for the local stream aggregations.
        /// Works only with Tx or Extender devices.
        /// </summary>
        /// <param name="uuid">uuid of the targeted device</param>
        /// <param name="uri">uri of the targeted device</param>
        /// <param name="cancelToken">token to interrupt the request</param>
        /// <returns>local aggregations/result tuple</returns>
        public Task<Tuple<Result, Dictionary<string, List<AggregationConfigDetails>>>> GetLocalAggregationsAsync(
            string uuid, Uri uri, CancellationToken cancelToken)
        {
            // The Uri overloads wrap the address in a UnitUri and then go through the same
            // validation.
            return GetLocalAggregationsAsync(uuid, new UnitUri(uri), cancelToken);
        }

        /// <summary>
        /// Ask to the device to migrate local aggregations
        /// </summary>
        /// <param name="uuid">uuid of the targeted device</param>
        /// <param name="uri">uri of the targeted device</param>
        /// <param name="cancelToken">token to interrupt the request</param>
        /// <returns>result</returns>
        public Task<Result> MigrateLocalAggregationsAsync(string uuid, UnitUri uri, CancellationToken cancelToken)
        {
            if (string.IsNullOrWhiteSpace(uuid))
            {
                var message = "uuid is null, empty or contains only whitespaces";
                Log.Error($"MigrateLocalAggregationsAsync: {message}; unable to proceed with requested operation");
                throw new ArgumentException(message, nameof(uuid));
            }

            if (uri == null)
            {
                var message = "uri is null";
                Log.Error($"MigrateLocalAggregationsAsync: {message}; unable to proceed with requested operation");
                throw new ArgumentNullException(nameof(uri));
            }

            return MigrateLocalAggregationsNoValidationAsync(uuid, uri, cancelToken);
        }

        /// <summary>
        /// Ask to the device to migrate local aggregations
        /// </summary>
        /// <param name="uuid">uuid of the targeted device</param>
        /// <param name="uri">uri of the targeted device</param>
        /// <param name="cancelToken">token to interrupt the request</param>
        /// <returns>result</returns>
        public Task<Result> MigrateLocalAggregationsAsync(string uuid, Uri uri, CancellationToken cancelToken)
        {
            return MigrateLocalAggregationsAsync(uuid, new UnitUri(uri), cancelToken);
        }

        /// <summary>
        /// Sets the local aggregation for all streams of a unit.
        /// Works only with Tx or Extender devices.
        /// </summary>
        /// <param name="uuid">uuid of the targeted device</param>
        /// <param name="uri">uri of the targeted device</param>
        /// <param name="aggregationList">aggregation configuration of each video wall.</param>
        /// <param name="cancelToken">token to interrupt the request</param>
        /// <returns>result</returns>
        public Task<Result> SetAllAggregationAsync(string uuid, UnitUri uri, List<AggregationConfigDetails> aggregationList, CancellationToken cancelToken)
        {
            if (string.IsNullOrWhiteSpace(uuid))
            {
                var message = "uuid is null, empty or contains only whitespaces";
                Log.Error($"SetAllAggregationAsync: {message}; unable to proceed with requested operation");
                throw new ArgumentException(message, nameof(uuid));
            }

            if (uri == null)
            {
                var message = "uri is null";
                Log.Error($"SetAllAggregationAsync: {message}; unable to proceed with requested operation");
                throw new ArgumentNullException(nameof(uri));
            }

            // An empty list passes this check; only null is rejected.
            if (aggregationList == null)
            {
                var message = "aggregationList is null";
                Log.Error($"SetAllAggregationAsync: {message}; unable to proceed with requested operation");
                throw new ArgumentException(message, nameof(aggregationList));
            }

            return SetAllAggregationNoValidationAsync(uuid, uri, aggregationList, cancelToken);
        }

        /// <summary>
        /// Sets the local aggregation for all streams of a unit.
        /// Works only with Tx or Extender devices.
        /// </summary>
        /// <param name="uuid">uuid of the targeted device</param>
        /// <param name="uri">uri of the targeted device</param>
        /// <param name="aggregationList">aggregation configuration of each video wall.</param>
        /// <param name="cancelToken">token to interrupt the request</param>
        /// <returns>result</returns>
        public Task<Result> SetAllAggregationAsync(string uuid, Uri uri, List<AggregationConfigDetails> aggregationList, CancellationToken cancelToken)
        {
            return SetAllAggregationAsync(uuid, new UnitUri(uri), aggregationList, cancelToken);
        }

        #endregion
        
        #region Display Layout

        /// <summary>
        /// Gets the output display layout regions from the device
        /// </summary>
        /// <param name="uuid">uuid of the targeted device</param>
        /// <param name="uri">uri of the targeted device</param>
        /// <param name="cancelToken">token to interrupt the request</param>
        /// <returns>result</returns>
        public Task<Tuple<Result, List<DisplayOutputLayoutRegions>>> GetDisplayOutputLayoutRegionsAsync(string uuid, UnitUri uri, CancellationToken cancelToken)
        {
            if (string.IsNullOrWhiteSpace(uuid))
            {
                var message = "uuid is null, empty or contains only whitespaces";
                Log.Error($"GetDisplayOutputLayoutRegionsAsync: {message}; unable to proceed with requested operation");
                throw new ArgumentException(message, nameof(uuid));
            }

            if (uri == null)
            {
                var message = "uri is null";
                Log.Error($"GetDisplayOutputLayoutRegionsAsync: {message}; unable to proceed with requested operation");
                throw new ArgumentNullException(nameof(uri));
            }
            
            return GetDisplayOutputLayoutRegionsNoValidationAsync(uuid, uri, cancelToken);
        }

        /// <summary>
        /// Gets the output display layout regions from the device
        /// </summary>
        /// <param name="uuid">uuid of the targeted device</param>
        /// <param name="uri">uri of the targeted device</param>
        /// <param name="cancelToken">token to interrupt the request</param>
        /// <returns>result</returns>
        public Task<Tuple<Result, List<DisplayOutputLayoutRegions>>> GetDisplayOutputLayoutRegionsAsync(string uuid, Uri uri, CancellationToken cancelToken)
        {
            return GetDisplayOutputLayoutRegionsAsync(uuid, new UnitUri(uri), cancelToken);
        }

        #endregion

        #region Device secret

        /// <summary>
        /// Sets or replaces the value of a device secret
        /// </summary>
        /// <param name="uuid">uuid of the targeted device</param>
        /// <param name="uri">uri of the targeted device</param>
        /// <param name="secretType">type of the secret. Must not be <see cref="DeviceSecretType.None"/>.</param>
        /// <param name="secret">The secret's value; ignored if <paramref name="secretType"/> specifies <see cref="DeviceSecretType.SavedSession"/>.</param>
        /// <param name="cancelToken">token to interrupt the request</param>
        public Task<Result> SetDeviceSecretAsync(string uuid, UnitUri uri, DeviceSecretType secretType, string secret, CancellationToken cancelToken)
        {
            if (string.IsNullOrWhiteSpace(uuid))
            {
                var message = "uuid is null, empty or contains only whitespaces";
                Log.Error($"SetDeviceSecretAsync: {message}; unable to proceed with requested operation");
                throw new ArgumentException(message, nameof(uuid));
            }

            if (uri == null)
            {
                var message = "uri is null";
                Log.Error($"SetDeviceSecretAsync: {message}; unable to proceed with requested operation");
                throw new ArgumentNullException(nameof(uri));
            }

            // DeviceSecretType.None is reported as an invalid-parameter Result rather than thrown,
            // unlike the null checks above. No request reaches the device.
            if (secretType == DeviceSecretType.None)
            {
                return Task.FromResult<Result>(new Result(ResultValue.RemoteOperationInvalidParameter ,"SetDeviceSecretAsync", "None is not a valid secret type to set."));
            }

            return SetDeviceSecretNoValidationAsync(uuid, uri, secretType, secret, cancelToken);
        }

        /// <summary>
        /// Sets or replaces the value of a device secret
        /// </summary>
        /// <param name="uuid">uuid of the targeted device</param>
        /// <param name="uri">uri of the targeted device</param>
        /// <param name="secretType">type of the secret. Must not be <see cref="DeviceSecretType.None"/>.</param>
        /// <param name="secret">The secret's value; ignored if <paramref name="secretType"/> specifies <see cref="DeviceSecretType.SavedSession"/>.</param>
        /// <param name="cancelToken">token to interrupt the request</param>
        public Task<Result> SetDeviceSecretAsync(string uuid, Uri uri, DeviceSecretType secretType, string secret, CancellationToken cancelToken)
        {
            return SetDeviceSecretAsync(uuid, new UnitUri(uri), secretType, secret, cancelToken);
        }

        /// <summary>
        /// Removes a device secret
        /// </summary>
        /// <param name="uuid">uuid of the targeted device</param>
        /// <param name="uri">uri of the targeted device</param>
        /// <param name="secretType">type of the secret. Must not be <see cref="DeviceSecretType.None"/>.</param>
        /// <param name="cancelToken">token to interrupt the request</param>
        public Task<Result> RemoveDeviceSecretAsync(string uuid, UnitUri uri, DeviceSecretType secretType, CancellationToken cancelToken)
        {
            if (string.IsNullOrWhiteSpace(uuid))
            {
                var message = "uuid is null, empty or contains only whitespaces";
                Log.Error($"RemoveDeviceSecretAsync: {message}; unable to proceed with requested operation");
                throw new ArgumentException(message, nameof(uuid));
            }

            if (uri == null)
            {
                var message = "uri is null";
                Log.Error($"RemoveDeviceSecretAsync: {message}; unable to proceed with requested operation");
                throw new ArgumentNullException(nameof(uri));
            }

            if (secretType == DeviceSecretType.None)
            {
                return Task.FromResult<Result>(new Result(ResultValue.RemoteOperationInvalidParameter, "RemoveDeviceSecretAsync", "None is not a valid secret type to delete."));
            }

            return RemoveDeviceSecretNoValidationAsync(uuid, uri, secretType, cancelToken);
        }

        /// <summary>
        /// Removes a device secret
        /// </summary>
        /// <param name="uuid">uuid of the targeted device</param>
        /// <param name="uri">uri of the targeted device</param>
        /// <param name="secretType">type of the secret. Must not be <see cref="DeviceSecretType.None"/>.</param>
        /// <param name="cancelToken">token to interrupt the request</param>
        public Task<Result> RemoveDeviceSecretAsync(string uuid, Uri uri, DeviceSecretType secretType, CancellationToken cancelToken)
        {
            return RemoveDeviceSecretAsync(uuid, new UnitUri(uri), secretType, cancelToken);
        }

        #endregion Device secret

        #region Peers

        /// <summary>
        /// Asynchronously assigns a new set of peer UUIDs to a device.
        /// </summary>
        /// <param name="uuid">uuid of the targeted device.</param>
        /// <param name="uri">uri of the targeted device.</param>
        /// <param name="siblingUuids">The UUIDs of the "peer" devices that, together with the target device, participate in the same video wall or cluster. Cannot be <see langword="null"/>. May contain zero UUIDs to clear previous assignments.</param>
        /// <param name="cancelToken">token to interrupt the request.</param>
        public Task<Result> AssignClusterSiblingsAsync(string uuid, UnitUri uri, IEnumerable<string> siblingUuids, CancellationToken cancelToken)
        {
            if (string.IsNullOrWhiteSpace(uuid))
            {
                var message = "uuid is null, empty or contains only whitespaces";
                Log.Error($"AssignClusterSiblingsAsync: {message}; unable to proceed with requested operation");
                throw new ArgumentException(message, nameof(uuid));
            }

            if (uri == null)
            {
                var message = "uri is null";
                Log.Error($"AssignClusterSiblingsAsync: {message}; unable to proceed with requested operation");
                throw new ArgumentNullException(nameof(uri));
            }

            // An empty sequence is allowed and clears the existing sibling assignments; only null
            // is rejected.
            if (siblingUuids == null)
            {
                var message = "siblingUuids is null";
                Log.Error($"AssignClusterSiblingsAsync: {message}; unable to proceed with requested operation");
                throw new ArgumentNullException(nameof(siblingUuids));
            }

            return AssignClusterSiblingsNoValidationAsync(uuid, uri, siblingUuids, cancelToken);
        }

        /// <summary>
        /// Asynchronously assigns a new set of peer UUIDs to a device.
        /// </summary>
        /// <param name="uuid">uuid of the targeted device.</param>
        /// <param name="uri">uri of the targeted device.</param>
        /// <param name="siblingUuids">The UUIDs of the "peer" devices that, together with the target device, participate in the same video wall or cluster. Cannot be <see langword="null"/>. May contain zero UUIDs to clear previous assignments.</param>
        /// <param name="cancelToken">token to interrupt the request.</param>
        public Task<Result> AssignClusterSiblingsAsync(string uuid, Uri uri, IEnumerable<string> siblingUuids, CancellationToken cancelToken)
        {
            return AssignClusterSiblingsAsync(uuid, new UnitUri(uri), siblingUuids, cancelToken);
        }

        /// <summary>
        /// Asynchronously removes all peer video wall device assignments.
        /// </summary>
        /// <param name="uuid">uuid of the targeted device.</param>
        /// <param name="uri">uri of the targeted device.</param>
        /// <param name="cancelToken">token to interrupt the request.</param>
        public Task<Result> DeleteClusterSiblingsAsync(string uuid, UnitUri uri, CancellationToken cancelToken)
        {
            if (string.IsNullOrWhiteSpace(uuid))
            {
                var message = "uuid is null, empty or contains only whitespaces";
                Log.Error($"DeleteClusterSiblingsAsync: {message}; unable to proceed with requested operation");
                throw new ArgumentException(message, nameof(uuid));
            }

            if (uri == null)
            {
                var message = "uri is null";
                Log.Error($"DeleteClusterSiblingsAsync: {message}; unable to proceed with requested operation");
                throw new ArgumentNullException(nameof(uri));
            }

            return DeleteClusterSiblingsNoValidationAsync(uuid, uri, cancelToken);
        }

        /// <summary>
        /// Asynchronously removes all peer video wall device assignments.
        /// </summary>
        /// <param name="uuid">uuid of the targeted device.</param>
        /// <param name="uri">uri of the targeted device.</param>
        /// <param name="cancelToken">token to interrupt the request.</param>
        public Task<Result> DeleteClusterSiblingsAsync(string uuid, Uri uri, CancellationToken cancelToken)
        {
            return DeleteClusterSiblingsAsync(uuid, new UnitUri(uri), cancelToken);
        }

        #endregion Device Peers

        #region Miscellaneous helpers methods

        /// <summary>
        /// Copies src to dest with two alternating 80 KB buffers, so the next read overlaps the
        /// write of the chunk before it. dest must support Position, because that value is reported
        /// as progress. A transferChunkTimeout of TimeSpan.Zero turns off the per-read timeout.
        /// </summary>
        private static async Task CopyStreamAsync(Stream src, Stream dest, CancellationToken cancelToken, IProgress<long> progress, TimeSpan transferChunkTimeout)
        {
            // Two buffers are required: one is being written while the other is being read into.
            // With a single buffer, the next read would overwrite data the pending write has not
            // yet consumed.
            var buffers = new[]
                {
                    new byte[1024 * 80],
                    new byte[1024 * 80],
                };

            // Indexes the buffer for the current read. It flips between 0 and 1 after each chunk,
            // so three chunks use buffers 0, 1, 0.
            var bufferIndex = 0;
            Task writeTask = null;

            // Each pass starts one read and, at most, one write. Only one write is ever
            // outstanding, so chunks reach dest in the order they were read.
            while (true)
            {
                // Begin reading:
                var readTask = src.ReadAsync(buffers[bufferIndex], 0, buffers[bufferIndex].Length, cancelToken);

                // This chek is added to prevent hung operations due to websocket transport failure:
                if (transferChunkTimeout != TimeSpan.Zero && readTask != await Task.WhenAny(readTask, Task.Delay(transferChunkTimeout)).ConfigureAwait(false))
                {
                    // Timeout occurred, likely because of connection failure.
                    throw new TimeoutException($"Time allowed to transfer data chunk operation has expired.");
                }

                // writeTask is null only on the first pass. After that, the previous write must
                // finish before a new one starts on the other buffer. This await also completes
                // the final write before the loop ends on a zero-byte read.
                if (writeTask != null)
                {
                    // Ensure that our writer is done with our previous chunk:
                    await Task.WhenAll(readTask, writeTask).ConfigureAwait(false);
                    // Reported only after a write has completed, so the value counts bytes already
                    // written to dest. The first report comes after the first chunk is written,
                    // not at zero.
                    progress?.Report(dest.Position);
                }

                // Tally our numbers:
                var bytesRead = await readTask.ConfigureAwait(false);
                // A zero-byte read marks the end of src. Any earlier write was already awaited
                // above, so leaving here returns with every byte written.
                if (bytesRead == 0)
                {
                    break;
                }

                // Begin writing the most recently-read data:
                writeTask = dest.WriteAsync(buffers[bufferIndex], 0, bytesRead, cancelToken);

                // Swap the IO buffers for the next chunk:
                bufferIndex ^= 1;
            }
        }

        /// <summary>
        /// Asks the device for the caller's access rights, making up to five attempts. A 401 or 403
        /// stops the retries at once and returns a default SV2UserPrivileges. A null return means
        /// every attempt got an empty response or a web error other than 401 or 403. Exceptions
        /// other than WebServiceException and WebException are not caught and reach the caller.
        /// </summary>
        private async Task<SV2UserPrivileges> GetUserPrivilegesNoValidationAsync(string uuid, UnitUri uri, Credentials credentials, CancellationToken cancelToken)
        {
            var doRetry = false;
            // Five attempts with a 250 ms pause between them gives at most four pauses, about one
            // second of waiting on top of the request times.
            var retryCount = 5;
            SV2UserPrivileges userPrivileges = null;

            do
            {
                try
                {
                    Log.Info($"GetUserPrivilegesAsync: Validation of user access on device {uuid ?? UnknownUuid} at {uri?.Primary?.Host ?? UnknownUri}.");
                    var response = await SendRequestAsync<RetrieveUserAccessResponse>(
                        new RetrieveUserAccessRequest(),
                        "GET",
                        uri,
                        credentials,
                        cancelToken).ConfigureAwait(false);

                    // A null response is not final. It is logged below and counts as one failed
                    // attempt.
                    if (response != null)
                    {
                        Log.Info($"GetUserPrivilegesAsync: User granted permission to do this operation on device {uuid ?? UnknownUuid} at {uri?.Primary?.Host ?? UnknownUri}.");
                        // The user name comes from the supplied credentials, not from the device;
                        // only the admin flags and authorization come from the response.
                        userPrivileges = new SV2UserPrivileges(new User { Name = credentials.UserName, IsAdmin = response.IsAdmin,  IsDefaultAdmin = response.IsDefaultAdmin }, response.IsAuthorized);
                        break;
                    }
                    Log.Warn($"GetUserPrivilegesAsync: {string.Format(RequestMessageWebResponseEmptyFormat, uuid, uri.Primary.Host)}");
                }
                catch (Exception ex) when (ex is WebServiceException || ex is WebException)
                {
                    if (ex is WebServiceException webServiceException)
                    {
                        // Authentication and permission failures are final, because repeating the
                        // same credentials would get the same answer. Any other status code falls
                        // through to the retry logic.
                        if (webServiceException.StatusCode == 401 ||
                            webServiceException.StatusCode == 403)
                        {
                            // The LDAP invalid-credential code is the only case that also triggers
                            // ValidateCredentials; other 401 or 403 replies are only logged as
                            // permission denied.
                            if (webServiceException.ErrorMessage == InvalidCredentialLdapCode)
                            {
                                Log.Warn($"GetUserPrivilegesAsync: {string.Format(RequestMessageAuthenticationFailedFormat, uuid, uri.Primary.Host)}");
                                ValidateCredentials();
                            }
                            else
                            {
                                Log.Warn($"GetUserPrivilegesAsync: {string.Format(RequestMessageAuthenticationPermissionDeniedFormat, uuid, uri.Primary.Host)}");
                            }
                            // A non-null default object, rather than null, tells the caller the
                            // device answered but refused access. The loop condition treats it as
                            // done.
                            userPrivileges = new SV2UserPrivileges();
                            break;
                        }
                    }
                    else if (ex is WebException webException)
                    {
                        // This branch repeats the WebServiceException checks for WebException,
                        // using the HTTP status code and status description. A WebException with
                        // no HttpWebResponse, such as a connection failure, is retried.
                        if (webException.Response is HttpWebResponse response)
                        {
                            if (response.StatusCode == HttpStatusCode.Unauthorized ||
                                response.StatusCode == HttpStatusCode.Forbidden)
                            {
                                if (response.StatusDescription == InvalidCredentialLdapCode)
                                {
                                    Log.Warn($"GetUserPrivilegesAsync: {string.Format(RequestMessageAuthenticationFailedFormat, uuid, uri.Primary.Host)}");
                                    ValidateCredentials();
                                }
                                else
                                {
                                    Log.Warn($"GetUserPrivilegesAsync: {string.Format(RequestMessageAuthenticationPermissionDeniedFormat, uuid, uri.Primary.Host)}");
                                }
                                userPrivileges = new SV2UserPrivileges();
                                break;
                            }
                        }
                    }
                }

                // Every attempt reduces the count, whether it ended with a null response or a
                // retryable exception.
                retryCount--;
                // Retries stop as soon as privileges are set. The count test caps the total at
                // five attempts.
                doRetry = retryCount > 0 && userPrivileges == null;

                if (doRetry)
                {
                    // No pause after the last attempt. This delay does not observe cancelToken, so
                    // cancellation takes effect at the next request.
                    await Task.Delay(TimeSpan.FromMilliseconds(250)).ConfigureAwait(false);
                }
            } while (doRetry);

            // Reached only when all attempts failed without a 401 or 403. The null return is
            // passed on to the caller.
            if (userPrivileges == null)
            {
                Log.Warn($"GetUserPrivilegesAsync: {string.Format(RequestMessageWebServiceCallFailedFormat, uuid, uri.Primary.Host)}");
            }

            return userPrivileges;
        }

        /// <summary>
        /// Sends the given settings to the device with PUT and returns the result together with a
        /// unit snapshot. The snapshot is null whenever the result is not a success.
        /// </summary>
        private async Task<Tuple<Result, UnitSnapshot>> SetSettingsNoValidationAsync(string uuid, UnitUri uri, string urn, Solnerel.Types.CommonSettings commonSettings, Solnerel.Types.RxSettings receiverSettings, Solnerel.Types.TxSettings transmitterSettings, CancellationToken cancelToken)
        {
            Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{uuid}{Log.Separator}Sending context");
            Tuple<Result, UnitSnapshot> result = null;

            var credentials = Credentials;
            Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{uuid}{Log.Separator}Calling PutAsync");
            // The settings are deep-cloned so the request does not share objects with the caller.
            // A null section stays null and is sent as absent.
            var request = new UpdateSettings
            {
                CommonSettings = commonSettings?.DeepClone() as Solnerel.Types.CommonSettings,
                RxSettings = receiverSettings?.DeepClone() as Solnerel.Types.RxSettings,
                TxSettings = transmitterSettings?.DeepClone() as Solnerel.Types.TxSettings
            };
            UpdateSettingsResponse response;

            try
            {
                response = await SendRequestAsync<UpdateSettingsResponse>(request, "PUT", uri, credentials, cancelToken).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException)
            {
                // Web-level failures are turned into a Result by WebExceptionsHandler instead of
                // being thrown. Other exception types still reach the caller.
                return new Tuple<Result, UnitSnapshot>(WebExceptionsHandler(ex, nameof(SetSettingsNoValidationAsync)), null);
            }

            if (response != null)
            {
                if (response.Result.IsSuccess)
                {
                    // Only a non-null context is passed to unitsMonitor, so the monitored state is
                    // updated from what the device reports as applied.
                    if (response.Context != null)
                    {
                        var unitSnapshot = await unitsMonitor.NotifySettingsAppliedAsync(uuid, uri, response.Context).ConfigureAwait(false);
                        // When unitsMonitor returns null, a minimal snapshot is built locally. It
                        // is marked Responsive with an unspecified device type and holds the
                        // returned context, so the caller still gets a snapshot on success.
                        if (unitSnapshot != null)
                        {
                            result = new Tuple<Result, UnitSnapshot>(response.Result, unitSnapshot.AsUnitSnapshot());
                        }
                        else
                        {
                            var editableUnitSnapshot = new EditableUnitSnapshot(urn, uuid, false, uri, UnitResponsiveness.Responsive, null, DeviceType.Unspecified, response.Context, null, string.Empty, string.Empty);
                            result = new Tuple<Result, UnitSnapshot>(response.Result, editableUnitSnapshot.AsUnitSnapshot());
                        }
                    }
                    else
                    {
                        // The PUT succeeded but no context came back, so the snapshot carries no
                        // context.
                        Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{uuid}{Log.Separator}PutAsync completed with a null Context");
                        var editableUnitSnapshot = new EditableUnitSnapshot(urn, uuid, false, uri, UnitResponsiveness.Responsive, null, DeviceType.Unspecified, null, null, string.Empty, string.Empty);
                        result = new Tuple<Result, UnitSnapshot>(response.Result, editableUnitSnapshot.AsUnitSnapshot());
                    }
                }
                else
                {
                    Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{uuid}{Log.Separator}PutAsync completed with failure {response.Result}");
                    result = new Tuple<Result, UnitSnapshot>(response.Result, null);
                }
            }
            else
            {
                Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{uuid}{Log.Separator}PutAsync completed with a null response");
                // A null response is reported as an expired timeout, with the operation named
                // SetSettingsAsync for the caller.
                result = new Tuple<Result, UnitSnapshot>(new Result(ResultValue.RemoteOperationTimeOutExpired, nameof(SetSettingsAsync), string.Format(RequestMessageWebResponseEmptyFormat, uuid, uri.Primary.Host)), null);
            }

            Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{uuid}{Log.Separator}PutAsync completed");

            return result;
        }

        /// <summary>
        /// Returns thumbnails keyed by port index, or null on a web error or an empty response.
        /// Callers cannot tell these two cases apart. A null timeout is passed through to
        /// SendRequestAsync unchanged.
        /// </summary>
        private async Task<Dictionary<int, ImageFileContent>> GetThumbnailsNoValidationAsync(UnitUri uri, CancellationToken cancelToken, TimeSpan? timeout = null)
        {
            var credentials = Credentials;
            RetrieveAllThumbnailsResponse response;
            try
            {
                response = await SendRequestAsync<RetrieveAllThumbnailsResponse>(new RetrieveAllThumbnailsRequest(), "GET", uri, credentials, cancelToken, timeout).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException)
            {
                // Web failures are absorbed here; only other exception types propagate.
                return null;
            }

            return response?.ThumbnailsByPortIndex;
        }

        /// <summary>
        /// Synchronous counterpart of GetThumbnailsNoValidationAsync, with the same null-on-failure
        /// rule.
        /// </summary>
        private Dictionary<int, ImageFileContent> GetThumbnailsNoValidation(UnitUri uri, TimeSpan? timeout = null)
        {
            var credentials = Credentials;
            RetrieveAllThumbnailsResponse response;
            try
            {
                response = SendRequest<RetrieveAllThumbnailsResponse>(new RetrieveAllThumbnailsRequest(), "GET", uri, credentials, timeout);
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException)
            {
                return null;
            }

            return response?.ThumbnailsByPortIndex;
        }

        /// <summary>
        /// Asks the device to reboot with POST. It returns the device's result, a timeout result
        /// when the response is null, or the mapped result of a web error.
        /// </summary>
        private async Task<Result> RebootNoValidationAsync(string uuid, UnitUri uri, CancellationToken cancelToken)
        {
            Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{uuid}{Log.Separator}Rebooting the unit");

            Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{uuid}{Log.Separator}Calling PostAsync");
            try
            {
                var response = await SendRequestAsync<ResultResponse>(
                    new RebootRequest(),
                    "POST",
                    uri,
                    Credentials,
                    cancelToken).ConfigureAwait(false);
                Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{uuid}{Log.Separator}PostAsync completed");

                if (response != null)
                {
                    return response.Result;
                }

                // A missing response is reported as a timeout, under the name RebootAsync.
                return new Result(ResultValue.RemoteOperationTimeOutExpired, nameof(RebootAsync), string.Format(RequestMessageWebResponseEmptyFormat, uuid, uri.Primary.Host));
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException)
            {
                return WebExceptionsHandler(ex, nameof(RebootNoValidationAsync));
            }
        }

        /// <summary>
        /// Sends a magic packet for the given MAC address to the unit's primary host.
        /// PhysicalAddress.Parse and IPAddress.Parse throw on malformed input, so the MAC text must
        /// parse and uri.Primary.Host must be a literal IP address, not a host name.
        /// </summary>
        private async Task SendWakeOnLanNoValidationAsync(string physicalAddress, UnitUri uri, string uuid, bool broadcast = false)
        {
            Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{uuid}{Log.Separator}Sending magic packet to the unit");
            var physicalAddressBytes = PhysicalAddress.Parse(physicalAddress);
            var ipAddress = IPAddress.Parse(uri.Primary.Host);
            await UnitWakeOnLAN.WakeUpAsync(physicalAddressBytes, ipAddress, broadcast).ConfigureAwait(false);
        }

        /// <summary>
        /// Request network bandwidth test
        /// </summary>
        /// <param name="uri">URI of the receiving unit</param>
        /// <param name="uuid">Unique identifier of the receiving unit</param>
        /// <param name="isServer">whether the unit acts as the server of the test</param>
        /// <param name="serverAddress">address of the test server</param>
        /// <param name="maxBandwidthToTest">maximum bandwidth to test, in MB/s</param>
        /// <param name="cancelToken">Reference to a <see cref="CancellationToken"/> that is used to interrupt the request</param>
        private async Task<Result> StartNetworkBandwidthNoValidationTest(UnitUri uri, string uuid, bool isServer, string serverAddress, int maxBandwidthToTest, CancellationToken cancelToken)
        {
            Log.Debug(
                $"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{uuid}{Log.Separator}{$"Requesting network bandwidth test start to {uuid} at {uri} as {(isServer ? "server" : "client")} up to {maxBandwidthToTest}MB/s"}");

            var credentials = Credentials;

            // The server flag, the server address and the limit in MB/s are passed to the device
            // exactly as given.
            var request = new NetworkBandwidthTestRequest()
            {
                IsServer = isServer,
                ServerAddress = serverAddress,
                MaximumBandwidth = maxBandwidthToTest
            };

            try
            {
                var response = await SendRequestAsync<ResultResponse>(request, "PUT", uri,
                    credentials, cancelToken).ConfigureAwait(false);

                if (response != null)
                {
                    Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{uuid}{Log.Separator}PutAsync completed");
                    // A failed result is logged as a warning but still returned unchanged, so the
                    // caller decides what to do.
                    if (!response.Result.IsSuccess)
                    {
                        Log.Warn($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{uuid}{Log.Separator}" +
                            $" PutAsync StartNetworkBandwidthTest to this device failed: {response}."
                        );
                    }
                    // Returned whether or not it succeeded; only a null response or a web error
                    // produces a locally built result.
                    return response.Result;
                }
                else
                    return new Result(ResultValue.RemoteOperationTimeOutExpired, nameof(StartNetworkBandwidthTest), string.Format(RequestMessageWebResponseEmptyFormat, uuid, uri.Primary.Host));
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException)
            {
                return WebExceptionsHandler(ex, nameof(StartNetworkBandwidthNoValidationTest));
            }
        }

        #endregion
    }
}
