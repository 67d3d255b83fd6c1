/*
 * Lets the user view and edit the RS232 settings of the shared receiver in a modal-style OK/Cancel
 * window. The static constructor builds five index-to-enum maps, and each combo box row number is
 * used as a key into its map. The instance constructor builds the widget tree, fills the combo
 * boxes once from those maps, selects the receiver's current values and attaches handlers. On OK
 * the selected rows are mapped back to enum values, written into the receiver's RxSettings and
 * applied through SetSettings. A failed apply shows an error and re-selects the receiver's values;
 * CleanUp detaches the handlers that the constructor attached.
 */
using System;
using System.Collections.Generic;
using Stetic;
using Solnerel.Types;

namespace Solnerel.Rx
{
	public class Rs232Dialog : BaseDialog
	{
		/// <summary>
		/// Each map runs from combo row index (0, 1, 2, ...) to the enum value shown on that row,
		/// and is shared by all dialog instances. Filling the combos and reading the selection both
		/// go through these maps, so row order and key order must stay the same.
		/// </summary>
		private static readonly Dictionary<int, RS232ParityCheck> parityChecksByIndex;
		private static readonly Dictionary<int, RS232DataBits> dataBitCountsByIndex;
		private static readonly Dictionary<int, RS232StopBits> stopBitCountsByIndex;
		private static readonly Dictionary<int, RS232BaudRate> baudRatesByIndex;
		private static readonly Dictionary<int, RS232FlowControl> flowControlsByIndex;

		/// <summary>
		/// Read once, when the type is first used, and shared by every instance. A later change to
		/// UIManager.Receiver is not seen here, and a null here makes every read and apply below
		/// take its null path.
		/// </summary>
		private static Receiver receiver;

		private Gtk.Frame RS232Dialog_Frame;
		private Gtk.VBox RS232Dialog_VBox;
		private Gtk.Label RS232Dialog_Label_WindowTitle;
		private Gtk.Table RS232Dialog_Table_Settings;
		private Gtk.CheckButton RS232Dialog_CheckBox_Enable;
		private Gtk.Table RS232Dialog_Table_EditSettings;
		private Gtk.ComboBoxText RS232Dialog_Combobox_EditBaudRate;
		private Gtk.ComboBoxText RS232Dialog_Combobox_EditDataBits;
		private Gtk.ComboBoxText RS232Dialog_Combobox_EditFlowControl;
		private Gtk.ComboBoxText RS232Dialog_Combobox_EditParity;
		private Gtk.ComboBoxText RS232Dialog_Combobox_EditStopBits;
		private Gtk.Label RS232Dialog_Label_EditRs232BaudRate;
		private Gtk.Label RS232Dialog_Label_EditRs232DataBits;
		private Gtk.Label RS232Dialog_Label_EditRs232FlowControl;
		private Gtk.Label RS232Dialog_Label_EditRs232Parity;
		private Gtk.Label RS232Dialog_Label_EditRs232StopBits;
		private Gtk.HButtonBox RS232Dialog_ButtonBox;

