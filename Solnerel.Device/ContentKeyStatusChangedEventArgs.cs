using System;
using Utilities.Device;

namespace Solnerel.Device
{
	/// <summary>This class holds the event arguments for content key received event.</summary>
	public class ContentKeyStatusChangedEventArgs : EventArgs
	{
		/// <summary>Creates a new ContentKeyStatusChangedEventArgs instance.</summary>
		/// <param name="uuid">The UUID of the content key, may be <see langword="null"/>.</param>
		/// <param name="address">The address of the content key. May be <see langword="null"/> (unknown or via UUID only).</param>
		/// <param name="contentKey">The content key itself.</param>
		/// <param name="isValid">Indicates if the content key is valid according the timeout (<c>true</c>) or not (<c>false</c>)</param>
		/// <param name="lastUpdateTime">The local time of the last update of the content key (i.e. the time when it was set to valid).</param>
		/// <param name="eventType">The type of content key event that occured.</param>
		/// <param name="additionalMessage">A message containing additional information about why the content key was updated. May be <see langword="null"/>.</param>
		public ContentKeyStatusChangedEventArgs(string uuid, IPAddressEx address, byte[] contentKey,
			bool isValid, DateTime lastUpdateTime, ContentKeyStatusChangedEventType eventType, string additionalMessage = null)
		{
			// The values are stored as given, without copies; the controller already passes copies
			// of the key.
			this.UUID = uuid;
			this.Address = address;
			this.ContentKey = contentKey;
			this.IsValid = isValid;
			this.LastUpdateTime = lastUpdateTime;
			this.EventType = eventType;
			this.AdditionalMessage = additionalMessage;
		}
		/// <summary>Gets or sets a hexadecimal address representation bases UUID of the content key, empty after system reset, <see langword="null"/> when unknown.</summary>
		public string UUID { get; private set; }
		/// <summary>Gets or sets the IP address of the content key, <see langword="null"/> when unknown or empty after system reset.</summary>
		public IPAddressEx Address { get; private set; }
		/// <summary>Gets or sets the content key, <see langword="null"/> when unknown or empty after system reset.</summary>
		public byte[] ContentKey { get; private set; }
		/// <summary>Gets or sets a value indicating whether the content key is valid according the timeout (<c>true</c>) or not (<c>false</c>).</summary>
		public bool IsValid { get; private set; }
		/// <summary>Gets or sets the local time of the last update of the content key (i.e. the time when it was set to valid).</summary>
		public DateTime LastUpdateTime { get; private set; }
		/// <summary>Gets or sets the event type that occured.</summary>
		public ContentKeyStatusChangedEventType EventType { get; private set; }
		/// <summary>Gets or sets a message containing additional information about why the content key was updated.</summary>
		public string AdditionalMessage { get; private set; }

		/// <summary>Gets or sets the content key count.</summary>
		public int ContentKeyCount { get; set; }

		/// <summary>Creates a <see cref="string"/> variable holding the information included in this content key event args.</summary>
		/// <returns>A <see cref="string"/> created from the content key event args.</returns>
		public override string ToString()
		{
			// Null, empty and whitespace UUIDs all print as null.
			string uuidStr = string.IsNullOrWhiteSpace(this.UUID) ? "null" : $"\"{this.UUID}\"";
			string addressStr = this.Address == null ? "null" : $"\"{this.Address}\"";
			// Only whether a key is present is printed, never its bytes.
			string contentKeyStr = this.ContentKey == null ? "null" : "not null";
			string isValidStr = $"{nameof(this.IsValid)}={this.IsValid}";
			// LastUpdateTime is local time from DateTime.Now, not UTC.
			string lastUpdateTimeStr = $"{nameof(this.LastUpdateTime)}={this.LastUpdateTime}";
			string eventTypeStr = $"{nameof(this.EventType)}={this.EventType}";
			string additionalMessageStr = string.IsNullOrWhiteSpace(this.AdditionalMessage) ? "null" : $"\"{this.AdditionalMessage}\"";
			string contentKeyCountStr = $"{nameof(this.ContentKeyCount)}={this.ContentKeyCount}";
			return $"UUID={uuidStr}, Address={addressStr}, ContentKey={contentKeyStr}, {isValidStr}, {lastUpdateTimeStr}, {eventTypeStr}, AdditionalMessage={additionalMessageStr}, {contentKeyCountStr}";
		}
	}
}
