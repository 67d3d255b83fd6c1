/*
 * Tracks whether networked units can be reached and drives their context retrieval through one
 * shared queue. AddUnitAsync records a unit and enqueues a detection item. A dedicated thread
 * dequeues each item and starts a task for it. Detection polls the unit and enqueues a presence
 * result, then re-enqueues itself so polling repeats. Presence handling records changes, reports
 * them to the caller's queue and enqueues a context item when a unit appears. Per-unit
 * CancellationTokenSources, held in two lock-guarded dictionaries, stop this cycle on removal, on
 * a host change or on disposal; a second thread reaps finished tasks.
 */
using Autofac;
using Solnerel.Types;
using Solnerel.WebServiceModel;
using Nito.AsyncEx;
using ServiceStack;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace KVMClient.Internal
{
    internal sealed partial class ContextAndPresenceMonitor : IDisposable
    {
        private static readonly TimeSpan LongCallThreshold = TimeSpan.FromSeconds(5);
        /// <summary>
        /// Given a TaskCompletionSource&lt;Boolean&gt; as state, completes it with true;
        /// TrySetResult makes a second call a no-op instead of an exception.
        /// </summary>
        private static readonly Action<Object> CancellationAction = obj => { (obj as TaskCompletionSource<Boolean>).TrySetResult(true); };
        private static readonly ILogger Log = LoggerManager.GetLogger(typeof(ContextAndPresenceMonitor));

        /// <summary>
        /// Number of consecutive failed contact attempts after which a unit is reported as absent;
        /// any success resets the count to zero.
        /// </summary>
        private const Int32 ContactFailureLimit = 10;

        /// <summary>
        /// Runs the dequeue loop built in Initialize; Dispose joins it after completing
        /// progressQueue.
        /// </summary>
        private Thread monitoringThread;
        private Thread cleanupUnawaitedTasksThread;
        /// <summary>
        /// Set by Initialize; receives a MonitoringProgressInfo only when a unit is first seen or
        /// its presence changes.
        /// </summary>
        private AsyncProducerConsumerQueue<MonitoringProgressInfo> callerProgressQueue;
        private Boolean isDisposed;
        /// <summary>
        /// Carries all three progress-info kinds, typed as Object, and is consumed only by the
        /// monitoring thread; handlers enqueue follow-up items here to chain detection, presence
        /// and context work.
        /// </summary>
        private AsyncProducerConsumerQueue<Object> progressQueue = new AsyncProducerConsumerQueue<Object>();
        private AsyncLock detectionDataDictionaryAsyncLock = new AsyncLock();
        /// <summary>
        /// One entry per added unit, guarded by detectionDataDictionaryAsyncLock. Its CTS token
        /// becomes the MonitoringCancelToken of every item derived for that unit, and its
        /// LastKnownUri host is what AddUnitAsync compares.
        /// </summary>
        private Dictionary<String, LastPresenceWithCTS> detectionDataDictionary = new Dictionary<String, LastPresenceWithCTS>(50);
        private AsyncLock presenceDataDictionaryAsyncLock = new AsyncLock();
        /// <summary>
        /// Last presence reported per UUID plus the CTS whose token is given to context items;
        /// guarded by presenceDataDictionaryAsyncLock, which is always taken after the detection
        /// lock when both are held.
        /// </summary>
        private Dictionary<String, LastPresenceWithCTS> presenceDataDictionary = new Dictionary<String, LastPresenceWithCTS>();
        private AsyncLock unawaitedTasksListAsyncLock = new AsyncLock();
        /// <summary>
        /// Tasks started by the monitoring thread, paired with their UUID. They are used to keep
        /// one context task per UUID at a time and are reaped by the cleanup thread.
        /// </summary>
        private List<ValueTuple<String, Task>> unawaitedTasksList = new List<ValueTuple<String, Task>>();
        /// <summary>
        /// Cancelled when the monitoring loop ends; this both wakes the cleanup thread from its
        /// one-second wait and tells it to stop.
        /// </summary>
        private CancellationTokenSource disposeCTS = new CancellationTokenSource();
        /// <summary>
        /// Monitor lock guarding defaultTimings, specificTimingsPerUuid and
        /// afterContextRetrievalDelayCancellationPerUuid.
        /// </summary>
        private Object delayValueSyncLock = new Object();
        /// <summary>
        /// Both delays must always hold values; the DefaultTimings setter enforces this for
        /// replacements.
        /// </summary>
        private ContextAndPresenceMonitorTimings defaultTimings = new ContextAndPresenceMonitorTimings()
        {
            AfterSuccessfulContextRetrievalDelay = TimeSpan.FromSeconds(2),
            AfterUnsuccessfulContextRetrievalDelay = TimeSpan.FromSeconds(5)
        };
        private Dictionary<String, ContextAndPresenceMonitorTimings> specificTimingsPerUuid = new Dictionary<String, ContextAndPresenceMonitorTimings>(50);
        /// <summary>
        /// Cancelling a UUID's source here is how RequestImmediateSnapshotUpdate cuts short the
        /// wait between context retrievals.
        /// </summary>
        private Dictionary<String, CancellationTokenSource> afterContextRetrievalDelayCancellationPerUuid = new Dictionary<String, CancellationTokenSource>(50);

        #region Internal Types

        /// <summary>
        /// Base item for the queue, identifying one unit and carrying the token that ends all of
        /// its monitoring work. The subclasses reuse the protected copy constructor, so the derived
        /// items keep the same UUID, URI, URN and token.
        /// </summary>
        private class DetectionProgressInfo
        {
            public DetectionProgressInfo(String uuid, Uri uri, String urn, CancellationToken monitoringCancelToken)
            {
                Uuid = uuid;
                Uri = uri;
                Urn = urn;
                MonitoringCancelToken = monitoringCancelToken;
            }
            protected DetectionProgressInfo(DetectionProgressInfo detectionProgressInfo)
            {
                Uuid = detectionProgressInfo.Uuid;
                Uri = detectionProgressInfo.Uri;
                Urn = detectionProgressInfo.Urn;
                MonitoringCancelToken = detectionProgressInfo.MonitoringCancelToken;
            }

            public String Uuid
            {
                get;
                private set;
            }
            public Uri Uri
            {
                get;
                private set;
            }
            public String Urn
            {
                get;
                private set;
            }
            public CancellationToken MonitoringCancelToken
            {
                get;
                private set;
            }
        }

        /// <summary>
        /// Outcome of one detection round: whether the unit answered with the expected UUID, or
        /// whether it reached the failure limit.
        /// </summary>
        private class PresenceProgressInfo : DetectionProgressInfo
        {
            public PresenceProgressInfo(DetectionProgressInfo detectionProgressInfo, Boolean isPresentOnNetwork) : base(detectionProgressInfo)
            {
                IsPresentOnNetwork = isPresentOnNetwork;
            }

            public Boolean IsPresentOnNetwork
            {
                get;
                private set;
            }
        }

        /// <summary>
        /// Adds a second token that HandlePresenceProgressInfoAsync cancels when the unit goes
        /// absent, so context work can end while monitoring itself continues.
        /// </summary>
        private class ContextProgressInfo : DetectionProgressInfo
        {
            public ContextProgressInfo(DetectionProgressInfo detectionProgressInfo, CancellationToken contextRetrievalCancellationToken) : base(detectionProgressInfo)
            {
                ContextRetrievalCancellationToken = contextRetrievalCancellationToken;
            }

            public CancellationToken ContextRetrievalCancellationToken
            {
                get;
                private set;
            }

            /// <summary>
            /// Starts as an empty RetrieveContext, and UpdateRetrieveContextMarks only ever mutates
            /// it.
            /// </summary>
            public RetrieveContext RetrieveContextMarks
            {
                get;
                private set;
            } = new RetrieveContext();

            /// <summary>
            /// Copies the seven marks into the existing RetrieveContextMarks object rather than
            /// replacing it, so the reference stays the same; retrieveContext must not be null.
            /// </summary>
            public void UpdateRetrieveContextMarks(RetrieveContext retrieveContext)
            {
                RetrieveContextMarks.BootMark = retrieveContext.BootMark;
                RetrieveContextMarks.CommonInfoMark = retrieveContext.CommonInfoMark;
                RetrieveContextMarks.CommonSettingsMark = retrieveContext.CommonSettingsMark;
                RetrieveContextMarks.InfoMark = retrieveContext.InfoMark;
                RetrieveContextMarks.SettingsMark = retrieveContext.SettingsMark;
                RetrieveContextMarks.StatisticsMark = retrieveContext.StatisticsMark;
                RetrieveContextMarks.EDIDsMark = retrieveContext.EDIDsMark;
            }
        }

        /// <summary>
        /// Shared shape for both dictionaries. Detection entries use LastKnownUri and CTS, the
        /// monitoring source. Presence entries use IsPresentOnNetwork and CTS, the context source,
        /// which is set to null while the unit is absent.
        /// </summary>
        private class LastPresenceWithCTS
        {
            public LastPresenceWithCTS(Boolean isPresentOnNetwork, Uri lastKnownUri, CancellationTokenSource cts)
            {
                this.IsPresentOnNetwork = isPresentOnNetwork;
                this.LastKnownUri = lastKnownUri;
                this.CTS = cts;
            }

            public Boolean IsPresentOnNetwork
            {
                get;
                set;
            }
            public Uri LastKnownUri
            {
                get;
                set;
            }
            public CancellationTokenSource CTS
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Result of RetrieveContextAsyncTask: failures are reported through these fields instead
        /// of by throwing.
        /// </summary>
        private class RetrieveContextAsyncTaskResponse
        {
            public Boolean DelayBeforeCallingAgain
            {
                get;
                set;
            }
            public UnitResponsiveness Responsiveness
            {
                get;
                set;
            }
            /// <summary>
            /// If null, the unit couldn't be contacted/asked for a context for some reason.
            /// </summary>
            public Context Context
            {
                get;
                set;
            }
        }

        #endregion

        /// <summary>
        /// Does no work; the threads only start in Initialize.
        /// </summary>
        public ContextAndPresenceMonitor()
        {
        }

        public ContextAndPresenceMonitorTimings DefaultTimings
        {
            get
            {
                lock (delayValueSyncLock)
                {
                    // Returns a deep copy under the lock, so callers can edit the result without
                    // affecting the timings in use.
                    return defaultTimings.DeepClone() as ContextAndPresenceMonitorTimings;
                }
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("DefaultTimings");
                }
                // Both delays are required, because a replacement must be as complete as the
                // built-in 2 s / 5 s default.
                if (value.AfterSuccessfulContextRetrievalDelay.HasValue == false)
                {
                    throw new ArgumentNullException("AfterSuccessfulContextRetrievalDelay");
                }
                if (value.AfterUnsuccessfulContextRetrievalDelay.HasValue == false)
                {
                    throw new ArgumentNullException("AfterUnsuccessfulContextRetrievalDelay");
                }

                lock (delayValueSyncLock)
                {
                    if (value != defaultTimings)
                    {
                        // Stores a deep copy, so later edits to the caller's object do not leak
                        // in.
                        defaultTimings = value.DeepClone() as ContextAndPresenceMonitorTimings;
                    }
                }
            }
        }
        public Dictionary<string, ContextAndPresenceMonitorTimings> SpecificTimingPerUuid
        {
            get
            {
                lock (delayValueSyncLock)
                {
                    // A fresh dictionary of deep-copied values, so neither the map nor its timings
                    // can be changed from outside.
                    return specificTimingsPerUuid.ToDictionary(keyPair => keyPair.Key, keyPair => keyPair.Value.DeepClone() as ContextAndPresenceMonitorTimings);
                }
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("SpecificTimingPerUuid");
                }
                if (value.Any(uuid => uuid.Value == null))
                {
                    throw new ArgumentNullException("SpecificTimingPerUuid", "One of the value of the dictionary is null.");
                }

                lock (delayValueSyncLock)
                {
                    // SequenceEqual compares key/value pairs in enumeration order, so the same
                    // entries in a different order still count as a change and are copied again.
                    if (value.SequenceEqual(specificTimingsPerUuid) == false)
                    {
                        specificTimingsPerUuid = value.ToDictionary(keyPair => keyPair.Key, keyPair => keyPair.Value.DeepClone() as ContextAndPresenceMonitorTimings);
                    }
                }
            }
        }

        /// <summary>
        /// Starts both background threads and stores the caller's queue that presence reports go
        /// to. The local isCompleted is captured by both thread closures and is the flag that ends
        /// their loops.
        /// </summary>
        public void Initialize(AsyncProducerConsumerQueue<MonitoringProgressInfo> callerProgressQueue)
        {
            Boolean isCompleted = false;
            this.callerProgressQueue = callerProgressQueue;

            #region Monitoring thread

            // Dequeues items one at a time and starts a task for each, so slow handlers never
            // block the next item.
            monitoringThread = new Thread(() =>
            {
                try
                {
                    while (isCompleted == false)
                    {
                        // Order of enqueuing: detection -> presence&context
                        // Order of dequeuing: detection -> presence -> context

                        String uuid = null;
                        Task taskToRunASAP = null;

                        // Blocks until an item arrives. After CompleteAdding, once the queue is
                        // drained, it throws, which exits the loop through the catch below.
                        Object progressInfoObject = progressQueue.Dequeue();

                        // All three casts are made up front. The presence and context types derive
                        // from DetectionProgressInfo, so they must be tested first, otherwise
                        // every item would fall into the detection branch.
                        DetectionProgressInfo detectionProgressInfo = progressInfoObject as DetectionProgressInfo;
                        PresenceProgressInfo presenceProgressInfo = progressInfoObject as PresenceProgressInfo;
                        ContextProgressInfo contextProgressInfo = progressInfoObject as ContextProgressInfo;
                        if (progressInfoObject == null)
                        {
                            Log.Error("Dequeued a null progressInfo from the queue!", nameof(Initialize));
                        }
                        else if (presenceProgressInfo != null)
                        {
                            uuid = presenceProgressInfo.Uuid;
                            // Each Task.Run returns a task typed by its handler's result; the
                            // context branch relies on that to recognise context tasks.
                            taskToRunASAP = Task.Run(async () =>
                            {
                                return await HandlePresenceProgressInfoAsync(presenceProgressInfo).ConfigureAwait(continueOnCapturedContext: false);
                            });
                        }
                        else if (contextProgressInfo != null)
                        {
                            uuid = contextProgressInfo.Uuid;
                            using (unawaitedTasksListAsyncLock.Lock())
                            {
                                // Only an unfinished Task<ContextProgressInfo> for the same UUID
                                // blocks, so context handling for one unit is serialised while
                                // detection and presence tasks run freely.
                                if (unawaitedTasksList.Any(p => p.Item1 == uuid && p.Item2.IsCompleted == false && p.Item2 is Task<ContextProgressInfo>))
                                {
                                    // We re-enqueue at the end. Some kind of artificial + stupid "lock".
                                    // It will eventually get out of the queue as for any task that is supposed to end.
                                    progressQueue.Enqueue(contextProgressInfo);
                                }
                                else
                                {
                                    taskToRunASAP = Task.Run(async () =>
                                    {
                                        return await HandleContextProgressInfoAsync(contextProgressInfo).ConfigureAwait(continueOnCapturedContext: false);
                                    });
                                }
                            }
                        }
                        else if (detectionProgressInfo != null)
                        {
                            uuid = detectionProgressInfo.Uuid;
                            taskToRunASAP = Task.Run(async () =>
                            {
                                return await HandleDetectionProgressInfoAsync(detectionProgressInfo).ConfigureAwait(continueOnCapturedContext: false);
                            });
                        }
                        else
                        {
                            Log.Error("An unknown progressInfo of type " + progressInfoObject.GetType().Name + " was in the queue", nameof(Initialize));
                        }

                        // Without locking, we risk a race condition: the task creates another task before we have added it to the list.
                        if (taskToRunASAP != null)
                        {
                            using (unawaitedTasksListAsyncLock.Lock())
                            {
                                // Tracked only so the cleanup thread can observe faults and
                                // dispose the task; nothing awaits it.
                                unawaitedTasksList.Add(new ValueTuple<string, Task>(uuid, taskToRunASAP));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The InvalidOperationException is what Dequeue throws after CompleteAdding;
                    // OperationCanceledException covers cancelled work, so neither is logged.
                    if (ex is InvalidOperationException == true || ex is OperationCanceledException == true)
                    {
                        // No biggie. We're probably exiting the program, or closing all units on network.
                    }
                    else
                    {
                        Log.Error(Thread.CurrentThread.Name + " failed unexpectedly", ex, nameof(Initialize));
                    }
                }
                finally
                {
                    // Setting the flag stops the cleanup loop, and cancelling disposeCTS wakes it
                    // at once instead of after its one-second wait.
                    isCompleted = true;
                    disposeCTS.Cancel();
                    disposeCTS.Dispose();
                }
            });
            #endregion

            #region Async Tasks Monitoring

            // Every second, removes finished tasks from unawaitedTasksList, logging the exception
            // of each faulted task before disposing it.
            cleanupUnawaitedTasksThread = new Thread(() =>
            {
                try
                {
                    while (isCompleted == false)
                    {
                        using (unawaitedTasksListAsyncLock.Lock())
                        {
                            if (unawaitedTasksList.Count > 0)
                            {
                                // We walk the list backwards to permit removal in a single iteration.
                                for (int i = unawaitedTasksList.Count - 1; i >= 0; i--)
                                {
                                    Task task = unawaitedTasksList[i].Item2;
                                    // Tasks in any other status (created, waiting or running) stay
                                    // in the list and are checked again on the next pass.
                                    switch (task.Status)
                                    {
                                        case TaskStatus.Canceled:
                                        case TaskStatus.RanToCompletion:
                                            task.Dispose();
                                            unawaitedTasksList.RemoveAt(i);
                                            break;
                                        case TaskStatus.Faulted:
                                            try
                                            {
                                                // Rethrows the task's stored exception so it can be
                                                // logged; the finally removes the task even if
                                                // logging fails.
                                                task.GetAwaiter().GetResult();
                                            }
                                            catch (Exception ex)
                                            {
                                                Log.Error(ex, nameof(Initialize));
                                            }
                                            finally
                                            {
                                                task.Dispose();
                                                unawaitedTasksList.RemoveAt(i);
                                            }
                                            break;
                                    }
                                }
                            }
                        }

                        // Checked first because the wait is skipped once disposeCTS has been
                        // cancelled and disposed by the monitoring thread.
                        if (disposeCTS.IsCancellationRequested == false)
                        {
                            disposeCTS.Token.WaitHandle.WaitOne(TimeSpan.FromSeconds(1));
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(Thread.CurrentThread.Name + " failed unexpectedly", ex, nameof(Initialize));
                }
            });

            #endregion

            monitoringThread.Name = "UnitMonitor";
            // Background threads do not keep the process alive if Dispose is never called.
            monitoringThread.IsBackground = true;
            monitoringThread.Start();

            cleanupUnawaitedTasksThread.Name = "CleanUpTasks";
            cleanupUnawaitedTasksThread.IsBackground = true;
            cleanupUnawaitedTasksThread.Start();
        }

        public async Task<Result> AddUnitAsync(String uuid, Uri uri, String urn)
        {
            if (String.IsNullOrWhiteSpace(urn) == true)
            {
                const String messageNullOrEmptyUrn = "URN is null, empty, or contains white spaces.";
                return new Result(ResultValue.INVALID_ARGUMENT, nameof(AddUnitAsync), messageNullOrEmptyUrn);
            }
            if (String.IsNullOrWhiteSpace(uuid) == true)
            {
                const String messageNullOrEmptyUuid = "UUID is null, empty, or contains white spaces.";
                return new Result(ResultValue.INVALID_ARGUMENT, nameof(AddUnitAsync), messageNullOrEmptyUuid);
            }
            if (uri == null)
            {
                const String messageNullUri = "URI is null.";
                return new Result(ResultValue.INVALID_ARGUMENT, nameof(AddUnitAsync), messageNullUri);
            }

            Result commandResult = new Result(ResultValue.ANOTHER_PREVIOUS_ERROR);
            // Takes the detection lock before the presence lock, the same order as RemoveUnitAsync
            // and Dispose.
            using (await detectionDataDictionaryAsyncLock.LockAsync().ConfigureAwait(continueOnCapturedContext: false))
            using (await presenceDataDictionaryAsyncLock.LockAsync().ConfigureAwait(continueOnCapturedContext: false))
            {
                Boolean addUnit = false;
                if (detectionDataDictionary.TryGetValue(uuid, out LastPresenceWithCTS lastPresenceWithCTSSame) == false)
                {
                    addUnit = true;
                }
                else
                {
                    // A null LastKnownUri gives a null host, which never equals uri.Host, so such
                    // an entry is always replaced.
                    if (lastPresenceWithCTSSame.LastKnownUri?.Host != uri.Host)
                    {
                        Log.Debug(Log.GetCallSite(nameof(AddUnitAsync)) + Log.Separator + " [Monitoring]" + Log.Separator + uuid + Log.Separator + "Canceling existing monitoring object", nameof(AddUnitAsync));
                        // Cancelling the old source ends the old detection task and makes any of
                        // its items still queued throw on dequeue, so two polling loops never run
                        // for one UUID.
                        lastPresenceWithCTSSame.CTS?.Cancel();
                        lastPresenceWithCTSSame.CTS?.Dispose();
                        detectionDataDictionary.Remove(uuid);

                        // The presence entry is dropped as well, so the restarted unit is reported
                        // again as newly seen.
                        if (presenceDataDictionary.TryGetValue(uuid, out LastPresenceWithCTS lastPresenceWithCTSDiff))
                        {
                            lastPresenceWithCTSDiff.CTS?.Cancel();
                            lastPresenceWithCTSDiff.CTS?.Dispose();
                            presenceDataDictionary.Remove(uuid);
                        }
                        addUnit = true;
                    }
                }

                if (addUnit == true)
                {
                    CancellationTokenSource cts = new CancellationTokenSource();
                    detectionDataDictionary.Add(uuid, new LastPresenceWithCTS(false, uri, cts));
                    // The new token is the monitoring token for this unit from now on; everything
                    // derived from this item inherits it.
                    await progressQueue.EnqueueAsync(new DetectionProgressInfo(uuid, uri, urn, cts.Token)).ConfigureAwait(continueOnCapturedContext: false);
                    commandResult = new Result(ResultValue.OK);
                }
            }
            return commandResult;
        }

        /// <summary>
        /// Stops all work for a UUID by cancelling its monitoring and context sources. It returns
        /// OK only when the UUID was in the detection dictionary; otherwise the result stays
        /// ANOTHER_PREVIOUS_ERROR.
        /// </summary>
        public async Task<Result> RemoveUnitAsync(String uuid)
        {
            if (String.IsNullOrWhiteSpace(uuid) == true)
            {
                const String messageNullOrEmptyUuid = "uuid is null, empty or contains white spaces";
                return new Result(ResultValue.INVALID_ARGUMENT, nameof(RemoveUnitAsync), messageNullOrEmptyUuid);
            }

            Result commandResult = new Result(ResultValue.ANOTHER_PREVIOUS_ERROR);
            using (await detectionDataDictionaryAsyncLock.LockAsync().ConfigureAwait(continueOnCapturedContext: false))
            using (await presenceDataDictionaryAsyncLock.LockAsync().ConfigureAwait(continueOnCapturedContext: false))
            {
                if (detectionDataDictionary.TryGetValue(uuid, out LastPresenceWithCTS tokenToCancel))
                {
                    detectionDataDictionary.Remove(uuid);
                    tokenToCancel.CTS?.Cancel();
                    tokenToCancel.CTS?.Dispose();

                    if (presenceDataDictionary.TryGetValue(uuid, out LastPresenceWithCTS lastPresenceWithCTS))
                    {
                        presenceDataDictionary.Remove(uuid);
                        lastPresenceWithCTS.CTS?.Cancel();
                        lastPresenceWithCTS.CTS?.Dispose();
                    }

                    commandResult = new Result(ResultValue.OK);
                }
            }
            return commandResult;
        }

        /// <summary>
        /// Ensures all dictionary-type resources are cancelled and disposed, the unit presence detection is shutdown, as well as the monitoring thread.
        /// </summary>
        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Request immediate (but not blocking) snapshot context update for all units currently monitored on the network.
        /// </summary>
        public void RequestImmediateSnapshotUpdate()
        {
            // A null list means every UUID with a delay source.
            RequestImmediateSnapshotUpdate(uuids: null);
        }

        public void RequestImmediateSnapshotUpdate(String uuid)
        {
            // A null uuid gives a one-item list containing null; its count is 1, so the match-all
            // rule does not apply and no key equals null, so nothing is cancelled.
            RequestImmediateSnapshotUpdate(uuids: new List<string>() { uuid });
        }

        public void RequestImmediateSnapshotUpdate(IEnumerable<String> uuids)
        {
            lock (delayValueSyncLock)
            {
                // Matches every entry when uuids is null or empty, otherwise only listed keys. The
                // matches are copied to a list first so the dictionary is not enumerated while
                // Cancel runs its callbacks.
                foreach (KeyValuePair<string, CancellationTokenSource> kvp in afterContextRetrievalDelayCancellationPerUuid.Where(item => (uuids?.Count() ?? 0) == 0 || uuids.Contains(item.Key)).ToList())
                {
                    kvp.Value?.Cancel();
                }
            }
        }

        /// <summary>
        /// Complete all progress queues and threads. Await for the progress threads to stop. Dispose all objects.
        /// </summary>
        private void Dispose(Boolean disposing)
        {
            // A second call returns here, so sources and the queue are disposed only once.
            if (isDisposed == true)
            {
                return;
            }

            if (disposing == true)
            {
                using (detectionDataDictionaryAsyncLock.Lock())
                using (presenceDataDictionaryAsyncLock.Lock())
                {
                    foreach (KeyValuePair<String, LastPresenceWithCTS> uuidTokenPair in detectionDataDictionary)
                    {
                        if (uuidTokenPair.Value != null)
                        {
                            // Detection entries are always created with a source by AddUnitAsync,
                            // whereas presence sources may be null while a unit is absent, hence
                            // the ?. below.
                            uuidTokenPair.Value.CTS.Cancel();
                            uuidTokenPair.Value.CTS.Dispose();
                        }
                    }
                    foreach (KeyValuePair<String, LastPresenceWithCTS> uuidTokenPair in presenceDataDictionary)
                    {
                        if (uuidTokenPair.Value != null)
                        {
                            uuidTokenPair.Value.CTS?.Cancel();
                            uuidTokenPair.Value.CTS?.Dispose();
                        }
                    }

                    detectionDataDictionary.Clear();
                    presenceDataDictionary.Clear();

                    // Completing the queue lets the monitoring thread's Dequeue throw once the
                    // queue is empty. The monitoring thread then cancels disposeCTS, which ends
                    // the cleanup thread, so both joins can return.
                    progressQueue.CompleteAdding();
                    monitoringThread.Join();
                    cleanupUnawaitedTasksThread.Join();
                    progressQueue.Dispose();
                }
            }

            isDisposed = true;
        }

        /// <summary>
        /// Polls one unit once per second, with a 3-second limit on each call, until it answers
        /// with the expected UUID or fails ContactFailureLimit times in a row. It then enqueues a
        /// presence result and re-enqueues itself to start the next round. A present unit is
        /// reported after its first answer; an unreachable one after 10 failures, at most about 10
        /// × (3 s + 1 s) = 40 s.
        /// </summary>
        private async Task<DetectionProgressInfo> HandleDetectionProgressInfoAsync(DetectionProgressInfo detectionProgressInfo)
        {
            // A detection item for a removed or restarted unit stops here, so re-enqueuing breaks
            // the cycle once the token is cancelled.
            detectionProgressInfo.MonitoringCancelToken.ThrowIfCancellationRequested();

            String unitTypeUrn = detectionProgressInfo.Urn;
            String uuid = detectionProgressInfo.Uuid;
            Uri uri = detectionProgressInfo.Uri;

            TimeSpan maxCallDuration = TimeSpan.FromSeconds(3);

            Boolean isPresent = false;
            Boolean notifyProgressDone = false;
            Int32 consecutiveFailureCount = 0;
            TimeSpan contactInterval = TimeSpan.FromSeconds(1);

            // The contact client comes from a lifetime scope that lasts for this one round.
            using (ILifetimeScope scope = IoCContainer.Instance.BeginLifetimeScope())
            {
                IUnitContactClient client = scope.Resolve<IUnitContactClient>();
                try
                {
                    while (notifyProgressDone == false && detectionProgressInfo.MonitoringCancelToken.IsCancellationRequested == false)
                    {
                        Boolean contactSucceeded = false;
                        Boolean contactFailed = false;

                        try
                        {
                            using (CancellationTokenSource timeoutCancelSource = new CancellationTokenSource(maxCallDuration))
                            using (CancellationTokenSource linkedCancelSource = CancellationTokenSource.CreateLinkedTokenSource(detectionProgressInfo.MonitoringCancelToken, timeoutCancelSource.Token))
                            {
                                Log.Debug(Log.GetCallSite(nameof(HandleDetectionProgressInfoAsync)) + Log.Separator + "[Monitoring-internal]" + Log.Separator + uuid + Log.Separator + "Calling ContactUnitAsync", nameof(HandleDetectionProgressInfoAsync));
                                UnitPresenceEntry entry = await client.ContactUnitAsync(unitTypeUrn, uri, linkedCancelSource.Token).ConfigureAwait(continueOnCapturedContext: false);
                                Log.Debug(Log.GetCallSite(nameof(HandleDetectionProgressInfoAsync)) + Log.Separator + "[Monitoring-internal]" + Log.Separator + uuid + Log.Separator + "ContactUnitAsync completed", nameof(HandleDetectionProgressInfoAsync));
                                // A reply counts only if it says the unit is present and carries
                                // the same UUID, so a different device answering at the address
                                // counts as a failure.
                                contactSucceeded = entry.PresentOnNetwork == true && uuid == entry.Uuid;
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            // Cancellation of monitoring is rethrown to end the round; only the
                            // timeout falls through and is counted as a failure.
                            detectionProgressInfo.MonitoringCancelToken.ThrowIfCancellationRequested();
                            Log.Debug(Log.GetCallSite(nameof(HandleDetectionProgressInfoAsync)) + Log.Separator + "[Monitoring-internal]" + Log.Separator + uuid + Log.Separator + "ContactUnitAsync timed-out", nameof(HandleDetectionProgressInfoAsync));
                        }

                        if (contactSucceeded == true)
                        {
                            consecutiveFailureCount = 0;
                            Log.Debug(Log.GetCallSite(nameof(HandleDetectionProgressInfoAsync)) + Log.Separator + "[Monitoring-internal]" + Log.Separator + uuid + Log.Separator + "Unit contact succeeded", nameof(HandleDetectionProgressInfoAsync));
                            isPresent = true;
                            // Set on success too; here it means a result is ready, so the block
                            // below enqueues a present report.
                            contactFailed = true;
                        }
                        else
                        {
                            Log.Debug(Log.GetCallSite(nameof(HandleDetectionProgressInfoAsync)) + Log.Separator + "[Monitoring-internal]" + Log.Separator + uuid + Log.Separator + "Unit contact failed", nameof(HandleDetectionProgressInfoAsync));
                            if (++consecutiveFailureCount >= ContactFailureLimit)
                            {
                                Log.Debug(Log.GetCallSite(nameof(HandleDetectionProgressInfoAsync)) + Log.Separator + "[Monitoring]" + Log.Separator + uuid + Log.Separator + "Unit contact failed - considered lost", nameof(HandleDetectionProgressInfoAsync));
                                isPresent = false;
                                contactFailed = true;
                            }
                        }

                        if (contactFailed == true)
                        {
                            // Once this item is queued, notifyProgressDone ends the loop after the
                            // delay below.
                            await progressQueue.EnqueueAsync(new PresenceProgressInfo(detectionProgressInfo, isPresentOnNetwork: isPresent), detectionProgressInfo.MonitoringCancelToken).ConfigureAwait(continueOnCapturedContext: false);
                            notifyProgressDone = true;
                        }

                        await Task.Delay(contactInterval, detectionProgressInfo.MonitoringCancelToken).ConfigureAwait(continueOnCapturedContext: false);
                    }
                }
                catch (OperationCanceledException) { }
                catch (Exception ex)
                {
                    Log.Error(ex, nameof(HandleDetectionProgressInfoAsync));
                }
            }

            // Re-enqueuing the same item starts the next round. With a cancelled token this throws
            // instead, so monitoring of a removed unit stops.
            await progressQueue.EnqueueAsync(detectionProgressInfo, detectionProgressInfo.MonitoringCancelToken).ConfigureAwait(continueOnCapturedContext: false);
            return detectionProgressInfo;
        }

        /// <summary>
        /// Records the latest presence for a UUID and reports only the first result and later
        /// changes. For example, present, present, absent gives two reports. On becoming present it
        /// enqueues a context item with a fresh token; on becoming absent it cancels that token.
        /// </summary>
        private async Task<PresenceProgressInfo> HandlePresenceProgressInfoAsync(PresenceProgressInfo presenceProgressInfo)
        {
            presenceProgressInfo.MonitoringCancelToken.ThrowIfCancellationRequested();

            Boolean reportProgress = false;
            // The wait for the lock is cancellable, and the token is checked again after acquiring
            // it, because the unit may have been removed meanwhile.
            using (await presenceDataDictionaryAsyncLock.LockAsync(presenceProgressInfo.MonitoringCancelToken).ConfigureAwait(continueOnCapturedContext: false))
            {
                presenceProgressInfo.MonitoringCancelToken.ThrowIfCancellationRequested();

                if (presenceDataDictionary.TryGetValue(presenceProgressInfo.Uuid, out LastPresenceWithCTS lastPresenceWithCTS))
                {
                    if (lastPresenceWithCTS.IsPresentOnNetwork != presenceProgressInfo.IsPresentOnNetwork)
                    {
                        lastPresenceWithCTS.IsPresentOnNetwork = presenceProgressInfo.IsPresentOnNetwork;
                        if (presenceProgressInfo.IsPresentOnNetwork)
                        {
                            // Each transition to present gets a new source, so a context item from
                            // an earlier present period keeps its own, separate token.
                            lastPresenceWithCTS.CTS = new CancellationTokenSource();
                            await progressQueue.EnqueueAsync(new ContextProgressInfo(presenceProgressInfo, contextRetrievalCancellationToken: lastPresenceWithCTS.CTS.Token), presenceProgressInfo.MonitoringCancelToken).ConfigureAwait(continueOnCapturedContext: false);
                        }
                        else if (lastPresenceWithCTS.CTS != null)
                        {
                            // Cancelling stops context work for the absent unit. A null CTS marks
                            // that no context retrieval is active, which the ?. in Dispose and
                            // RemoveUnitAsync allow for.
                            lastPresenceWithCTS.CTS.Cancel();
                            lastPresenceWithCTS.CTS.Dispose();
                            lastPresenceWithCTS.CTS = null;
                        }
                        reportProgress = true;
                    }
                }
                else
                {
                    // A first result creates the entry with a source even when the unit is absent;
                    // LastKnownUri is never used for presence entries.
                    lastPresenceWithCTS = new LastPresenceWithCTS(presenceProgressInfo.IsPresentOnNetwork, null, new CancellationTokenSource());
                    presenceDataDictionary.Add(presenceProgressInfo.Uuid, lastPresenceWithCTS);
                    reportProgress = true;
                    if (presenceProgressInfo.IsPresentOnNetwork)
                    {
                        await progressQueue.EnqueueAsync(new ContextProgressInfo(presenceProgressInfo, contextRetrievalCancellationToken: lastPresenceWithCTS.CTS.Token), presenceProgressInfo.MonitoringCancelToken).ConfigureAwait(continueOnCapturedContext: false);
                    }
                }
            }

            if (reportProgress == true)
            {
                // Reporting is only needed if presence changed or a monitoring is added.
                await callerProgressQueue.EnqueueAsync(new MonitoringProgressInfo(uuid: presenceProgressInfo.Uuid, isPresent: presenceProgressInfo.IsPresentOnNetwork, uri: presenceProgressInfo.Uri, responsiveness: null, context: null), presenceProgressInfo.MonitoringCancelToken).ConfigureAwait(continueOnCapturedContext: false);
            }

            return presenceProgressInfo;
        }

        /// <summary>
        /// Wraps one context fetch so that failures become fields instead of exceptions. On success
        /// only Context is set, while Responsiveness keeps its default and DelayBeforeCallingAgain
        /// is false. On failure Context stays null; an HTTP 503 means slow and retry later, and
        /// every other error means InError.
        /// </summary>
        private async Task<RetrieveContextAsyncTaskResponse> RetrieveContextAsyncTask(String uuid, IContextRetriever contextRetriever, CancellationToken cancelToken)
        {
            RetrieveContextAsyncTaskResponse response = new RetrieveContextAsyncTaskResponse();
            try
            {
                response.Context = await contextRetriever.RetrieveNewContextAsync(cancelToken).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                if (ex is WebServiceException webEx)
                {
                    if (webEx.StatusCode == (Int32)HttpStatusCode.ServiceUnavailable)
                    {
                        Log.Debug(Log.GetCallSite(nameof(RetrieveContextAsyncTask)) + Log.Separator + "[Monitoring-internal]" + Log.Separator + uuid + Log.Separator + "Context retrieval - server returned HTTP 503 - server busy", nameof(RetrieveContextAsyncTask));
                        response.DelayBeforeCallingAgain = true;
                        response.Responsiveness = UnitResponsiveness.SlowToRespond;
                    }
                    else
                    {
                        // We'll get the error message
                        response.Responsiveness = UnitResponsiveness.InError;

                        // Joins the messages of the whole inner-exception chain, for example an
                        // outer "A" with an inner "B" is logged as "A - B".
                        StringBuilder sbEx = new StringBuilder();
                        Exception curEx = webEx;
                        do
                        {
                            sbEx.Append(curEx.Message);
                            curEx = curEx.InnerException;
                            if (curEx != null)
                            {
                                sbEx.Append(" - ");
                            }
                        }
                        while (curEx != null);
                        Log.Debug(Log.GetCallSite(nameof(RetrieveContextAsyncTask)) + Log.Separator + "[Monitoring-internal]" + Log.Separator + uuid + Log.Separator + "await GetAsync threw an exception: " + sbEx.ToString(), nameof(RetrieveContextAsyncTask));
                    }
                }
                else
                {
                    // We'll get the error message
                    response.Responsiveness = UnitResponsiveness.InError;

                    StringBuilder sbEx = new StringBuilder();
                    Exception curEx = ex;
                    // Same chain walk for exceptions of other types; the first message is always
                    // appended because ex is never null here.
                    do
                    {
                        sbEx.Append(curEx.Message);
                        curEx = curEx.InnerException;
                        if (curEx != null)
                        {
                            sbEx.Append(" - ");
                        }
                    }
                    while (curEx != null);
                    Log.Debug(Log.GetCallSite(nameof(RetrieveContextAsyncTask)) + Log.Separator + "[Monitoring-internal]" + Log.Separator + uuid + Log.Separator + "await GetAsync threw an exception: " + sbEx.ToString(), nameof(RetrieveContextAsyncTask));
                }
            }
            return response;
        }
    }
}