		static Rs232Dialog()
		{
			// Capacity is the full enum size, so it is at least the number of entries added after
			// the exclusions below.
			parityChecksByIndex = new Dictionary<int, RS232ParityCheck>(Enum.GetValues(typeof(RS232ParityCheck)).Length);
			dataBitCountsByIndex = new Dictionary<int, RS232DataBits>(Enum.GetValues(typeof(RS232DataBits)).Length);
			stopBitCountsByIndex = new Dictionary<int, RS232StopBits>(Enum.GetValues(typeof(RS232StopBits)).Length);
			baudRatesByIndex = new Dictionary<int, RS232BaudRate>(Enum.GetValues(typeof(RS232BaudRate)).Length);
			flowControlsByIndex = new Dictionary<int, RS232FlowControl>(Enum.GetValues(typeof(RS232FlowControl)).Length);

			// Runs before any instance exists, so PopulateComboBoxes and OnButtonClicked always
			// see this value.
			receiver = UIManager.Receiver;

			// Enum.GetValues returns values ordered by their underlying number, so each list, and
			// the row order built from it, follows ascending enum value.
			List<RS232ParityCheck> rs232ParityChecks = new List<RS232ParityCheck>(Enum.GetValues(typeof(RS232ParityCheck)) as RS232ParityCheck[]);
			List<RS232DataBits> rs232DataBits = new List<RS232DataBits>(Enum.GetValues(typeof(RS232DataBits)) as RS232DataBits[]);
			List<RS232StopBits> rs232StopBits = new List<RS232StopBits>(Enum.GetValues(typeof(RS232StopBits)) as RS232StopBits[]);
			List<RS232BaudRate> rs232BaudRates = new List<RS232BaudRate>(Enum.GetValues(typeof(RS232BaudRate)) as RS232BaudRate[]);
			List<RS232FlowControl> rs232FlowControls = new List<RS232FlowControl>(Enum.GetValues(typeof(RS232FlowControl)) as RS232FlowControl[]);

			// Remove #RS232DataBits.R5 & #RS232StopBits.R1Point5 & RS232BaudRate.R1200000.
			rs232DataBits.Remove(RS232DataBits.R5);
			rs232StopBits.Remove(RS232StopBits.R1Point5);
			rs232BaudRates.Remove(RS232BaudRate.R1200000);

			// Keys are assigned after the removals, so they run without gaps from 0 to Count - 1.
			// Values removed above have no key and get no combo row.
			for (int i = 0; i < rs232BaudRates.Count; i++)
			{
				baudRatesByIndex.Add(i, rs232BaudRates[i]);
			}

			for (int i=0; i<rs232DataBits.Count; i++)
			{
				dataBitCountsByIndex.Add(i, rs232DataBits[i]);
			}

			for (int i=0; i<rs232ParityChecks.Count; i++)
			{
				parityChecksByIndex.Add(i, rs232ParityChecks[i]);
			}

			for (int i=0; i<rs232StopBits.Count; i++)
			{
				stopBitCountsByIndex.Add(i, rs232StopBits[i]);
			}

			for (int i=0; i<rs232FlowControls.Count; i++)
			{
				flowControlsByIndex.Add(i, rs232FlowControls[i]);
			}
		}

		#region Public Types & Data
		#endregion


		#region Protected Types & Data
		#endregion


		#region Private Types & Data
		#endregion


		#region Construction & Finalization
		/// <summary>
		/// The base dialog gets an empty message and secondary text, and OK/Cancel buttons; the
		/// widget content comes from Build below.
		/// </summary>
		public Rs232Dialog (Gtk.Window windowParent, string title)
			: base(windowParent, title, string.Empty, string.Empty, Gtk.MessageType.Other, Gtk.ButtonsType.OkCancel)
		{
			// Must run first, because every later call here touches the widgets that Build
			// creates.
			Build();

			// Set after Build, so this size replaces the default size Build assigns.
			this.Resize(375, 325);

			// Gets the button box and title label built above; OkButton and CancelButton, which
			// OnButtonClicked compares against, come from the base class.
			Configure(RS232Dialog_ButtonBox, RS232Dialog_Label_WindowTitle);

			// Passing false appends the rows. This must happen only once per instance, because a
			// second call with false would append every row again.
			PopulateComboBoxes(false);

			// Each handler attached here has a matching removal in CleanUp, so the two lists must
			// be changed together.
			RS232Dialog_CheckBox_Enable.Clicked += CheckbuttonEditRs232Enabled_Clicked;
			RS232Dialog_Combobox_EditBaudRate.GrabNotify += ReGrabFocus;
			RS232Dialog_Combobox_EditDataBits.GrabNotify += ReGrabFocus;
			RS232Dialog_Combobox_EditFlowControl.GrabNotify += ReGrabFocus;
			RS232Dialog_Combobox_EditParity.GrabNotify += ReGrabFocus;
			RS232Dialog_Combobox_EditStopBits.GrabNotify += ReGrabFocus;

			UpdateControls();
		}

