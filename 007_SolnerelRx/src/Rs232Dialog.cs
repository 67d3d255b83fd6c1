/*
 * Edits the Rs232 section of an RxSettings object through an enable check box and five combo
 * boxes. Static tables map each combo row index to an enum value. PopulateComboBoxes fills the
 * rows and selects the stored values, and OK writes the selected rows back into the held settings
 * object before passing it to the settings controller. The controller's returned settings replace
 * the held ones. On failure an error message appears and only the selections are refreshed; on
 * success the dialog closes.
 */
using System;
using System.Collections.Generic;
using NLog;
using Solnerel.Device.Interfaces;
using Solnerel.Types;
using Utilities.Internal.Shared;

namespace Solnerel.Rx
{
  public class Rs232Dialog : BaseDialog
  {
#pragma warning disable CS0649, CS0169
    [Gtk.Builder.Object] Gtk.Frame RS232Dialog_Frame;
    [Gtk.Builder.Object] Gtk.Box RS232Dialog_VBox;
    [Gtk.Builder.Object] Gtk.Label RS232Dialog_Label_WindowTitle;
    [Gtk.Builder.Object] Gtk.Table RS232Dialog_Table_Settings;
    [Gtk.Builder.Object] Gtk.CheckButton RS232Dialog_CheckBox_Enable;
    [Gtk.Builder.Object] Gtk.Table RS232Dialog_Table_EditSettings;
    [Gtk.Builder.Object] Gtk.ComboBoxText RS232Dialog_Combobox_EditBaudRate;
    [Gtk.Builder.Object] Gtk.ComboBoxText RS232Dialog_Combobox_EditDataBits;
    [Gtk.Builder.Object] Gtk.ComboBoxText RS232Dialog_Combobox_EditFlowControl;
    [Gtk.Builder.Object] Gtk.ComboBoxText RS232Dialog_Combobox_EditParity;
    [Gtk.Builder.Object] Gtk.ComboBoxText RS232Dialog_Combobox_EditStopBits;
    [Gtk.Builder.Object] Gtk.Label RS232Dialog_Label_EditRs232BaudRate;
    [Gtk.Builder.Object] Gtk.Label RS232Dialog_Label_EditRs232DataBits;
    [Gtk.Builder.Object] Gtk.Label RS232Dialog_Label_EditRs232FlowControl;
    [Gtk.Builder.Object] Gtk.Label RS232Dialog_Label_EditRs232Parity;
    [Gtk.Builder.Object] Gtk.Label RS232Dialog_Label_EditRs232StopBits;
    [Gtk.Builder.Object] Gtk.HButtonBox RS232Dialog_ButtonBox;
#pragma warning restore CS0649, CS0169

    /// <summary>
    /// Row-index-to-value tables, each filled once by the static constructor with keys 0..n-1.
    /// </summary>
    private static readonly Dictionary<int, RS232ParityCheck> ParityChecksByIndex;
    private static readonly Dictionary<int, RS232DataBits> DataBitCountsByIndex;
    private static readonly Dictionary<int, RS232StopBits> StopBitCountsByIndex;
    private static readonly Dictionary<int, RS232BaudRate> BaudRatesByIndex;
    private static readonly Dictionary<int, RS232FlowControl> FlowControlsByIndex;
    /// <summary>
    /// Receives the edited settings on OK; the third item of its result becomes latestRxSettings.
    /// </summary>
    private readonly ISettingsController<RxSettings> settingsController;
    /// <summary>
    /// Source of the widget values and the object modified on OK; replaced by the controller's
    /// returned settings after each apply.
    /// </summary>
    private RxSettings latestRxSettings;

    /// <summary>
    /// Called from the BaseDialog constructor after Autoconnect, so the check box is already bound,
    /// but before this class's constructor body assigns the settings fields.
    /// </summary>
    protected override void AttachHandlersForAudit()
    {
      RS232Dialog_CheckBox_Enable.Clicked += (o, e) => PrintAuditHandler(o, e, "Clicked");
    }

