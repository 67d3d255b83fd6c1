/*
 * Sets up and drives the window where the receiver's operating mode is chosen, on top of the
 * layout that Build creates in the other part of this partial class. The constructor builds the
 * widgets, restyles them, loads button images, wires the click and language-change handlers, and
 * then calls UpdateControls. UpdateControls reloads strings and, through ConfigureButtons, decides
 * whether the point-to-point button or its explanatory label is shown. A confirmed point-to-point
 * click runs Receiver.ActivatePointToPointAsync with a 40-second limit and feeds its progress into
 * a P2PActivation object that lives only for that attempt. Handlers that can resume away from the
 * GTK thread pass their widget work to UIManager.ScheduleOnMainThread.
 */
using System;

using Solnerel.Device;
using Solnerel.Types;

using Gdk;

using Gtk;


using Pango;

namespace Solnerel.Rx
{
  public partial class ChooseOperationalMode : MainWindow
  {
    public ChooseOperationalMode()
    {
      // Build must run first because it creates every widget field used below; touching them
      // before it would hit null fields.
      Build();

      // Overrides the uniform ColumnSpacing of 6 from Build with 150 for columns 0 and 1.
      ChooseOperationalMode_Table_ConfigChoice.SetColSpacing(0, 150);
      ChooseOperationalMode_Table_ConfigChoice.SetColSpacing(1, 150);
      this.ChooseOperationalMode_Label_TitleFirstConfig_MU.ModifyFg(StateType.Normal, TextOnBackgroundColor);
      this.ChooseOperationalMode_Label_NetworkTitle_MU.ModifyFg(StateType.Normal, TextOnBackgroundColor);
      this.ChooseOperationalMode_Label_NetworkWaitConfig.ModifyFg(StateType.Normal, TextOnBackgroundColor);
      this.ChooseOperationalMode_Label_PointToPointTitle_MU.ModifyFg(StateType.Normal, TextOnBackgroundColor);
      // Build left the language button focusable; both buttons are made unfocusable here.
      this.ChooseOperationalMode_Button_PointToPoint.CanFocus = false;
      this.ChooseOperationalMode_Button_LanguageKeyboardSettings.CanFocus = false;
      this.ChooseOperationalMode_Button_PointToPoint.SetColors();
      this.ChooseOperationalMode_Button_LanguageKeyboardSettings.SetColors();

      // With several languages the button gets a keyboard-and-globe icon scaled to 60x30,
      // otherwise a keyboard icon scaled to 40x30; the height is 30 in both cases.
      if (LanguageHelper.MultipleLanguageSupport)
      {
        var pixBuf = new Pixbuf(SharedResources.Images.KeyboardAndGlobeInWhite.AsSharedStream);
        this.ChooseOperationalMode_Button_LanguageKeyboardSettings.Image = new Gtk.Image(pixBuf.ScaleSimple(60, 30, InterpType.Bilinear));
      }
      else
      {
        var pixBuf = new Pixbuf(SharedResources.Images.KeyboardInWhite.AsSharedStream);
        this.ChooseOperationalMode_Button_LanguageKeyboardSettings.Image = new Gtk.Image(pixBuf.ScaleSimple(40, 30, InterpType.Bilinear));
      }
      this.ChooseOperationalMode_Button_LanguageKeyboardSettings.ImagePosition = PositionType.Left;
      // Wraps the button's label at word boundaries within 35 characters; ConfigureButtons,
      // reached through UpdateControls at the end of this constructor, sets this again and narrows
      // it to 18 when only one language is supported.
      var topLabel = this.ChooseOperationalMode_Button_LanguageKeyboardSettings.FindFirstChild<Label>();
      if (topLabel != null)
      {
        topLabel.LineWrapMode = Pango.WrapMode.Word;
        topLabel.LineWrap = true;
        topLabel.WidthChars = 35;
      }
      this.ChooseOperationalMode_Label_ProductNameConfigChoice.ModifyFg(StateType.Normal, TextOnBackgroundColor);
      this.ChooseOperationalMode_Label_FriendlyNameConfigChoice.ModifyFg(StateType.Normal, TextOnBackgroundColor);
      // Pango sizes are in units of 1/1024 point, so 14 * 1024 asks for 14-point text.
      ChooseOperationalMode_Label_ProductNameConfigChoice.Style.FontDescription.Size = 14 * 1024;

      var p2pBlob = new Pixbuf(SharedResources.Images.PointToPoint.AsSharedStream);
      if (p2pBlob != null)
      {
        ChooseOperationalMode_Button_PointToPoint.Image = new Gtk.Image(p2pBlob.ScaleSimple(125, 50, InterpType.Bilinear));
      }

      ChooseOperationalMode_Button_PointToPoint.Clicked += OnButtonPointToPointClickedAsync;
      ChooseOperationalMode_Button_LanguageKeyboardSettings.Clicked += OnButtonChangeLanguageClicked;
      LanguageHelper.LanguageChanged += LanguageHelper_LanguageChanged;
      UpdateControls();
    }

