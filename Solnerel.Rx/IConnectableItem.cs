namespace Solnerel.Rx {
    /// <summary>
    /// Defines an interface on a connectable item
    /// </summary>
    internal interface IConnectableItem {
        /// <summary>
        /// Gets the UUID of the connectable item
        /// </summary>
        /// <value>
        /// The UUID.
        /// </value>
        string Uuid { get; }
        /// <summary>
        /// Gets a value indicating whether this instance is an aggregation.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is an aggregation; otherwise, <c>false</c>.
        /// </value>
        bool IsAggregation { get; }
    }
}
