/*
 * Contacts every address once for each requested unit type URN, keeping the number of concurrent
 * attempts bounded and giving each attempt its own timeout linked to the caller's token. Addresses
 * are pulled one at a time from an enumerator, and each one starts a group of sibling attempts,
 * one per URN. A dictionary maps every task to its sibling group, so that when a task finishes its
 * resources are released, and a confirmed discovery cuts the siblings' timeouts short. Every
 * finished attempt is reported to the scan progress, and each discovery goes to the discovery
 * progress. The method returns the number of discoveries, or throws after cleanup if it was
 * cancelled.
 */
using Autofac;
using Autofac.Features.OwnedInstances;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Utilities.Internal.Shared;

namespace KVMClient.Internal
{
    internal class AddressRangeScanner
    {
        private static readonly ILogger Log = LoggerManager.GetLogger(typeof(AddressRangeScanner));

        public static async Task<int> ScanAsync(List<string> unitTypeUrns, IEnumerable<Uri> addresses, CancellationToken cancellationToken,
            TimeSpan unitContactMaxWait, int maxConcurrentContactAttempts, IProgress<UnitDiscoveryEntry> discoveryProgress, IProgress<UnitIPProgressInfo> scanProgress)
        {
            var errorMessage = "Unit type URN can't contain whitespace characters";
            foreach (var unitTypeUrn in unitTypeUrns)
            {
                // Each URN must be non-blank, and the check runs before any contact attempt
                // starts.
                if (string.IsNullOrWhiteSpace(unitTypeUrn))
                {
                    throw new ArgumentException(errorMessage, nameof(unitTypeUrns));
                }
            }

            errorMessage = "Address range can't be null";
            if (addresses == null)
            {
                throw new ArgumentNullException("addressRange", errorMessage);
            }

            errorMessage = "Unit contact maximum wait duration must be a positive value";
            if (unitContactMaxWait <= TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException(nameof(unitContactMaxWait), errorMessage);
            }

            errorMessage = "Number of concurrent unit contact attempts must be a positive value";
            if (maxConcurrentContactAttempts <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(maxConcurrentContactAttempts), errorMessage);
            }

            errorMessage = "Progress notification object can't be null";
            if (discoveryProgress == null)
            {
                throw new ArgumentNullException("progress", errorMessage);
            }

            // This check comes after validation, so bad arguments are reported even when the token
            // is already cancelled.
            cancellationToken.ThrowIfCancellationRequested();

            var unitsFound = 0;
            var activeTasks = new List<Task<UnitPresenceEntry>>();
            var scansCompleted = 0;
            // Count() walks the address sequence once on its own, apart from the enumerator below;
            // with 10 addresses and 2 URNs this gives 20 progress steps.
            var totalScanCount = addresses.Count() * unitTypeUrns.Count;

            var siblingTasksByTask = new Dictionary<Task<UnitPresenceEntry>, TaskProcessingEntry[]>(totalScanCount);
            var uriEnumerator = addresses.GetEnumerator();
            // Starts as true so the loops run once; it turns false when MoveNext finds no more
            // addresses.
            var anyAddressRemaining = true;

