using System;
using Utilities.Device;

namespace Solnerel.Device
{

    /// <summary>
    /// Used by the ContentKeyStatusChanged event.
    /// </summary>
    public class ContentKeyStatusChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ContentKeyStatusChangedEventArgs"/> class.
        /// </summary>
        public ContentKeyStatusChangedEventArgs(string uuid, IPAddressEx address, byte[] contentKey, bool isValid, DateTime lastUpdateTime, ContentKeyStatusChangedEventType eventType, string additionalMessage = null)
        {
            UUID = uuid;
            Address = address;
            // The caller's array is stored as is, so later changes to it show through ContentKey.
            ContentKey = contentKey;
            IsValid = isValid;
            LastUpdateTime = lastUpdateTime;
            EventType = eventType;
            AdditionalMessage = additionalMessage;
        }

        /// <summary>UUID of the device.</summary>
        public string UUID { get; }

        /// <summary>IP address of the device.</summary>
        public IPAddressEx Address { get; }

        /// <summary>Content key.</summary>
        public byte[] ContentKey { get; }

        /// <summary>Flag that tells if the content key is considered valid.</summary>
        public bool IsValid { get; }

        /// <summary>Last update time of the <see cref="IsValid"/> status.</summary>
        public DateTime LastUpdateTime { get; }

        /// <summary>Event type.</summary>
        public ContentKeyStatusChangedEventType EventType { get; }

        /// <summary>Additional message.</summary>
        public string AdditionalMessage { get; }

        /// <summary>Number of content keys.</summary>
        public int ContentKeyCount { get; set; }


        /// <summary>
        /// The summary never writes out the key bytes, only whether a key is present, so logging
        /// this text does not expose the key itself.
        /// </summary>
        public override string ToString()
        {
            // Blank or whitespace-only UUID and AdditionalMessage are shown as null, just like a
            // real null, so the text cannot tell those cases apart.
            return
                $"{nameof(UUID)}={(string.IsNullOrWhiteSpace(UUID) ? "null" : $"\"{UUID}\"")}, " +
                $"{nameof(Address)}={(Address == null ? "null" : $"\"{Address}\"")}, " +
                $"{nameof(ContentKey)}={(ContentKey == null ? "null" : "not null")}, " +
                $"{nameof(IsValid)}={IsValid}, " +
                $"{nameof(LastUpdateTime)}={LastUpdateTime}, " +
                $"{nameof(EventType)}={EventType}, " +
                $"{nameof(AdditionalMessage)}={(string.IsNullOrWhiteSpace(AdditionalMessage) ? "null" : $"\"{AdditionalMessage}\"")}, " +
                $"{nameof(ContentKeyCount)}={ContentKeyCount}";
        }
    }
}
