/*
 * Runs a modal dialog where the user picks a monitor layout from a combo box and arranges outputs
 * on a drag-and-drop grid, and returns both as a PhysicalMonitorsLayout. The constructor builds
 * the widgets and hands the source frame and an alignment to DragDropLayout. It then subscribes to
 * the static monitors-list event and to the combo's Changed signal, and fills the combo. Each
 * combo change records the layout in currentActiveLayout and, except for Progressive, rebuilds the
 * drop grid. OK is refused while the count of non-zero outputs on the grid differs from what the
 * layout expects.
 */
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Utilities.Device;
using Solnerel.Types;
using AppAndDevice;

namespace Solnerel.Rx
{

	public partial class ConfigureLayoutDialog : BaseDialog
	{
		/// <summary>
		/// Created in the constructor after Build; OnButtonClicked and Run read the ordered outputs
		/// from it.
		/// </summary>
		private readonly DragDropLayout dragDropLayout   = null;
		/// <summary>
		/// A value of 4 changes which layouts PopulateCombobox offers.
		/// </summary>
		private readonly int outputsCount                = 0;
		/// <summary>
		/// Starts as the caller's layout; OnComboboxChanged overwrites it on each selection.
		/// </summary>
		private MonitorsLayout currentActiveLayout       = default(MonitorsLayout);
		/// <summary>
		/// Kept in a field so CleanUp can detach this same delegate from the static event.
		/// </summary>
		private readonly System.EventHandler monitorsListChanged = null;

		public ConfigureLayoutDialog(Window windowParent, string title, int outputsCount, MonitorsLayout layout)
			 : base(windowParent, title, string.Empty, string.Empty, MessageType.Other, ButtonsType.OkCancel)
		{
			this.outputsCount      = outputsCount;
			this.currentActiveLayout = layout;

			Build();

			// NoShowAll keeps a later ShowAll on the window from revealing the warning, so only
			// OnButtonClicked shows it.
			ConfigureDialog_Label_WarningCompleteLayout_MU.NoShowAll = true;
			Configure(ConfigureDialog_ButtonBox, ConfigureDialog_Label_WindowTitle);

			// rename packing widgets
			ConfigureDialog_EventBox_SourceEventBox.Name += 0;
			// Adding the int 0 appends the character "0" to each name; this happens before
			// DragDropLayout receives the frame that holds these widgets.
			ConfigureDialog_Image_Monitor.Name += 0;

			this.dragDropLayout = new DragDropLayout(ConfigureDialog_Frame_SourceEventbox, ConfigureDialog_Alignment, this.outputsCount);
			// The Changed handler is detached first so that emptying and refilling the combo does
			// not reach OnComboboxChanged, which would overwrite currentActiveLayout and rebuild
			// the drop table.
			this.monitorsListChanged = (o, e) =>
			{
				var indexes = new List<int>();

				int active = ConfigureLayoutDialog_Combobox_Layouts.Active;
				this.ConfigureLayoutDialog_Combobox_Layouts.Changed -= OnComboboxChanged;
				foreach (string text in ConfigureLayoutDialog_Combobox_Layouts.Model.GetEntries<string>())
				{
					int iter = ConfigureLayoutDialog_Combobox_Layouts.Model.GetIterPosition(text);
					indexes.Add(iter);
				}

				// we need the removal to start from the last item
				foreach (int index in indexes.OrderByDescending(p => p))
				{
					// Removing from the highest position down keeps the pending positions valid:
					// with entries at 0, 1 and 2, removing 0 first would move the old 2 to
					// position 1.
					this.ConfigureLayoutDialog_Combobox_Layouts.Remove(index);
				}

				this.dragDropLayout.RedrawSourceEventboxes();

				PopulateCombobox();
				// The selection is restored by position, so it points to the same layout only
				// while the refilled list keeps its earlier order.
				ConfigureLayoutDialog_Combobox_Layouts.Active = active;
				ConfigureLayoutDialog_Combobox_Layouts.Changed += OnComboboxChanged;
			};
			DragDropLayout.MonitorsListChanged += this.monitorsListChanged;

			// Subscribed before PopulateCombobox, so the Active assignment there raises Changed
			// and OnComboboxChanged builds the drop table for the starting layout.
			ConfigureLayoutDialog_Combobox_Layouts.Changed += OnComboboxChanged;

			PopulateCombobox();

			UpdateControls();
		}

