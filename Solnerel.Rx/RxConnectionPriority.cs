namespace Solnerel.Rx
{
    /// <summary>
    /// Some of those priorities are amended from last conversation where they could be down the road as well.
    /// Some of these priorities are arbitrary because of unclear requirements.
    /// For their qualifier and the driving case in which they were created, see the documentation above or the git blame.
    /// </summary>
    public enum RxConnectionPriority : int
    {
        /// <summary>
        /// Preserve the signal connection as it was before it became lost.<br></br>
        /// Not done free for all events signaling a lost connection: the hardware conditions must be idempotent.
        /// Note that this does not mean "prevent switching from a signal-lost transition": the purpose here is exactly to switch away
        /// from a transition because the new TX has signal and the transition has no signal at all. The sole fact that new signal
        /// occurs on the same connection ID as the zone borders would not suffice to prevent the switch (this could be added).<br></br>
        /// <br></br>
        /// Examples:<br></br>
        /// - SignalExpectedTolZeroNum TX setting<br></br>
        /// - 0-byte forwarded UDP packets: when those occur on a connection, we switch away from the transition.<br></br>
        /// 
        /// </summary>
        SaveConnectionOnHardwareMalfunction= 0,

        /// <summary>
        /// As a reaction to being disconnected from the network.<br></br>
        /// This is the sole way of disconnecting from the host: the phsyical loss
        /// of the interface will unbind localhost
        /// </summary>
        NetworkStatus,

        /// <summary>
        /// To process GUI requests such as "connect to", "go local", "go to transition".<br></br>
        /// This MUST have priority over AutoConnect and Network statuses for handling the very initial connect task
        /// </summary>
        ConnectionAction,

        /// <summary>
        /// It is not clear why AutoConnect is higher than RxSettings and CommonSettings, but settings must not take
        /// any action when AutoConnect is underway. It is currently an arbitrary choice justified by dependencies elsewhere.<br></br>
        /// <br></br>
        /// Note that UsbInformation is irrelevant because a 'could not connect' result does not cause an update of the UsbInformation.
        /// Any update to this information will be handled after information that it could not connect is handled. The next autoconnect
        /// trial in new passed will handle the updated information individually.<br></br>
        /// <br></br>
        /// There is currently no mechanism by which to resume an autoconnect via something like "if ( inAuto)  resume soon", because
        /// of how the mechanism works, we just need more runtime data structures before that could be den
        /// </summary>
        AutoConnect,

        /// <summary>
        /// To prevent missing a newer closed captioning configuration after the connection taks is complete.<br></br>
        /// <br></br>
        /// This priority must have an idempotence counterpart with the priority of the task that is about to get executed.<br></br>
        /// <br></br>
        /// Arbitrary positioning with respect to <see cref="CommonSettings"/>. It seems convenient that arbitrary positioning for all
        /// settings matchs because the settings priorities are all queued at different but flat ordering. This may not be necessary.
        /// </summary>
        RxSettings,

        /// <summary>
        /// To handle the updated information (this occurs always when a configuration is updated too, because <see cref="SignalConnectionChanged"/>
        /// will occur)<br></br>
        /// <br></br>
        /// Arbitrary positioning that must match <see cref="RxSettings"/>
        /// </summary>
        CommonSettings,

        /// <summary>
        /// Taking into account changed certificate-based identification and possibly others<br></br>
        /// </summary>
        CommonInformation,

        /// <summary>
        /// Taking into account changed USB identifiers in the focus tree and possibly others
        /// </summary>
        UsbInformation,

        /// <summary>
        /// Taking into account connected or aligned-connected state.<br></br>
        /// <br></br>
        /// Note that taking into account these events cause a requeue task with ConnectionAction priority.
        /// </summary>
        VpnStatus,

        /// <summary>
        /// Default priority for HotKeys, and remote presence update (some constraints were required in the presence code).
        /// Other priorities could be fit in: this is not static
        /// </summary>
        User,

        /// <summary>
        /// Will cause a requeue immediately as a periodic processing because connection has upstream effects
        /// </summary>
        SignalConnectionChanged,

        /// <summary>
        /// Will cause a requeue immediately as a periodic processing
        /// </summary>
        ConnectableItemCollectionChanged, // e.g. something appears

        /// <summary>
        /// Will cause a requeue immediately as a periodic processing because TX online status must be updated upon
        /// announcements
        /// </summary>
        ConnectableItemUpdate,

        // Keep this highest in this enum
        /// <summary>
        /// The reason this is lowest priority is justified as follows: In a nutshell, this is the lowest priority
        /// because it addresses real-time presence states.<br></br>
        /// <br></br>
        /// This can be used for firmware upgrades, general rebooting, changed presence or changed connection status (the connection
        /// status being relevant to support device emulation.<br></br>
        /// <br></br>
        /// These real-time states can, if otherwise not taken into account, cause USB devices to be sensed or be unsensed, for instance
        /// as a result of TX model availability that allows U-Sync or not as their physical USB devices might come and go. It is therefore important
        /// to process those states with lowest priority, such that necessary processing is performed first and then we emulate connected or not ASAP.
        /// This is important because emulation does emulation over actual connection changes and so on.<br></br>
        /// <br></br>
        /// It may be in the scheduling that this handling is also useful to ensure that possibly flapping states (ethernet toggling) don't just execute
        /// as a result of an exhaustive list of actual device states, but we can't verify the exact reason either at this time.<br></br>
        /// <br></br>
        /// This must be the last enum item because of the mechansm by which AVPG does elective promotion via the logical meaning
        /// of <see cref="PresentGroup.Priority"/>.
        /// </summary>
        PeriodicProcessing,
    }
} // namespace Solnerel.Rx
