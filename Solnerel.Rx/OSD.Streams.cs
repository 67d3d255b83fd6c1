using System.Collections.Generic;
using Solnerel.Types;

namespace Solnerel.Rx
{
    public partial class OSD
    {
        /// <summary>
        /// Adds one stream to the stream list of the display output layout being composed for
        /// the given output.
        /// </summary>
        private static void AppendStreamToConnectionMapping(StreamId streamId, List<StreamId> streams, RxDisplayOutputId displayOutputId)
        {
            MainWindow.Log.Debug($"Output {displayOutputId} shows stream {streamId}");
            streams.Add(streamId);
        }

        /// <summary>
        /// Device type and name of a transmitter of the selected aggregation (Undefined and the
        /// uuid itself while it is not known).
        /// </summary>
        private void GetSessionInfo(string uuid, out DetailedDeviceType detailedDeviceType, out string descriptionText)
        {
            GetSelectedItem(out IConnectableItem _, out ListStoreItemInfo _, out ListStoreItemDetails details, out ListStoreItemSettings _, out ListStoreItemStreams _, out ListStoreItemNetworkInformation _);
            ListStoreItemInfoTransmitter info = null;
            if (uuid != null && details is ListStoreItemDetailsAggregation aggregation && aggregation.TransmittersItemByUuid.TryGetValue(uuid, out var item))
            {
                info = item.Info;
            }

            detailedDeviceType = info?.DeviceType ?? DetailedDeviceType.Undefined;
            descriptionText = string.IsNullOrWhiteSpace(info?.Name) ? uuid : info.Name;
        }
    }
}
