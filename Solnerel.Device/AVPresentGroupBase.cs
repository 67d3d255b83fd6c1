/*
 * Carries out one output port's stream requests on a dedicated worker thread. Public calls wrap
 * their arguments in a Request and queue it under requestsLock, then wake the worker.
 * ProcessRequests takes requests one at a time and hands them to Process, which calls the abstract
 * steps a derived class supplies. Connect, disconnect and deactivate first replace the shared
 * CancellationTokenSource, which cancels only the request now running. lastConnection lets a
 * failure rebuild the last stream and turns a repeated connect to the same URL into an update.
 * Queued requests run only after the derived class has called StartProcessRequestsThread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using NLog;
using Solnerel.Device.XDirect;
using Solnerel.Types;
using Utilities.Device;

namespace Solnerel.Device
{
    /// <summary>
    /// A present group: the modules that play one stream received from the network on one output
    /// port. The public requests (activate, connect, disconnect, failure) are queued and carried out in
    /// order on the group's own thread by the derived class; a new connect or disconnect cancels the
    /// connection in progress.
    /// </summary>
    public abstract class AVPresentGroupBase : IDisposable
    {
        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        /// <summary>
        /// FIFO of pending requests. It is read and changed only while holding requestsLock, and
        /// CheckForItemInPriorityQueue also scans it.
        /// </summary>
        private readonly Queue<Request> requests = new Queue<Request>();
        /// <summary>
        /// Guards the queue, isDisposed and the swap of connectionCancellation. It is also the
        /// monitor the worker waits on.
        /// </summary>
        private readonly object requestsLock = new object();
        /// <summary>
        /// Swapped for a fresh source after every cancel. The worker reads the token when it
        /// dequeues, so a request taken after a cancel runs with the new, uncancelled token.
        /// </summary>
        private CancellationTokenSource connectionCancellation = new CancellationTokenSource();
        /// <summary>
        /// Null until StartProcessRequestsThread runs; Dispose joins it.
        /// </summary>
        private Thread requestsThread;
        /// <summary>
        /// Set once, under requestsLock. From then on Enqueue drops new requests and the worker
        /// loop exits.
        /// </summary>
        private bool isDisposed;

        /// <summary>Parameters of the last stream asked for, used to connect again after a failure.</summary>
        private (ConnectionParameters connectionParameters, UpdatableParameters updatableParameters, ConnectionMethod connectionMethod) lastConnection;

        protected AVPresentGroupBase(XSession session, INetClientStoreProducer netClientStoreProducer, int portIndex, bool supportsStabilizedLatency)
        {
            Session = session;
            NetClientStoreProducer = netClientStoreProducer;
            PortIndex = portIndex;
            SupportsStabilizedLatency = supportsStabilizedLatency;
            // A new group starts deactivated and disconnected.
            State = new AVPresentGroupState(AVPresentGroupActivationState.Deactivated, AVPresentGroupConnectionState.Disconnected);
        }

        public int PortIndex { get; }

        /// <summary>
        /// Every transition below builds a new AVPresentGroupState from the current one instead of
        /// changing it in place.
        /// </summary>
        public AVPresentGroupState State { get; protected set; }

        public AudioOutputSource AudioOutputSource { get; protected set; }

        protected XSession Session { get; }

        protected INetClientStoreProducer NetClientStoreProducer { get; }

        protected bool SupportsStabilizedLatency { get; }

        protected XNetClient NetClient { get; set; }

        #region Requests

        public void Activate(AVPresentGroupActivationParametersBase activationParameters)
        {
            // Activation cancels nothing; it waits behind whatever request is running.
            Enqueue(new Request(RequestType.Activate) { ActivationParameters = activationParameters });
        }

        public void Deactivate()
        {
            // Cancelling first stops only the request running now, since it holds the old source's
            // token. Requests still queued ahead will get the new token when they are dequeued.
            CancelConnection();
            Enqueue(new Request(RequestType.Deactivate));
        }

        /// <summary>Connects to a stream; connected to the same stream, updates its parameters instead.</summary>
        public void ConnectToStream(ConnectionParameters connectionParameters, UpdatableParameters updatableParameters, bool closeOSD, ConnectionMethod connectionMethod)
        {
            // Same ordering as Deactivate: the running connection is cancelled, then the new
            // request is queued behind any others.
            CancelConnection();
            Enqueue(new Request(RequestType.Connect)
            {
                ConnectionParameters = connectionParameters,
                UpdatableParameters = updatableParameters,
                CloseOSD = closeOSD,
                ConnectionMethod = connectionMethod,
            });
        }

        public void DisconnectFromStream(bool forceOSDVisible)
        {
            CancelConnection();
            Enqueue(new Request(RequestType.Disconnect) { ForceOSDVisible = forceOSDVisible });
        }

        /// <summary>
        /// A module failed (or, with <paramref name="anyModule"/>, the whole session): the group lets go of its
        /// stream if the failure is its own and connects to it again. <paramref name="completedRendezVous"/> is
        /// signalled once done.
        /// </summary>
        public void ProcessFailure(ulong moduleHandle, LowLevelReturnCode returnCode, bool anyModule, string ipAddressInFailure, Barrier completedRendezVous)
        {
            // For example, with anyModule false and handle 5, the message reads "module h5".
            Log.Info($"Group{PortIndex}: failure {returnCode} on {(anyModule ? "any module" : $"module h{moduleHandle}")}");
            // No cancel is done here, so the failure waits for the running request to finish. The
            // barrier is signalled by the worker once this request is processed, whatever the
            // outcome.
            Enqueue(new Request(RequestType.Failure)
            {
                ModuleHandle = moduleHandle,
                AnyModule = anyModule,
                IpAddressInFailure = ipAddressInFailure,
                CompletedRendezVous = completedRendezVous,
            });
        }

        /// <summary>Starts the thread that carries out the requests; the derived class calls it once built.</summary>
        protected void StartProcessRequestsThread()
        {
            // As a background thread it does not keep the process alive; for port 0 the thread is
            // named Group0.
            requestsThread = new Thread(ProcessRequests) { IsBackground = true, Name = $"Group{PortIndex}" };
            requestsThread.Start();
        }

        /// <summary>True when a failure of the module (by handle or by its stream's URL) waits in the queue: a wait on it can stop.</summary>
        protected bool CheckForItemInPriorityQueue(ulong moduleHandle, string url)
        {
            lock (requestsLock)
            {
                // A queued failure matches in three cases: it has AnyModule set; its handle equals
                // a non-zero moduleHandle; or its address is non-blank and appears as a substring
                // of url. A zero handle never matches by handle, and a null url never matches by
                // address.
                return requests.Any(request => request.Type == RequestType.Failure &&
                                               (request.AnyModule || (moduleHandle != 0 && request.ModuleHandle == moduleHandle) ||
                                                (!string.IsNullOrWhiteSpace(request.IpAddressInFailure) && url?.Contains(request.IpAddressInFailure) == true)));
            }
        }

        private void Enqueue(Request request)
        {
            lock (requestsLock)
            {
                // After disposal the request is dropped and nothing is queued.
                if (isDisposed)
                {
                    return;
                }
                requests.Enqueue(request);
                // A single Pulse is enough because only the one worker thread waits on this lock.
                Monitor.Pulse(requestsLock);
            }
        }

        private void CancelConnection()
        {
            lock (requestsLock)
            {
                // Cancel and swap happen under the same lock, so the worker's token read sees
                // either both steps or neither.
                connectionCancellation.Cancel();
                connectionCancellation = new CancellationTokenSource();
            }
        }

        private void ProcessRequests()
        {
            while (true)
            {
                Request request;
                CancellationToken cancelToken;
                lock (requestsLock)
                {
                    // The loop re-checks after each wake. It covers spurious wakeups and the
                    // PulseAll from Dispose.
                    while (requests.Count == 0 && !isDisposed)
                    {
                        Monitor.Wait(requestsLock);
                    }
                    // Disposal takes priority over pending work: requests still queued are
                    // abandoned.
                    if (isDisposed)
                    {
                        return;
                    }
                    request = requests.Dequeue();
                    cancelToken = connectionCancellation.Token;
                }

                try
                {
                    // Process runs outside the lock, so public calls can queue and cancel while it
                    // works.
                    Process(request, cancelToken);
                }
                catch (OperationCanceledException)
                {
                    // Cancellation is expected and logged only as information. Any other exception
                    // is logged as an error. In both cases the loop goes on to the next request.
                    Log.Info($"Group{PortIndex}: {request.Type} canceled");
                }
                catch (Exception ex)
                {
                    Log.Error($"Group{PortIndex}: {request.Type} failed", ex);
                }
                finally
                {
                    // SignalAndWait blocks the worker until every participant of the barrier has
                    // arrived. It runs after success, cancellation or error alike.
                    request.CompletedRendezVous?.SignalAndWait();
                }
            }
        }

        private void Process(Request request, CancellationToken cancelToken)
        {
            switch (request.Type)
            {
                case RequestType.Activate:
                    // Only the Activating state is set here; this method sets no state after
                    // ActivateInternal returns.
                    State = new AVPresentGroupState(State, AVPresentGroupActivationState.Activating);
                    ActivateInternal(request.ActivationParameters);
                    break;
                case RequestType.Deactivate:
                    DeactivateInternal();
                    break;
                case RequestType.Connect:
                    Connect(request.ConnectionParameters, request.UpdatableParameters, request.CloseOSD, request.ConnectionMethod, cancelToken);
                    break;
                case RequestType.Disconnect:
                    // Forgetting the last stream keeps a later failure from reconnecting to it.
                    lastConnection = default;
                    // When the state does not allow a disconnect, clearing lastConnection is the
                    // only effect.
                    if (State.CanDisconnect)
                    {
                        State = new AVPresentGroupState(State, null, AVPresentGroupConnectionState.Disconnecting);
                        Disconnect(request.ForceOSDVisible);
                    }
                    break;
                case RequestType.Failure:
                    // A reconnect happens only if the derived class let go of its stream and a
                    // stream was last asked for. It runs with closeOSD false and forceToRecreate
                    // true, using the failure request's token.
                    if (ProcessFailure(request.ModuleHandle, request.IpAddressInFailure, request.AnyModule) && lastConnection.connectionParameters != null)
                    {
                        ConnectInternal(lastConnection.connectionParameters, lastConnection.updatableParameters, false, lastConnection.connectionMethod, cancelToken, true);
                    }
                    break;
            }
        }

        private void Connect(ConnectionParameters connectionParameters, UpdatableParameters updatableParameters, bool closeOSD, ConnectionMethod connectionMethod, CancellationToken cancelToken)
        {
            // The request is ignored before lastConnection is touched, so a later failure will not
            // reconnect to this stream.
            if (!State.IsActivated)
            {
                Log.Warn($"Group{PortIndex}: connect asked while the state is {State} - ignored");
                return;
            }

            // Example: connected to URL A, a new request for A becomes an update, while a request
            // for B goes through disconnect and connect. Two null URLs also compare equal.
            bool isSameStream = lastConnection.connectionParameters?.Url == connectionParameters?.Url && State.IsActivatedAndConnected;
            // Stored before either path, so a failure reconnect uses the newest parameters even if
            // the update or connect throws.
            lastConnection = (connectionParameters, updatableParameters, connectionMethod);
            if (isSameStream)
            {
                State = new AVPresentGroupState(State, null, AVPresentGroupConnectionState.Updating);
                try
                {
                    UpdateConnectionInformations(updatableParameters?.ConnectionInformations);
                    UpdateConnectionDynamicParameters(connectionParameters, updatableParameters, connectionMethod, cancelToken);
                    UpdateAnalogAudioLink();
                }
                finally
                {
                    State = new AVPresentGroupState(State, null, AVPresentGroupConnectionState.Connected);
                }
                return;
            }

            // The previous stream is torn down first, with forceOSDVisible false.
            if (State.CanDisconnect)
            {
                State = new AVPresentGroupState(State, null, AVPresentGroupConnectionState.Disconnecting);
                Disconnect(false);
            }
            State = new AVPresentGroupState(State, null, AVPresentGroupConnectionState.Connecting);
            ConnectInternal(connectionParameters, updatableParameters, closeOSD, connectionMethod, cancelToken);
            // This only runs when ConnectInternal returns without throwing.
            UpdateConnectionInformations(updatableParameters?.ConnectionInformations);
        }

        #endregion

        #region Carried out by the derived class, on the requests thread

        protected abstract void ActivateInternal(AVPresentGroupActivationParametersBase activationParameters);

        protected abstract void DeactivateInternal();

        /// <summary>
        /// The base class passes forceToRecreate as true only when reconnecting after a failure.
        /// </summary>
        protected abstract void ConnectInternal(ConnectionParameters connectionParameters, UpdatableParameters updatableParameters, bool closeOSD,
                                                ConnectionMethod connectionMethod, CancellationToken cancelToken, bool forceToRecreate = false);

        /// <summary>
        /// This base class calls it with only forceOSDVisible, leaving the other parameters at
        /// their defaults.
        /// </summary>
        protected abstract void Disconnect(bool forceOSDVisible, bool showMessage = false, ConnectionMessageType connectionMessage = ConnectionMessageType.NoMessage,
                                           string message = null, Barrier disconnectedRendezVous = null);

        /// <summary>Lets go of the stream when the failure is this group's; true when it did.</summary>
        protected abstract bool ProcessFailure(ulong moduleHandle, string ipAddressInFailure, bool anyModule);

        protected abstract void UpdateConnectionInformations(ConnectionInformations connectionInformations);

        protected abstract void UpdateConnectionDynamicParameters(ConnectionParameters connectionParameters, UpdatableParameters updatableParameters,
                                                                  ConnectionMethod connectionMethod, CancellationToken cancelToken);

        protected abstract void UpdateAnalogAudioLink();

        protected abstract void DisplayGuestsListCount(string newDisconnectedGuests, string newConnectedGuests);

        #endregion

        public virtual void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only the first call does any work; later calls return at once.
            lock (requestsLock)
            {
                if (isDisposed)
                {
                    return;
                }
                isDisposed = true;
                // Cancelling stops the running request, and PulseAll wakes the worker so it sees
                // isDisposed and exits.
                connectionCancellation.Cancel();
                Monitor.PulseAll(requestsLock);
            }
            // The join waits for the current request to end. It is skipped when Dispose runs on
            // the worker itself, since a thread cannot join itself.
            if (disposing && requestsThread != null && requestsThread != Thread.CurrentThread)
            {
                requestsThread.Join();
            }
            // When called from another thread, this runs after the worker has stopped, so it never
            // overlaps a request.
            if (disposing && State.IsActivated)
            {
                DeactivateInternal();
            }
        }

        private enum RequestType
        {
            Activate,
            Deactivate,
            Connect,
            Disconnect,
            Failure,
        }

        /// <summary>
        /// One shape serves every request type; only the fields that matter for Type are set, and
        /// the rest keep their defaults.
        /// </summary>
        private sealed class Request
        {
            public Request(RequestType type)
            {
                Type = type;
            }

            public RequestType Type { get; }
            public AVPresentGroupActivationParametersBase ActivationParameters { get; set; }
            public ConnectionParameters ConnectionParameters { get; set; }
            public UpdatableParameters UpdatableParameters { get; set; }
            public bool CloseOSD { get; set; }
            public ConnectionMethod ConnectionMethod { get; set; }
            public bool ForceOSDVisible { get; set; }
            public ulong ModuleHandle { get; set; }
            public bool AnyModule { get; set; }
            public string IpAddressInFailure { get; set; }
            public Barrier CompletedRendezVous { get; set; }
        }
    }
}
