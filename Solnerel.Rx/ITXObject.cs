using System;

namespace Solnerel.Rx {
    /// <summary>
    /// Defines the public interface of the TXObject class. Note that the TXObject is setup to
    /// be immutable to simplify the model.
    /// </summary>
    public interface ITXObject {
        /// <summary>
        /// Occurs when current snapshot is updated.
        /// </summary>
        event EventHandler CurrentSnapshotUpdated;
        /// <summary>
        /// Gets the current snapshot.
        /// </summary>
        TxUnitSnapshot CurrentSnapshot { get; }
    }
}