    /// <summary>
    /// Progress sink for one point-to-point attempt: it is created on a confirmed click if absent,
    /// then destroyed and set back to null on the main thread when the attempt ends.
    /// </summary>
    internal P2PActivation P2PActivation { get; private set; }

    /// <summary>
    /// Lets other code in the assembly re-run the address check that chooses between the
    /// point-to-point button and its label.
    /// </summary>
    internal void ConfigurePointToPointButtonLabel()
    {
      ConfigureP2PControls();
    }

    private void ConfigureP2PControls()
    {
      var transceiver = Receiver.GetEthernetInterfaceClone();
      if (transceiver?.Ipv4Address == null || (!transceiver.Ipv4Address.StartsWith("169.254") &&
                                               transceiver.Ipv4Address != "10.0.0.200"  &&
                                               transceiver.Ipv4Address != "10.0.0.202"))
      {
        ChooseOperationalMode_Button_PointToPoint.Hide();
        ChooseOperationalMode_Label_PointToPoint.LineWrap = true;
        ChooseOperationalMode_Label_PointToPoint.LineWrapMode = Pango.WrapMode.Word;
        ChooseOperationalMode_Label_PointToPoint.ModifyFg(StateType.Normal, TextOnBackgroundColor);
        ChooseOperationalMode_Label_PointToPoint.Show();
      }
      else
      {
        ChooseOperationalMode_Label_PointToPoint.Hide();
        ChooseOperationalMode_Button_PointToPoint.SetColors();
        ChooseOperationalMode_Button_PointToPoint.Show();
      }
    }

    private async void OnButtonPointToPointClickedAsync(object sender, EventArgs e)
    {
      // Modal warning; nothing further happens unless the user answers OK.
      var message = new MessageDialog(this, StringHelper.LoadString("ChooseOperationalMode_Enabling_P2P_Title"),
        StringHelper.LoadString("ChooseOperationalMode_Enabling_P2P_Details"), null, MessageType.Warning,
        ButtonsType.OkCancel);

      message.Run();
      if (message.ResponseType == ResponseType.Ok)
      {
        // Disabled during the attempt so a second click cannot start a parallel activation; it is
        // re-enabled on the main thread once the attempt ends, whatever the result.
        ChooseOperationalMode_Button_PointToPoint.Sensitive = false;
        if (P2PActivation == null)
        {
          P2PActivation = new P2PActivation();
        }

        // Each report is forwarded to P2PActivation with its index, UUID and IP address; the
        // null-conditional drops reports that arrive after the object has been destroyed and
        // cleared.
        IProgress<Receiver.PointToPointProgressInfo> progress =
          new Progress<Receiver.PointToPointProgressInfo>(info => P2PActivation?.ActivatePointToPointProgressHandler(info.Index, info.Uuid, info.IPAddress));

        // The token cancels itself 40 seconds after this point, which bounds how long the
        // activation may run.
        using (var cancellationTokenSource = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(40)))
        {
          using (var p2pTask = Receiver.ActivatePointToPointAsync(cancellationTokenSource.Token, progress, false))
          {
            // ConfigureAwait(false) lets the rest run on any thread, which is why the dialog and
            // widget changes below are posted with ScheduleOnMainThread.
            var result = await p2pTask.ConfigureAwait(false);

            // A false result is reported to the user as a timeout in an error dialog.
            if (!(bool)result)
            {
              UIManager.ScheduleOnMainThread(() =>
              {
                var message2 = new MessageDialog(this, StringHelper.LoadString("ChooseOperationalMode_P2P_Timeout_Title"),
                         StringHelper.LoadString("ChooseOperationalMode_P2P_Timeout_Description"),
                         null, MessageType.Error, ButtonsType.Close);
                message2.Run();
              });
            }
            // Runs after both success and failure, tearing down the progress object and
            // re-enabling the button.
            UIManager.ScheduleOnMainThread(() =>
            {
              this.P2PActivation?.Destroy();
              this.P2PActivation = null;
              ChooseOperationalMode_Button_PointToPoint.Sensitive = true;
            });
          }
        }
      }
    }

