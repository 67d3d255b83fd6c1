using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using KVMClient.Internal;
using Solnerel.Types;
using NLog;
using ServiceStack;

namespace KVMClient
{
    /// <summary>Represents controller for SNAP V2/V3 receivers and transmitters.</summary>
    /// <remarks><para>SV2Controller facilitates extensive manipulation of a V2 receiver/transmitter.</para></remarks>
    public sealed partial class SV2Controller
    {
        /// <summary><para>Switches a receiver to currently running stream of StreamLive channel of a transmitter.</para></summary>
        /// <remarks><para>This function is deprecated and is going to be removed in the future.</para></remarks>
        /// <param name="receiverUuid"><para>Universal Unique Identifier of SNAP Receiver.</para></param>
        /// <param name="receiverUri"><para>Device URL of SNAP Receiver.</para></param>
        /// <param name="transmitterUuid"><para>Universal Unique Identifier of SNAP transmitter.</para></param>
        /// <param name="transmitterUri"><para>Device URL of SNAP transmitter.</para></param>
        /// <param name="cancelToken"><para>Token that may be used to cancel this task after execution.</para></param>
        /// <returns><para><see cref="Task{TResult}"/> instance that represents asynchronous execution of this operation task, bound to <see cref="Result"/>.</para></returns>
        /// <exception cref="ArgumentException"><para>Thrown when <paramref name="receiverUuid"/> is null, empty or contains only whitespaces.</para>
        /// <para>- or -</para>
        /// <para>Thrown when <paramref name="transmitterUuid"/> is null, empty or contains only whitespaces.</para></exception>
        /// <exception cref="ArgumentNullException"><para>Thrown when <paramref name="receiverUri"/> is a null reference (Nothing in Visual Basic).</para>
        /// <para>- or -</para>
        /// <para>Thrown when <paramref name="transmitterUri"/> is a null reference (Nothing in Visual Basic).</para></exception>
        [Obsolete("SwitchToTxAsync is deprecated, please use SwitchAsync instead.")]
        public Task<Result> SwitchToTxAsync(String receiverUuid, Uri receiverUri, String transmitterUuid, Uri transmitterUri, CancellationToken cancelToken)
        {
            if (String.IsNullOrWhiteSpace(receiverUuid))
            {
                const String message = "receiverUuid is null, empty or contains only whitespaces";
                Log.Error($"SwitchToTxAsync: {message}; unable to proceed with requested operation");
                throw new ArgumentException(message, nameof(receiverUuid));
            }
            if (receiverUri == null)
            {
                const String message = "receiverUri is null";
                Log.Error($"SwitchToTxAsync: {message}; unable to proceed with requested operation");
                throw new ArgumentNullException(nameof(receiverUri));
            }
            if (String.IsNullOrWhiteSpace(transmitterUuid))
            {
                const String message = "transmitterUuid is null, empty or contains only whitespaces";
                Log.Error($"SwitchToTxAsync: {message}; unable to proceed with requested operation");
                throw new ArgumentException(message, nameof(transmitterUuid));
            }
            if (transmitterUri == null)
            {
                const String message = "transmitterUri is null";
                Log.Error($"SwitchToTxAsync: {message}; unable to proceed with requested operation");
                throw new ArgumentNullException(nameof(transmitterUri));
            }
            // Both plain Uris are wrapped in UnitUri only after the null checks, so a null address
            // is reported as ArgumentNullException under its own parameter name.
            return this.SwitchToTxNoValidationAsync(receiverUuid, new UnitUri(receiverUri), transmitterUuid, new UnitUri(transmitterUri), cancelToken);
        }

        /// <summary><para>Switches a receiver to currently running stream of specified source.</para></summary>
        /// <param name="receiverUuid"><para>Universal Unique Identifier of SNAP Receiver.</para></param>
        /// <param name="receiverUri"><para>Device URL of SNAP Receiver.</para></param>
        /// <param name="connectionId"><para>Identification of the source receiver will be connected to.</para></param>
        /// <param name="cancelToken"><para>Token that may be used to cancel this task after execution.</para></param>
        /// <returns><para><see cref="Task{TResult}"/> instance that represents asynchronous execution of this operation task, bound to <see cref="Result"/>.</para></returns>
        /// <exception cref="ArgumentException"><para>Thrown when <paramref name="receiverUuid"/> is null, empty or contains only whitespaces.</para>
        /// <para>- or -</para>
        /// <para>Thrown when <paramref name="connectionId"/> is null, empty or contains only whitespaces.</para></exception>
        /// <exception cref="ArgumentNullException"><para>Thrown when <paramref name="receiverUri"/> is a null reference (Nothing in Visual Basic).</para></exception>
        public Task<Result> SwitchAsync(String receiverUuid, UnitUri receiverUri, String connectionId, CancellationToken cancelToken)
        {
            if (String.IsNullOrWhiteSpace(receiverUuid))
            {
                const String message = "receiverUuid is null, empty or contains only whitespaces";
                Log.Error($"SwitchAsync: {message}; unable to proceed with requested operation");
                throw new ArgumentException(message, nameof(receiverUuid));
            }
            if (receiverUri == null)
            {
                const String message = "receiverUri is null";
                Log.Error($"SwitchAsync: {message}; unable to proceed with requested operation");
                throw new ArgumentNullException(nameof(receiverUri));
            }
            if (String.IsNullOrWhiteSpace(connectionId))
            {
                const String message = "connectionId is null, empty or contains only whitespaces";
                Log.Error($"SwitchAsync: {message}; unable to proceed with requested operation");
                throw new ArgumentException(message, nameof(connectionId));
            }
            return this.SwitchNoValidationAsync(receiverUuid, receiverUri,  connectionId, cancelToken);
        }

        /// <summary><para>Switches a receiver to currently running stream of specified source.</para></summary>
        /// <param name="receiverUuid"><para>Universal Unique Identifier of SNAP Receiver.</para></param>
        /// <param name="receiverUri"><para>Device URL of SNAP Receiver.</para></param>
        /// <param name="connectionId"><para>Identification of the source receiver will be connected to.</para></param>
        /// <param name="cancelToken"><para>Token that may be used to cancel this task after execution.</para></param>
        /// <returns><para><see cref="Task{TResult}"/> instance that represents asynchronous execution of this operation task, bound to <see cref="Result"/>.</para></returns>
        /// <exception cref="ArgumentException"><para>Thrown when <paramref name="receiverUuid"/> is null, empty or contains only whitespaces.</para>
        /// <para>- or -</para>
        /// <para>Thrown when <paramref name="connectionId"/> is null, empty or contains only whitespaces.</para></exception>
        /// <exception cref="ArgumentNullException"><para>Thrown when <paramref name="receiverUri"/> is a null reference (Nothing in Visual Basic).</para></exception>
        public Task<Result> SwitchAsync(String receiverUuid, Uri receiverUri, String connectionId, CancellationToken cancelToken)
        {
            // receiverUri is wrapped before any check runs. What a null address does depends on
            // the UnitUri constructor, and may not be the documented ArgumentNullException.
            return this.SwitchAsync(receiverUuid, new UnitUri(receiverUri), connectionId, cancelToken);
        }

        /// <summary><para>Disconnects a receiver from currently running stream identified by connection ID.</para></summary>
        /// <remarks><para>This function is deprecated and is going to be removed in the future.</para></remarks>
        /// <param name="receiverUuid"><para>Universal Unique Identifier of SNAP Receiver.</para></param>
        /// <param name="receiverUri"><para>Device URL of SNAP Receiver.</para></param>
        /// <param name="transmitterUuid"><para>Universal Unique Identifier of SNAP transmitter.</para></param>
        /// <param name="transmitterUri"><para>Device URL of SNAP transmitter.</para></param>
        /// <param name="cancelToken"><para>Token that may be used to cancel this task after execution.</para></param>
        /// <returns><para><see cref="Task{TResult}"/> instance that represents asynchronous execution of this operation task, bound to <see cref="Result"/>.</para></returns>
        [Obsolete("DisconnectFromTxAsync is deprecated, please use DisconnectAsync instead.")]
        public Task<Result> DisconnectFromTxAsync(String receiverUuid, Uri receiverUri, String transmitterUuid, Uri transmitterUri, CancellationToken cancelToken)
        {
            if (String.IsNullOrWhiteSpace(receiverUuid))
            {
                const String message = "receiverUuid is null, empty or contains only whitespaces";
                Log.Error($"DisconnectFromTxAsync: {message}; unable to proceed with requested operation");
                throw new ArgumentException(message, nameof(receiverUuid));
            }
            if (receiverUri == null)
            {
                const String message = "receiverUri is null";
                Log.Error($"DisconnectFromTxAsync: {message}; unable to proceed with requested operation");
                throw new ArgumentNullException(nameof(receiverUri));
            }
            if (String.IsNullOrWhiteSpace(transmitterUuid))
            {
                const String message = "transmitterUuid is null, empty or contains only whitespaces";
                Log.Error($"DisconnectFromTxAsync: {message}; unable to proceed with requested operation");
                throw new ArgumentException(message, nameof(transmitterUuid));
            }
            if (transmitterUri == null)
            {
                const String message = "transmitterUri is null";
                Log.Error($"DisconnectFromTxAsync: {message}; unable to proceed with requested operation");
                throw new ArgumentNullException(nameof(transmitterUri));
            }
            // Validation runs first so that both plain Uris are known to be non-null before they
            // are wrapped.
            return this.DisconnectFromTxNoValidationAsync(receiverUuid, new UnitUri(receiverUri), transmitterUuid, new UnitUri(transmitterUri), cancelToken);
        }