		/// <summary>
		/// OK copies the five selections and the enable flag into the receiver's settings and
		/// applies them; the window hides only after a successful apply. Cancel hides without
		/// writing anything. A sender that is neither button is ignored.
		/// </summary>
		protected override void OnButtonClicked(
		object sender,
		EventArgs e	)
		{
			// A sender that is not a Gtk.Button becomes null and matches neither branch.
			Gtk.Button button = sender as Gtk.Button;
			
			if (button == this.OkButton)
			{
				// Null when no receiver was captured. In that case the fields are not written, and
				// the call below also yields null, which leads to the error path.
				RxSettings rxSettings = receiver?.GetRxSettings();

				if (rxSettings != null)
				{
					// The enable flag is saved whatever its state; the combo values are saved too,
					// even when their widgets are not sensitive.
					rxSettings.Rs232.Enable = RS232Dialog_CheckBox_Enable.Active;
					// Each lookup uses the selected row index as the key. An index that is not a
					// key keeps the current baud rate, data bits or stop bits, and throws
					// KeyNotFoundException for the others.
					rxSettings.Rs232.BaudRate = baudRatesByIndex.ContainsKey(RS232Dialog_Combobox_EditBaudRate.Active) ? baudRatesByIndex[RS232Dialog_Combobox_EditBaudRate.Active] : rxSettings.Rs232.BaudRate;
					rxSettings.Rs232.DataBits = dataBitCountsByIndex.ContainsKey(RS232Dialog_Combobox_EditDataBits.Active) ? dataBitCountsByIndex[RS232Dialog_Combobox_EditDataBits.Active] : rxSettings.Rs232.DataBits;
					rxSettings.Rs232.Parity = parityChecksByIndex[RS232Dialog_Combobox_EditParity.Active];
					rxSettings.Rs232.StopBits = stopBitCountsByIndex.ContainsKey(RS232Dialog_Combobox_EditStopBits.Active) ? stopBitCountsByIndex[RS232Dialog_Combobox_EditStopBits.Active] : rxSettings.Rs232.StopBits;
					rxSettings.Rs232.FlowControl = flowControlsByIndex[RS232Dialog_Combobox_EditFlowControl.Active];
				}

				// With no receiver the result is null; a non-null result reports success or
				// failure in Item1.
				Tuple<AggregateResult, CommonSettings, RxSettings> result = receiver?.SetSettings(null, rxSettings);

				// A null result and a failed result are handled the same way.
				if (result == null || !result.Item1.IsSuccess)
				{
					// The details line is the failure's text, or empty when there is no result or
					// no Item1.
					MessageDialog messageDialog = new MessageDialog(
						this,
						StringHelper.LoadString("RS232Dialog_ApplySettings_Title"),
						StringHelper.LoadString("RS232Dialog_ApplySettingsFailed_Message"),
						result?.Item1?.ToString() ?? string.Empty,
						Gtk.MessageType.Error,
						Gtk.ButtonsType.Ok);

					messageDialog.Run(null, OSD.HideNotificationWindow.None);

					// Passing true appends no rows and only re-selects the values the receiver now
					// reports, so the combos show the settings currently in effect rather than the
					// rejected choice.
					PopulateComboBoxes(true);

					// Returns without hiding, so the dialog stays open for another try.
					return;
				}

				Hide();
			}
			else if (button == this.CancelButton)
			{
				// Cancel writes nothing back to the receiver.
				Hide();
			}
		}

		/// <summary>
		/// Detaches exactly the six handlers the constructor attached before the base class cleans
		/// up its own state.
		/// </summary>
		protected override void CleanUp()
		{
			RS232Dialog_CheckBox_Enable.Clicked -= CheckbuttonEditRs232Enabled_Clicked;
			RS232Dialog_Combobox_EditBaudRate.GrabNotify -= ReGrabFocus;
			RS232Dialog_Combobox_EditDataBits.GrabNotify -= ReGrabFocus;
			RS232Dialog_Combobox_EditFlowControl.GrabNotify -= ReGrabFocus;
			RS232Dialog_Combobox_EditParity.GrabNotify -= ReGrabFocus;
			RS232Dialog_Combobox_EditStopBits.GrabNotify -= ReGrabFocus;

			base.CleanUp();
		}
		#endregion

		#region Public Methods, Properties, Indexers
		#endregion

		#region Protected Methods, Properties, Indexers
		#endregion

