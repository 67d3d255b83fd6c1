using System;
using System.Collections.Generic;
using Solnerel.Rx;
using AppAndDevice;


namespace Solnerel.Rx
{
  /// <summary>
  ///   Get display message texts from identifiers.
  /// </summary>
  public static class DisplayMessageExtensions
  {
    #region Construction: Static initialization of the class

    static DisplayMessageExtensions()
    {
      // Both dictionaries must exist before LoadStrings fills them, and the handler is attached
      // only after the first load, so a language change cannot reach half-built tables.
      displayMessagesByType = new Dictionary<DisplayOutputMessageType, string>(7);
      streamMessagesByType = new Dictionary<StreamMessageType, string>(7);
      LoadStrings();
      LanguageHelper.LanguageChanged += LanguageHelper_LanguageChanged;
    }

    #endregion

    #region Events

    public static event EventHandler? LanguageChanged;

    #endregion // Events

    #region Properties

    /// <summary>
    ///   Gets the template for a message text which says the number of new connected guests to this Transmitter
    ///   in the last X minutes.
    /// </summary>
    /// <returns>A string containing the text template with format placeholders.</returns>
    /// <remarks>Should be used with a format provider such as <see cref="string.Format(string, object)" />.</remarks>
    public static string? NewConnectedGuestsMessageFormat { get; private set; }


    /// <summary>
    ///   Gets the template for a message text which says the number of guests disconnected from this Transmitter
    ///   in the last X minutes.
    /// </summary>
    /// <returns>A string containing the text template with format placeholders.</returns>
    /// <remarks>Should be used with a format provider such as <see cref="string.Format(string, object)" />.</remarks>
    public static string? NewDisconnectedGuestsMessageFormat { get; private set; }


    /// <summary>
    /// Gets the text of a message about having both the frame size and frame rate adjusted.
    /// </summary>
    public static string? FrameSizeAndRateTitle { get; private set; }


    /// <summary>
    /// Gets the text of a message about having frame size adjusted.
    /// </summary>
    public static string? FrameSizeTitle { get; private set; }


    /// <summary>
    /// Gets the text of a message about having frame rate adjusted.
    /// </summary>
    public static string? FrameRateTitle { get; private set; }


    /// <summary>
    /// Gets the template of a message about how many clients are connected.
    /// </summary>
    public static string? GuestsCountMessageFormat { get; private set; }


    /// <summary>
    /// Gets the text of a message about this place being the guest with USB focus.
    /// </summary>
    public static string? GuestTitle { get; private set; }


    /// <summary>
    /// Gets the text of a message about other place being the guest with USB focus.
    /// </summary>
    public static string? GuestNoUsbTitle { get; private set; }


    /// <summary>
    /// Gets the text for a message about changing USB focus using hotkeys.
    /// </summary>
    public static string? USBFocusChangingByHotkeys { get; private set; }


    /// <summary>
    /// Gets the text template for a message about this receiver having the USB focus.
    /// </summary>
    public static string? HasUSBFocusFormat { get; private set; }


    /// <summary>
    /// Gets the text for a message about receiver with active touchscreen having frame size mismatch.
    /// </summary>
    public static string? USBTouchscreenAffectedByFrameSizeMismatch { get; private set; }


    /// <summary>
    /// Gets the text template for a label of a quadrant reporting that source is connected.
    /// </summary>
    public static string? ConnectedSourceQuadrantIdentificationMessageFormat { get; private set; }

    #endregion

    #region Methods

    public static string? GetText(this DisplayOutputMessageType enumValue)
    {
      // Returns null for a type that has no loaded text.
      displayMessagesByType.TryGetValue(enumValue, out var text);
      return text;
    }


    public static string? GetText(this StreamMessageType enumValue, string? friendlyName = null)
    {
      var enumValueToUse = StreamMessageType.NoMessage;

      // A value can carry several flags but only one main text is shown. This chain sets the
      // priority, from TransmitterNotPresent at the top down to DynamicInputNotSet; reordering it
      // changes which text wins.
      if (enumValue.HasFlag(StreamMessageType.TransmitterNotPresent))
        enumValueToUse = StreamMessageType.TransmitterNotPresent;
      else if (enumValue.HasFlag(StreamMessageType.ConnectionNotAllowed))
        enumValueToUse = StreamMessageType.ConnectionNotAllowed;
      else if (enumValue.HasFlag(StreamMessageType.DisconnectedGuest))
        enumValueToUse = StreamMessageType.DisconnectedGuest;
      else if (enumValue.HasFlag(StreamMessageType.ProtectedContent))
        enumValueToUse = StreamMessageType.ProtectedContent;
      else if (enumValue.HasFlag(StreamMessageType.OverDecodeBudget))
        enumValueToUse = StreamMessageType.OverDecodeBudget;
      else if (enumValue.HasFlag(StreamMessageType.SignalLost))
        enumValueToUse = StreamMessageType.SignalLost;
      else if (enumValue.HasFlag(StreamMessageType.FrameNotReady))
        enumValueToUse = StreamMessageType.FrameNotReady;
      else if (enumValue.HasFlag(StreamMessageType.DynamicInputNotSet))
        enumValueToUse = StreamMessageType.DynamicInputNotSet;

      // apply this to main message text
      if (streamMessagesByType.TryGetValue(enumValueToUse, out var text)) text = string.Format(text, friendlyName);
      // add the message indicating guest status (if any)
      if (enumValue.HasFlag(StreamMessageType.IsGuest))
      {
        // IsGuest is checked separately from the priority chain, so its text is appended under any
        // main message, even when no main flag is set.
        enumValueToUse = StreamMessageType.IsGuest;
        streamMessagesByType.TryGetValue(enumValueToUse, out string? guestText);
        // A missing guest text still appends a newline, and a null main text becomes just the
        // newline plus the guest text.
        text += '\n' + guestText;
      }

      return text;
    }