            // Count tasks. Process finished get removed, and new ones get added until address range (list) is empty.
            while (!cancellationToken.IsCancellationRequested && (anyAddressRemaining || activeTasks.Count > 0))
            {
                // Start tasks until max concurrent is reached or no more addresses remain.
                // Add tasks to active task list 1 by 1 with .Add(), so that count can be done with each addition.
                while (anyAddressRemaining &&
                    (activeTasks.Count == 0 || (maxConcurrentContactAttempts - activeTasks.Count) / unitTypeUrns.Count > 0))
                {
                    // A new address is taken only when the free slots cover a whole group of URNs,
                    // using integer division. With a maximum of 10 and 2 URNs, 9 active tasks give
                    // (10-9)/2 = 0, so no new address is taken. When no tasks are active, one
                    // address is always started, so 3 URNs with a maximum of 2 still run 3
                    // attempts.
                    anyAddressRemaining = uriEnumerator.MoveNext();
                    if (anyAddressRemaining)
                    {
                        var taskEntryList = new List<TaskProcessingEntry>();
                        foreach (var unitTypeUrn in unitTypeUrns)
                        {
                            var item = new TaskProcessingEntry();
                            // The timeout clock starts now, and the contact call below starts
                            // right away, so it covers that one attempt.
                            item.TimeoutTokenSource = new CancellationTokenSource(unitContactMaxWait);
                            // The linked token trips on either the per-attempt timeout or the
                            // caller's cancellation.
                            item.LinkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(
                                new CancellationToken[] { item.TimeoutTokenSource.Token, cancellationToken });
                            // Resolving an Owned instance lets this method dispose the client,
                            // together with its owned dependencies, once the attempt ends.
                            item.FirstContactClient = IoCContainer.Instance.Resolve<Owned<IUnitFirstContactClient>>();
                            var uri = uriEnumerator.Current.WithScheme("https");
                            item.Task = item.FirstContactClient.Value.ContactUnitAsync(unitTypeUrn, uri, item.LinkedTokenSource.Token);

                            activeTasks.Add(item.Task);
                            taskEntryList.Add(item);
                        }

                        // Create dictionary entry sets. In this case, a set is "contacting the same URI for different unit types".
                        var taskEntryArray = taskEntryList.ToArray();
                        foreach (var taskEntry in taskEntryList)
                        {
                            // Every task in a group points to the same array, so whichever task
                            // finishes first can reach all of its siblings.
                            siblingTasksByTask.Add(taskEntry.Task, taskEntryArray);
                        }
                    }
                }

                // Process finished tasks
                if (activeTasks.Count > 0)
                {
                    // Wait for at least a single one of tasks to complete
                    Task<UnitPresenceEntry> finishedTask = await Task.WhenAny(activeTasks).ConfigureAwait(false);

                    // The finished task is removed so that the next WhenAny call cannot return it
                    // again.
                    activeTasks.Remove(finishedTask);
                    // Progress counts every finished attempt, including faulted, cancelled and
                    // unsuccessful ones.
                    scanProgress.Report(new UnitIPProgressInfo(++scansCompleted, totalScanCount));

                    TaskProcessingEntry[] finishedSiblingTasks;
                    if (siblingTasksByTask.TryGetValue(finishedTask, out finishedSiblingTasks))
                    {
                        // A task finished, so all concurrently executing contact attempts for the same address but different
                        // unit types can be cancelled.
                        foreach (var siblingItem in finishedSiblingTasks)
                        {
                            // Only the finished entry is disposed, while its siblings keep
                            // running. Setting its fields to null marks it as done, so the later
                            // null checks skip it.
                            if (siblingItem.Task == finishedTask)
                            {
                                siblingItem.LinkedTokenSource.Dispose();
                                siblingItem.LinkedTokenSource = null;

                                siblingItem.TimeoutTokenSource.Dispose();
                                siblingItem.TimeoutTokenSource = null;

                                siblingItem.FirstContactClient.Dispose();
                                siblingItem.FirstContactClient = null;
                            }
                        }

                        // If nothing faulted, emit the result that was found
                        if (!(finishedTask.IsFaulted || finishedTask.IsCanceled))
                        {
                            // A discovery needs a present flag, a non-blank UUID and a result URN
                            // that is among the requested types; any other result is dropped
                            // silently.
                            if (finishedTask.Result.PresentOnNetwork &&
                                !string.IsNullOrWhiteSpace(finishedTask.Result.Uuid) &&
                                unitTypeUrns.Contains(finishedTask.Result.UnitTypeUrn))
                            {
                                // Found on target, cancel timeouts of sibling tasks. 
                                foreach (var item in finishedSiblingTasks)
                                {
                                    // A null source means that sibling already finished and was
                                    // disposed. Cancelling a live timeout trips its linked token,
                                    // so the sibling ends early, but it still passes through this
                                    // loop and counts toward progress.
                                    if (item.TimeoutTokenSource != null)
                                    {
                                        item.TimeoutTokenSource.Cancel();
                                    }
                                }

                                discoveryProgress.Report(new UnitDiscoveryEntry(finishedTask.Result.UnitTypeUrn, finishedTask.Result.Uuid, finishedTask.Result.Uri));
                                unitsFound++;
                            }
                        }
                    }
                    else
                    {
                        // Every started task is added to the dictionary, so this branch only logs
                        // and skips the task.
                        Log.Error("Completed task not found in active task dictionary!");
                    }
                }
            }

            // Dispose of the resources in case a cancellation stopped the loop before all entries were consumed
            foreach (var siblingItemSet in siblingTasksByTask.Values)
            {
                // This disposes the entries that are still in flight, whose fields were never
                // nulled, typically because a cancellation ended the loop early.
                foreach (var item in siblingItemSet)
                {
                    if (item.TimeoutTokenSource != null)
                    {
                        item.TimeoutTokenSource.Dispose();
                    }

                    if (item.LinkedTokenSource != null)
                    {
                        item.LinkedTokenSource.Dispose();
                    }

                    if (item.FirstContactClient != null)
                    {
                        item.FirstContactClient.Dispose();
                    }
                }
            }

            siblingTasksByTask.Clear();

            // If the caller cancelled, this throws after cleanup and the count is not returned; a
            // count is returned only when the scan ran to the end.
            cancellationToken.ThrowIfCancellationRequested();

            return unitsFound;
        }

        /// <summary>
        /// Holds one attempt's task and the disposable resources tied to it; after disposal each
        /// resource field is set to null.
        /// </summary>
        internal class TaskProcessingEntry
        {
            public Task<UnitPresenceEntry> Task { get; set; }
            public CancellationTokenSource TimeoutTokenSource { get; set; }
            public CancellationTokenSource LinkedTokenSource { get; set; }
            public Owned<IUnitFirstContactClient> FirstContactClient { get; set; }
        }
    }
}
