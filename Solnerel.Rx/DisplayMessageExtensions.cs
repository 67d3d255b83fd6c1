/*
 * Maps display and stream message enums to localized text. The static constructor fills two lookup
 * tables through LoadStrings and subscribes to LanguageHelper.LanguageChanged. On a language
 * change, the tables and the title and format properties are reloaded, and then this class's own
 * LanguageChanged event fires so callers can fetch fresh text.
 */
using System;
using System.Collections.Generic;

namespace Solnerel.Rx
{
	public static class DisplayMessageExtensions
	{
		/// <summary>
		/// Filled only by LoadStrings; readers go through the GetText overloads.
		/// </summary>
		private static Dictionary<DisplayOutputMessageType, string> displayMessagesByType;
		private static Dictionary<StreamMessageType, string> streamMessagesByType;

		static DisplayMessageExtensions()
		{
			displayMessagesByType = new Dictionary<DisplayOutputMessageType, string>(7);
			streamMessagesByType = new Dictionary<StreamMessageType, string>(7);

			LoadStrings();

			// Subscribed after the first load, so a language change always finds both tables
			// already created and filled.
			LanguageHelper.LanguageChanged += LanguageHelper_LanguageChanged;
		}

		/// <summary>
		/// Raised with a null sender and only after LoadStrings has finished, so handlers that read
		/// GetText or the properties see the new language.
		/// </summary>
		public static event EventHandler LanguageChanged;

		public static string NewConnectedGuestsMessageFormat { get; private set; }
		public static string NewDisconnectedGuestsMessageFormat { get; private set; }

		public static string FrameSizeAndRateTitle { get; private set; }
		public static string FrameSizeTitle { get; private set; }
		public static string FrameRateTitle { get; private set; }

		public static string GuestsCountMessageFormat { get; private set; }
		public static string GuestTitle { get; private set; }
		public static string GuestNoUsbTitle { get; private set; }

		public static string USBFocusChangingByHotkeys { get; private set; }
		public static string USBHasFocus { get; private set; }
		public static string USBTouchscreenAffectedByFrameSizeMismatch { get; private set; }

		/// <summary>
		/// Returns null for any value that LoadStrings did not add; only NoMessage,
		/// RestoreConnection and UnavailableNetwork have entries, and NoMessage maps to an empty
		/// string.
		/// </summary>
		public static string GetText(this DisplayOutputMessageType enumValue)
		{
			displayMessagesByType.TryGetValue(enumValue, out string result);
			return result;
		}

		// Stream message may combine more than one message flag, and this method only returns one message.
		// The flags are ranked here to select the most appropriate text to display.
		public static string GetText(this StreamMessageType enumValue, string friendlyName = null)
		{
			// Falls back to NoMessage, whose text is empty, when none of the ranked flags is set.
			// For example, SignalLost | FrameNotReady matches SignalLost first, so the signal-lost
			// text is returned.
			var consideredValue = StreamMessageType.NoMessage;
			if (enumValue.HasFlag(StreamMessageType.TransmitterNotPresent))
				consideredValue = StreamMessageType.TransmitterNotPresent;
			else if (enumValue.HasFlag(StreamMessageType.ConnectionNotAllowed))
				consideredValue = StreamMessageType.ConnectionNotAllowed;
			else if (enumValue.HasFlag(StreamMessageType.DisconnectedGuest))
				consideredValue = StreamMessageType.DisconnectedGuest;
			else if (enumValue.HasFlag(StreamMessageType.ProtectedContent))
				consideredValue = StreamMessageType.ProtectedContent;
			else if (enumValue.HasFlag(StreamMessageType.OverDecodeBudget))
				consideredValue = StreamMessageType.OverDecodeBudget;
			else if (enumValue.HasFlag(StreamMessageType.SignalLost))
				consideredValue = StreamMessageType.SignalLost;
			else if (enumValue.HasFlag(StreamMessageType.FrameNotReady))
				consideredValue = StreamMessageType.FrameNotReady;

			// friendlyName fills any {0} placeholder in the loaded text; a value missing from the
			// table leaves result null and skips formatting.
			if (streamMessagesByType.TryGetValue(consideredValue, out string result))
				result = string.Format(result, friendlyName);

			return result;
		}