        /// <summary>Disconnects a receiver from currently running stream of specified source.</summary>
        /// <param name="receiverUuid"><para>Universal Unique Identifier of SNAP Receiver.</para></param>
        /// <param name="receiverUri"><para>Device URL of SNAP Receiver.</para></param>
        /// <param name="connectionId"><para>Current stream identification of the receiver.</para></param>
        /// <param name="cancelToken"><para>Token that may be used to cancel this task after execution.</para></param>
        /// <returns><para><see cref="Task{TResult}"/> instance that represents asynchronous execution of this operation task, bound to <see cref="Result"/>.</para></returns>
        public Task<Result> DisconnectAsync(String receiverUuid, UnitUri receiverUri, String connectionId, CancellationToken cancelToken)
        {
            if (String.IsNullOrWhiteSpace(receiverUuid))
            {
                const String message = "receiverUuid is null, empty or contains only whitespaces";
                Log.Error($"DisconnectAsync: {message}; unable to proceed with requested operation");
                throw new ArgumentException(message, nameof(receiverUuid));
            }
            if (receiverUri == null)
            {
                const String message = "receiverUri is null";
                Log.Error($"DisconnectAsync: {message}; unable to proceed with requested operation");
                throw new ArgumentNullException(nameof(receiverUri));
            }
            // Whitespace-only IDs are rejected as well, despite the wording of the message. Unlike
            // SwitchAsync, this case throws ArgumentNullException rather than ArgumentException.
            if (String.IsNullOrWhiteSpace(connectionId))
            {
                const String message = "connectionId is null or empty";
                Log.Error($"DisconnectAsync: {message}; unable to proceed with requested operation");
                throw new ArgumentNullException(nameof(connectionId));
            }
            return this.DisconnectNoValidationAsync(receiverUuid, receiverUri, connectionId, cancelToken);
        }

        /// <summary>Disconnects a receiver from currently running stream of specified source.</summary>
        /// <param name="receiverUuid"><para>Universal Unique Identifier of SNAP Receiver.</para></param>
        /// <param name="receiverUri"><para>Device URL of SNAP Receiver.</para></param>
        /// <param name="connectionId"><para>Current stream identification of the receiver.</para></param>
        /// <param name="cancelToken"><para>Token that may be used to cancel this task after execution.</para></param>
        /// <returns><para><see cref="Task{TResult}"/> instance that represents asynchronous execution of this operation task, bound to <see cref="Result"/>.</para></returns>
        public Task<Result> DisconnectAsync(String receiverUuid, Uri receiverUri, String connectionId, CancellationToken cancelToken)
        {
            // The Uri is wrapped before the UnitUri overload validates anything. Null handling
            // depends on the UnitUri constructor.
            return this.DisconnectAsync(receiverUuid, new UnitUri(receiverUri), connectionId, cancelToken);
        }

        /// <summary><para>Enables the identification mode on a transmitter.</para></summary>
        /// <param name="transmitterUuid"><para>Universal Unique Identifier of SNAP transmitter.</para></param>
        /// <param name="transmitterUri"><para>Device URL of SNAP transmitter.</para></param>
        /// <param name="cancelToken"><para>Token that may be used to cancel this task after execution.</para></param>
        /// <returns><para><see cref="Task{TResult}"/> instance that represents asynchronous execution of this operation task, bound to <see cref="Result"/>.</para></returns>
        /// <exception cref="ArgumentException"><para>Thrown when <paramref name="transmitterUuid"/> is null, empty or contains only whitespaces.</para></exception>
        /// <exception cref="ArgumentNullException"><para>Thrown when <paramref name="transmitterUri"/> is a null reference (Nothing in Visual Basic).</para></exception>
        public Task<Result> EnableIdentificationModeAsync(String transmitterUuid, UnitUri transmitterUri, CancellationToken cancelToken)
        {
            if (String.IsNullOrWhiteSpace(transmitterUuid))
            {
                const String message = "transmitterUuid is null, empty or contains only whitespaces";
                Log.Error($"EnableIdentificationModeAsync: {message}; unable to proceed with requested operation");
                throw new ArgumentException(message, nameof(transmitterUuid));
            }
            if (transmitterUri == null)
            {
                const String message = "transmitterUri is null";
                Log.Error($"EnableIdentificationModeAsync: {message}; unable to proceed with requested operation");
                throw new ArgumentNullException(nameof(transmitterUri));
            }
            return this.EnableIdentificationModeNoValidationAsync(transmitterUuid, transmitterUri, cancelToken);
        }

        /// <summary><para>Enables the identification mode on a transmitter.</para></summary>
        /// <param name="transmitterUuid"><para>Universal Unique Identifier of SNAP transmitter.</para></param>
        /// <param name="transmitterUri"><para>Device URL of SNAP transmitter.</para></param>
        /// <param name="cancelToken"><para>Token that may be used to cancel this task after execution.</para></param>
        /// <returns><para><see cref="Task{TResult}"/> instance that represents asynchronous execution of this operation task, bound to <see cref="Result"/>.</para></returns>
        /// <exception cref="ArgumentException"><para>Thrown when <paramref name="transmitterUuid"/> is null, empty or contains only whitespaces.</para></exception>
        /// <exception cref="ArgumentNullException"><para>Thrown when <paramref name="transmitterUri"/> is a null reference (Nothing in Visual Basic).</para></exception>
        public Task<Result> EnableIdentificationModeAsync(String transmitterUuid, Uri transmitterUri, CancellationToken cancelToken)
        {
            // Wrapping happens before validation, so a null Uri reaches the UnitUri constructor
            // first.
            return this.EnableIdentificationModeAsync(transmitterUuid, new UnitUri(transmitterUri), cancelToken);
        }

        /// <summary>Updates the WAN Mode on the receiver</summary>
        /// <param name="rxUuid"><para>Universal Unique Identifier of SNAP Receiver.</para></param>
        /// <param name="rxUri"><para>Device URL of SNAP Receiver.</para></param>
        /// <param name= "enableWanMode"><para> Enable/Disable WAN Mode</para></param>
        /// <param name="cancelToken"><para>Token that may be used to cancel this task after execution.</para></param>
        /// <returns><para><see cref="Task{TResult}"/> instance that represents asynchronous execution of this operation task, bound to <see cref="Result"/>.</para></returns>
        /// <exception cref="ArgumentException"><para>Thrown when <paramref name="rxUuid"/> is null, empty or contains only whitespaces.</para></exception>
        /// <exception cref="ArgumentNullException"><para>Thrown when <paramref name="rxUri"/> is a null reference (Nothing in Visual Basic).</para></exception>
        public Task<Result> UpdateWanMode(string rxUuid, UnitUri rxUri, bool enableWanMode, CancellationToken cancelToken)
        {
            // Unlike the other entry points, this method logs nothing before throwing. Validation
            // failures here therefore leave no Log.Error entry.
            if (String.IsNullOrWhiteSpace(rxUuid))
            {
                throw new ArgumentException("rxUuid is null, empty or contains white spaces", nameof(rxUuid));
            }

            if (rxUri == null)
            {
                throw new ArgumentNullException(nameof(rxUri));
            }
            // enableWanMode is forwarded as given, so the same method both enables and disables
            // the mode.
            return this.UpdateWanModeNoValidationAsync(rxUuid, rxUri, enableWanMode, cancelToken);
        }

