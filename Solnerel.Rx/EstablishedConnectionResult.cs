namespace Solnerel.Rx {
    /// <summary>
    /// Base result indicator type
    /// </summary>
    public enum EstablishedConnectionResult {
        /// <summary>
        /// Uninitialized is zero, so a default-valued result reads as Uninitialized.
        /// </summary>
        Uninitialized,
        ConnectionAllowed,
        ConnectionNotAllowed,
        ConnectionNotAllowedRefusedGuests,
        ConnectionNotAllowedProtectedContent
    }
}
