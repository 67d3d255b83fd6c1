/*
 * Runs one round of context retrieval for a present unit and schedules the next. It resolves a
 * retriever from a fresh IoC scope and fetches the context under both the monitoring token and the
 * per-unit retrieval token. The outcome goes to callerProgressQueue. It then waits a success or
 * failure delay, taken from the per-UUID timings or else from the defaults; a per-UUID
 * cancellation source can cut that wait short. Unless retrieval was cancelled meanwhile, the same
 * progress info is re-enqueued on progressQueue. The shared dictionaries are read and written only
 * under delayValueSyncLock.
 */
using Autofac;
using Solnerel.Types;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace KVMClient.Internal
{
    /// <summary>
    /// Context retrieval, the step that follows presence: while a unit is present its context is
    /// fetched, reported to the caller, and fetched again after the delay its timings give.
    /// </summary>
    internal sealed partial class ContextAndPresenceMonitor
    {
        private async Task<ContextProgressInfo> HandleContextProgressInfoAsync(ContextProgressInfo contextProgressInfo)
        {
            // Monitoring shutdown throws, whereas loss of the unit only returns the info
            // unchanged.
            contextProgressInfo.MonitoringCancelToken.ThrowIfCancellationRequested();
            String uuid = contextProgressInfo.Uuid;

            // The context token is cancelled when the unit is lost: retrieval stops until it is back.
            if (contextProgressInfo.ContextRetrievalCancellationToken.IsCancellationRequested)
            {
                return contextProgressInfo;
            }

            RetrieveContextAsyncTaskResponse response;
            // The linked token stops the retrieval on either monitoring shutdown or loss of the
            // unit.
            using (CancellationTokenSource linkedCancelSource = CancellationTokenSource.CreateLinkedTokenSource(contextProgressInfo.MonitoringCancelToken, contextProgressInfo.ContextRetrievalCancellationToken))
            using (ILifetimeScope scope = IoCContainer.Instance.BeginLifetimeScope())
            {
                // A retriever is resolved per round with this uuid and uri; disposing the scope at
                // the end of the block ends its lifetime.
                IContextRetriever contextRetriever = scope.Resolve<IContextRetriever>(new NamedParameter("uuid", uuid), new NamedParameter("uri", contextProgressInfo.Uri));
                // Marks carry over between rounds: they are loaded before the call and saved back
                // after a success, so the next retriever continues from them.
                contextRetriever.LoadContextRetrieverMarks(contextProgressInfo.RetrieveContextMarks);

                Stopwatch stopwatch = Stopwatch.StartNew();
                response = await RetrieveContextAsyncTask(uuid, contextRetriever, linkedCancelSource.Token).ConfigureAwait(continueOnCapturedContext: false);
                // Only calls slower than LongCallThreshold are logged.
                if (stopwatch.Elapsed > LongCallThreshold)
                {
                    Log.Debug(Log.GetCallSite(nameof(HandleContextProgressInfoAsync)) + Log.Separator + "[Monitoring-internal]" + Log.Separator + uuid + Log.Separator + "Context retrieval took " + stopwatch.Elapsed, nameof(HandleContextProgressInfoAsync));
                }

                // A non-null context marks the unit responsive; otherwise the responsiveness from
                // RetrieveContextAsyncTask stands and the marks are not updated.
                if (response.Context != null)
                {
                    response.Responsiveness = UnitResponsiveness.Responsive;
                    contextProgressInfo.UpdateRetrieveContextMarks(contextRetriever.SaveContextRetrieverMarks());
                }
            }

            // If the unit was lost during the call, its result is dropped instead of being
            // reported.
            if (contextProgressInfo.ContextRetrievalCancellationToken.IsCancellationRequested)
            {
                return contextProgressInfo;
            }

            // isPresent is passed as null; only context, responsiveness and uri are reported here.
            await callerProgressQueue.EnqueueAsync(new MonitoringProgressInfo(uuid: uuid, isPresent: null, uri: contextProgressInfo.Uri, responsiveness: response.Responsiveness, context: response.Context), contextProgressInfo.MonitoringCancelToken).ConfigureAwait(continueOnCapturedContext: false);

            // The wait before the next retrieval ends early when RequestImmediateSnapshotUpdate
            // cancels this unit's delay source.
            TimeSpan delay;
            // A fresh source is made for each round; storing it in the map replaces any earlier
            // one for this uuid.
            CancellationTokenSource delayCancelSource = new CancellationTokenSource();
            lock (delayValueSyncLock)
            {
                specificTimingsPerUuid.TryGetValue(uuid, out ContextAndPresenceMonitorTimings timings);
                // The success delay applies only when a context arrived and
                // DelayBeforeCallingAgain is false. For example, a context with
                // DelayBeforeCallingAgain true takes the unsuccessful delay. A per-UUID value is
                // used when present; otherwise the default's Value is used.
                delay = response.Context != null && response.DelayBeforeCallingAgain == false
                    ? timings?.AfterSuccessfulContextRetrievalDelay ?? defaultTimings.AfterSuccessfulContextRetrievalDelay.Value
                    : timings?.AfterUnsuccessfulContextRetrievalDelay ?? defaultTimings.AfterUnsuccessfulContextRetrievalDelay.Value;
                afterContextRetrievalDelayCancellationPerUuid[uuid] = delayCancelSource;
            }

            try
            {
                TaskCompletionSource<Boolean> delayCancelled = new TaskCompletionSource<Boolean>();
                // delayCancelled is handed to CancellationAction as callback state when the delay
                // source is cancelled.
                using (delayCancelSource.Token.Register(CancellationAction, delayCancelled))
                {
                    // WhenAny does not throw for a cancelled Task.Delay, so losing the unit just
                    // ends the wait; the check below then stops the rescheduling.
                    await Task.WhenAny(Task.Delay(delay, contextProgressInfo.ContextRetrievalCancellationToken), delayCancelled.Task).ConfigureAwait(continueOnCapturedContext: false);
                }
            }
            finally
            {
                lock (delayValueSyncLock)
                {
                    // The entry is removed only if it still holds this round's source, so a newer
                    // source stored for the uuid survives.
                    if (afterContextRetrievalDelayCancellationPerUuid.TryGetValue(uuid, out CancellationTokenSource current) && current == delayCancelSource)
                    {
                        afterContextRetrievalDelayCancellationPerUuid.Remove(uuid);
                    }
                }
                delayCancelSource.Dispose();
            }

            // The same info is requeued for the next round only while retrieval for the unit is
            // still active.
            if (contextProgressInfo.ContextRetrievalCancellationToken.IsCancellationRequested == false)
            {
                await progressQueue.EnqueueAsync(contextProgressInfo, contextProgressInfo.MonitoringCancelToken).ConfigureAwait(continueOnCapturedContext: false);
            }

            return contextProgressInfo;
        }
    }
}
