using Solnerel.Types;

namespace Utilities.Device
{
    using System;

    /// <summary>
    /// Event args used to inform that a new thumbnail is available
    /// </summary>
    public class ThumbnailChangedEventArgs : EventArgs
    {
        public ThumbnailChangedEventArgs(int portIndex, ImageFileContent thumbnail, ThumbnailType thumbnailType)
        {
            PortIndex = portIndex;
            Thumbnail = thumbnail;
            Type = thumbnailType;
        }

        /// <summary>
        /// Gets port on which thumbnail was asked
        /// </summary>
        public int PortIndex { get; }

        /// <summary>
        /// Gets thumbnail retried
        /// </summary>
        public ImageFileContent Thumbnail { get; }

        /// <summary>
        /// Gets type of thumbnail (virtual media or screenshot)
        /// </summary>
        public ThumbnailType Type { get; }
    }
}