    /// <summary>
    /// Builds each table from the values in the order Enum.GetValues returns them; the capacity
    /// uses the full value count even where a value is dropped. Unknown is removed only for data
    /// bits, stop bits and baud rate. For example, values Unknown, A, B give the keys 0→A and 1→B.
    /// </summary>
    static Rs232Dialog()
    {
      ParityChecksByIndex = new Dictionary<int, RS232ParityCheck>(
        Enum.GetValues(typeof (RS232ParityCheck)).Length);
      DataBitCountsByIndex = new Dictionary<int, RS232DataBits>(
        Enum.GetValues(typeof(RS232DataBits)).Length);
      StopBitCountsByIndex = new Dictionary<int, RS232StopBits>(
        Enum.GetValues(typeof(RS232StopBits)).Length);
      BaudRatesByIndex = new Dictionary<int, RS232BaudRate>(
        Enum.GetValues(typeof(RS232BaudRate)).Length);
      FlowControlsByIndex = new Dictionary<int, RS232FlowControl>(
        Enum.GetValues(typeof(RS232FlowControl)).Length);

      var parityValues = new List<RS232ParityCheck>((RS232ParityCheck[])Enum.GetValues(typeof(RS232ParityCheck)));
      var dataBitValues = new List<RS232DataBits>((RS232DataBits[])Enum.GetValues(typeof(RS232DataBits)));
      var stopBitValues = new List<RS232StopBits>((RS232StopBits[])Enum.GetValues(typeof(RS232StopBits)));
      var baudRateValues = new List<RS232BaudRate>((RS232BaudRate[])Enum.GetValues(typeof(RS232BaudRate)));
      var flowControlValues = new List<RS232FlowControl>((RS232FlowControl[])Enum.GetValues(typeof(RS232FlowControl)));

      // Unknown values should not be displayed in the UI.
      dataBitValues.Remove(RS232DataBits.Unknown);
      stopBitValues.Remove(RS232StopBits.Unknown);
      baudRateValues.Remove(RS232BaudRate.Unknown);

      for (var index = 0; index < baudRateValues.Count; index++)
      {
        BaudRatesByIndex.Add(index, baudRateValues[index]);
      }
      for (var index = 0; index < dataBitValues.Count; index++)
      {
        DataBitCountsByIndex.Add(index, dataBitValues[index]);
      }
      for (var index = 0; index < parityValues.Count; index++)
      {
        ParityChecksByIndex.Add(index, parityValues[index]);
      }
      for (var index = 0; index < stopBitValues.Count; index++)
      {
        StopBitCountsByIndex.Add(index, stopBitValues[index]);
      }
      for (var index = 0; index < flowControlValues.Count; index++)
      {
        FlowControlsByIndex.Add(index, flowControlValues[index]);
      }
    }

    /// <summary>
    /// Loads the "Rs232Dialog" designer file with OK and Cancel buttons and an empty description
    /// and details. Configure runs first so the buttons exist, the rows are then appended once, and
    /// the edit table's sensitivity follows the check box.
    /// </summary>
    public Rs232Dialog(BaseWindow windowParent, string title, IRxSettingsController settingsController, RxSettings latestRxSettings)
      : base("Rs232Dialog", windowParent, title, string.Empty, string.Empty, Gtk.MessageType.Other, Gtk.ButtonsType.OkCancel)
    {
      this.settingsController = settingsController;
      this.latestRxSettings = latestRxSettings;

      Configure(RS232Dialog_ButtonBox, RS232Dialog_Label_WindowTitle);

      PopulateComboBoxes(false);
      UpdateEnableState();
    }

    /// <summary>
    /// Replaces the base handler entirely, so ResponseType and IsClosing are not set on this path.
    /// </summary>
    protected override void OnButtonClicked(object sender, EventArgs e)
    {
      var button = sender as Gtk.Button;
      if (ReferenceEquals(button, OkButton))
      {
        // The settings object held by the dialog is modified in place before it is sent.
        var settings = this.latestRxSettings;
        if (settings != null)
        {
          settings.Rs232.Enable = RS232Dialog_CheckBox_Enable.Active;
          // Active is -1 when no row is selected, for example when the stored value was removed
          // from the list as Unknown; the stored value is then kept.
          settings.Rs232.BaudRate = ValueAtOrCurrent(BaudRatesByIndex, RS232Dialog_Combobox_EditBaudRate.Active, settings.Rs232.BaudRate);
          settings.Rs232.DataBits = ValueAtOrCurrent(DataBitCountsByIndex, RS232Dialog_Combobox_EditDataBits.Active, settings.Rs232.DataBits);
          settings.Rs232.Parity = ValueAtOrCurrent(ParityChecksByIndex, RS232Dialog_Combobox_EditParity.Active, settings.Rs232.Parity);
          settings.Rs232.StopBits = ValueAtOrCurrent(StopBitCountsByIndex, RS232Dialog_Combobox_EditStopBits.Active, settings.Rs232.StopBits);
          settings.Rs232.FlowControl = ValueAtOrCurrent(FlowControlsByIndex, RS232Dialog_Combobox_EditFlowControl.Active, settings.Rs232.FlowControl);
        }

        // The first item of the result converts to Result and then to bool to signal success; its
        // text becomes the error dialog's details.
        var result = this.settingsController.SetSettings(null, settings);
        this.latestRxSettings = result.Item3;

        if (!(bool)(Result)result.Item1)
        {
          new MessageDialog(
            this.MainWindow,
            StringHelper.LoadString("RS232Dialog_ApplySettings_Title"),
            StringHelper.LoadString("RS232Dialog_ApplySettingsFailed_Message"),
            result.Item1.ToString(),
            Gtk.MessageType.Error,
            Gtk.ButtonsType.Ok).Show();
          // Refresh mode reselects rows from the returned settings without appending them again,
          // so each box keeps one row per value.
          this.PopulateComboBoxes(true);
        }
        else
        {
          Close();
        }
      }
      else if (ReferenceEquals(button, CancelButton))
      {
        Close();
      }
    }