    #endregion Methods

    #region Implementation

    private static void LanguageHelper_LanguageChanged(object? sender, EventArgs e)
    {
      // The tables are reloaded before LanguageChanged is raised, so subscribers that call GetText
      // or read the properties get texts in the new language.
      LoadStrings();
      LanguageChanged?.Invoke(null, EventArgs.Empty);
    }


    private static void LoadStrings()
    {
      // Clear before Add is required: Add throws on a key that is already present, so reloading
      // without clearing would fail on the second language change.
      displayMessagesByType.Clear();
      displayMessagesByType.Add(DisplayOutputMessageType.NoMessage, string.Empty);
      displayMessagesByType.Add(DisplayOutputMessageType.RestoreConnection, StringHelper.LoadString("DisplayMessage_RestoringConnection"));
      displayMessagesByType.Add(DisplayOutputMessageType.UnavailableNetwork, StringHelper.LoadString("DisplayMessage_NetworkUnavailable"));

      streamMessagesByType.Clear();
      // NoMessage maps to an empty string, so a value with no recognized flag formats to an empty
      // main text rather than null.
      streamMessagesByType.Add(StreamMessageType.NoMessage, string.Empty);
      streamMessagesByType.Add(StreamMessageType.FrameNotReady, StringHelper.LoadString("DisplayMessage_ConnectingTo_Format"));
      streamMessagesByType.Add(StreamMessageType.TransmitterNotPresent, StringHelper.LoadString("DisplayMessage_NotPresent_Format"));
      streamMessagesByType.Add(StreamMessageType.DynamicInputNotSet, StringHelper.LoadString("DisplayMessage_DynamicInputNotSet"));
      streamMessagesByType.Add(StreamMessageType.SignalLost, StringHelper.LoadString("DisplayMessage_SignalLost_Format"));
      streamMessagesByType.Add(StreamMessageType.DisconnectedGuest, StringHelper.LoadString("DisplayMessage_GuestConnectionsRestricted_Format"));
      streamMessagesByType.Add(StreamMessageType.OverDecodeBudget, StringHelper.LoadString("DisplayMessage_OverDecodeBudget"));
      streamMessagesByType.Add(StreamMessageType.ConnectionNotAllowed, StringHelper.LoadString("DisplayMessage_ConnectionNotAllowed_Format"));
      streamMessagesByType.Add(StreamMessageType.ProtectedContent, StringHelper.LoadString("DisplayMessage_ProtectedContent_Format"));
      streamMessagesByType.Add(StreamMessageType.IsGuest, StringHelper.LoadString("DisplayMessage_IsGuest"));

      // These properties are set one after another with no lock, so a reader on another thread
      // during a reload may see some texts in the old language and some in the new.
      NewConnectedGuestsMessageFormat = StringHelper.LoadString("DisplayMessage_NewConnectedGuests_Format");
      NewDisconnectedGuestsMessageFormat = StringHelper.LoadString("DisplayMessage_NewDisconnectedGuests_Format");
      FrameSizeAndRateTitle = StringHelper.LoadString("DisplayMessage_FrameSizeAndRateOptimized");
      FrameSizeTitle = StringHelper.LoadString("DisplayMessage_FrameSizeOptimized");
      FrameRateTitle = StringHelper.LoadString("DisplayMessage_FrameRateOptimized");
      GuestsCountMessageFormat = StringHelper.LoadString("DisplayMessage_GuestsCount_Format");
      GuestTitle = StringHelper.LoadString("DisplayMessage_Guest");
      GuestNoUsbTitle = StringHelper.LoadString("DisplayMessage_GuestNoUsb");
      USBFocusChangingByHotkeys = StringHelper.LoadString("DisplayMessage_USBFocusChangingByHotkeys");
      HasUSBFocusFormat = StringHelper.LoadString("DisplayMessage_HasUSBFocusFormat");
      USBTouchscreenAffectedByFrameSizeMismatch = StringHelper.LoadString("DisplayMessage_USBTouchscreenAffectedByFrameSizeMismatch");
      ConnectedSourceQuadrantIdentificationMessageFormat = StringHelper.LoadString("DisplayMessage_ConnectedSourceQuadrantId_Format");
    }

    #endregion // Implementation

    #region Data

    /// <summary>
    /// Both tables are rebuilt in place on each language change and are never replaced, so
    /// references to them stay valid.
    /// </summary>
    static Dictionary<DisplayOutputMessageType, string> displayMessagesByType;
    static Dictionary<StreamMessageType, string> streamMessagesByType;

    #endregion
  } // DisplayMessageExtensions
} // Solnerel.Rx