        /// <summary>Updates the WAN Mode on the receiver</summary>
        /// <param name="rxUuid"><para>Universal Unique Identifier of SNAP Receiver.</para></param>
        /// <param name="rxUri"><para>Device URL of SNAP Receiver.</para></param>
        /// <param name= "enableWanMode"><para> Enable/Disable WAN Mode</para></param>
        /// <param name="cancelToken"><para>Token that may be used to cancel this task after execution.</para></param>
        /// <returns><para><see cref="Task{TResult}"/> instance that represents asynchronous execution of this operation task, bound to <see cref="Result"/>.</para></returns>
        /// <exception cref="ArgumentException"><para>Thrown when <paramref name="rxUuid"/> is null, empty or contains only whitespaces.</para></exception>
        /// <exception cref="ArgumentNullException"><para>Thrown when <paramref name="rxUri"/> is a null reference (Nothing in Visual Basic).</para></exception>
        public Task<Result> UpdateWanMode(string rxUuid, Uri rxUri, bool enableWanMode, CancellationToken cancelToken)
        {
            // Wraps rxUri before the null check in the UnitUri overload runs.
            return this.UpdateWanMode(rxUuid, new UnitUri(rxUri), enableWanMode, cancelToken);
        }

        /// <summary><para>Disables the identification mode on a transmitter.</para></summary>
        /// <param name="transmitterUuid"><para>Universal Unique Identifier of SNAP transmitter.</para></param>
        /// <param name="transmitterUri"><para>Device URL of SNAP transmitter.</para></param>
        /// <param name="cancelToken"><para>Token that may be used to cancel this task after execution.</para></param>
        /// <returns><para><see cref="Task{TResult}"/> instance that represents asynchronous execution of this operation task, bound to <see cref="Result"/>.</para></returns>
        /// <exception cref="ArgumentException"><para>Thrown when <paramref name="transmitterUuid"/> is null, empty or contains only whitespaces.</para></exception>
        /// <exception cref="ArgumentNullException"><para>Thrown when <paramref name="transmitterUri"/> is a null reference (Nothing in Visual Basic).</para></exception>
        public Task<Result> DisableIdentificationModeAsync(String transmitterUuid, UnitUri transmitterUri, CancellationToken cancelToken)
        {
            if (String.IsNullOrWhiteSpace(transmitterUuid))
            {
                const String message = "transmitterUuid is null, empty or contains only whitespaces";
                Log.Error($"DisableIdentificationModeAsync: {message}; unable to proceed with requested operation");
                throw new ArgumentException(message, nameof(transmitterUuid));
            }
            if (transmitterUri == null)
            {
                const String message = "transmitterUri is null";
                Log.Error($"DisableIdentificationModeAsync: {message}; unable to proceed with requested operation");
                throw new ArgumentNullException(nameof(transmitterUri));
            }
            return this.DisableIdentificationModeNoValidationAsync(transmitterUuid, transmitterUri, cancelToken);
        }

        /// <summary><para>Disables the identification mode on a transmitter.</para></summary>
        /// <param name="transmitterUuid"><para>Universal Unique Identifier of SNAP transmitter.</para></param>
        /// <param name="transmitterUri"><para>Device URL of SNAP transmitter.</para></param>
        /// <param name="cancelToken"><para>Token that may be used to cancel this task after execution.</para></param>
        /// <returns><para><see cref="Task{TResult}"/> instance that represents asynchronous execution of this operation task, bound to <see cref="Result"/>.</para></returns>
        /// <exception cref="ArgumentException"><para>Thrown when <paramref name="transmitterUuid"/> is null, empty or contains only whitespaces.</para></exception>
        /// <exception cref="ArgumentNullException"><para>Thrown when <paramref name="transmitterUri"/> is a null reference (Nothing in Visual Basic).</para></exception>
        public Task<Result> DisableIdentificationModeAsync(String transmitterUuid, Uri transmitterUri, CancellationToken cancelToken)
        {
            // Wraps transmitterUri before the UnitUri overload can validate it.
            return this.DisableIdentificationModeAsync(transmitterUuid, new UnitUri(transmitterUri), cancelToken);
        }

        /// <summary><para>Retrieves the automatic login username for the online server on a SNAP Zero Client.</para></summary>
        /// <param name="uuid"><para>Universal Unique Identifier of SNAP Zero Client.</para></param>
        /// <param name="uri"><para>Device URL of SNAP Zero Client.</para></param>
        /// <param name="cancelToken"><para>Token that may be used to cancel this task after execution.</para></param>
        /// <returns><para><see cref="Task{TResult}"/> instance that represents asynchronous execution of this operation task, bound to <see cref="String"/>.</para></returns>
        /// <exception cref="ArgumentException"><para>Thrown when <paramref name="uuid"/> is null, empty or contains only whitespaces.</para></exception>
        /// <exception cref="ArgumentNullException"><para>Thrown when <paramref name="uri"/> is a null reference (Nothing in Visual Basic).</para></exception>
        public Task<String> GetAutomaticLoginUserNameAsync(String uuid, UnitUri uri, CancellationToken cancelToken)
        {
            // Falls back to the controller's own Credentials. If those are null or both fields are
            // blank, the overload it calls throws ArgumentException.
            return this.GetAutomaticLoginUserNameAsync(uuid, uri, this.Credentials, cancelToken);
        }

        /// <summary><para>Retrieves the automatic login username for the online server on a SNAP Zero Client.</para></summary>
        /// <param name="uuid"><para>Universal Unique Identifier of SNAP Zero Client.</para></param>
        /// <param name="uri"><para>Device URL of SNAP Zero Client.</para></param>
        /// <param name="cancelToken"><para>Token that may be used to cancel this task after execution.</para></param>
        /// <returns><para><see cref="Task{TResult}"/> instance that represents asynchronous execution of this operation task, bound to <see cref="String"/>.</para></returns>
        /// <exception cref="ArgumentException"><para>Thrown when <paramref name="uuid"/> is null, empty or contains only whitespaces.</para></exception>
        /// <exception cref="ArgumentNullException"><para>Thrown when <paramref name="uri"/> is a null reference (Nothing in Visual Basic).</para></exception>
        public Task<String> GetAutomaticLoginUserNameAsync(String uuid, Uri uri, CancellationToken cancelToken)
        {
            // Wraps uri before validation and passes the controller's own Credentials, which the
            // target overload then checks.
            return this.GetAutomaticLoginUserNameAsync(uuid, new UnitUri(uri), this.Credentials, cancelToken);
        }

        /// <summary><para>Retrieves the automatic login username for the online server on a SNAP Zero Client.</para></summary>
        /// <param name="uuid"><para>Universal Unique Identifier of SNAP Zero Client.</para></param>
        /// <param name="uri"><para>Device URL of SNAP Zero Client.</para></param>
        /// <param name="credentials"><para>A <see cref="Credentials"/> used to authenticate against the device.</para></param>
        /// <param name="cancelToken"><para>Token that may be used to cancel this task after execution.</para></param>
        /// <returns><para><see cref="Task{TResult}"/> instance that represents asynchronous execution of this operation task, bound to <see cref="String"/>.</para></returns>
        /// <exception cref="ArgumentException"><para>Thrown when <paramref name="uuid"/> is null, empty or contains only whitespaces.</para>
        /// <para>- or -</para>
        /// <para>Thrown when <paramref name="credentials"/> is null or incomplete.</para></exception>
        /// <exception cref="ArgumentNullException"><para>Thrown when <paramref name="uri"/> is a null reference (Nothing in Visual Basic).</para></exception>
        public Task<String> GetAutomaticLoginUserNameAsync(String uuid, UnitUri uri, Credentials credentials, CancellationToken cancelToken)
        {
            if (String.IsNullOrWhiteSpace(uuid))
            {
                const String message = "uuid is null, empty or contains only whitespaces";
                Log.Error($"GetAutomaticLoginUserNameAsync: {message}; unable to proceed with requested operation");
                throw new ArgumentException(message, nameof(uuid));
            }
            if (uri == null)
            {
                const String message = "uri is null";
                Log.Error($"GetAutomaticLoginUserNameAsync: {message}; unable to proceed with requested operation");
                throw new ArgumentNullException(nameof(uri));
            }
            // Credentials are rejected only when both UserName and Password are blank. A user name
            // with an empty password, or a password with no user name, passes this check.
            if (credentials == null || (String.IsNullOrWhiteSpace(credentials.UserName) && String.IsNullOrWhiteSpace(credentials.Password)))
            {
                const String message = "credentials is null or incomplete";
                Log.Error($"GetAutomaticLoginUserNameAsync: {message}; unable to proceed with requested operation");
                // The parameter name is passed as the message argument here, so the exception text
                // is just "credentials" and ParamName stays unset. The logged message carries the
                // fuller reason.
                throw new ArgumentException(nameof(credentials));
            }

            return this.GetAutomaticLoginUserNameNoValidationAsync(uuid, uri, credentials, cancelToken);
        }

