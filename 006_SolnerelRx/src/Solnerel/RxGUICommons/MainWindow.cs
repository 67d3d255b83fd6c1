/*
 * Updates the GTK receiver window from receiver events and from the transmitter list. The
 * Receiver_ handlers that take a sender pass their event arguments to progress objects. The
 * matching ProgressHandler methods take the same argument types and write port, network,
 * temperature and settings data into labels, check buttons and combo boxes. Cell data functions
 * draw each row of treeviewTxList from the TransmitterInfo in column 0, and a selection change
 * rebuilds the button states and the transmitter input panel. Error dialogs and the login window
 * are raised through Application.Invoke, so they run on the GTK main loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;
using ServiceStack.Text;
using Gdk;
using GLib;
using Gtk;
using Mono.Unix;

using AppAndDevice;

using Solnerel.Rx;
using Solnerel.Types;

using KVMClient;

namespace Solnerel.RxGUICommons
{
	// Main window of Remote Transmitter Selection Tool
    public partial class MainWindow : Gtk.Window
    {
		#region Independence from main model

		/// <summary>
		/// Rebuilds the port status panel from a CommonInformation snapshot. Every output and input
		/// row is hidden first, and only the ports reported in the snapshot are shown again, so a
		/// port missing from a new snapshot disappears instead of keeping stale text. The Ethernet
		/// labels are refreshed last.
		/// </summary>
		private void Common_InformationChangedProgressHandler(EventArgs<CommonInformation> e)
		{
			// First hide all indicators

			var outputTitles = new Label []
			{
				this.labelTitleOutputInfoMonitor1,
				this.labelTitleOutputInfoMonitor2,
				this.labelTitleOutputInfoMonitor3,
				this.labelTitleOutputInfoMonitor4,
			};

			// The input arrays are parallel by index: slot 0 is the microphone row and slot 1 is
			// the line-in row, for titles, labels and separators alike.
			var inputTitles = new Label []
			{
				this.labelTitleInputInfoMicrophone,
				this.labelTitleInputInfoLineIn
			};

			// Output titles, labels and separators are parallel arrays indexed by port, so one
			// index hides or shows a whole monitor row.
			var outputLabels = new Label []
			{
				this.labelOutputInfoMonitor1,
				this.labelOutputInfoMonitor2,
				this.labelOutputInfoMonitor3,
				this.labelOutputInfoMonitor4,
			};

			var inputLabels = new Label []
			{
				this.labelInputInfoMicrophone,
				this.labelInputInfoLineIn,
			};

			var outputSeparators = new VSeparator []
			{
				this.vseparatorOutputInfoMonitor1,
				this.vseparatorOutputInfoMonitor2,
				this.vseparatorOutputInfoMonitor3,
				this.vseparatorOutputInfoMonitor4,
			};

			var inputSeparators = new VSeparator []
			{
				this.vseparatorInputInfoMicrophone,
				this.vseparatorInputInfoLineIn
			};

			// Both loops index all three arrays by the title array's length, so the label and
			// separator arrays must stay the same length as their title array.
			for (int portIdx = 0; portIdx < outputTitles.Length; portIdx++)
			{
				outputTitles[portIdx].Hide();
				outputLabels[portIdx].Hide();
				outputSeparators[portIdx].Hide();
			}

			for (int portIdx = 0; portIdx < inputTitles.Length; portIdx++)
			{
				inputTitles[portIdx].Hide();
				inputLabels[portIdx].Hide();
				inputSeparators[portIdx].Hide();
			}

			// Only outputs that carry both video and audio are shown, and other AV combinations
			// stay hidden. The text starts as Disconnected and is replaced only when video reports
			// a connection.
			foreach (var output in e.Value.OutputsInformation.Where(c => c.AVSupport == AVCombination.VideoAudio))
			{
				string information = Catalog.GetString("Disconnected");

				if (output.Video.IsConnected == true)
				{
					// A connected output builds its text line by line: each non-blank monitor
					// manufacturer, model and serial number is followed by a newline, and the
					// video mode or the no-monitor text goes last.
					information = string.Empty;

					string videoMode = Catalog.GetString("No monitor detected");

					if (output.Video.IsDisplayEnabled == true)
					{
						VideoMode captureVideoMode = output.Video.VideoParameters?.Mode;
						double frameRate = (double)captureVideoMode?.FrameRate.Numerator / captureVideoMode?.FrameRate.Denominator ?? 0;
						videoMode = string.Format(Catalog.GetString("{0}x{1}{2}@{3:F2}Hz"), captureVideoMode.FrameSize.Width, captureVideoMode.FrameSize.Height, captureVideoMode.IsInterlaced ? "i" : "p", frameRate);
					}

					information += string.IsNullOrWhiteSpace(output.Video.MonitorManufacturer) ? string.Empty : output.Video.MonitorManufacturer + "\n";
					information += string.IsNullOrWhiteSpace(output.Video.MonitorModel) ? string.Empty : output.Video.MonitorModel + "\n";
					information += string.IsNullOrWhiteSpace(output.Video.MonitorSerialNumber) ? string.Empty : output.Video.MonitorSerialNumber + "\n";

					information += videoMode;
				}

				// PortIndex selects the row. It must be 0 to 3, because an index outside the
				// four-entry arrays throws IndexOutOfRangeException and stops the rest of the
				// update.
				outputLabels[output.PortIndex].Text = information;
				outputTitles[output.PortIndex].Show();
				outputLabels[output.PortIndex].Show();
				outputSeparators[output.PortIndex].Show();
			}

			// Audio-only inputs fill the microphone and line-in rows, so their PortIndex must be 0
			// or 1. An analog signal reads Audio connected, any other present signal reads Audio
			// detected, and no signal reads Disconnected.
			foreach (var input in e.Value.InputsInformation.Where(c => c.AVSupport == AVCombination.Audio))
			{
				string information = Catalog.GetString("Disconnected");

				if (input.Audio.IsAudioSignalPresent == true)
				{
					if (input.Audio.AudioSignalType == AudioSignalType.Analog)
					{
						information = Catalog.GetString("Audio connected");
					}
					else
					{
						information = Catalog.GetString("Audio detected");
					}
				}

				inputLabels[input.PortIndex].Text = information;
				inputTitles[input.PortIndex].Show();
				inputLabels[input.PortIndex].Show();
				inputSeparators[input.PortIndex].Show();
			}

			// Network status is refreshed from the same snapshot after the port rows.
			UpdateEthernetInformations(e.Value);
		}

		/// <summary>
		/// Does no widget work itself: the event goes to the progress object, and the
		/// null-conditional call drops the event while that object is unset.
		/// </summary>
		private void Receiver_InformationChangedHandler(object sender, EventArgs<RxInformation> e)
		{
			this.receiverInformationChangedProgress?.Report(e);
		}

		/// <summary>
		/// Has no body, so an RxInformation report changes nothing in the window.
		/// </summary>
		private void Receiver_InformationChangedProgressHandler(EventArgs<RxInformation> e)
		{
		}

		/// <summary>
		/// Like the other forwarding handlers, this one only reports the settings to its progress
		/// object, which drops them if it is unset.
		/// </summary>
		private void Receiver_CommonSettingsChangedHandler(object sender, EventArgs<CommonSettings> e)
		{
			this.commonSettingsChangedProgress?.Report(e);
		}

		private void Receiver_ReceiverSettingsChangedHandler(object sender, EventArgs<RxSettings> e)
		{
			this.receiverSettingsChangedProgress?.Report(e);
		}

		/// <summary>
		/// Settings controls are refreshed first, then the pre-connect flags of the listed
		/// transmitters from FastSwitchUnits. A null set leaves those flags unchanged.
		/// </summary>
		private void Receiver_ReceiverSettingsChangedProgressHandler(EventArgs<RxSettings> e)
		{
			// Update Main Window Interface
			this.UpdateMainWindowInterface(receiverSettings: e.Value);

			// Invalidate transmitter preconnect information in transmitter info grid because smart switch availability could have changed
			this.UpdateTransmitterInfoWithPreConnectList(e.Value.FastSwitchUnits);
		}

		/// <summary>
		/// Passes only common settings, so the receiver-settings half of UpdateMainWindowInterface
		/// is skipped.
		/// </summary>
		private void Receiver_CommonSettingsChangedProgressHandler(EventArgs<CommonSettings> e)
		{
			this.UpdateMainWindowInterface(commonSettings: e.Value);
		}

		private void Receiver_StatisticCreatedHandler(object sender, EventArgs<StatisticSample> e)
		{
			this.statisticsCreatedProgress?.Report(e);
		}

		/// <summary>
		/// Shows the hottest thermometer. The maximum starts at 0.0, so an empty list or only
		/// negative readings display 0.0°C. Readings of 38.2 and 41.27 display 41.3°C with the N1
		/// format.
		/// </summary>
		private void Receiver_StatisticCreatedProgressHandler(EventArgs<StatisticSample> e)
		{
			var temperature = 0.0;
			foreach (var t in e.Value.CommonStatistics.Thermometers)
			{
				if (temperature < t.Temperature)
				{
					temperature = t.Temperature;
				}
			}
			this.labelDeviceInfoTemperature.Text = string.Format("{0:N1}°C", temperature);
		}

		/// <summary>
		/// Writes settings into the settings widgets. Either argument may be null and only the
		/// non-null part is applied, so common and receiver settings can be refreshed on their own.
		/// With both null the method returns before touching anything, including internalUpdate.
		/// </summary>
		private void UpdateMainWindowInterface(CommonSettings commonSettings = null, RxSettings receiverSettings = null)
		{
			if (receiverSettings == null && commonSettings == null)
			{
				return;
			}

			try
			{
				// Stays true while widgets are written. The finally block restores false even if a
				// write throws.
				this.internalUpdate = true;

				if (commonSettings != null)
				{
					string friendlyName = commonSettings.FriendlyName;

					if (string.IsNullOrWhiteSpace(friendlyName) == true)
					{
						// A blank friendly name falls back to the device serial number, which
						// takes one extra call to the receiver.
						friendlyName = this.receiver.GetCommonInformation().SerialNumber;
					}

					// The name is escaped because it goes into Pango markup.
					this.labelBoxName.Markup = "<span size=\"x-large\">" + System.Security.SecurityElement.Escape(friendlyName) + "</span>";

					this.checkbuttonDisablePowerButton.Active = commonSettings.DisablePowerButton;

					// The combo index comes from a reverse search of the index-to-policy map. If
					// no entry matches, the combo keeps its previous selection. If several entries
					// match, the last one enumerated wins.
					foreach (var policyPair in this.powerRecoveryPoliciesByIndex)
					{
						if (commonSettings.PowerRecoveryPolicy == policyPair.Value)
						{
							this.comboboxPowerRecoveryPolicy.Active = policyPair.Key;
						}
					}
				}

				if (receiverSettings != null)
				{
					this.checkbuttonMaximizeVideoModeCompatibility.Active = receiverSettings.MaximizeMonitorCompatibility;

					// The stabilization checkbox depends on the selected transmitter as well as on
					// the settings, so it is recomputed here and also on every selection change.
					string currentUuid = this.GetSelectedTxInfo()?.Uuid;

					// Stabilization row visibility update

					this.checkbuttonStabilizeLatency.Hide();

					if (string.IsNullOrWhiteSpace(currentUuid) == false && currentUuid != NoneTxUuid && receiverSettings != null)
					{
						ConnectionSettings connectionSettings;
						// In point-to-point mode the connection settings are stored under the
						// fixed PointToPointConnectionSettingsKey instead of the transmitter UUID.
						// The checkbox stays hidden unless the selection is a real transmitter and
						// a non-null entry exists.
						if (receiverSettings.ConnectionSettingsByTransmitters.TryGetValue(this.receiver.IsPointToPointModeEnabled == true ? Receiver.PointToPointConnectionSettingsKey : currentUuid, out connectionSettings) &&
							connectionSettings != null)
						{
							this.checkbuttonStabilizeLatency.Active = connectionSettings.ConnectionMethod == ConnectionMethod.Stabilized;

							this.checkbuttonStabilizeLatency.Show();
						}
					}

					// Control input controls visibility update

					this.remoteTransmitterSelectionOnly = receiverSettings.RemoteTransmitterSelectionOnly;

					// The remoteTransmitterSelectionOnly value stored just above feeds the OK
					// button rule in UpdateSelectedTxHandler, so it takes effect there only on the
					// next selection update. Both audio output combos share one index map, so a
					// single pass sets the headphone and line-out selections. A source with no
					// match leaves its combo unchanged.
					foreach (var pair in this.audioOutputSourcesByIndex)
					{
						if (receiverSettings.HeadphoneAudioSource == pair.Value)
						{
							this.comboboxRxHeadphoneAudioSource.Active = pair.Key;
						}

						if (receiverSettings.LineoutAudioSource == pair.Value)
						{
							this.comboboxRxLineOutAudioSource.Active = pair.Key;
						}
					}

					// Same reverse lookup for the back-channel source; with no match, the combo
					// keeps its current entry.
					foreach (var pair in this.backChannelAudioSourcesByIndex)
					{
						if (receiverSettings.AudioBackChannel == pair.Value)
						{
							this.comboboxBackChannelAudioSource.Active = pair.Key;
						}
					}

					// The RS-232 values are read-only labels. When the port is disabled, each name
					// and value label is made insensitive, but the values are still filled in.
					this.labelRs232StateValue.LabelProp = receiverSettings.Rs232.Enable == true ? Catalog.GetString("Enabled") : Catalog.GetString("Disabled");

					// Baud rate, data bits and stop bits are shown as the enum's underlying
					// integer value.
					this.labelRs232BaudRateValue.LabelProp = ((int)receiverSettings.Rs232.BaudRate).ToString();
					this.labelRs232BaudRate.Sensitive = receiverSettings.Rs232.Enable;
					this.labelRs232BaudRateValue.Sensitive = receiverSettings.Rs232.Enable;

					this.labelRs232DataBitsValue.LabelProp = ((int)receiverSettings.Rs232.DataBits).ToString();
					this.labelRs232DataBits.Sensitive = receiverSettings.Rs232.Enable;
					this.labelRs232DataBitsValue.Sensitive = receiverSettings.Rs232.Enable;

					string paritySetting = string.Empty;
					switch (receiverSettings.Rs232.Parity)
					{
						case RS232ParityCheck.None:
							paritySetting = Catalog.GetString("None");
							break;

						case RS232ParityCheck.Even:
							paritySetting = Catalog.GetString("Even");
							break;

						case RS232ParityCheck.Odd:
							paritySetting = Catalog.GetString("Odd");
							break;

						// A parity value without a translated text falls back to the enum member
						// name.
						default:
							paritySetting = receiverSettings.Rs232.Parity.ToString();
							break;
					}

					this.labelRs232ParityValue.LabelProp = paritySetting;
					this.labelRs232Parity.Sensitive = receiverSettings.Rs232.Enable;
					this.labelRs232ParityValue.Sensitive = receiverSettings.Rs232.Enable;

					this.labelRs232StopBitsValue.LabelProp = ((int)receiverSettings.Rs232.StopBits).ToString();
					this.labelRs232StopBits.Sensitive = receiverSettings.Rs232.Enable;
					this.labelRs232StopBitsValue.Sensitive = receiverSettings.Rs232.Enable;

					string flowControlSetting = string.Empty;
					switch (receiverSettings.Rs232.FlowControl)
					{
						case RS232FlowControl.None:
							flowControlSetting = Catalog.GetString("None");
							break;

						case RS232FlowControl.RtsCts:
							flowControlSetting = Catalog.GetString("RTS/CTS");
							break;

						// A flow-control value without a translated text falls back to the enum
						// member name.
						default:
							flowControlSetting = receiverSettings.Rs232.FlowControl.ToString();
							break;
					}

					this.labelRs232FlowControlValue.LabelProp = flowControlSetting;
					this.labelRs232FlowControl.Sensitive = receiverSettings.Rs232.Enable;
					this.labelRs232FlowControlValue.Sensitive = receiverSettings.Rs232.Enable;
				}

			}
			finally
			{
				this.internalUpdate = false;
			}
		}

		/// <summary>
		/// Needs at least two interfaces: index 0 is shown as the RJ45 port and index 1 as the SFP
		/// port, and fewer entries throw. Any status other than Up shows Disconnected. A null IPv4
		/// address leaves the text after the colon empty.
		/// </summary>
		private void UpdateEthernetInformations(CommonInformation commonInfo)
		{
			// RJ45 Port
			if (commonInfo.EthernetInterfaces[0].OperationalStatus == OperationalStatus.Up)
			{
				this.labelNetworlInfoRJ45.Text = Catalog.GetString("Connected") + "\n"
					+ Catalog.GetString("IPv4 address") + ": " + commonInfo.EthernetInterfaces[0].Ipv4Address?.ToString();
			}
			else
			{
				this.labelNetworlInfoRJ45.Text = Catalog.GetString("Disconnected");
			}

			// SFP Port
			if (commonInfo.EthernetInterfaces[1].OperationalStatus == OperationalStatus.Up)
			{
				this.labelNetworkInfoSFP.Text = Catalog.GetString("Connected") + "\n"
					+ Catalog.GetString("IPv4 address") + ": " + commonInfo.EthernetInterfaces[1].Ipv4Address?.ToString();
			}
			else
			{
				this.labelNetworkInfoSFP.Text = Catalog.GetString("Disconnected");
			}
		}
		#endregion

		#region Smart Switch support
		/// <summary>
		/// Walks every row of the transmitter list and sets IsPreConnectable on its TransmitterInfo
		/// in place, true only when the row's UUID is in the set. A null set returns without
		/// touching any row. Rows whose column 0 is not a TransmitterInfo are skipped.
		/// </summary>
		private void UpdateTransmitterInfoWithPreConnectList(HashSet<string> preConnectUnits)
		{
			if (preConnectUnits == null)
			{
				return;
			}

			var store = this.treeviewTxList.Model as ListStore;
			TreeIter iter;
			// GetIterFirst returns false on an empty store, so the do-while body never runs
			// without a valid iterator.
			if (store.GetIterFirst(out iter))
			{
				do
				{
					var info = store.GetValue(iter, 0) as TransmitterInfo;

					if (info != null)
					{
						info.IsPreConnectable = preConnectUnits.Contains(info.Uuid);
					}
				} while (store.IterNext(ref iter));
			}
		}

		/// <summary>
		/// Reads the fast-switch units from the current receiver settings. A null set counts as not
		/// pre-connectable.
		/// </summary>
		private bool IsTransmitterPreConnectable(string uuid)
		{
			var preConnectedTransmitters = this.receiver.GetRxSettings().FastSwitchUnits;

			return preConnectedTransmitters?.Contains(uuid) ?? false;
		}
		#endregion

		#region User Interface

		/// <summary>
		/// The message is built on the calling thread. With no transmitter connected, the failure
		/// is reported as a connect; otherwise it is reported as a switch. A null event or value is
		/// shown as (unknown). The dialog itself is queued with Application.Invoke, so it runs on
		/// the GTK main loop.
		/// </summary>
		private void ReceiverNotifyUserHandler(object sender, EventArgs<string> e)
		{
			string messageTemplate = this.GetConnectedTxUuid() == NoneTxUuid ? Catalog.GetString("Connecting to {0} failed") : Catalog.GetString("Switching to {0} failed");

			string errorMessage = string.Format(messageTemplate, e?.Value ?? Catalog.GetString("(unknown)"));

			Application.Invoke(
				delegate
				{
					MainWindow.MessageBox(errorMessage, MessageType.Error, ButtonsType.Close);
				}
			);
		}

		private void ShowingOSDHandler(object sender, EventArgs e)
		{
			// Move focus out of teaview box on show
			this.Focus = this.treeviewTxList;
		}
		#endregion

		#region Authentication Handling
		// Login window request handler. Called from background context.
		private void ReceiverLoginWindowRequestedHandler(object sender, EventArgs e)
		{
			// Both steps are queued together on the GTK main loop, so the authentication controls
			// are updated before the login window is shown.
			Application.Invoke(
				delegate
				{
					this.UpdateAuthenticationControls();
					this.ShowLoginWindow();
				}
			);
		}
		#endregion

		#region Grid rendering

		// Read TransmitterInfo data provided in the column and display it appropriately
		private void RenderTxAvailability(Gtk.CellLayout cell_layout, Gtk.CellRenderer cell, Gtk.TreeModel model, Gtk.TreeIter iter)
		{
			// Cell data function that GTK calls while rows are drawn. A row whose column 0 is not
			// a TransmitterInfo keeps the renderer's previous content.
			if (model.GetValue(iter, 0) is TransmitterInfo)
			{
				var info = model.GetValue(iter, 0) as TransmitterInfo;
				// Visible units get the yes stock icon and every other responsiveness value gets
				// the no icon. An icon is loaded on every draw, which is why the previous pixbuf
				// is disposed first.
				var icon = info.Responsiveness == UnitResponsiveness.Visible ? "gtk-yes" : "gtk-no";

				(cell as Gtk.CellRendererPixbuf)?.Pixbuf?.Dispose();
				(cell as Gtk.CellRendererPixbuf).Pixbuf = Stetic.IconLoader.LoadIcon(this, icon, Gtk.IconSize.Menu);

				// The wakeup button follows the selected row, not the row being drawn, so every
				// redraw re-evaluates it. It is enabled only for a real transmitter that is not
				// present.
				var selectedInfo = this.GetSelectedTxInfo();

				if (selectedInfo != null)
				{
					this.buttonAttemptWakeup.Sensitive = selectedInfo.Uuid != NoneTxUuid && selectedInfo.IsPresent == false;
				}
			}
		}

		// Read TransmitterInfo data provided in the column and display it appropriately
		private void RenderTxScreenshot0(Gtk.CellLayout cell_layout, Gtk.CellRenderer cell, Gtk.TreeModel model, Gtk.TreeIter iter)
		{
			// Draws preview 0 of the row. RenderTxScreenshot1 to 3 do the same with indices 1 to
			// 3, so CurrentPreviews needs at least four entries for all four columns.
			if (model.GetValue(iter, 0) is TransmitterInfo)
			{
				var info = model.GetValue(iter, 0) as TransmitterInfo;

				(cell as Gtk.CellRendererPixbuf).Pixbuf = info.CurrentPreviews[0].Image;
			}
		}

		// Read TransmitterInfo data provided in the column and display it appropriately
		private void RenderTxScreenshot1(Gtk.CellLayout cell_layout, Gtk.CellRenderer cell, Gtk.TreeModel model, Gtk.TreeIter iter)
		{
			// Same as RenderTxScreenshot0, using preview index 1.
			if (model.GetValue(iter, 0) is TransmitterInfo)
			{
				var info = model.GetValue(iter, 0) as TransmitterInfo;

				(cell as Gtk.CellRendererPixbuf).Pixbuf = info.CurrentPreviews[1].Image;
			}
		}

		// Read TransmitterInfo data provided in the column and display it appropriately
		private void RenderTxScreenshot2(Gtk.CellLayout cell_layout, Gtk.CellRenderer cell, Gtk.TreeModel model, Gtk.TreeIter iter)
		{
			// Same as RenderTxScreenshot0, using preview index 2.
			if (model.GetValue(iter, 0) is TransmitterInfo)
			{
				var info = model.GetValue(iter, 0) as TransmitterInfo;

				(cell as Gtk.CellRendererPixbuf).Pixbuf = info.CurrentPreviews[2].Image;
			}
		}

		// Read TransmitterInfo data provided in the column and display it appropriately
		private void RenderTxScreenshot3(Gtk.CellLayout cell_layout, Gtk.CellRenderer cell, Gtk.TreeModel model, Gtk.TreeIter iter)
		{
			// Same as RenderTxScreenshot0, using preview index 3.
			if (model.GetValue(iter, 0) is TransmitterInfo)
			{
				var info = model.GetValue(iter, 0) as TransmitterInfo;

				(cell as Gtk.CellRendererPixbuf).Pixbuf = info.CurrentPreviews[3].Image;
			}
		}

		// Read TransmitterInfo data provided in the column and display it appropriately
		private void RenderTxName(Gtk.CellLayout cell_layout, Gtk.CellRenderer cell, Gtk.TreeModel model, Gtk.TreeIter iter)
		{
			if (model.GetValue(iter, 0) is TransmitterInfo)
			{
				var info = model.GetValue(iter, 0) as TransmitterInfo;

				CellRendererText cellText = (cell as Gtk.CellRendererText);

				// A transmitter held exclusively by another receiver is struck through, with
				// (Exclusive) on a second line. An absent transmitter is only struck through, and
				// any other gets its plain name. Names are escaped because the cell takes Pango
				// markup.
				if (info.IsConnectedToThisReceiver == false && info.ConnectedReceiverGuestConstraint == GuestConnectionConstraint.Exclusive)
				{
					cellText.Markup = string.Format("<s>{0}</s>{1}({2})", GLib.Markup.EscapeText(info.Name), Environment.NewLine, GLib.Markup.EscapeText(Catalog.GetString("Exclusive")));
				}
				else
				{
					if (info.IsPresent == false)
					{
						cellText.Markup = string.Format("<s>{0}</s>", GLib.Markup.EscapeText(info.Name));
					}
					else
					{
						cellText.Markup = GLib.Markup.EscapeText(info.Name);
					}
				}

				// As in RenderTxAvailability, the wakeup button is re-evaluated from the selected
				// row on each draw.
				var selectedInfo = this.GetSelectedTxInfo();

				if (selectedInfo != null)
				{
					this.buttonAttemptWakeup.Sensitive = selectedInfo.Uuid != NoneTxUuid && selectedInfo.IsPresent == false;
				}
			}
		}

		// Render OSD key column for splash Preview.
		private void RenderOSDKey(Gtk.CellLayout cell_layout, Gtk.CellRenderer cell, Gtk.TreeModel model, Gtk.TreeIter iter)
		{
			// Rows in this list hold plain strings in column 0. Any other value is not drawn.
			if (model.GetValue(iter, 0) is string)
			{
				var key = model.GetValue(iter, 0) as string;

				(cell as Gtk.CellRendererText).Text = key;
			}
		}

		// Render image column for splash Preview.
		private void RenderPixBuf(Gtk.CellLayout cell_layout, Gtk.CellRenderer cell, Gtk.TreeModel model, Gtk.TreeIter iter)
		{
			if (model.GetValue(iter, 0) is TransmitterInfo)
			{
				// Each draw creates a new pixbuf, either by Copy or by ScaleSimple, so the
				// previous one is disposed first.
				var info = model.GetValue(iter, 0) as TransmitterInfo;

				(cell as Gtk.CellRendererPixbuf)?.Pixbuf?.Dispose();

				// A partially encrypted transmitter shows a copy of partialEncryptionPreview. A
				// fully encrypted one shows whitePreview scaled to the same width and height, so
				// both cases keep one cell size.
				if (info.EncryptionMode != EncryptionMode.All)
				{
					(cell as Gtk.CellRendererPixbuf).Pixbuf = this.partialEncryptionPreview.Copy();
				}
				else
				{
					(cell as Gtk.CellRendererPixbuf).Pixbuf = this.whitePreview.ScaleSimple(this.partialEncryptionPreview.Width, this.partialEncryptionPreview.Height, InterpType.Bilinear);
				}
			}
		}

		// Called on selection changes
		private void ChangedTxListSelectionHandler(object sender, EventArgs e)
		{
			// Reacts to a new selection. It recomputes the stabilization checkbox from the
			// receiver's current settings, using the same key rule as UpdateMainWindowInterface,
			// then rebuilds the buttons and the input panel.
			var currentUuid = this.GetSelectedTxInfo()?.Uuid;
			var receiverSettings = this.receiver?.GetRxSettings();

			// Stabilization row visibility update

			this.checkbuttonStabilizeLatency.Hide();

			if (string.IsNullOrWhiteSpace(currentUuid) == false && currentUuid != NoneTxUuid && receiverSettings != null)
			{
				ConnectionSettings connectionSettings;
				if (receiverSettings.ConnectionSettingsByTransmitters.TryGetValue(this.receiver.IsPointToPointModeEnabled == true ? Receiver.PointToPointConnectionSettingsKey : currentUuid, out connectionSettings) &&
					connectionSettings != null)
				{
					this.checkbuttonStabilizeLatency.Active = connectionSettings.ConnectionMethod == ConnectionMethod.Stabilized;

					this.checkbuttonStabilizeLatency.Show();
				}
			}

			this.UpdateSelectedTxHandler();
		}

		/// <summary>
		/// Recomputes the button states and the transmitter input panel for the selected row while
		/// internalUpdate is held true, then refreshes the OSD EDID information.
		/// </summary>
		private void UpdateSelectedTxHandler()
		{
			try
			{
				this.internalUpdate = true;

				var selectedInfo = this.GetSelectedTxInfo();
				var info = selectedInfo as TransmitterInfo;

				string functionKey = info?.FunctionKey ?? null;

				// connectedUuid is NoneTxUuid when nothing is connected. OK is enabled only when
				// selection is not restricted to remote, the row is visible, it is not the
				// connected transmitter, its whitelist matches and it is not held exclusively; a
				// null info fails these checks. Cancel is updated only outside point-to-point
				// mode, where it is enabled whenever something is connected.
				var connectedUuid = this.GetConnectedTxUuid();

				// OK button
				this.buttonOK.Sensitive = this.remoteTransmitterSelectionOnly == false && info != null && info.Responsiveness == UnitResponsiveness.Visible &&
					info?.Uuid != connectedUuid && info?.IsWhiteListMismatched == false && info?.ConnectedReceiverGuestConstraint != GuestConnectionConstraint.Exclusive;

				// Cancel button
				if (this.receiver.IsPointToPointModeEnabled == false)
				{
					this.buttonCancel.Sensitive = connectedUuid != NoneTxUuid;
				}

				// Wakeup button
				if (info != null)
				{
					this.buttonAttemptWakeup.Sensitive = info.Uuid != NoneTxUuid && info.IsPresent == false;
				}

				// Input edges info
				string noVideo = Catalog.GetString("No video");
				string noAudio = Catalog.GetString("No audio");
				string noInfo = noVideo + "\n" + noAudio;

				// There are five text slots: indices 0 to 3 are video inputs 1 to 4, and index 4
				// is one shared audio slot. The label, box and lock-icon arrays below use the same
				// indexing.
				StringBuilder[] inputSourceStrings = new StringBuilder[]
				{
					new StringBuilder(),
					new StringBuilder(),
					new StringBuilder(),
					new StringBuilder(),
					new StringBuilder(),
				};

				// Find maximum row number among inputs (including dummy audio input by default). We have to align them and add empty lines to match counts
				int maxLineCount = 0;
				// Counts how many EDID lines each slot holds, so the slots can be padded to a
				// common height.
				int[] lineCounts = new int[] { 0, 0, 0, 0, 0 };

				var transmitterInformationLabels = new Label[]
				{
					this.labelTransmitterInformationVideoIn1Status,
					this.labelTransmitterInformationVideoIn2Status,
					this.labelTransmitterInformationVideoIn3Status,
					this.labelTransmitterInformationVideoIn4Status,
					this.labelTransmitterInformationLineInStatus,
				};

				var transmitterInformationHBoxes = new HBox[]
				{
					this.hboxTransmitterInformationVideoIn1,
					this.hboxTransmitterInformationVideoIn2,
					this.hboxTransmitterInformationVideoIn3,
					this.hboxTransmitterInformationVideoIn4,
					this.hboxTransmitterInformationLineIn,
				};

				// The audio slot has no lock icon, hence the null entry and the null-conditional
				// calls on this array.
				var transmitterInformationLockIcons = new Gtk.Image[]
				{
					this.imageTransmitterInformationVideoIn1Lock,
					this.imageTransmitterInformationVideoIn2Lock,
					this.imageTransmitterInformationVideoIn3Lock,
					this.imageTransmitterInformationVideoIn4Lock,
					null,
				};

				// Each slot is reset to its default text and hidden, so any slot not filled below
				// stays hidden.
				for (int inputIdx = 0; inputIdx < transmitterInformationLabels.Length; inputIdx++)
				{
					transmitterInformationLabels[inputIdx].Text = inputIdx != transmitterInformationLabels.Length - 1 ? noInfo : noAudio;
					transmitterInformationHBoxes[inputIdx].Hide();
					transmitterInformationLockIcons[inputIdx]?.Hide();
				}

				// Outside point-to-point mode the expander starts hidden and is shown again only
				// if some slot gets text. In point-to-point mode it is left as it was and is shown
				// whenever input infos exist.
				if (this.receiver.IsPointToPointModeEnabled == false)
				{
					this.expanderTransmitterInformation.Hide();
				}

				if (info?.InputInfos != null)
				{
					// no point in showing input information for information with wrong whitelist, it does not apply
					if (info?.IsWhiteListMismatched == false || this.receiver.IsPointToPointModeEnabled == true)
					{
						// A whitelist mismatch suppresses the whole panel, except in
						// point-to-point mode.
						bool shouldDisplay = false;

						// For each display port with EDID settings, a fixed EDID shows the lock
						// icon and up to five lines are collected: manufacturer, model, serial
						// number, recommended mode, and Disconnected when the first three are all
						// blank. Keys are used directly as slot indices, so they must be 0 to 4.
						if (info.EdidSettingsByDisplayPortIndex != null)
						{
							foreach (var pair in info.EdidSettingsByDisplayPortIndex)
							{
								StringBuilder collectedEdids = new StringBuilder();


								if (pair.Value.IsFixed == true)
								{
									transmitterInformationLockIcons[pair.Key]?.Show();
								}

								if (string.IsNullOrWhiteSpace(pair.Value.Information.Manufacturer) == false)
								{
									collectedEdids.AppendLine(pair.Value.Information.Manufacturer);
									lineCounts[pair.Key]++;
								}

								if (string.IsNullOrWhiteSpace(pair.Value.Information.Model) == false)
								{
									collectedEdids.AppendLine(pair.Value.Information.Model);
									lineCounts[pair.Key]++;
								}

								if (string.IsNullOrWhiteSpace(pair.Value.Information.SerialNumber) == false)
								{
									collectedEdids.AppendLine(pair.Value.Information.SerialNumber);
									lineCounts[pair.Key]++;
								}

								if (pair.Value.Information.RecommendedMode?.FrameSize != null &&
									pair.Value.Information.RecommendedMode?.FrameRate != null)
								{
									collectedEdids.AppendLine(Catalog.GetString(string.Format(
										"{0}x{1}{2}@{3}Hz",
										pair.Value.Information.RecommendedMode.FrameSize.Width,
										pair.Value.Information.RecommendedMode.FrameSize.Height,
										pair.Value.Information.RecommendedMode.IsInterlaced ? "i" : "p",
										pair.Value.Information.RecommendedMode.FrameRate.ToString())));

									lineCounts[pair.Key]++;
								}

								if (string.IsNullOrWhiteSpace(pair.Value.Information.Manufacturer) &&
									string.IsNullOrWhiteSpace(pair.Value.Information.Model) &&
									string.IsNullOrWhiteSpace(pair.Value.Information.SerialNumber))
								{
									collectedEdids.AppendLine(Catalog.GetString("Disconnected"));
									lineCounts[pair.Key]++;
								}

								// When anything was collected, a heading line is added and counted
								// too. For example, manufacturer, model and mode give 3 lines, and
								// the heading makes 4.
								if (lineCounts[pair.Key] > 0)
								{
									inputSourceStrings[pair.Key].AppendLine(Catalog.GetString("<u>Published as:</u>"));

									inputSourceStrings[pair.Key].Append(collectedEdids.ToString());

									// Add one row for caption
									lineCounts[pair.Key]++;
								}

								if (lineCounts[pair.Key] > maxLineCount)
								{
									maxLineCount = lineCounts[pair.Key];
								}
							}
						}

						// Pads every slot with blank lines up to maxLineCount plus one, so the
						// captured-stream sections that follow start on the same line in every
						// column. With a maximum of 4, a slot holding 2 lines gets 3 blank lines
						// and the fullest slot gets 1. No padding is added when no EDID lines
						// exist.
						for (int stringsIndex = 0; stringsIndex < lineCounts.Length; stringsIndex++)
						{
							if (maxLineCount > 0)
							{
								for (int line = lineCounts[stringsIndex]; line < maxLineCount + 1; line++)
								{
									inputSourceStrings[stringsIndex].AppendLine();
								}
							}
						}

						// The captured-stream details are appended after the padding.
						foreach (var inputInfo in info.InputInfos)
						{
							string information = noVideo;
							string audioInfo = noAudio;

							if (inputInfo.Video.IsVideoSignalPresent == true)
							{
								var captureVideoMode = inputInfo.Video.VideoParameters.Mode;
								double frameRate = 1.0 * captureVideoMode.FrameRate.Numerator / captureVideoMode.FrameRate.Denominator;
								information = string.Format(Catalog.GetString("{0}x{1}{2}@{3:F2}Hz"), captureVideoMode.FrameSize.Width, captureVideoMode.FrameSize.Height, captureVideoMode.IsInterlaced ? "i" : string.Empty, frameRate);
							}

							if (inputInfo.Audio.IsAudioSignalPresent == true)
							{
								if (inputInfo.Audio.AudioSignalType == AudioSignalType.Analog)
								{
									audioInfo = Catalog.GetString("Audio connected");
								}
								else
								{
									audioInfo = Catalog.GetString("Audio detected");
								}
							}

							// Video-and-audio inputs go to their own slot by PortIndex. Audio-only
							// inputs all append to the last slot, stacking microphone and line in
							// together.
							if (inputInfo.AVSupport == AVCombination.VideoAudio)
							{
								inputSourceStrings[inputInfo.PortIndex].AppendLine(Catalog.GetString("<u>Stream captured:</u> "));
								inputSourceStrings[inputInfo.PortIndex].AppendLine(information);
								inputSourceStrings[inputInfo.PortIndex].AppendLine(audioInfo);
							}
							else
							if (inputInfo.AVSupport == AVCombination.Audio)	// Mix different audio (microphone and lineIn in same dummy audio input)
							{
								inputSourceStrings[inputSourceStrings.Length - 1].AppendLine(Catalog.GetString("<u>Stream captured:</u> "));
								inputSourceStrings[inputSourceStrings.Length - 1].AppendLine(audioInfo);
							}
						}

						// show input information where available
						for (int rowIdx = 0; rowIdx < inputSourceStrings.Length; rowIdx++)
						{
							// A slot that holds only padding newlines counts as blank and stays
							// hidden. The text is set as markup because the headings use underline
							// tags.
							if (string.IsNullOrWhiteSpace(inputSourceStrings[rowIdx].ToString()) == false)
							{
								transmitterInformationLabels[rowIdx].Markup = inputSourceStrings[rowIdx].ToString();
								transmitterInformationHBoxes[rowIdx].Show();

								shouldDisplay = true;
							}
						}

						if (shouldDisplay == true || this.receiver.IsPointToPointModeEnabled == true)
						{
							this.expanderTransmitterInformation.Show();
						}
					}
				}

				this.UpdateEdidSettingsInformationOnOSD();
			}
			finally
			{
				this.internalUpdate = false;
			}
		}

		/// <summary>
		/// Returns the selected row's TransmitterInfo, or null. In point-to-point mode it first
		/// moves the selection to the second row when one exists, so calling this getter can change
		/// the selection.
		/// </summary>
		private TransmitterInfo GetSelectedTxInfo()
		{
			TreeIter iter;

			if (this.receiver.IsPointToPointModeEnabled == true && this.treeviewTxList.Model.GetIterFirst(out iter) == true)
			{
				if (this.treeviewTxList.Model.GetValue(iter, 0) is TransmitterInfo)
				{
					var currentInfo = this.treeviewTxList.Model.GetValue(iter, 0) as TransmitterInfo;
				}

				if (this.treeviewTxList.Model.IterNext(ref iter) == true)
				{
					this.treeviewTxList.Selection.SelectIter(iter);
				}

				if (this.treeviewTxList.Model.GetValue(iter, 0) is TransmitterInfo)
				{
					var nextInfo = this.treeviewTxList.Model.GetValue(iter, 0) as TransmitterInfo;
				}
			}

			TreeModel model;
			if (this.treeviewTxList.Selection.GetSelected(out model, out iter) == true && model.GetValue(iter, 0) is TransmitterInfo)
			{
				TransmitterInfo info = model.GetValue(iter, 0) as TransmitterInfo;

				return info;
			}

			return null;
		}

		/// <summary>
		/// NoneTxUuid stands for no connection, so callers compare UUIDs against it without null
		/// checks.
		/// </summary>
		private string GetConnectedTxUuid()
		{
			if (this.receiver.ConnectedTransmitter != null)
			{
				return this.receiver.ConnectedTransmitter.Uuid;
			}
			else
			{
				return NoneTxUuid;
			}
		}
		#endregion
	}
}