    private void UpdateControls()
    {
      // Later assignments win, so the keyboard-only button text and the product name set after
      // ReloadAllStrings are the values that remain.
      this.ReloadAllStrings();
      if (!LanguageHelper.MultipleLanguageSupport)
      {
        var languageAndKeyboardSettingsButtonText = StringHelper.LoadString("LoginWindow_Button_KeyboardSettings");
        ChooseOperationalMode_Button_LanguageKeyboardSettings.Label = languageAndKeyboardSettingsButtonText;
      }
      this.ConfigureButtons();

      // Replaces Build's placeholder product name with MainWindow.ProductName.
      this.ChooseOperationalMode_Label_ProductNameConfigChoice.LabelProp = MainWindow.ProductName;
    }

    private void OnButtonChangeLanguageClicked(object sender, EventArgs e)
    {
      // The dialog receives the friendly name from the latest common settings, or the receiver
      // serial number when that name is null or empty, as its localUuid argument.
      var localUuid = this.LatestCommonSettings?.FriendlyName;
      if(string.IsNullOrEmpty(localUuid))
      {
        localUuid = Receiver.GetCommonInformationClone().SerialNumber;
      }

      var dialog = new LanguageKeyboardDialog(this, StringHelper.LoadString("LoginWindow_ConfigureLanguageSettings_Title"), localUuid, true);

      dialog.Run();
      // Run blocks until the dialog closes, so the receiver is then told the locale and keyboard
      // layout current at that moment, whether or not they changed.
      Receiver.UpdateKeyboardLanguageInformation(LanguageHelper.GetCurrentLocale(), KeyboardLayoutHelper.GetCurrentLayout());
    }

    private void LanguageHelper_LanguageChanged(object sender, EventArgs e)
    {
      // Posts the refresh to the main thread so widget updates happen there, whichever thread
      // raised the event.
      UIManager.ScheduleOnMainThread(() =>
      {
        this.UpdateControls();
      });
    }

    private void ConfigureButtons()
    {
      // Rewraps the language button label: 35 characters wide when several languages are
      // supported, 18 otherwise.
      var topLabel = this.ChooseOperationalMode_Button_LanguageKeyboardSettings.FindFirstChild<Label>();
      if (topLabel != null)
      {
        topLabel.LineWrapMode = Pango.WrapMode.Word;
        topLabel.LineWrap = true;
        topLabel.WidthChars = LanguageHelper.MultipleLanguageSupport ? 35 : 18;
      }
      this.ChooseOperationalMode_Button_LanguageKeyboardSettings.SetColors();
      // Ends by re-running the point-to-point address check, so each UpdateControls call also
      // refreshes that choice.
      this.ConfigureP2PControls();
    }
  }
}