        /// <summary><para>Retrieves the automatic login username for the online server on a SNAP Zero Client.</para></summary>
        /// <param name="uuid"><para>Universal Unique Identifier of SNAP Zero Client.</para></param>
        /// <param name="uri"><para>Device URL of SNAP Zero Client.</para></param>
        /// <param name="credentials"><para>A <see cref="Credentials"/> used to authenticate against the device.</para></param>
        /// <param name="cancelToken"><para>Token that may be used to cancel this task after execution.</para></param>
        /// <returns><para><see cref="Task{TResult}"/> instance that represents asynchronous execution of this operation task, bound to <see cref="String"/>.</para></returns>
        /// <exception cref="ArgumentException"><para>Thrown when <paramref name="uuid"/> is null, empty or contains only whitespaces.</para>
        /// <para>- or -</para>
        /// <para>Thrown when <paramref name="credentials"/> is null or incomplete.</para></exception>
        /// <exception cref="ArgumentNullException"><para>Thrown when <paramref name="uri"/> is a null reference (Nothing in Visual Basic).</para></exception>
        public Task<String> GetAutomaticLoginUserNameAsync(String uuid, Uri uri, Credentials credentials, CancellationToken cancelToken)
        {
            return this.GetAutomaticLoginUserNameAsync(uuid, new UnitUri(uri), credentials, cancelToken);
        }

        /// <summary><para>Sets the automatic login username for the online server on a SNAP Zero Client.</para></summary>
        /// <param name="uuid"><para>Universal Unique Identifier of SNAP Zero Client.</para></param>
        /// <param name="uri"><para>Device URL of SNAP Zero Client.</para></param>
        /// <param name="userNameForAutomaticLogin"><para>The username used for automatic login on the server side.</para></param>
        /// <param name="cancelToken"><para>Token that may be used to cancel this task after execution.</para></param>
        /// <returns><para><see cref="Task{TResult}"/> instance that represents asynchronous execution of this operation task, bound to <see cref="Tuple{T1, T2}"/>.</para></returns>
        /// <exception cref="ArgumentException"><para>Thrown when <paramref name="uuid"/> is null, empty or contains only whitespaces.</para></exception>
        /// <exception cref="ArgumentNullException"><para>Thrown when <paramref name="uri"/> is a null reference (Nothing in Visual Basic).</para></exception>
        public Task<Tuple<Result, String>> SetAutomaticLoginUserNameAsync(String uuid, UnitUri uri, String userNameForAutomaticLogin, CancellationToken cancelToken)
        {
            // Uses the controller's own Credentials. With the UnitUri overload taking credentials,
            // that value is never checked on this path.
            return SetAutomaticLoginUserNameAsync(uuid, uri, this.Credentials, userNameForAutomaticLogin, cancelToken);
        }

        /// <summary><para>Sets the automatic login username for the online server on a SNAP Zero Client.</para></summary>
        /// <param name="uuid"><para>Universal Unique Identifier of SNAP Zero Client.</para></param>
        /// <param name="uri"><para>Device URL of SNAP Zero Client.</para></param>
        /// <param name="userNameForAutomaticLogin"><para>The username used for automatic login on the server side.</para></param>
        /// <param name="cancelToken"><para>Token that may be used to cancel this task after execution.</para></param>
        /// <returns><para><see cref="Task{TResult}"/> instance that represents asynchronous execution of this operation task, bound to <see cref="Tuple{T1, T2}"/>.</para></returns>
        /// <exception cref="ArgumentException"><para>Thrown when <paramref name="uuid"/> is null, empty or contains only whitespaces.</para></exception>
        /// <exception cref="ArgumentNullException"><para>Thrown when <paramref name="uri"/> is a null reference (Nothing in Visual Basic).</para></exception>
        public Task<Tuple<Result, String>> SetAutomaticLoginUserNameAsync(String uuid, Uri uri, String userNameForAutomaticLogin, CancellationToken cancelToken)
        {
            // Wraps uri and uses the controller's own Credentials, which are never checked on this
            // path.
            return this.SetAutomaticLoginUserNameAsync(uuid, new UnitUri(uri), this.Credentials, userNameForAutomaticLogin, cancelToken);
        }

        /// <summary><para>Sets the automatic login username for the online server on a SNAP Zero Client.</para></summary>
        /// <param name="uuid"><para>Universal Unique Identifier of SNAP Zero Client.</para></param>
        /// <param name="uri"><para>Device URL of SNAP Zero Client.</para></param>
        /// <param name="credentials"><para>A <see cref="Credentials"/> used to authenticate against the device.</para></param>
        /// <param name="userNameForAutomaticLogin"><para>The username used for automatic login on the server side.</para></param>
        /// <param name="cancelToken"><para>Token that may be used to cancel this task after execution.</para></param>
        /// <returns><para><see cref="Task{TResult}"/> instance that represents asynchronous execution of this operation task, bound to <see cref="Tuple{T1, T2}"/>.</para></returns>
        /// <exception cref="ArgumentException"><para>Thrown when <paramref name="uuid"/> is null, empty or contains only whitespaces.</para></exception>
        /// <exception cref="ArgumentNullException"><para>Thrown when <paramref name="uri"/> is a null reference (Nothing in Visual Basic).</para></exception>
        public Task<Tuple<Result, String>> SetAutomaticLoginUserNameAsync(String uuid, UnitUri uri, Credentials credentials, String userNameForAutomaticLogin, CancellationToken cancelToken)
        {
            if (String.IsNullOrWhiteSpace(uuid))
            {
                const String message = "uuid is null, empty or contains only whitespaces";
                Log.Error($"SetAutomaticLoginUserNameAsync: {message}; unable to proceed with requested operation");
                throw new ArgumentException(message, nameof(uuid));
            }
            if (uri == null)
            {
                const String message = "uri is null";
                Log.Error($"SetAutomaticLoginUserNameAsync: {message}; unable to proceed with requested operation");
                throw new ArgumentNullException(nameof(uri));
            }

            // Credentials and userNameForAutomaticLogin are not checked here, unlike in the
            // getter. A null or empty value for either goes straight to the unvalidated
            // implementation.
            return this.SetAutomaticLoginUserNameNoValidationAsync(uuid, uri, credentials, userNameForAutomaticLogin, cancelToken);
        }

        /// <summary><para>Sets the automatic login username for the online server on a SNAP Zero Client.</para></summary>
        /// <param name="uuid"><para>Universal Unique Identifier of SNAP Zero Client.</para></param>
        /// <param name="uri"><para>Device URL of SNAP Zero Client.</para></param>
        /// <param name="credentials"><para>A <see cref="Credentials"/> used to authenticate against the device.</para></param>
        /// <param name="userNameForAutomaticLogin"><para>The username used for automatic login on the server side.</para></param>
        /// <param name="cancelToken"><para>Token that may be used to cancel this task after execution.</para></param>
        /// <returns><para><see cref="Task{TResult}"/> instance that represents asynchronous execution of this operation task, bound to <see cref="Tuple{T1, T2}"/>.</para></returns>
        /// <exception cref="ArgumentException"><para>Thrown when <paramref name="uuid"/> is null, empty or contains only whitespaces.</para></exception>
        /// <exception cref="ArgumentNullException"><para>Thrown when <paramref name="uri"/> is a null reference (Nothing in Visual Basic).</para></exception>
        public Task<Tuple<Result, String>> SetAutomaticLoginUserNameAsync(String uuid, Uri uri, Credentials credentials, String userNameForAutomaticLogin, CancellationToken cancelToken)
        {
            return this.SetAutomaticLoginUserNameAsync(uuid, new UnitUri(uri), credentials, userNameForAutomaticLogin, cancelToken);
        }