    /// <summary>
    /// With false, appends one text row per table entry and selects the stored value; with true,
    /// only reselects. If the stored value has no row, such as a removed Unknown, the selection
    /// stays as it was, which is -1 on the first fill. Baud rate, data bits and stop bits show the
    /// enum's integer value. Parity and flow control show localized texts for known values and the
    /// enum name otherwise.
    /// </summary>
    private void PopulateComboBoxes(bool onlyRefreshComboboxSelectedValue)
    {
      RxSettings settings = this.latestRxSettings;

      RS232Dialog_CheckBox_Enable.Active = settings.Rs232.Enable;

      foreach (var baudRateByIndex in BaudRatesByIndex)
      {
        if (!onlyRefreshComboboxSelectedValue)
        {
          RS232Dialog_Combobox_EditBaudRate.AppendText(((int)baudRateByIndex.Value).ToString());
        }
        if (settings.Rs232.BaudRate == baudRateByIndex.Value)
        {
          RS232Dialog_Combobox_EditBaudRate.Active = baudRateByIndex.Key;
        }
      }

      foreach (var dataBitCountByIndex in DataBitCountsByIndex)
      {
        if (!onlyRefreshComboboxSelectedValue)
        {
          RS232Dialog_Combobox_EditDataBits.AppendText(((int)dataBitCountByIndex.Value).ToString());
        }
        if (settings.Rs232.DataBits == dataBitCountByIndex.Value)
        {
          RS232Dialog_Combobox_EditDataBits.Active = dataBitCountByIndex.Key;
        }
      }

      foreach (var parityByIndex in ParityChecksByIndex)
      {
        if (!onlyRefreshComboboxSelectedValue)
        {
          string parityText;
          switch (parityByIndex.Value)
          {
            case RS232ParityCheck.None:
              parityText = StringHelper.LoadString("RS232_Parity_None");
              break;
            case RS232ParityCheck.Even:
              parityText = StringHelper.LoadString("RS232_Parity_Even");
              break;
            case RS232ParityCheck.Odd:
              parityText = StringHelper.LoadString("RS232_Parity_Odd");
              break;
            default:
              parityText = parityByIndex.Value.ToString();
              break;
          }

          RS232Dialog_Combobox_EditParity.AppendText(parityText);
        }
        if (settings.Rs232.Parity == parityByIndex.Value)
        {
          RS232Dialog_Combobox_EditParity.Active = parityByIndex.Key;
        }
      }

      foreach (var stopBitCountByIndex in StopBitCountsByIndex)
      {
        if (!onlyRefreshComboboxSelectedValue)
        {
          RS232Dialog_Combobox_EditStopBits.AppendText(((int)stopBitCountByIndex.Value).ToString());
        }
        if (settings.Rs232.StopBits == stopBitCountByIndex.Value)
        {
          RS232Dialog_Combobox_EditStopBits.Active = stopBitCountByIndex.Key;
        }
      }

      foreach (var flowControlByIndex in FlowControlsByIndex)
      {
        if (!onlyRefreshComboboxSelectedValue)
        {
          string flowControlText;
          switch (flowControlByIndex.Value)
          {
            case RS232FlowControl.None:
              flowControlText = StringHelper.LoadString("RS232_FlowControl_None");
              break;
            case RS232FlowControl.RTSCTS:
              flowControlText = StringHelper.LoadString("RS232_FlowControl_RTSCTS");
              break;
            default:
              flowControlText = flowControlByIndex.Value.ToString();
              break;
          }
          RS232Dialog_Combobox_EditFlowControl.AppendText(flowControlText);
        }
        if (settings.Rs232.FlowControl == flowControlByIndex.Value)
        {
          RS232Dialog_Combobox_EditFlowControl.Active = flowControlByIndex.Key;
        }
      }
    }

    /// <summary>
    /// Returns the table entry at index, or current when the index has no entry, e.g. -1 for no
    /// selection; index 2 returns the third value in the table.
    /// </summary>
    private static T ValueAtOrCurrent<T>(Dictionary<int, T> valuesByIndex, int index, T current)
    {
      T value;
      return valuesByIndex.TryGetValue(index, out value) ? value : current;
    }

    /// <summary>
    /// Keeps the edit table's sensitivity in step with the check box when it is toggled.
    /// </summary>
    private void CheckbuttonEditRs232Enabled_Clicked(object sender, EventArgs e)
    {
      UpdateEnableState();
    }

    /// <summary>
    /// Disables all five edit combo boxes while the check box is off.
    /// </summary>
    private void UpdateEnableState()
    {
      RS232Dialog_Table_EditSettings.Sensitive = RS232Dialog_CheckBox_Enable.Active;
    }
  }
}
