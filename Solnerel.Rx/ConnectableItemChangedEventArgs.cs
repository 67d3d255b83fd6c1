/*
 * Carries one change notice for a connectable item: the item and change type are fixed at
 * construction. Optional snapshots of changed parts are set afterwards, and unset parts stay null,
 * which receivers treat as no data for that part.
 */
using System;
using System.Collections.Generic;

using Solnerel.Types;

namespace Solnerel.Rx
{
  internal class ConnectableItemChangedEventArgs : EventArgs
  {
    #region Constructor

    public ConnectableItemChangedEventArgs (IConnectableItem item, ConnectableItemChangeType type)
    {
      Item = item;
      Type = type;
    }

    #endregion // Constructor

    #region Properties

    public IConnectableItem Item { get; private set; }

    public ConnectableItemChangeType Type { get; private set; }

    public ListStoreItemInfo Info { get; set; }

    public ListStoreItemDetails Details { get; set; }

    public ListStoreItemNetworkInformation Network { get; set; }

    public ListStoreItemSettings Settings { get; set; }

    public ListStoreItemStreams Streams { get; set; }

    /// <summary>
    /// Keyed by display output id; a null value marks an output without a thumbnail.
    /// </summary>
    public Dictionary<RxDisplayOutputId, ListStoreItemDisplayOutputThumbnail> OutputPreviewByIds { get; set; }

    #endregion // Properties
  }
}