        /// <summary><para>Gets the fixed EDID settings for all Display Ports of a receiver or zero client.</para></summary>
        /// <param name="uuid"><para>Universal Unique Identifier of SNAP Receiver.</para></param>
        /// <param name="uri"><para>Device URL of SNAP Receiver.</para></param>
        /// <param name="cancelToken"><para>Token that may be used to cancel this task after execution.</para></param>
        /// <returns><para><see cref="Task{TResult}"/> instance that represents asynchronous execution of this operation task, bound to <see cref="Dictionary{TKey,TValue}"/>.</para></returns>
        /// <exception cref="ArgumentException"><para>Thrown when <paramref name="uuid"/> is null, empty or contains only whitespaces.</para></exception>
        /// <exception cref="ArgumentNullException"><para>Thrown when <paramref name="uri"/> is a null reference (Nothing in Visual Basic).</para></exception>
        public Task<Dictionary<int, EdidSettings>> GetFixedEdidSettingsAsync(String uuid, UnitUri uri, CancellationToken cancelToken)
        {
            // Falls back to the controller's own Credentials, which the called overload checks and
            // rejects if both fields are blank.
            return this.GetFixedEdidSettingsAsync(uuid, uri, this.Credentials, cancelToken);
        }

        /// <summary><para>Gets the fixed EDID settings for all Display Ports of a receiver or zero client.</para></summary>
        /// <param name="uuid"><para>Universal Unique Identifier of SNAP Receiver.</para></param>
        /// <param name="uri"><para>Device URL of SNAP Receiver.</para></param>
        /// <param name="cancelToken"><para>Token that may be used to cancel this task after execution.</para></param>
        /// <returns><para><see cref="Task{TResult}"/> instance that represents asynchronous execution of this operation task, bound to <see cref="Dictionary{TKey,TValue}"/>.</para></returns>
        /// <exception cref="ArgumentException"><para>Thrown when <paramref name="uuid"/> is null, empty or contains only whitespaces.</para></exception>
        /// <exception cref="ArgumentNullException"><para>Thrown when <paramref name="uri"/> is a null reference (Nothing in Visual Basic).</para></exception>
        public Task<Dictionary<int, EdidSettings>> GetFixedEdidSettingsAsync(String uuid, Uri uri, CancellationToken cancelToken)
        {
            // Wraps uri and uses the controller's own Credentials, which are checked downstream.
            return this.GetFixedEdidSettingsAsync(uuid, new UnitUri(uri), this.Credentials, cancelToken);
        }

        /// <summary><para>Gets the fixed EDID settings for all Display Ports of a receiver or zero client.</para></summary>
        /// <param name="uuid"><para>Universal Unique Identifier of SNAP Receiver.</para></param>
        /// <param name="uri"><para>Device URL of SNAP Receiver.</para></param>
        /// <param name="credentials"><para>A <see cref="Credentials"/> used to authenticate against the device.</para></param>
        /// <param name="cancelToken"><para>Token that may be used to cancel this task after execution.</para></param>
        /// <returns><para><see cref="Task{TResult}"/> instance that represents asynchronous execution of this operation task, bound to <see cref="Dictionary{TKey,TValue}"/>.</para></returns>
        /// <exception cref="ArgumentException"><para>Thrown when <paramref name="uuid"/> is null, empty or contains only whitespaces.</para>
        /// <para>- or -</para>
        /// <para>Thrown when <paramref name="credentials"/> is null or incomplete.</para></exception>
        /// <exception cref="ArgumentNullException"><para>Thrown when <paramref name="uri"/> is a null reference (Nothing in Visual Basic).</para></exception>
        public Task<Dictionary<int, EdidSettings>> GetFixedEdidSettingsAsync(String uuid, UnitUri uri, Credentials credentials, CancellationToken cancelToken)
        {
            if (String.IsNullOrWhiteSpace(uuid))
            {
                const String message = "uuid is null, empty or contains only whitespaces";
                Log.Error($"GetFixedEdidSettingsAsync: {message}; unable to proceed with requested operation");
                throw new ArgumentException(message, nameof(uuid));
            }
            if (uri == null)
            {
                const String message = "uri is null";
                Log.Error($"GetFixedEdidSettingsAsync: {message}; unable to proceed with requested operation");
                throw new ArgumentNullException(nameof(uri));
            }
            // Credentials are rejected only when both UserName and Password are blank. A single
            // filled field is accepted.
            if (credentials == null || (String.IsNullOrWhiteSpace(credentials.UserName) && String.IsNullOrWhiteSpace(credentials.Password)))
            {
                const String message = "credentials is null or incomplete";
                Log.Error($"GetFixedEdidSettingsAsync: {message}; unable to proceed with requested operation");
                throw new ArgumentException(nameof(credentials));
            }

            return this.GetFixedEdidSettingsNoValidationAsync(uuid, uri, credentials, cancelToken);
        }

        /// <summary><para>Gets the fixed EDID settings for all Display Ports of a receiver or zero client.</para></summary>
        /// <param name="uuid"><para>Universal Unique Identifier of SNAP Receiver.</para></param>
        /// <param name="uri"><para>Device URL of SNAP Receiver.</para></param>
        /// <param name="credentials"><para>A <see cref="Credentials"/> used to authenticate against the device.</para></param>
        /// <param name="cancelToken"><para>Token that may be used to cancel this task after execution.</para></param>
        /// <returns><para><see cref="Task{TResult}"/> instance that represents asynchronous execution of this operation task, bound to <see cref="Dictionary{TKey,TValue}"/>.</para></returns>
        /// <exception cref="ArgumentException"><para>Thrown when <paramref name="uuid"/> is null, empty or contains only whitespaces.</para>
        /// <para>- or -</para>
        /// <para>Thrown when <paramref name="credentials"/> is null or incomplete.</para></exception>
        /// <exception cref="ArgumentNullException"><para>Thrown when <paramref name="uri"/> is a null reference (Nothing in Visual Basic).</para></exception>
        public Task<Dictionary<int, EdidSettings>> GetFixedEdidSettingsAsync(String uuid, Uri uri, Credentials credentials, CancellationToken cancelToken)
        {
            return this.GetFixedEdidSettingsAsync(uuid, new UnitUri(uri), credentials, cancelToken);
        }

        /// <summary><para>Sets the fixed EDID settings for all Display Ports of a receiver or zero client.</para></summary>
        /// <param name="uuid"><para>Universal Unique Identifier of SNAP Receiver.</para></param>
        /// <param name="uri"><para>Device URL of SNAP Receiver.</para></param>
        /// <param name="edidByDisplayPortIndex"><para>An <see cref="Dictionary{TKey,TValue}"/> of <see cref="EdidSettings"/> objects
        /// that represent the desired EDID settings for each Display Port. The keys of the array match the Display Port index.</para></param>
        /// <param name="cancelToken"><para>Token that may be used to cancel this task after execution.</para></param>
        /// <returns><para><see cref="Task{TResult}"/> instance that represents asynchronous execution of this operation task, bound to <see cref="AggregateResult"/>.</para></returns>
        /// <exception cref="ArgumentException">Thrown when <paramref name="uuid"/> is null, empty or contains only whitespaces.</exception>
        /// <exception cref="ArgumentNullException"><para>Thrown when <paramref name="uri"/> is a null reference (Nothing in Visual Basic).</para></exception>
        public Task<AggregateResult> SetFixedEdidSettingsAsync(String uuid, UnitUri uri, Dictionary<Int32, EdidSettings> edidByDisplayPortIndex, CancellationToken cancelToken)
        {
            // Falls back to the controller's own Credentials. If both fields are blank, the called
            // overload throws ArgumentNullException.
            return this.SetFixedEdidSettingsAsync(uuid, uri, this.Credentials, edidByDisplayPortIndex, cancelToken);
        }