		private static void LanguageHelper_LanguageChanged(object sender, EventArgs e)
		{
			// Reloading comes before notifying so subscribers never read stale strings.
			LoadStrings();
			LanguageChanged?.Invoke(null, EventArgs.Empty);
		}

		/// <summary>
		/// Rebuilds both tables and all text properties from resource keys. The tables are cleared
		/// first because Dictionary.Add throws on a duplicate key, so every reload after the first
		/// would otherwise fail.
		/// </summary>
		private static void LoadStrings()
		{
			// System messages.
			displayMessagesByType.Clear();
			displayMessagesByType.Add(DisplayOutputMessageType.NoMessage, string.Empty);
			displayMessagesByType.Add(DisplayOutputMessageType.RestoreConnection, StringHelper.LoadString("DisplayMessage_RestoringConnection"));
			displayMessagesByType.Add(DisplayOutputMessageType.UnavailableNetwork, StringHelper.LoadString("DisplayMessage_NetworkUnavailable"));

			// Stream messages.
			streamMessagesByType.Clear();
			streamMessagesByType.Add(StreamMessageType.NoMessage, string.Empty);
			streamMessagesByType.Add(StreamMessageType.FrameNotReady, StringHelper.LoadString("DisplayMessage_ConnectingTo_Format"));
			streamMessagesByType.Add(StreamMessageType.TransmitterNotPresent, StringHelper.LoadString("DisplayMessage_NotPresent_Format"));
			streamMessagesByType.Add(StreamMessageType.SignalLost, StringHelper.LoadString("DisplayMessage_SignalLost_Format"));
			streamMessagesByType.Add(StreamMessageType.DisconnectedGuest, StringHelper.LoadString("DisplayMessage_GuestConnectionsRestricted_Format"));
			streamMessagesByType.Add(StreamMessageType.OverDecodeBudget, StringHelper.LoadString("DisplayMessage_OverDecodeBudget"));
			streamMessagesByType.Add(StreamMessageType.ConnectionNotAllowed, StringHelper.LoadString("DisplayMessage_ConnectionNotAllowed_Format"));
			streamMessagesByType.Add(StreamMessageType.ProtectedContent, StringHelper.LoadString("DisplayMessage_ProtectedContent_Format"));

			// Titles and format strings that have no enum entry are exposed as properties and
			// refreshed here along with the tables.
			NewConnectedGuestsMessageFormat = StringHelper.LoadString("DisplayMessage_NewConnectedGuests_Format");
			NewDisconnectedGuestsMessageFormat = StringHelper.LoadString("DisplayMessage_NewDisconnectedGuests_Format");
			FrameSizeAndRateTitle = StringHelper.LoadString("DisplayMessage_FrameSizeAndRateOptimized");
			FrameSizeTitle = StringHelper.LoadString("DisplayMessage_FrameSizeOptimized");
			FrameRateTitle = StringHelper.LoadString("DisplayMessage_FrameRateOptimized");
			GuestsCountMessageFormat = StringHelper.LoadString("DisplayMessage_GuestsCount_Format");
			GuestTitle = StringHelper.LoadString("DisplayMessage_Guest");
			GuestNoUsbTitle = StringHelper.LoadString("DisplayMessage_GuestNoUsb");
			USBFocusChangingByHotkeys = StringHelper.LoadString("DisplayMessage_USBFocusChangingByHotkeys");
			USBHasFocus = StringHelper.LoadString("DisplayMessage_USBHasFocus");
			USBTouchscreenAffectedByFrameSizeMismatch = StringHelper.LoadString("DisplayMessage_USBTouchscreenAffectedByFrameSizeMismatch");
		}
	}
}
