using System;

namespace Solnerel.Device
{
    /// <summary>Activation of a present group (its outputs taken by the group or not).</summary>
    public enum AVPresentGroupActivationState
    {
        Deactivated,
        Preactivated,
        Activating,
        Activated,
    }

    /// <summary>Connection of a present group to a stream.</summary>
    public enum AVPresentGroupConnectionState
    {
        Disconnected,
        Connecting,
        Connected,
        Updating,
        Reconnecting,
        Disconnecting,
    }

    /// <summary>What an update of a connected present group changes.</summary>
    [Flags]
    public enum AVPresentGroupUpdateOptions
    {
        None = 0,
    }
}
