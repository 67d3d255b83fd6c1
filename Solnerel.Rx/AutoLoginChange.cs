namespace Solnerel.Rx {
    /// <summary>
    /// Determines the type of change that happend on the auto login file.
    /// </summary>
    /// <remarks>
    /// Most changes are from disabled to enabled (or the other way around),
    /// but there is one change type irrelevant to changes in receiver type state,
    /// namely the case where auto login is enabled and a user changes. In this case
    /// auto login continues to be enabled for another user.
    /// </remarks>
    public enum AutoLoginChange {
        /// <summary>
        /// Uninitialized auto login change.
        /// </summary>
        Uninitialized,
        /// <summary>
        /// Autologin changes from disabled to enabled.
        /// </summary>
        Enabled,
        /// <summary>
        /// Autologin changes from enabled to disabled.
        /// </summary>
        Disabled,
        /// <summary>
        /// Auto login is enabled for another user; is enabled for both before and after.
        /// </summary>
        UserChanged
    }
}
