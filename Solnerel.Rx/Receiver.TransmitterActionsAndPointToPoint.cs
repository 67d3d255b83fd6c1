/*
 * Handles transmitter actions taken from a priority queue on a dedicated thread, and switches the
 * receiver, with or without a transmitter, into point-to-point mode. Each queued action carries a
 * code and a priority plus a snapshot or aggregation data, and the processing thread sends it by
 * code to a matching Process method. The two async entry points share one path: prepare, report
 * progress, await SetRxPointToPointAsync, then on success enable point-to-point on the USB
 * controller and set ActivatePointToPointModeFinished. The Tx/Rx variant first logs in and loops
 * until the first authorized transmitter accepts activation. VerifyTxAudioSource filters an audio
 * source by what the transmitter type supports.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Solnerel.Device;
using Solnerel.ServiceInterface;
using Utilities.Device;
using Utilities.Internal.Shared;
using Solnerel.Types;
using System.Net;
using KVMClient;
using System.Net.NetworkInformation;
using System.Security;

namespace Solnerel.Rx
{
    public partial class Receiver : Extio3Device, IWebControllerReceiver, IDisposable
    {
        /// <summary>
        /// Returns the requested source only when the transmitter can supply it, otherwise None.
        /// Rx2Audio and TxAudio pass whatever the flags are, Rx3Audio and Rx4Audio need a quad, and
        /// AuxInStereo needs an appliance. For example, Rx3Audio with isTransmitterQuad false hits
        /// the break and yields None, and any enum value not listed also yields None.
        /// </summary>
        private static AudioOutputSource VerifyTxAudioSource(AudioOutputSource audioOutputSource, bool isTransmitterQuad, bool isTransmitterAppliance)
        {
            switch (audioOutputSource)
            {
                case AudioOutputSource.Rx2Audio:
                case AudioOutputSource.TxAudio:
                    return audioOutputSource;

                case AudioOutputSource.Rx3Audio:
                case AudioOutputSource.Rx4Audio:
                    if (isTransmitterQuad)
                        return audioOutputSource;
                    break;

                case AudioOutputSource.AuxInStereo:
                    if (isTransmitterAppliance)
                        return audioOutputSource;
                    break;
            }

            return AudioOutputSource.None;
        }

        /// <summary>
        /// Thread body that runs until Consume returns false, which ends both the loop and the
        /// thread.
        /// </summary>
        private void TransmitterMonitorProcessingThread()
        {
            // This instance is replaced by the out parameter on the first Consume, so it only
            // serves as the declaration.
            ReactiveQueueEntry<BaseAction<Receiver.ActionCode, TransmitterMonitorPriority>> entry = new ReactiveQueueEntry<BaseAction<Receiver.ActionCode, TransmitterMonitorPriority>>();

            while (transmitterMonitorQueue.Consume(out entry))
            {
                var action = entry.Value;

                try
                {
                    // Each handler gets an "as" cast, so an action whose runtime type does not
                    // match its code reaches the handler as null.
                    switch (action.Code)
                    {
                        case Receiver.ActionCode.AddTransmitter:
                            ProcessAddAction(action as AddAction);
                            break;
                        case Receiver.ActionCode.RemoveTransmitter:
                            ProcessRemoveAction(action as RemoveAction);
                            break;
                        case Receiver.ActionCode.UpdateTransmitter:
                            ProcessTxUpdateAction(action as TxUpdateAction);
                            break;
                        case Receiver.ActionCode.UpdateAggregation:
                            ProcessAggregationUpdateAction(action as AggregationUpdateAction);
                            break;
                        case Receiver.ActionCode.LogOff:
                            ProcessLogOffAction(action as LogOffAction);
                            break;

                        case Receiver.ActionCode.Unknown:
                        default:
                            Log.Warn(String.Format("Unknown action request {0} - no processing done !", action));
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Catching here keeps the thread alive, so one failing action does not stop
                    // processing of the actions queued after it; the null-conditional keeps
                    // logging safe when the action is null.
                    Log.Error("Exception occurred in async action processing, current action = " + (action?.ToString() ?? "(unknown action)"), ex);
                }
            }
        }

        #region Internal async actions.

        /// <summary>
        /// Matches by the snapshot's Uuid through StringValue, which is null when the snapshot is
        /// null. Reading IntValue or SpecificReference, or setting either reference property,
        /// throws NotSupportedException.
        /// </summary>
        private class AddAction : BaseAction<Receiver.ActionCode, TransmitterMonitorPriority>, IMatchProperty
        {
            public AddAction(TxUnitSnapshot transmitterSnapshot) :
                base(Receiver.ActionCode.AddTransmitter, TransmitterMonitorPriority.Remove)
            {
                TransmitterSnapshot = transmitterSnapshot;
            }

            public TxUnitSnapshot TransmitterSnapshot { get; private set; }

            public string StringValue => TransmitterSnapshot?.Uuid;
            public int IntValue { get { throw new NotSupportedException(); } }

            public bool KeepSpecificReferenceAfterMatch { get { return false; } set { throw new NotSupportedException(); } }
            public Object SpecificReference { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        }

        /// <summary>
        /// Same shape as AddAction: it carries a snapshot and matches by its Uuid, with the other
        /// IMatchProperty members unsupported.
        /// </summary>
        private class RemoveAction : BaseAction<Receiver.ActionCode, TransmitterMonitorPriority>, IMatchProperty
        {
            public RemoveAction(TxUnitSnapshot transmitterSnapshot) :
                base(Receiver.ActionCode.RemoveTransmitter, TransmitterMonitorPriority.Remove)
            {
                TransmitterSnapshot = transmitterSnapshot;
            }

            public TxUnitSnapshot TransmitterSnapshot { get; private set; }

            public string StringValue => TransmitterSnapshot?.Uuid;
            public int IntValue { get { throw new NotSupportedException(); } }

            public bool KeepSpecificReferenceAfterMatch { get { return false; } set { throw new NotSupportedException(); } }
            public Object SpecificReference { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        }

        /// <summary>
        /// The only action whose SpecificReference works: it holds the transmitter's previous
        /// address and IPv4 mode and reports KeepSpecificReferenceAfterMatch as true.
        /// </summary>
        private class TxUpdateAction : BaseAction<Receiver.ActionCode, TransmitterMonitorPriority>, IMatchProperty
        {
            public TxUpdateAction(TxUnitSnapshot transmitterSnapshot, string transmitterPreviousAddress, IPv4Mode ipv4Mode) :
                base(Receiver.ActionCode.UpdateTransmitter, TransmitterMonitorPriority.TxUpdate)
            {
                TransmitterSnapshot = transmitterSnapshot;
                TransmitterPreviousAddressAndIPv4Mode = (transmitterPreviousAddress, ipv4Mode);
            }

            public TxUnitSnapshot TransmitterSnapshot { get; private set; }
            public (string, IPv4Mode) TransmitterPreviousAddressAndIPv4Mode { get; private set; }

            public string StringValue => TransmitterSnapshot?.Uuid;
            public int IntValue { get { throw new NotSupportedException(); } }

            public bool KeepSpecificReferenceAfterMatch { get { return true; } set { throw new NotSupportedException(); } }
            public Object SpecificReference {
                get { return TransmitterPreviousAddressAndIPv4Mode; }
                // The unboxing cast throws InvalidCastException for any value that is not a
                // (string, IPv4Mode) tuple, and NullReferenceException for null.
                set { TransmitterPreviousAddressAndIPv4Mode = ((string, IPv4Mode))value; }
            }
        }

        /// <summary>
        /// Matches by the Uuid passed in directly rather than by a snapshot, and carries the
        /// connection mapping, name and OSD flag for the aggregation.
        /// </summary>
        private class AggregationUpdateAction : BaseAction<Receiver.ActionCode, TransmitterMonitorPriority>, IMatchProperty
        {
            public AggregationUpdateAction(string uuid, string aggreagationName, ConnectionMapping connectionMapping, bool hideOSD) :
                base(Receiver.ActionCode.UpdateAggregation, TransmitterMonitorPriority.AggregationUpdate)
            {
                Uuid = uuid;
                Name = aggreagationName;
                Mapping = connectionMapping;
                HideOSD = hideOSD;
            }

            public ConnectionMapping Mapping { get; private set; }
            public string Uuid { get; private set; }
            public string Name { get; private set; }
            public bool HideOSD { get; private set; }

            public string StringValue => Uuid;
            public int IntValue { get { throw new NotSupportedException(); } }

            public bool KeepSpecificReferenceAfterMatch { get { return false; } set { throw new NotSupportedException(); } }
            public Object SpecificReference { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        }

        /// <summary>
        /// Does not implement IMatchProperty, so it carries only its code and priority.
        /// </summary>
        private class LogOffAction : BaseAction<Receiver.ActionCode, TransmitterMonitorPriority>
        {
            public LogOffAction() : base(Receiver.ActionCode.LogOff, TransmitterMonitorPriority.LogOff)
            {
            }
        }

        #endregion

        #region Transmitter queue processing.

        /// <summary>
        /// Progress payload: a step index plus an optional transmitter Uuid and address text.
        /// </summary>
        public class PointToPointProgressInfo
        {
            public PointToPointProgressInfo(int index, string uuid = null, string iPAddress = null)
            {
                Index = index;
                Uuid = uuid;
                IPAddress = iPAddress;
            }

            public int Index { get; private set; }
            public string Uuid { get; private set; }
            public string IPAddress { get; private set; }
        }

        /// <summary>
        /// Logs in, prepares, then retries activation on the first authorized transmitter before
        /// configuring the receiver side. With cancelOnError true, the first failed result or
        /// exception is returned at once.
        /// </summary>
        public async Task<AggregateResult> ActivateTxRxPointToPointAsync(
            IProgress<PointToPointProgressInfo> progress,
            bool cancelOnError,
            CancellationToken cancellationToken)
        {
            Log.Debug("ActivateTxRxPointToPointAsync begins...");

            LoginUser("defaultAdmin", "PASSWORD_PLACEHOLDER");

            PreparePointToPoint(progress);

            ITXObject txObj = null;

            bool retry = true;
            // Cancellation is checked only here, so an activation call already under way finishes
            // before the cancel is seen.
            while (retry && !cancellationToken.IsCancellationRequested)
            {
                // Null when the monitor or its list is missing or the list is empty; the loop then
                // polls every 250 ms.
                txObj = TransmitterMonitor?.AuthorizedTransmitters?.ElementAtOrDefault(0);
                if (txObj == null)
                {
                    await Task.Delay(TimeSpan.FromMilliseconds(250)).ConfigureAwait(false);
                    retry = true;
                    continue;
                }

                try
                {
                    var result = await ActivatePointToPointOnTransmitterAsync(txObj.CurrentSnapshot).ConfigureAwait(false);

                    if (cancelOnError && !result.IsSuccess)
                        return result;

                    // With cancelOnError false, a failed result only sets retry, so the loop
                    // repeats until a success or a cancellation.
                    retry = !result.IsSuccess;
                    Log.Debug(string.Format("{0} returned {1}", "ActivatePointToPointOnTransmitterAsync", result));
                }
                catch (Exception ex)
                {
                    if (cancelOnError)
                        return new AggregateResult(ResultValue.FAILED_AMD79C875, "ActivateTxRxPointToPointAsync", ex.ToString());
                    retry = true;
                    Log.Warn("Exception occurred while contacting the transmitter " + txObj.CurrentSnapshot?.Uuid + " to activate point-to-point", ex);
                }
            }

            if (cancellationToken.IsCancellationRequested)
                return new AggregateResult(ResultValue.UserCancelled, "ActivateTxRxPointToPointAsync");

            // A transmitter was found by this point, since the loop exits without cancellation
            // only after a successful activation.
            progress.Report(new PointToPointProgressInfo(1, txObj?.CurrentSnapshot.Uuid, "10.0.0.102 and 10.0.0.100"));
            // The "== true" comparison turns a missing snapshot into false for both flags.
            bool isAppliance = txObj?.CurrentSnapshot?.DetailedDeviceType.IsAppliance() == true;
            bool isQuad = txObj?.CurrentSnapshot?.DetailedDeviceType.IsQuad() == true;

            var ipToIPResult2 = await SetRxPointToPointAsync(isAppliance, isQuad, progress, cancellationToken).ConfigureAwait(false);

            if (ipToIPResult2)
            {
                // Unlike the Rx-only path, this one also resets the monitor's out-of-subnet
                // transmitter info.
                UsbController?.EnablePointToPoint();
                ActivatePointToPointModeFinished = true;
                TransmitterMonitor.ResetOutOfSubnetTransmitterInfo();
                Log.Debug("Completed ActivateTxRxPointToPointAsync");

                return new AggregateResult(ResultValue.Success, "ActivatePointToPointAsync", "Point-to-point activated");
            }

            // A failed receiver result is passed back to the caller unchanged.
            return ipToIPResult2;
        }


        /// <summary>
        /// Receiver-only variant: it skips login and transmitter activation and reads the snapshot
        /// of the transmitter at the fixed address. A null snapshot gives a null Uuid in progress
        /// and false for both type flags.
        /// </summary>
        public async Task<AggregateResult> ActivateRxPointToPointAsync(
            IProgress<PointToPointProgressInfo> progress,
            CancellationToken cancellationToken)
        {
            Log.Debug("ActivateRxPointToPointAsync begins...");
            PreparePointToPoint(progress);

            TxUnitSnapshot txSnapshot = TransmitterMonitor.P2PSnapshotOfTXAtFixedAddress;

            progress.Report(new PointToPointProgressInfo(1, txSnapshot?.Uuid, "10.0.0.102 and 10.0.0.100"));
            bool isAppliance = txSnapshot?.DetailedDeviceType.IsAppliance() == true;
            bool isQuad = txSnapshot?.DetailedDeviceType.IsQuad() == true;

            var ipToIPResult = await SetRxPointToPointAsync(isAppliance, isQuad, progress, cancellationToken).ConfigureAwait(false);
            {
                if (ipToIPResult)
                {
                    UsbController?.EnablePointToPoint();
                    ActivatePointToPointModeFinished = true;
                    Log.Debug("Completed ActivateRxPointToPointAsync");
                    return new AggregateResult(ResultValue.Success, "ActivatePointToPointAsync", "Point-to-point activated");
                }
            }

            // On failure the receiver result is returned unchanged and no point-to-point state is
            // set.
            return ipToIPResult;
        }

        #endregion
    }
}