		#region Private Methods, Properties, Indexers
		/// <summary>
		/// With false, appends one row per map entry in key order and selects the row matching the
		/// receiver's current value. With true, only the selection and the enabled state are
		/// refreshed. When a current value has no row (one of the removed values) or there are no
		/// settings, that combo's Active is left as it was. If it is still -1, OK keeps the stored
		/// baud rate, data bits and stop bits, but throws for parity and flow control.
		/// </summary>
		private void PopulateComboBoxes(bool onlyRefreshComboboxSelectedValue)
		{
			// Fetched fresh on each call, so a refresh after a failed apply reflects what the
			// receiver holds now.
			RxSettings rxSettings = receiver?.GetRxSettings();

			// Missing receiver, settings or RS232 block all show as disabled. The sensitivity
			// lines below read this checkbox, so it must be set first.
			RS232Dialog_CheckBox_Enable.Active = rxSettings?.Rs232?.Enable ?? false;

			// Rows are appended while the map is enumerated, so row n matches key n only as long
			// as enumeration follows the order in which Add was called.
			foreach (KeyValuePair<int, RS232BaudRate> rs232BaudRatesKeyValuePair in baudRatesByIndex)
			{
				if (!onlyRefreshComboboxSelectedValue)
				{
					// The row text is the enum's underlying integer, not its name.
					RS232Dialog_Combobox_EditBaudRate.AppendText(((int)rs232BaudRatesKeyValuePair.Value).ToString());
				}
				// Lifted comparison: when rxSettings or Rs232 is null the left side is null and
				// never equals a value, so nothing is selected.
				if (rxSettings?.Rs232?.BaudRate == rs232BaudRatesKeyValuePair.Value)
				{
					RS232Dialog_Combobox_EditBaudRate.Active = rs232BaudRatesKeyValuePair.Key;
				}
			}
			// The same rule as the Clicked handler: each combo is editable only while RS232 is
			// enabled.
			RS232Dialog_Combobox_EditBaudRate.Sensitive = RS232Dialog_CheckBox_Enable.Active;

			foreach (KeyValuePair<int, RS232DataBits> dataBitCountsKeyValuePair in dataBitCountsByIndex)
			{
				if (!onlyRefreshComboboxSelectedValue)
				{
					RS232Dialog_Combobox_EditDataBits.AppendText(((int)dataBitCountsKeyValuePair.Value).ToString());
				}
				if (rxSettings?.Rs232?.DataBits == dataBitCountsKeyValuePair.Value)
				{
					RS232Dialog_Combobox_EditDataBits.Active = dataBitCountsKeyValuePair.Key;
				}
			}
			RS232Dialog_Combobox_EditDataBits.Sensitive = RS232Dialog_CheckBox_Enable.Active;

			// Parity rows use localized strings for three known values; any other enum value falls
			// back to its enum name, so adding a parity value still yields a row and a key.
			foreach (KeyValuePair<int, RS232ParityCheck> parityChecksKeyValuePair in parityChecksByIndex)
			{
				if (!onlyRefreshComboboxSelectedValue)
				{
					string item = string.Empty;

					switch (parityChecksKeyValuePair.Value)
					{
						case RS232ParityCheck.None:
							item = StringHelper.LoadString("RS232_Parity_None");
							break;
						case RS232ParityCheck.Even:
							item = StringHelper.LoadString("RS232_Parity_Even");
							break;
						case RS232ParityCheck.Odd:
							item = StringHelper.LoadString("RS232_Parity_Odd");
							break;
						default:
							item = parityChecksKeyValuePair.Value.ToString();
							break;
					}
					RS232Dialog_Combobox_EditParity.AppendText(item);
				}
				if (rxSettings?.Rs232?.Parity == parityChecksKeyValuePair.Value)
				{
					RS232Dialog_Combobox_EditParity.Active = parityChecksKeyValuePair.Key;
				}
			}
			RS232Dialog_Combobox_EditParity.Sensitive = RS232Dialog_CheckBox_Enable.Active;

			foreach (KeyValuePair<int, RS232StopBits> stopBitCountsKeyValuePair in stopBitCountsByIndex)
			{
				if (!onlyRefreshComboboxSelectedValue)
				{
					RS232Dialog_Combobox_EditStopBits.AppendText(((int)stopBitCountsKeyValuePair.Value).ToString());
				}
				if (rxSettings?.Rs232?.StopBits == stopBitCountsKeyValuePair.Value)
				{
					RS232Dialog_Combobox_EditStopBits.Active = stopBitCountsKeyValuePair.Key;
				}
			}
			RS232Dialog_Combobox_EditStopBits.Sensitive = RS232Dialog_CheckBox_Enable.Active;

			// Flow control follows the same pattern, with localized text for None and RtsCts and
			// the enum name for any other value.
			foreach (KeyValuePair<int, RS232FlowControl> rs232FlowControlsKeyValuePair in flowControlsByIndex)
			{
				if (!onlyRefreshComboboxSelectedValue)
				{
					string item = string.Empty;

					switch (rs232FlowControlsKeyValuePair.Value)
					{
						case RS232FlowControl.None:
							item = StringHelper.LoadString("RS232_FlowControl_None");
							break;
						case RS232FlowControl.RtsCts:
							item = StringHelper.LoadString("RS232_FlowControl_RTSCTS");
							break;
						default:
							item = rs232FlowControlsKeyValuePair.Value.ToString();
							break;
					}
					RS232Dialog_Combobox_EditFlowControl.AppendText(item);
				}
				if (rxSettings?.Rs232?.FlowControl == rs232FlowControlsKeyValuePair.Value)
				{
					RS232Dialog_Combobox_EditFlowControl.Active = rs232FlowControlsKeyValuePair.Key;
				}
			}
			RS232Dialog_Combobox_EditFlowControl.Sensitive = RS232Dialog_CheckBox_Enable.Active;
		}