        /// <summary><para>Sets the fixed EDID settings for all Display Ports of a receiver or zero client.</para></summary>
        /// <param name="uuid"><para>Universal Unique Identifier of SNAP Receiver.</para></param>
        /// <param name="uri"><para>Device URL of SNAP Receiver.</para></param>
        /// <param name="edidByDisplayPortIndex"><para>An <see cref="Dictionary{TKey,TValue}"/> of <see cref="EdidSettings"/> objects
        /// that represent the desired EDID settings for each Display Port. The keys of the array match the Display Port index.</para></param>
        /// <param name="cancelToken"><para>Token that may be used to cancel this task after execution.</para></param>
        /// <returns><para><see cref="Task{TResult}"/> instance that represents asynchronous execution of this operation task, bound to <see cref="AggregateResult"/>.</para></returns>
        /// <exception cref="ArgumentException">Thrown when <paramref name="uuid"/> is null, empty or contains only whitespaces.</exception>
        /// <exception cref="ArgumentNullException"><para>Thrown when <paramref name="uri"/> is a null reference (Nothing in Visual Basic).</para></exception>
        public Task<AggregateResult> SetFixedEdidSettingsAsync(String uuid, Uri uri, Dictionary<Int32, EdidSettings> edidByDisplayPortIndex, CancellationToken cancelToken)
        {
            // Wraps uri and uses the controller's own Credentials, which are checked downstream.
            return this.SetFixedEdidSettingsAsync(uuid, new UnitUri(uri), this.Credentials, edidByDisplayPortIndex, cancelToken);
        }

        /// <summary><para>Sets the fixed EDID settings for all Display Ports of a receiver or zero client.</para></summary>
        /// <param name="uuid"><para>Universal Unique Identifier of SNAP Receiver.</para></param>
        /// <param name="uri"><para>Device URL of SNAP Receiver.</para></param>
        /// <param name="credentials"><para>A <see cref="Credentials"/> used to authenticate against the device.</para></param>
        /// <param name="edidByDisplayPortIndex"><para>An <see cref="Dictionary{TKey,TValue}"/> of <see cref="EdidSettings"/> objects
        /// that represent the desired EDID settings for each Display Port. The keys of the array match the Display Port index.</para></param>
        /// <param name="cancelToken"><para>Token that may be used to cancel this task after execution.</para></param>
        /// <returns><para><see cref="Task{TResult}"/> instance that represents asynchronous execution of this operation task, bound to <see cref="AggregateResult"/>.</para></returns>
        /// <exception cref="ArgumentException"><para>Thrown when <paramref name="uuid"/> is null, empty or contains only whitespaces.</para></exception>
        /// <exception cref="ArgumentNullException"><para>Thrown when <paramref name="uri"/> is a null reference (Nothing in Visual Basic).</para>
        /// <para>- or -</para>
        /// <para>Thrown when <paramref name="credentials"/> is null or incomplete.</para></exception>
        public Task<AggregateResult> SetFixedEdidSettingsAsync(String uuid, UnitUri uri, Credentials credentials, Dictionary<Int32, EdidSettings> edidByDisplayPortIndex, CancellationToken cancelToken)
        {
            if (String.IsNullOrWhiteSpace(uuid))
            {
                const String message = "uuid is null, empty or contains only whitespaces";
                Log.Error($"SetFixedEdidSettingsAsync: {message}; unable to proceed with requested operation");
                throw new ArgumentException(message, nameof(uuid));
            }
            if (uri == null)
            {
                const String message = "uri is null";
                Log.Error($"SetFixedEdidSettingsAsync: {message}; unable to proceed with requested operation");
                throw new ArgumentNullException(nameof(uri));
            }
            // The same both-blank rule as the getters. Here the failure is reported as
            // ArgumentNullException, even when the object exists but both of its fields are blank.
            if (credentials == null || (String.IsNullOrWhiteSpace(credentials.UserName) && String.IsNullOrWhiteSpace(credentials.Password)))
            {
                const String message = "credentials is null";
                Log.Error($"SetFixedEdidSettingsAsync: {message}; unable to proceed with requested operation");
                throw new ArgumentNullException(nameof(credentials));
            }

            // edidByDisplayPortIndex is passed on unchecked, so a null or empty dictionary reaches
            // the unvalidated implementation as it is.
            return this.SetFixedEdidSettingsNoValidationAsync(uuid, uri, credentials, edidByDisplayPortIndex, cancelToken);
        }

        /// <summary><para>Sets the fixed EDID settings for all Display Ports of a receiver or zero client.</para></summary>
        /// <param name="uuid"><para>Universal Unique Identifier of SNAP Receiver.</para></param>
        /// <param name="uri"><para>Device URL of SNAP Receiver.</para></param>
        /// <param name="credentials"><para>A <see cref="Credentials"/> used to authenticate against the device.</para></param>
        /// <param name="edidByDisplayPortIndex"><para>An <see cref="Dictionary{TKey,TValue}"/> of <see cref="EdidSettings"/> objects
        /// that represent the desired EDID settings for each Display Port. The keys of the array match the Display Port index.</para></param>
        /// <param name="cancelToken"><para>Token that may be used to cancel this task after execution.</para></param>
        /// <returns><para><see cref="Task{TResult}"/> instance that represents asynchronous execution of this operation task, bound to <see cref="AggregateResult"/>.</para></returns>
        /// <exception cref="ArgumentException"><para>Thrown when <paramref name="uuid"/> is null, empty or contains only whitespaces.</para></exception>
        /// <exception cref="ArgumentNullException"><para>Thrown when <paramref name="uri"/> is a null reference (Nothing in Visual Basic).</para>
        /// <para>- or -</para>
        /// <para>Thrown when <paramref name="credentials"/> is null or incomplete.</para></exception>
        public Task<AggregateResult> SetFixedEdidSettingsAsync(String uuid, Uri uri, Credentials credentials, Dictionary<Int32, EdidSettings> edidByDisplayPortIndex, CancellationToken cancelToken)
        {
            return this.SetFixedEdidSettingsAsync(uuid, new UnitUri(uri), credentials, edidByDisplayPortIndex, cancelToken);
        }

        /// <summary><para>Sends a http request on a '/api' endpoint.</para></summary>
        /// <param name="request"><para>The IReturn request object.</para></param>
        /// <param name="method"><para>The http method to use.</para></param>
        /// <param name="uri"><para>Device URL to send the request to.</para></param>
        /// <param name="credentials"><para>A <see cref="Credentials"/> used to authenticate against the device.</para></param>
        /// <param name="timeout">
        /// <para>Timeout for the connection to the server.</para></param>
        /// <typeparam name="TResponse">The response type</typeparam>
        /// <returns><para>The <typeparamref name="TResponse"/> response.</para></returns>
        public TResponse SendRequest<TResponse>(IReturn<TResponse> request, String method, UnitUri uri, Credentials credentials, TimeSpan? timeout = null)
        {
            // Runs the whole exchange on a thread-pool thread and blocks the caller until it
            // finishes. Keeping the blocking wait off the caller's own context means a
            // continuation inside the client never needs that context back. The caller's thread is
            // still held for the full round trip, including the timeout.
            return Task.Run(() =>
            {
                // Each call opens its own lifetime scope, so the resolved client and anything it
                // owns are disposed when the request returns. A client must not be kept and reused
                // outside this block.
                using (ILifetimeScope scope = IoCContainer.Instance.BeginLifetimeScope())
                {
                    // The client is resolved with the target address passed as the named parameter
                    // "uri". The name must match the constructor parameter of the registered
                    // implementation, or resolution fails at run time.
                    IRestWebServiceClient webServiceClient = scope.Resolve<IRestWebServiceClient>(new NamedParameter("uri", uri));
                    // Null credentials leave both UserName and Password null rather than throwing,
                    // so the request is sent without them. No completeness check is made here,
                    // unlike the credential-taking getters above.
                    webServiceClient.UserName = credentials?.UserName;
                    webServiceClient.Password = credentials?.Password;

                    // The method match is exact and case-sensitive: "get" or "Get" does not match
                    // "GET". Any verb other than the five listed falls to the default branch.
                    switch (method)
                    {
                        case "GET":
                            return webServiceClient.Get(request, timeout);
                        case "PUT":
                            return webServiceClient.Put(request, timeout);
                        case "POST":
                            return webServiceClient.Post(request, timeout);
                        case "DELETE":
                            return webServiceClient.Delete(request, timeout);
                        case "PATCH":
                            return webServiceClient.Patch(request, timeout);
                        default:
                            // An unrecognised method sends nothing and returns default(TResponse),
                            // which is null for reference types. Callers cannot tell this from a
                            // real response that happens to be empty.
                            return default(TResponse);
                    }
                }
            }).GetAwaiter().GetResult();
        }

