/*
 * Tracks one transmitter's latest snapshot and folds it, together with network presence and
 * mismatch results, into a set of ConnectableState flags. Each full Update call re-applies every
 * flag from the snapshot. In matrix-switch mode for appliances it also runs a no-signal timer
 * whose start point is kept across calls in noSignalSeen and noSignalTime. The result of Update
 * tells the caller whether the flags or the relevant parts of the snapshot changed.
 */
using System.Linq;

using AppAndDevice;

using Solnerel.Device;
using Solnerel.Types;

namespace Solnerel.Rx
{
    internal class ConnectableItemTransmitter : ConnectableItem
    {
        private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

        /// <summary>
        /// Length of continuous missing video, in units of the native monotonic clock, before the
        /// NoSignal flag is raised.
        /// </summary>
        private static readonly ulong NoSignalErroDelay = 20_000_000;

        /// <summary>
        /// noSignalSeen marks that a missing-video interval is being timed; noSignalTime holds its
        /// start as read from the monotonic clock.
        /// </summary>
        private bool noSignalSeen;
        private ulong noSignalTime;

        public ConnectableItemTransmitter(SecureUnitSnapshot snapshot)
        {
            Snapshot = snapshot;
        }

        private ConnectableItemTransmitter() { }



        public SecureUnitSnapshot Snapshot { get; private set; }

        public ConnectableState ConnectableState { get; private set; }

        /// <summary>
        /// Re-runs the full update with the version, whitelist and guest conditions read back from
        /// the current flags. Those three flags are re-applied with their present values, so only
        /// the snapshot-driven flags can move.
        /// </summary>
        internal bool Update(OperationalMode operationalMode, bool isNetworkPresent,
            SecureUnitSnapshot transmitterSnapshot, ItemUpdateType snapshotUpdateType)
        {
            return Update(
                operationalMode,
                isNetworkPresent,
                transmitterSnapshot,
                snapshotUpdateType,
                isApiVersionMismatched: ConnectableState.HasFlag(ConnectableState.WrongVersionKvm),
                isWhiteListMismatched: ConnectableState.HasFlag(ConnectableState.WhitelistRequired),
                guestAllowed: !ConnectableState.HasFlag(ConnectableState.GuestNotAllowed));
        }

        internal bool Update(OperationalMode operationalMode, bool isNetworkPresent,
            SecureUnitSnapshot transmitterSnapshot, ItemUpdateType snapshotUpdateType,
            bool isApiVersionMismatched, bool isWhiteListMismatched, bool guestAllowed)
        {
            Snapshot = transmitterSnapshot;

            // Changes to attribute, residence, LCD or channel data count as a change even when no
            // flag moves; other update bits alone do not.
            bool changed = (snapshotUpdateType & (ItemUpdateType.Attribute | ItemUpdateType.Residence |
                ItemUpdateType.Lcd | ItemUpdateType.Channel)) != 0;

            if (operationalMode == OperationalMode.MatrixSwitch && Snapshot.DetailedDeviceType.IsAppliance())
            {
                bool hasSignalCheckTimedOut = false;
                if (transmitterSnapshot.IsPresent && transmitterSnapshot.Responsiveness == UnitResponsiveness.Online)
                {
                    bool anyVideoSignalPresent = transmitterSnapshot.Context.CommonInformation?.InputsInformation?.Any(ii =>
                        ii.AVSupport.HasFlag(AVCombination.VideoOnly) && ii.Video.IsVideoSignalPresent) ?? false;
                    // Example with no video input showing a signal: the first call starts the
                    // timer at t0 and reports no timeout. Later calls report a timeout once the
                    // clock reaches t0 + NoSignalErroDelay, and that timeout sets NoSignal.
                    if (!anyVideoSignalPresent)
                    {
                        if (noSignalSeen)
                        {
                            if (NativeMethods.Xmsl_GetMonotonicTimeUsec() >= noSignalTime + NoSignalErroDelay)
                            {
                                hasSignalCheckTimedOut = true;
                            }
                        }
                        else
                        {
                            noSignalSeen = true;
                            noSignalTime = NativeMethods.Xmsl_GetMonotonicTimeUsec();
                        }
                    }
                    else
                    {
                        noSignalSeen = false;
                        // Video is back, so the timer is disarmed; noSignalTime is only read while
                        // noSignalSeen is true.
                        noSignalTime = long.MaxValue;
                    }
                }
                else
                {
                    noSignalSeen = false;
                    noSignalTime = long.MaxValue;
                }

                // The second argument is true while no timeout has occurred. When this call
                // changes the state with true, it also clears noSignalSeen, so the next call
                // without a signal restarts the wait.
                changed |= Update(ConnectableState.NoSignal, !hasSignalCheckTimedOut);
            }


            bool transmitterOn = Snapshot.Responsiveness == UnitResponsiveness.Online ||
                Snapshot.Responsiveness == UnitResponsiveness.Operational;
            // This flag and the next one take true for the healthy case. Here that means an online
            // or operational transmitter with the network present; for NoNetwork it means a
            // present unit with the network present.
            changed |= Update(ConnectableState.TransmitterOff, transmitterOn && isNetworkPresent);

            changed |= Update(ConnectableState.NoNetwork, Snapshot.IsPresent && isNetworkPresent);

            changed |= Update(ConnectableState.WrongVersionKvm, !isApiVersionMismatched);

            changed |= Update(ConnectableState.WhitelistRequired, !isWhiteListMismatched);

            changed |= Update(ConnectableState.GuestNotAllowed, guestAllowed);

            bool transmitterIsCloudServiceStarting = Snapshot?.Context?.CommonInformation?.TemporaryOperationalMode == TemporaryOperationalMode.CloudServiceStarting;
            changed |= Update(ConnectableState.TransmitterCloudServiceInProgress, !transmitterIsCloudServiceStarting);

            return changed;
        }

        /// <summary>
        /// Asks TryGetUpdated for the state after applying the flag with resetFlags. The stored
        /// state is replaced and true returned only when it reports an update; otherwise nothing
        /// changes.
        /// </summary>
        internal bool Update(ConnectableState connectableState, bool resetFlags)
        {
            if (ConnectableState.TryGetUpdated(connectableState, resetFlags, out ConnectableState newState))
            {
                ConnectableState = newState;

                if (connectableState.HasFlag(ConnectableState.NoSignal) && resetFlags)
                {
                    noSignalSeen = false;
                }

                return true;
            }

            return false;
        }
    }
}
