/*
 * Declares the nested enums that MainWindow uses to index list-store columns, notebook pages and
 * renderer slots, and to name states and audio kinds. Each enum starts at 0 and counts up in
 * declaration order, so reordering members changes every index taken from them.
 */
namespace Solnerel.Rx
{
    public partial class MainWindow : BaseWindow
    {
        /// <summary>
        /// Columns of the connectable-item list store, numbered from ID = 0 up to ItemSettings = 9.
        /// </summary>
        internal enum ConnectableItemListStoreColumnIndex
        {
            ID,
            ItemInfo,
            ItemDisplayOutputPreview0,
            ItemDisplayOutputPreview1,
            ItemDisplayOutputPreview2,
            ItemDisplayOutputPreview3,
            ItemDetails,
            ItemNetwork,
            ItemStreams,
            ItemSettings,
            /// <summary>
            /// Count lands on 10, one past the last column, so it gives the number of columns as
            /// long as it stays the final member.
            /// </summary>
            Count
        }

        internal enum TxListStoreItemInfoColumnIndex
        {
            Thumbnail,
            Uuid,
            Name
        }

        /// <summary>
        /// Columns of the streams list store, in order: two per-row connectability flags follow the
        /// stream identity, name and thumbnail columns.
        /// </summary>
        internal enum StreamsListStoreColumnIndex
        {
            StreamId,
            TransmitterName,
            StreamName,
            Thumbnail,
            TransmitterIsConnectable,
            StreamIsConnectable
        }

        internal enum PhysicalLayoutListStoreColumnIndex
        {
            RxDisplayOutputId,
            Preview
        }

        internal enum ListStoreVpnAuthenticationColumnIndex
        {
            Type,
            IsLoaded,
            IsPersisted
        }

        #region Notebook

        /// <summary>
        /// Page order of the main notebook, so Sources is page 0 and VPN is page 3.
        /// </summary>
        private enum MainNotebookIndex
        {
            Sources,
            Streams,
            Receiver,
            VPN
        }

        private enum SettingsNotebookIndex
        {
            AudioVolume,
            AudioSettings,
            Monitors,
            RS232,
            MainWindowAccess,
            MoreOptions,
            Network,
            Connection
        }

        #endregion

        #region ImageClearCross

        private enum ImageClearCrossState
        {
            /// <summary>
            /// As the first member, Unknown is the default value of an unset field of this type.
            /// </summary>
            Unknown,

            Hide,
            Prelight,
            Normal
        }

        #endregion

        #region ItemInfoRenderer

        private enum ItemInfoRendererIndex
        {
            Availability,
            Name,
            KeyCombination,
            UserName,
            Encryption
        }

        #endregion

        #region AggregateAudioType

        internal enum AggregateAudioType
        {
            Headphone,
            LineOut,
            BackChannelSource,
            BackChannelDestination
        }

        #endregion
    }
}