        /// <summary><para>Sends a http request on a '/api' endpoint.</para></summary>
        /// <param name="request"><para>The IReturn request object.</para></param>
        /// <param name="method"><para>The http method to use.</para></param>
        /// <param name="uri"><para>Device URL to send the request to.</para></param>
        /// <param name="credentials"><para>A <see cref="Credentials"/> used to authenticate against the device.</para></param>
        /// <param name="timeout">
        /// <para>Timeout for the connection to the server.</para></param>
        /// <typeparam name="TResponse">The response type</typeparam>
        /// <returns><para>The <typeparamref name="TResponse"/> response.</para></returns>
        public TResponse SendRequest<TResponse>(IReturn<TResponse> request, String method, Uri uri, Credentials credentials, TimeSpan? timeout = null)
        {
            // Wraps the plain Uri and delegates to the synchronous overload. No null check is made
            // on uri here.
            return this.SendRequest(request, method, new UnitUri(uri), credentials, timeout);
        }

        /// <summary><para>Sends a http request on a '/api' endpoint.</para></summary>
        /// <param name="request"><para>The IReturn request object.</para></param>
        /// <param name="method"><para>The http method to use.</para></param>
        /// <param name="uri"><para>Device URL to send the request to.</para></param>
        /// <param name="credentials"><para>A <see cref="Credentials"/> used to authenticate against the device.</para></param>
        /// <param name="cancelToken"><para>Token that may be used to cancel this task after execution.</para></param>
        /// <param name="timeout">
        /// <para>Timeout for the connection to the server.</para></param>
        /// <typeparam name="TResponse">The response type</typeparam>
        /// <returns><para><see cref="Task{TResult}"/> instance that represents asynchronous execution of this operation task, bound to the <typeparamref name="TResponse"/> response.</para></returns>
        public async Task<TResponse> SendRequestAsync<TResponse>(IReturn<TResponse> request, String method, UnitUri uri,
            Credentials credentials, CancellationToken? cancelToken = null, TimeSpan? timeout = null)
        {
            // Same pattern as the synchronous overload: a fresh scope per call, disposed when the
            // awaited request completes. The await sits inside the using block, so the client is
            // not disposed while its request is still in flight.
            using (ILifetimeScope scope = IoCContainer.Instance.BeginLifetimeScope())
            {
                IRestWebServiceClient webServiceClient = scope.Resolve<IRestWebServiceClient>(new NamedParameter("uri", uri));
                webServiceClient.UserName = credentials?.UserName;
                webServiceClient.Password = credentials?.Password;

                switch (method)
                {
                    case "GET":
                        // A null token becomes CancellationToken.None, so the request cannot be
                        // cancelled and is bounded only by the timeout.
                        return await webServiceClient.GetAsync(request, cancelToken ?? CancellationToken.None, timeout).ConfigureAwait(false);
                    case "PUT":
                        return await webServiceClient.PutAsync(request, cancelToken ?? CancellationToken.None, timeout).ConfigureAwait(false);
                    case "POST":
                        return await webServiceClient.PostAsync(request, cancelToken ?? CancellationToken.None, timeout).ConfigureAwait(false);
                    case "DELETE":
                        return await webServiceClient.DeleteAsync(request, cancelToken ?? CancellationToken.None, timeout).ConfigureAwait(false);
                    case "PATCH":
                        return await webServiceClient.PatchAsync(request, cancelToken ?? CancellationToken.None, timeout).ConfigureAwait(false);
                }
            }

            // Reached only when method matches none of the five exact, upper-case verbs. No
            // request is sent and default(TResponse) is returned, with no exception raised.
            return default(TResponse);
        }

        /// <summary><para>Sends a http request on a '/api' endpoint.</para></summary>
        /// <param name="request"><para>The IReturn request object.</para></param>
        /// <param name="method"><para>The http method to use.</para></param>
        /// <param name="uri"><para>Device URL to send the request to.</para></param>
        /// <param name="credentials"><para>A <see cref="Credentials"/> used to authenticate against the device.</para></param>
        /// <param name="cancelToken"><para>Token that may be used to cancel this task after execution.</para></param>
        /// <param name="timeout">
        /// <para>Timeout for the connection to the server.</para></param>
        /// <typeparam name="TResponse">The response type</typeparam>
        /// <returns><para><see cref="Task{TResult}"/> instance that represents asynchronous execution of this operation task, bound to the <typeparamref name="TResponse"/> response.</para></returns>
        public Task<TResponse> SendRequestAsync<TResponse>(IReturn<TResponse> request, String method, Uri uri, Credentials credentials, CancellationToken? cancelToken = null, TimeSpan? timeout = null)
        {
            // Wraps the plain Uri and delegates. Neither overload checks uri for null before
            // resolving the client.
            return this.SendRequestAsync(request, method, new UnitUri(uri), credentials, cancelToken, timeout);
        }

        /// <summary>Retrieves the available languages and keyboards for the specified device.</summary>
        /// <param name="uuid"><para>Universal Unique Identifier of SNAP.</para></param>
        /// <param name="uri"><para>Device URL of SNAP.</para></param>
        /// <param name="cancelToken"><para>Token that may be used to cancel this task after execution.</para></param>
        /// <returns><para><see cref="Task{TResult}"/> instance that represents asynchronous execution of this operation task, bound to <see cref="Tuple{T1,T2}"/>.</para></returns>
        /// <exception cref="ArgumentException"><para>Thrown when <paramref name="uuid"/> is null, empty or contains only whitespaces.</para></exception>
        /// <exception cref="ArgumentNullException"><para>Thrown when <paramref name="uri"/> is a null reference (Nothing in Visual Basic).</para></exception>
        public Task<Tuple<List<LocaleDetails>, List<KeyboardLayoutDetails>>> GetAvailableLanguagesAndKeyboardsAsync(String uuid, UnitUri uri, CancellationToken cancelToken)
        {
            if (String.IsNullOrWhiteSpace(uuid))
            {
                const String message = "uuid is null, empty or contains only whitespaces";
                Log.Error($"GetAvailableLanguagesAndKeyboardsAsync: {message}; unable to proceed with requested operation");
                throw new ArgumentException(message, nameof(uuid));
            }
            if (uri == null)
            {
                const String message = "uri is null";
                Log.Error($"GetAvailableLanguagesAndKeyboardsAsync: {message}; unable to proceed with requested operation");
                throw new ArgumentNullException(nameof(uri));
            }
            // Only the identifier and address are validated. The request itself goes through the
            // unvalidated implementation.
            return this.GetAvailableLanguagesAndKeyboardsNoValidationAsync(uuid, uri, cancelToken);
        }

        /// <summary>Retrieves the available languages and keyboards for the specified device.</summary>
        /// <param name="uuid"><para>Universal Unique Identifier of SNAP.</para></param>
        /// <param name="uri"><para>Device URL of SNAP.</para></param>
        /// <param name="cancelToken"><para>Token that may be used to cancel this task after execution.</para></param>
        /// <returns><para><see cref="Task{TResult}"/> instance that represents asynchronous execution of this operation task, bound to <see cref="Tuple{T1, T2}"/>.</para></returns>
        /// <exception cref="ArgumentException"><para>Thrown when <paramref name="uuid"/> is null, empty or contains only whitespaces.</para></exception>
        /// <exception cref="ArgumentNullException"><para>Thrown when <paramref name="uri"/> is a null reference (Nothing in Visual Basic).</para></exception>
        public Task<Tuple<List<LocaleDetails>, List<KeyboardLayoutDetails>>> GetAvailableLanguagesAndKeyboardsAsync(String uuid, Uri uri, CancellationToken cancelToken)
        {
            return this.GetAvailableLanguagesAndKeyboardsAsync(uuid, new UnitUri(uri), cancelToken);
        }

        /// <summary>Retrieves the listing of aggregations on a SNAP Receiver.</summary>
        /// <param name="uuid"><para>Universal Unique Identifier of SNAP.</para></param>
        /// <param name="uri"><para>Device URL of SNAP.</para></param>
        /// <param name="cancelToken"><para>Token that may be used to cancel this task after execution.</para></param>
        /// <returns><para><see cref="Task{TResult}"/> instance that represents asynchronous execution of this operation task, bound to <see cref="List{T}"/>.</para></returns>
        /// <exception cref="ArgumentException"><para>Thrown when <paramref name="uuid"/> is null, empty or contains only whitespaces.</para></exception>
        /// <exception cref="ArgumentNullException"><para>Thrown when <paramref name="uri"/> is a null reference (Nothing in Visual Basic).</para></exception>
        public Task<List<AggregationConfigDetails>> GetAggregationsListingAsync(String uuid, UnitUri uri, CancellationToken cancelToken)
        {
            if (String.IsNullOrWhiteSpace(uuid))
            {
                const String message = "uuid is null, empty or contains only whitespaces";
                Log.Error($"GetAggregationsListingAsync: {message}; unable to proceed with requested operation");
                throw new ArgumentException(message, nameof(uuid));
            }
            if (uri == null)
            {
                const String message = "uri is null";
                Log.Error($"GetAggregationsListingAsync: {message}; unable to proceed with requested operation");
                throw new ArgumentNullException(nameof(uri));
            }
            // Validation only checks the identifier and address. The listing itself comes from the
            // unvalidated implementation.
            return this.GetAggregationsListingNoValidationAsync(uuid, uri, cancelToken);
        }

