/*
 * Fetches thumbnails from a TX, given its uuid and address, as image contents keyed by an int
 * index.
 */
using System.Collections.Generic;

using Solnerel.Types;

namespace Solnerel.Rx
{
    public interface IListStoreItemControllerClient
    {
        Dictionary<int, ImageFileContent> GetThumbnailsFromTX(string transmitterUuid, string transmitterAddress);
    }
}
