namespace Solnerel.Rx
{
    /// <summary>
    /// Represents internal change types regarding connectable items
    /// </summary>
    internal enum ConnectableItemChangeType
    {
        /// <summary>
        /// Represents an uninitialized change
        /// </summary>
        None,
        /// <summary>
        /// Represents an added connectable item
        /// </summary>
        Added,
        /// <summary>
        /// Represents removed connectable item
        /// </summary>
        Removed,
        /// <summary>
        /// Represents an updated connectable item
        /// </summary>
        Updated
    }
}
