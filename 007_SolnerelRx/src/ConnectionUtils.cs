namespace Solnerel.Rx
{
    using System;
    using System.Collections.Generic;
    using Solnerel.Types;
    using KVMClient;

    /// <summary>
    /// Internal utility class for <see cref="ConnectableState"/>.
    /// </summary>
    public static class ConnectableStateInternalExtensions
    {
        // Because this happens very often, found that storing Enum.GetValues as a static field is better for performance:
        private static readonly Array DocumentedFlags = Enum.GetValues(typeof(ConnectableState));

        /// <summary>
        /// Returns true only if at least one flag actually changed. With resetFlags false, flags
        /// already set are skipped; with resetFlags true, flags already clear are skipped, so
        /// applying the same flags twice reports false the second time.
        /// </summary>
        public static bool TryGetUpdated(this ConnectableState connectionState, ConnectableState flagsToApply, bool resetFlags, out ConnectableState resultingConnectableState)
        {
            bool hasBeenModified = false;
            resultingConnectableState = connectionState;
            foreach (ConnectableState flagInEnum in DocumentedFlags)
            {
                // The zero member is skipped because HasFlag(0) is always true and would count as
                // a change. Only members declared in the enum are applied, so undeclared bits in
                // flagsToApply are ignored.
                if (flagInEnum != 0 && flagsToApply.HasFlag(flagInEnum) && connectionState.HasFlag(flagInEnum) == resetFlags)
                {
                    if (resetFlags)
                    {
                        resultingConnectableState &= ~flagInEnum;
                    }
                    else
                    {
                        resultingConnectableState |= flagInEnum;
                    }

                    hasBeenModified = true;
                }
            }

            return hasBeenModified;
        }

        /// <summary>
        /// A better method than HasFlag. Base extension IsConnectable enum worked perfect with HasFlag.
        /// </summary>        
        public static bool IsConnectable(this ConnectableState connectableState, out List<string> messages)
        {
            // Messages are built from the same state whose connectability is returned, so they
            // always agree with the verdict.
            messages = GetMessages(connectableState);
            return connectableState.IsConnectable();
        }
        
        /// <remarks>
        /// The method is being used on the receiver side to validate the transmitter, and it is not intended to
        /// be used on the KVM switch. Because on the KVM switch, the button states are not relevant.
        /// </remarks>
        public static bool IsConnectableButStreamPresenceIgnored(this ConnectableState connectableState, out List<string> messages)
        {
            // LongTimeNoSignal is masked out of the messages only, so the user is not told about
            // missing stream presence; the verdict comes from the state as passed in.
            const ConnectableState flagsToIgnore = ConnectableState.LongTimeNoSignal;
            messages = GetMessages(connectableState & ~flagsToIgnore);
            return connectableState.IsConnectableButStreamPresenceIgnored();
        }

        /// <summary>
        /// Maps a concrete <see cref="ConnectableState"/> to a list of translated messages, so that the user gets a hint of why something couldn't be connected to.
        /// </summary>
        /// <returns>List of matching messages.</returns>
        public static List<string> GetMessages(this ConnectableState connectableState)
        {
            var messages = new List<string>();
            // A connectable state yields exactly one message, the connectable text; otherwise one
            // text per recognised flag, which may leave the list empty if none of the checked
            // flags is set.
            if (!connectableState.IsConnectable())
            {
                if (connectableState.HasFlag(ConnectableState.FirmwareVersionMismatch))
                {
                    messages.Add(StringHelper.LoadString("ConnectableState_FirmwareVersionMismatch"));
                }

                if (connectableState.HasFlag(ConnectableState.WhiteListMismatch))
                {
                    messages.Add(StringHelper.LoadString("ConnectableState_WhiteListMismatch"));
                }

                if (connectableState.HasFlag(ConnectableState.Unresponsive))
                {
                    messages.Add(StringHelper.LoadString("ConnectableState_Unresponsive"));
                }

                if (connectableState.HasFlag(ConnectableState.Lost))
                {
                    messages.Add(StringHelper.LoadString("ConnectableState_Lost"));
                }

                if (connectableState.HasFlag(ConnectableState.LongTimeNoSignal))
                {
                    messages.Add(StringHelper.LoadString("ConnectableState_LongTimeNoSignal"));
                }

                if (connectableState.HasFlag(ConnectableState.KeepAliveKickOut))
                {
                    messages.Add(StringHelper.LoadString("ConnectableState_KeepAliveKickOut"));
                }

                // The sender and receiver bandwidth test flags share one message, so it appears at
                // most once even when both are set.
                if (connectableState.HasFlag(ConnectableState.NetworkBandwidthTestSender) || connectableState.HasFlag(ConnectableState.NetworkBandwidthTestReceiver))
                {
                    messages.Add(StringHelper.LoadString("ConnectableState_NetworkBandWidthTest"));
                }

                if (connectableState.HasFlag(ConnectableState.AggregationAllTxUnconnectable))
                {
                    messages.Add(StringHelper.LoadString("ConnectableState_AggregationAllTxUnconnectable"));
                }

                if (connectableState.HasFlag(ConnectableState.GuestNotAllowed))
                {
                    messages.Add(StringHelper.LoadString("ConnectableState_GuestNotAllowed"));
                }

                if (connectableState.HasFlag(ConnectableState.Unknown))
                {
                    messages.Add(StringHelper.LoadString("ConnectableState_Unknown"));
                }
            }
            else
            {
                messages.Add(StringHelper.LoadString("ConnectableState_Connectable"));
            }

            return messages;
        }
    }
}