		/// <summary>
		/// Keeps the five combo boxes editable only while the enable checkbox is ticked. Their
		/// selections stay as they are and are still saved on OK.
		/// </summary>
		private void CheckbuttonEditRs232Enabled_Clicked (object sender, EventArgs e)
		{
			bool active = RS232Dialog_CheckBox_Enable.Active;

			this.RS232Dialog_Combobox_EditBaudRate.Sensitive = active;
			this.RS232Dialog_Combobox_EditDataBits.Sensitive = active;
			this.RS232Dialog_Combobox_EditParity.Sensitive = active;
			this.RS232Dialog_Combobox_EditStopBits.Sensitive = active;
			this.RS232Dialog_Combobox_EditFlowControl.Sensitive = active;
		}
		#endregion

		/// <summary>
		/// Lays out a frame holding a vertical box with, in order, the title label, a settings
		/// table and the button box. The settings table has the enable checkbox in row 0 and a 5x2
		/// edit table in row 1. The edit table puts labels in column 0 and combo boxes in column 1,
		/// in the rows baud rate 0, data bits 1, parity 2, stop bits 3 and flow control 4. Texts
		/// pass through Catalog.GetString for translation.
		/// </summary>
		protected virtual void Build ()
		{
			// Runs before any widget is created or added to the window.
			Stetic.Gui.Initialize(this);
			this.WidthRequest = 200;
			this.HeightRequest = 302;
			// Widget Solnerel.Rx.Rs232Dialog
			this.Name = "Solnerel.Rx.Rs232Dialog";
			this.Title = Mono.Unix.Catalog.GetString("Window");
			this.WindowPosition = ((Gtk.WindowPosition)(1));
			// Container child Solnerel.Rx.Rs232Dialog.Gtk.Container+ContainerChild
			this.RS232Dialog_Frame = new Gtk.Frame();
			this.RS232Dialog_Frame.Name = "RS232Dialog_Frame";
			this.RS232Dialog_Frame.ShadowType = Gtk.ShadowType.In;
			this.RS232Dialog_Frame.LabelYalign = 0F;
			// Container child RS232Dialog_Frame.Gtk.Container+ContainerChild
			this.RS232Dialog_VBox = new Gtk.VBox();
			this.RS232Dialog_VBox.Name = "RS232Dialog_VBox";
			this.RS232Dialog_VBox.Spacing = 6;
			this.RS232Dialog_VBox.BorderWidth = ((uint)(16));
			// Container child RS232Dialog_VBox.Gtk.Box+BoxChild
			this.RS232Dialog_Label_WindowTitle = new Gtk.Label();
			this.RS232Dialog_Label_WindowTitle.Name = "RS232Dialog_Label_WindowTitle";
			// Placeholder text; UseMarkup lets Configure or other code put markup into this label.
			this.RS232Dialog_Label_WindowTitle.LabelProp = Mono.Unix.Catalog.GetString("Title");
			this.RS232Dialog_Label_WindowTitle.UseMarkup = true;
			this.RS232Dialog_Label_WindowTitle.Justify = ((Gtk.Justification)(3));
			this.RS232Dialog_VBox.Add(this.RS232Dialog_Label_WindowTitle);
			// Box packing properties can be set only after the child is added, through the
			// container's child accessor.
			Gtk.Box.BoxChild w1 = ((Gtk.Box.BoxChild)(this.RS232Dialog_VBox[this.RS232Dialog_Label_WindowTitle]));
			w1.Position = 0;
			w1.Expand = false;
			w1.Padding = ((uint)(5));
			// Container child RS232Dialog_VBox.Gtk.Box+BoxChild
			this.RS232Dialog_Table_Settings = new Gtk.Table(((uint)(2)), ((uint)(1)), false);
			this.RS232Dialog_Table_Settings.Name = "RS232Dialog_Table_Settings";
			this.RS232Dialog_Table_Settings.RowSpacing = ((uint)(12));
			this.RS232Dialog_Table_Settings.ColumnSpacing = ((uint)(6));
			this.RS232Dialog_Table_Settings.BorderWidth = ((uint)(10));
			// Container child RS232Dialog_Table_Settings.Gtk.Table+TableChild
			this.RS232Dialog_CheckBox_Enable = new Gtk.CheckButton();
			this.RS232Dialog_CheckBox_Enable.Name = "RS232Dialog_CheckBox_Enable";
			this.RS232Dialog_CheckBox_Enable.Label = Mono.Unix.Catalog.GetString("Enable RS232");
			this.RS232Dialog_CheckBox_Enable.DrawIndicator = true;
			this.RS232Dialog_Table_Settings.Add(this.RS232Dialog_CheckBox_Enable);
			Gtk.Table.TableChild w2 = ((Gtk.Table.TableChild)(this.RS232Dialog_Table_Settings[this.RS232Dialog_CheckBox_Enable]));
			w2.XOptions = ((Gtk.AttachOptions)(1));
			w2.YOptions = ((Gtk.AttachOptions)(1));
			// Container child RS232Dialog_Table_Settings.Gtk.Table+TableChild
			this.RS232Dialog_Table_EditSettings = new Gtk.Table(((uint)(5)), ((uint)(2)), false);
			this.RS232Dialog_Table_EditSettings.Name = "RS232Dialog_Table_EditSettings";
			this.RS232Dialog_Table_EditSettings.RowSpacing = ((uint)(6));
			this.RS232Dialog_Table_EditSettings.ColumnSpacing = ((uint)(6));
			// Container child RS232Dialog_Table_EditSettings.Gtk.Table+TableChild
			this.RS232Dialog_Combobox_EditBaudRate = new Gtk.ComboBoxText();
			this.RS232Dialog_Combobox_EditBaudRate.Name = "RS232Dialog_Combobox_EditBaudRate";
			this.RS232Dialog_Table_EditSettings.Add(this.RS232Dialog_Combobox_EditBaudRate);
			// The baud rate combo sets no top attach, so it stays in row 0 next to its label.
			Gtk.Table.TableChild w3 = ((Gtk.Table.TableChild)(this.RS232Dialog_Table_EditSettings[this.RS232Dialog_Combobox_EditBaudRate]));
			w3.LeftAttach = ((uint)(1));
			w3.RightAttach = ((uint)(2));
			w3.XOptions = ((Gtk.AttachOptions)(4));
			w3.YOptions = ((Gtk.AttachOptions)(4));
			// Container child RS232Dialog_Table_EditSettings.Gtk.Table+TableChild
			this.RS232Dialog_Combobox_EditDataBits = new Gtk.ComboBoxText();
			this.RS232Dialog_Combobox_EditDataBits.Name = "RS232Dialog_Combobox_EditDataBits";
			this.RS232Dialog_Table_EditSettings.Add(this.RS232Dialog_Combobox_EditDataBits);
			Gtk.Table.TableChild w4 = ((Gtk.Table.TableChild)(this.RS232Dialog_Table_EditSettings[this.RS232Dialog_Combobox_EditDataBits]));
			w4.TopAttach = ((uint)(1));
			w4.BottomAttach = ((uint)(2));
			w4.LeftAttach = ((uint)(1));
			w4.RightAttach = ((uint)(2));
			w4.XOptions = ((Gtk.AttachOptions)(4));
			w4.YOptions = ((Gtk.AttachOptions)(4));
			// Container child RS232Dialog_Table_EditSettings.Gtk.Table+TableChild
			this.RS232Dialog_Combobox_EditFlowControl = new Gtk.ComboBoxText();
			this.RS232Dialog_Combobox_EditFlowControl.Name = "RS232Dialog_Combobox_EditFlowControl";
			this.RS232Dialog_Table_EditSettings.Add(this.RS232Dialog_Combobox_EditFlowControl);
			Gtk.Table.TableChild w5 = ((Gtk.Table.TableChild)(this.RS232Dialog_Table_EditSettings[this.RS232Dialog_Combobox_EditFlowControl]));
			w5.TopAttach = ((uint)(4));
			w5.BottomAttach = ((uint)(5));
			w5.LeftAttach = ((uint)(1));
			w5.RightAttach = ((uint)(2));
			w5.XOptions = ((Gtk.AttachOptions)(4));
			w5.YOptions = ((Gtk.AttachOptions)(4));
			// Container child RS232Dialog_Table_EditSettings.Gtk.Table+TableChild
			this.RS232Dialog_Combobox_EditParity = new Gtk.ComboBoxText();
			this.RS232Dialog_Combobox_EditParity.Name = "RS232Dialog_Combobox_EditParity";
			this.RS232Dialog_Table_EditSettings.Add(this.RS232Dialog_Combobox_EditParity);
			Gtk.Table.TableChild w6 = ((Gtk.Table.TableChild)(this.RS232Dialog_Table_EditSettings[this.RS232Dialog_Combobox_EditParity]));
			w6.TopAttach = ((uint)(2));
			w6.BottomAttach = ((uint)(3));
			w6.LeftAttach = ((uint)(1));
			w6.RightAttach = ((uint)(2));
			w6.XOptions = ((Gtk.AttachOptions)(4));
			w6.YOptions = ((Gtk.AttachOptions)(4));
			// Container child RS232Dialog_Table_EditSettings.Gtk.Table+TableChild
			this.RS232Dialog_Combobox_EditStopBits = new Gtk.ComboBoxText();
			this.RS232Dialog_Combobox_EditStopBits.Name = "RS232Dialog_Combobox_EditStopBits";
			this.RS232Dialog_Table_EditSettings.Add(this.RS232Dialog_Combobox_EditStopBits);
			Gtk.Table.TableChild w7 = ((Gtk.Table.TableChild)(this.RS232Dialog_Table_EditSettings[this.RS232Dialog_Combobox_EditStopBits]));
			w7.TopAttach = ((uint)(3));
			w7.BottomAttach = ((uint)(4));
			w7.LeftAttach = ((uint)(1));
			w7.RightAttach = ((uint)(2));
			w7.XOptions = ((Gtk.AttachOptions)(4));
			w7.YOptions = ((Gtk.AttachOptions)(4));
			// Container child RS232Dialog_Table_EditSettings.Gtk.Table+TableChild
			this.RS232Dialog_Label_EditRs232BaudRate = new Gtk.Label();
			this.RS232Dialog_Label_EditRs232BaudRate.Name = "RS232Dialog_Label_EditRs232BaudRate";
			this.RS232Dialog_Label_EditRs232BaudRate.Xalign = 0F;
			this.RS232Dialog_Label_EditRs232BaudRate.LabelProp = Mono.Unix.Catalog.GetString("Baud rate");
			this.RS232Dialog_Table_EditSettings.Add(this.RS232Dialog_Label_EditRs232BaudRate);
			Gtk.Table.TableChild w8 = ((Gtk.Table.TableChild)(this.RS232Dialog_Table_EditSettings[this.RS232Dialog_Label_EditRs232BaudRate]));
			w8.XOptions = ((Gtk.AttachOptions)(4));
			w8.YOptions = ((Gtk.AttachOptions)(4));
			// Container child RS232Dialog_Table_EditSettings.Gtk.Table+TableChild
			this.RS232Dialog_Label_EditRs232DataBits = new Gtk.Label();
			this.RS232Dialog_Label_EditRs232DataBits.Name = "RS232Dialog_Label_EditRs232DataBits";
			this.RS232Dialog_Label_EditRs232DataBits.Xalign = 0F;
			this.RS232Dialog_Label_EditRs232DataBits.LabelProp = Mono.Unix.Catalog.GetString("Data bits");
			this.RS232Dialog_Table_EditSettings.Add(this.RS232Dialog_Label_EditRs232DataBits);
			Gtk.Table.TableChild w9 = ((Gtk.Table.TableChild)(this.RS232Dialog_Table_EditSettings[this.RS232Dialog_Label_EditRs232DataBits]));
			w9.TopAttach = ((uint)(1));
			w9.BottomAttach = ((uint)(2));
			w9.XOptions = ((Gtk.AttachOptions)(4));
			w9.YOptions = ((Gtk.AttachOptions)(4));
			// Container child RS232Dialog_Table_EditSettings.Gtk.Table+TableChild
			this.RS232Dialog_Label_EditRs232FlowControl = new Gtk.Label();
			this.RS232Dialog_Label_EditRs232FlowControl.Name = "RS232Dialog_Label_EditRs232FlowControl";
			this.RS232Dialog_Label_EditRs232FlowControl.Xalign = 0F;
			this.RS232Dialog_Label_EditRs232FlowControl.LabelProp = Mono.Unix.Catalog.GetString("Flow Control");
			this.RS232Dialog_Table_EditSettings.Add(this.RS232Dialog_Label_EditRs232FlowControl);
			Gtk.Table.TableChild w10 = ((Gtk.Table.TableChild)(this.RS232Dialog_Table_EditSettings[this.RS232Dialog_Label_EditRs232FlowControl]));
			w10.TopAttach = ((uint)(4));
			w10.BottomAttach = ((uint)(5));
			w10.XOptions = ((Gtk.AttachOptions)(4));
			w10.YOptions = ((Gtk.AttachOptions)(4));
			// Container child RS232Dialog_Table_EditSettings.Gtk.Table+TableChild
			this.RS232Dialog_Label_EditRs232Parity = new Gtk.Label();
			this.RS232Dialog_Label_EditRs232Parity.Name = "RS232Dialog_Label_EditRs232Parity";
			this.RS232Dialog_Label_EditRs232Parity.Xalign = 0F;
			this.RS232Dialog_Label_EditRs232Parity.LabelProp = Mono.Unix.Catalog.GetString("Parity");
			this.RS232Dialog_Table_EditSettings.Add(this.RS232Dialog_Label_EditRs232Parity);
			Gtk.Table.TableChild w11 = ((Gtk.Table.TableChild)(this.RS232Dialog_Table_EditSettings[this.RS232Dialog_Label_EditRs232Parity]));
			w11.TopAttach = ((uint)(2));
			w11.BottomAttach = ((uint)(3));
			w11.XOptions = ((Gtk.AttachOptions)(4));
			w11.YOptions = ((Gtk.AttachOptions)(4));
			// Container child RS232Dialog_Table_EditSettings.Gtk.Table+TableChild
			this.RS232Dialog_Label_EditRs232StopBits = new Gtk.Label();
			this.RS232Dialog_Label_EditRs232StopBits.Name = "RS232Dialog_Label_EditRs232StopBits";
			this.RS232Dialog_Label_EditRs232StopBits.Xalign = 0F;
			this.RS232Dialog_Label_EditRs232StopBits.LabelProp = Mono.Unix.Catalog.GetString("Stop bits");
			this.RS232Dialog_Table_EditSettings.Add(this.RS232Dialog_Label_EditRs232StopBits);
			Gtk.Table.TableChild w12 = ((Gtk.Table.TableChild)(this.RS232Dialog_Table_EditSettings[this.RS232Dialog_Label_EditRs232StopBits]));
			w12.TopAttach = ((uint)(3));
			w12.BottomAttach = ((uint)(4));
			w12.XOptions = ((Gtk.AttachOptions)(4));
			w12.YOptions = ((Gtk.AttachOptions)(4));
			// The edit table is placed in row 1 of the outer settings table, under the enable
			// checkbox.
			this.RS232Dialog_Table_Settings.Add(this.RS232Dialog_Table_EditSettings);
			Gtk.Table.TableChild w13 = ((Gtk.Table.TableChild)(this.RS232Dialog_Table_Settings[this.RS232Dialog_Table_EditSettings]));
			w13.TopAttach = ((uint)(1));
			w13.BottomAttach = ((uint)(2));
			w13.XOptions = ((Gtk.AttachOptions)(1));
			w13.YOptions = ((Gtk.AttachOptions)(1));
			// Positions 0, 1 and 2 fix the vertical order: title, settings, buttons.
			this.RS232Dialog_VBox.Add(this.RS232Dialog_Table_Settings);
			Gtk.Box.BoxChild w15 = ((Gtk.Box.BoxChild)(this.RS232Dialog_VBox[this.RS232Dialog_Table_Settings]));
			w15.Position = 1;
			w15.Fill = false;
			// Container child RS232Dialog_VBox.Gtk.Box+BoxChild
			this.RS232Dialog_ButtonBox = new Gtk.HButtonBox();
			this.RS232Dialog_ButtonBox.Name = "RS232Dialog_ButtonBox";
			this.RS232Dialog_ButtonBox.Spacing = 4;
			this.RS232Dialog_ButtonBox.LayoutStyle = ((Gtk.ButtonBoxStyle)(1));
			this.RS232Dialog_VBox.Add(this.RS232Dialog_ButtonBox);
			Gtk.Box.BoxChild w16 = ((Gtk.Box.BoxChild)(this.RS232Dialog_VBox[this.RS232Dialog_ButtonBox]));
			w16.Position = 2;
			w16.Fill = false;
			this.RS232Dialog_Frame.Add(this.RS232Dialog_VBox);
			this.Add(this.RS232Dialog_Frame);
			// Shows all widgets inside the frame, while the window itself is hidden below, so only
			// a later Show is needed to display everything.
			if ((this.Child != null))
			{
				this.Child.ShowAll();
			}
			// Default size is set here, but the constructor's Resize call after Build replaces it.
			this.DefaultWidth = 281;
			this.DefaultHeight = 365;
			// The dialog starts hidden; whatever code opens it must show it.
			this.Hide();
		}
	}
}
