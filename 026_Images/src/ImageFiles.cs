namespace Images
{
    /// <summary>
    /// Every property is built by a field initializer, so creating one ImageFiles checks every file
    /// at once and throws on the first missing or empty one, since all use the default throwing
    /// constructor.
    /// </summary>
    public class ImageFiles
    {
        /// <summary>
        /// Aggregate accessibility state shown when the aggregate responds; paired with the
        /// unresponsive variant below.
        /// </summary>
        public ImageFile AccessibilityAggregateResponsive { get; } = new ImageFile( "accessibility_aggregate_responsive.png");

        public ImageFile AccessibilityAggregateUnresponsive { get; } = new ImageFile( "accessibility_aggregate_unresponsive.png");

        /// <summary>
        /// Transmitter counterpart of the aggregate accessibility pair.
        /// </summary>
        public ImageFile AccessibilityTransmitterResponsive { get; } = new ImageFile( "accessibility_transmitter_responsive.png");

        public ImageFile AccessibilityTransmitterUnresponsive { get; } = new ImageFile( "accessibility_transmitter_unresponsive.png");

        /// <summary>
        /// Clockwise icon used during program installation.
        /// </summary>
        public ImageFile ArrowRotateClockwise { get; } = new ImageFile( "arrow_rotate_clockwise_24.png");

        /// <summary>
        /// Counter-clockwise icon used during program installation.
        /// </summary>
        public ImageFile ArrowRotateCounterClockwise { get; } = new ImageFile( "arrow_rotate_counter_clockwise_24.png");

        /// <summary>
        /// Icon of an audio speaker.
        /// </summary>
        public ImageFile Audio { get; } = new ImageFile( "audio.png");

        /// <summary>
        /// The PreLight variant below is a separate file, so both must be present for construction
        /// to succeed.
        /// </summary>
        public ImageFile Clear { get; } = new ImageFile( "clear.png");

        public ImageFile ClearPreLight { get; } = new ImageFile( "clear_prelight.png");

        public ImageFile ContactAdmin { get; } = new ImageFile("contact_admin.png");

        /// <summary>
        /// PC cursor arrow pointer used when disabling PC cursor arrow, etc. when touch panel is used for control.
        /// </summary>
        public ImageFile Cursor { get; } = new ImageFile( "cursor_24.png");

        /// <summary>
        /// Hand icon indicating that PC applications can be drag & dropped onto a transmitter.
        /// </summary>
        public ImageFile DragAndDrop { get; } = new ImageFile( "drag_and_drop.png");

        /// <summary>
        /// Content replacement for a sender source that is operational, but VGA Pro tiled content protection may be active.
        /// The text may then not be readable if the below text does not fit.
        /// </summary>
        public ImageFile TiledPreview { get; } = new ImageFile( "tiled_preview.png");

        /// <summary>
        /// Content replacement for moving frame source content when the superframe protection is triggered.
        /// </summary>
        public ImageFile DynamicPreview { get; } = new ImageFile( "dynamic_preview.png");

        /// <summary>
        ///  Content replacement for a sender source whose content was rejected due to HCDP/HDCP copy protection.
        /// </summary>
        public ImageFile GenericPreview { get; } = new ImageFile( "generic_preview.png");

        /// <summary>
        ///  Login welcome screen icon.
        /// </summary>
        public ImageFile GenderNeutralUser { get; } = new ImageFile( "gender_neutral_user_40.png");

        /// <summary>
        /// The property name says black and white while the file name says white; the file name is
        /// what gets loaded.
        /// </summary>
        public ImageFile GenderNeutralUserBlackAndWhite { get; } = new ImageFile( "gender_neutral_user_white_40.png");

        /// <summary>
        /// The black and white variants of the globe and keyboard icons are separate files, each
        /// checked on construction.
        /// </summary>
        public ImageFile GlobeInBlack { get; } = new ImageFile( "globe_black.png");

        public ImageFile GlobeInWhite { get; } = new ImageFile( "globe_white.png");

        public ImageFile KeyboardAndGlobeInBlack { get; } = new ImageFile( "keyboard_globe_black.png");

        public ImageFile KeyboardAndGlobeInWhite { get; } = new ImageFile( "keyboard_globe_white.png");

        public ImageFile KeyboardInBlack { get; } = new ImageFile( "keyboard_black.png");

        public ImageFile KeyboardInWhite { get; } = new ImageFile( "keyboard_white.png");

        /// <summary>
        /// Login button icon.
        /// </summary>
        public ImageFile LoginInWhite { get; } = new ImageFile( "login_white.png");

        /// <summary>
        /// Monitor selection icon.
        /// </summary>
        public ImageFile Monitor1 { get; } = new ImageFile( "monitor_1.png");

        /// <summary>
        /// Monitor selection icon.
        /// </summary>
        public ImageFile Monitor1Off { get; } = new ImageFile( "monitor_1_off.png");

        /// <summary>
        /// Monitor selection icon.
        /// </summary>
        public ImageFile Monitor2 { get; } = new ImageFile( "monitor_2.png");

        /// <summary>
        /// Monitor selection icon.
        /// </summary>
        public ImageFile Monitor2Off { get; } = new ImageFile( "monitor_2_off.png");

        /// <summary>
        /// Monitor selection icon.
        /// </summary>
        public ImageFile Monitor3 { get; } = new ImageFile( "monitor_3.png");

        /// <summary>
        /// Monitor selection icon.
        /// </summary>
        public ImageFile Monitor3Off { get; } = new ImageFile( "monitor_3_off.png");

        /// <summary>
        /// Monitor selection icon.
        /// </summary>
        public ImageFile Monitor4 { get; } = new ImageFile( "monitor_4.png");

        /// <summary>
        /// Monitor selection icon.
        /// </summary>
        public ImageFile Monitor4Off { get; } = new ImageFile( "monitor_4_off.png");

        /// <summary>
        /// Content replacement for a sender source that is operational, but monitor no longer supports it.
        ///	The text 'No signal' may then not be readable if the below text does not fit.
        /// </summary>
        public ImageFile MonitorPreview { get; } = new ImageFile( "monitor_preview.png");

        /// <summary>
        /// Icon of an audio speaker with an X on it.
        /// </summary>
        public ImageFile Mute { get; } = new ImageFile( "mute.png");

        /// <summary>
        /// Overlay icon indicating that a receiver RX board is using a wiring without support for encryption.
        /// </summary>
        public ImageFile NoEncryptionWarning { get; } = new ImageFile( "user_shield_no_encryption.png");

        /// <summary>
        /// Overlay icon indicating that a receiver has lost its data link.
        /// </summary>
        public ImageFile NoNetwork { get; } = new ImageFile( "no_network.gif");

        /// <summary>
        /// Splash text 'No signal'.
        /// </summary>
        public ImageFile NoSignal { get; } = new ImageFile( "no_signal.png");

        /// <summary>
        /// Installation please wait/hang on icon.
        /// </summary>
        public ImageFile PleaseWait { get; } = new ImageFile( "please_wait_alpha.gif");

        /// <summary>
        /// Point-to-point icon.
        /// </summary>
        public ImageFile PointToPoint { get; } = new ImageFile( "point_to_point_white.png");

        /// <summary>
        /// Reset icon.
        /// </summary>
        public ImageFile Reset { get; } = new ImageFile( "reset_icon.png");

        /// <summary>
        /// Transparent animated GIF file shown after login.
        /// </summary>
        public ImageFile SplashScreen { get; } = new ImageFile( "splash_screen.gif");

        /// <summary>
        /// Appliance and board pictures are loaded from separate files.
        /// </summary>
        public ImageFile TransmitterAppliance { get; } = new ImageFile( "appliance.png");

        public ImageFile TransmitterBoard { get; } = new ImageFile( "board.png");

        /// <summary>
        /// Content replacement for a transmitter that has lost its link with a receiver.
        /// </summary>
        public ImageFile TransmitterLost { get; } = new ImageFile( "tx_lost.png");

        /// <summary>
        /// Loaded from vin_not_plugged.png in the Images folder.
        /// </summary>
        public ImageFile VInNotPlugged { get; } = new ImageFile( "vin_not_plugged.png");

        /// <summary>
        /// Icon of an audio speaker with speech wave lines.
        /// </summary>
        public ImageFile Volume { get; } = new ImageFile( "volume.png");

        /// <summary>
        /// Preview picture loaded like the other content replacements; its load is deferred until
        /// the first stream access.
        /// </summary>
        public ImageFile WhitePreview { get; } = new ImageFile( "white_preview.png");
    }
}