		internal void Run(out PhysicalMonitorsLayout physicalLayout)
		{
			// Blocks until the dialog closes; the layout and order are read afterwards, and
			// CleanUp must come last because GetOrderedOutputs still reads the grid. Run has
			// destroyed the combo by then, so the layout is the one its Changed handler kept.
			this.Run(null, OSD.HideNotificationWindow.None);

			physicalLayout = new PhysicalMonitorsLayout(this.currentActiveLayout, this.dragDropLayout.GetOrderedOutputs());

			this.dragDropLayout.CleanUp();
		}

		protected override void OnButtonClicked(object sender, System.EventArgs e)
		{
			Gtk.Button button = (sender as Gtk.Button);
			// Cancel and any other button skip the check and go straight to the base handler.
			if (button == OkButton)
			{
				var currentLayout = MonitorsLayoutExtensions.GetLayoutValue(ConfigureLayoutDialog_Combobox_Layouts.ActiveText);

				uint columns, rows;
				currentLayout.GetColumnsAndRowsCount(out columns, out rows);

				// Traced: one column and 3 rows expects 3; 2 columns and 2 rows expects 2 + 2 = 4.
				uint countExpected = ((columns == 1) ? rows : ((rows == 1) ? columns : (rows + columns)));
				// Zero entries in the ordered outputs are not counted as placed.
				int countResult = (from o in this.dragDropLayout.GetOrderedOutputs() where o != 0 select o).Count();
				
				if (countResult != countExpected)
				{
					ConfigureDialog_Label_WarningCompleteLayout_MU.Show();

					// Returning without the base handler keeps the dialog open so the user can
					// finish the grid.
					return;
				}
			}

			base.OnButtonClicked(sender, e);
		}

		/// <summary>
		/// The monitors list event is static, so the dialog's handler leaves it with the dialog.
		/// </summary>
		protected override void CleanUp()
		{
			DragDropLayout.MonitorsListChanged -= this.monitorsListChanged;

			base.CleanUp();
		}

		private void OnComboboxChanged(object sender, System.EventArgs e)
		{
			Gtk.ComboBoxText combobox = (sender as Gtk.ComboBoxText);
			this.currentActiveLayout = MonitorsLayoutExtensions.GetLayoutValue(combobox.ActiveText);
			
			// For Progressive the layout is recorded, but the grid from the previous selection is
			// left as it is.
			if (this.currentActiveLayout != MonitorsLayout.Progressive)
			{
				uint columns, rows;
				this.currentActiveLayout.GetColumnsAndRowsCount(out columns, out rows);

				this.dragDropLayout.BuildDropTable(columns, rows, 0);

				var orderedOuputs = new List<RxDisplayOutputId>(this.outputsCount);
				int total = (int)(rows * columns);

				for (int i = 0; i < total; i++)
				{
					orderedOuputs.Add(i.ToRxDisplayOutputId());
				}
			}
		}
		
		private void PopulateCombobox()
		{
			// With 4 outputs the mask is Any, otherwise Layout2x2. A layout is listed only if it
			// differs from the mask, shares at least one bit with it, and the shared bits equal
			// neither 240 nor Layout2x2.
			var toRemove = this.outputsCount == 4 ? MonitorsLayout.Any : MonitorsLayout.Layout2x2;
			// Distinct: the enum's alias names (OneByTwo, OneByFour, ...) would list a layout twice.
			foreach (MonitorsLayout layout in System.Enum.GetValues(typeof(MonitorsLayout)).Cast<MonitorsLayout>().Distinct())
			{
				if (layout != toRemove && (layout & toRemove) != 0 && ((int)(layout & toRemove) != 240) && (layout & toRemove) != MonitorsLayout.Layout2x2)
				{
					ConfigureLayoutDialog_Combobox_Layouts.AppendText(layout.GetLayoutText());
				}
			}
			// Selects the entry whose text matches the current layout; while the Changed handler
			// is attached, this also runs OnComboboxChanged.
			ConfigureLayoutDialog_Combobox_Layouts.Active = ConfigureLayoutDialog_Combobox_Layouts.Model.GetIterPosition(this.currentActiveLayout.GetLayoutText());
		}

		#region Logging

		private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

		#endregion
	}
}