        /// <summary>Retrieves the listing of aggregations on a SNAP Receiver.</summary>
        /// <param name="uuid"><para>Universal Unique Identifier of SNAP.</para></param>
        /// <param name="uri"><para>Device URL of SNAP.</para></param>
        /// <param name="cancelToken"><para>Token that may be used to cancel this task after execution.</para></param>
        /// <returns><para><see cref="Task{TResult}"/> instance that represents asynchronous execution of this operation task, bound to <see cref="List{T}"/>.</para></returns>
        /// <exception cref="ArgumentException"><para>Thrown when <paramref name="uuid"/> is null, empty or contains only whitespaces.</para></exception>
        /// <exception cref="ArgumentNullException"><para>Thrown when <paramref name="uri"/> is a null reference (Nothing in Visual Basic).</para></exception>
        public Task<List<AggregationConfigDetails>> GetAggregationsListingAsync(String uuid, Uri uri, CancellationToken cancelToken)
        {
            return this.GetAggregationsListingAsync(uuid, new UnitUri(uri), cancelToken);
        }

        /// <summary>Retrieves the fixed aggregation configuration on a SNAP Receiver.</summary>
        /// <param name="uuid"><para>Universal Unique Identifier of SNAP.</para></param>
        /// <param name="uri"><para>Device URL of SNAP.</para></param>
        /// <param name="aggregationId"><para>The Aggregation Id.</para></param>
        /// <param name="cancelToken"><para>Token that may be used to cancel this task after execution.</para></param>
        /// <returns><para><see cref="Task{TResult}"/> instance that represents asynchronous execution of this operation task, bound to <see cref="AggregationConfigDetails"/>.</para></returns>
        /// <exception cref="ArgumentException"><para>Thrown when <paramref name="uuid"/> is null, empty or contains only whitespaces.</para>
        /// <para>- or -</para>
        /// <para>Thrown when <paramref name="aggregationId"/> is null, empty or contains only whitespaces.</para></exception>
        /// <exception cref="ArgumentNullException"><para>Thrown when <paramref name="uri"/> is a null reference (Nothing in Visual Basic).</para></exception>
        public Task<AggregationConfigDetails> GetAggregationAsync(String uuid, UnitUri uri, String aggregationId, CancellationToken cancelToken)
        {
            if (String.IsNullOrWhiteSpace(uuid))
            {
                const String message = "uuid is null, empty or contains only whitespaces";
                Log.Error($"GetAggregationAsync: {message}; unable to proceed with requested operation");
                throw new ArgumentException(message, nameof(uuid));
            }
            if (uri == null)
            {
                const String message = "uri is null";
                Log.Error($"GetAggregationAsync: {message}; unable to proceed with requested operation");
                throw new ArgumentNullException(nameof(uri));
            }
            if (String.IsNullOrWhiteSpace(aggregationId))
            {
                const String message = "aggregationId is null, empty or contains only whitespaces";
                Log.Error($"GetAggregationAsync: {message}; unable to proceed with requested operation");
                throw new ArgumentException(message, nameof(aggregationId));
            }
            // aggregationId must be non-blank. The call is not made with an empty or
            // whitespace-only identifier.
            return this.GetAggregationNoValidationAsync(uuid, uri, aggregationId, cancelToken);
        }

        /// <summary>Retrieves the fixed aggregation configuration on a SNAP Receiver.</summary>
        /// <param name="uuid"><para>Universal Unique Identifier of SNAP.</para></param>
        /// <param name="uri"><para>Device URL of SNAP.</para></param>
        /// <param name="aggregationId"><para>The Aggregation Id.</para></param>
        /// <param name="cancelToken"><para>Token that may be used to cancel this task after execution.</para></param>
        /// <returns><para><see cref="Task{TResult}"/> instance that represents asynchronous execution of this operation task, bound to <see cref="AggregationConfigDetails"/>.</para></returns>
        /// <exception cref="ArgumentException"><para>Thrown when <paramref name="uuid"/> is null, empty or contains only whitespaces.</para>
        /// <para>- or -</para>
        /// <para>Thrown when <paramref name="aggregationId"/> is null, empty or contains only whitespaces.</para></exception>
        /// <exception cref="ArgumentNullException"><para>Thrown when <paramref name="uri"/> is a null reference (Nothing in Visual Basic).</para></exception>
        public Task<AggregationConfigDetails> GetAggregationAsync(String uuid, Uri uri, String aggregationId, CancellationToken cancelToken)
        {
            return this.GetAggregationAsync(uuid, new UnitUri(uri), aggregationId, cancelToken);
        }

        /// <summary>Deletes the aggregation of SNAP devices.</summary>
        /// <param name="uuid"><para>Universal Unique Identifier of SNAP.</para></param>
        /// <param name="uri"><para>Device URL of SNAP.</para></param>
        /// <param name="aggregationId"><para>The Aggregation Id.</para></param>
        /// <param name="cancelToken"><para>Token that may be used to cancel this task after execution.</para></param>
        /// <returns><para><see cref="Task{TResult}"/> instance that represents asynchronous execution of this operation task, bound to <see cref="Result"/>.</para></returns>
        /// <exception cref="ArgumentException"><para>Thrown when <paramref name="uuid"/> is null, empty or contains only whitespaces.</para>
        /// <para>- or -</para>
        /// <para>Thrown when <paramref name="aggregationId"/> is null, empty or contains only whitespaces.</para></exception>
        /// <exception cref="ArgumentNullException"><para>Thrown when <paramref name="uri"/> is a null reference (Nothing in Visual Basic).</para></exception>
        public Task<Result> DeleteAggregationAsync(String uuid, UnitUri uri, String aggregationId, CancellationToken cancelToken)
        {
            if (String.IsNullOrWhiteSpace(uuid))
            {
                const String message = "uuid is null, empty or contains only whitespaces";
                Log.Error($"DeleteAggregationAsync: {message}; unable to proceed with requested operation");
                throw new ArgumentException(message, nameof(uuid));
            }
            if (uri == null)
            {
                const String message = "uri is null";
                Log.Error($"DeleteAggregationAsync: {message}; unable to proceed with requested operation");
                throw new ArgumentNullException(nameof(uri));
            }
            // Blank aggregation identifiers are rejected before any delete is attempted, so no
            // request can go out without a target.
            if (String.IsNullOrWhiteSpace(aggregationId))
            {
                const String message = "aggregationId is null, empty or contains only whitespaces";
                Log.Error($"DeleteAggregationAsync: {message}; unable to proceed with requested operation");
                throw new ArgumentException(message, nameof(aggregationId));
            }

            return this.DeleteAggregationNovalidationAsync(uuid, uri, aggregationId, cancelToken);
        }

        /// <summary><para>Deletes the aggregation of SNAP receivers.</para></summary>
        /// <param name="uuid"><para>Universal Unique Identifier of SNAP.</para></param>
        /// <param name="uri"><para>Device URL of SNAP receiver.</para></param>
        /// <param name="aggregationId"><para>The Aggregation Id.</para></param>
        /// <param name="cancelToken"><para>Token that may be used to cancel this task after execution.</para></param>
        /// <returns><para><see cref="Task{TResult}"/> instance that represents asynchronous execution of this operation task, bound to <see cref="Result"/>.</para></returns>
        public Task<Result> DeleteAggregationAsync(String uuid, Uri uri, String aggregationId, CancellationToken cancelToken)
        {
            // This overload documents no exceptions, but because it delegates, it throws the same
            // ones as the UnitUri version.
            return this.DeleteAggregationAsync(uuid, new UnitUri(uri), aggregationId, cancelToken);
        }
    }
}
