/*
 * Keeps the aggregation-selection iconview in step with the selected item. Each row holds an icon,
 * a name and a subtitle, and the audio row is added when missing and audio is enabled. The other
 * rows are reconciled against a wanted set of names: the transmitter's own uuid, or every
 * transmitter used in an aggregation's display layouts. Rows are kept, removed or appended to
 * match that set, and a default row is selected when none is.
 */
using System.Collections.Generic;
using System.Linq;
using Solnerel.Rx.Properties;
using Solnerel.Types;

namespace Solnerel.Rx
{
	public partial class MainWindow
	{
		private void UpdateIconviewInfoItem(ListStoreItemInfo selectedItemInfo, ListStoreItemDetails? selectedItemDetails)
		{
			ListStoreItemInfoTransmitter? transmitterInfo = selectedItemInfo as ListStoreItemInfoTransmitter;
			ListStoreItemDetailsAggregation? aggregationDetails = selectedItemDetails as ListStoreItemDetailsAggregation;
			Gtk.ListStore listStore = MainWindow_IconView_AggregationSelection.Model as Gtk.ListStore;
			bool audioExists = false;
			// Rows with a blank name are ignored, and the audio row is not entered here, so the
			// reconciliation below can never remove it.
			Dictionary<string, Gtk.TreeIter> existingIters = new Dictionary<string, Gtk.TreeIter>(4);

			if (listStore.GetIterFirst(out Gtk.TreeIter iter))
			{
				do
				{
					if (listStore.GetValue(iter, 1) is string name && !string.IsNullOrWhiteSpace(name))
					{
						if (name == CachedMainWindowStrings[nameof(Resource.Audio)])
						{
							audioExists = true;
						}
						else
						{
							existingIters[name] = iter;
						}
					}
				}
				while (listStore.IterNext(ref iter));
			}

			if (!audioExists && !LatestCommonSettings.DisableAudio)
			{
				listStore.AppendValues(Audio, CachedMainWindowStrings[nameof(Resource.Audio)], CachedMainWindowStrings[nameof(Resource.Audio)]);
			}

			HashSet<string> wantedNames = new HashSet<string>();

			// If the info is not a transmitter and the details are not an aggregation, the wanted
			// set stays empty and every non-audio row is removed.
			if (transmitterInfo != null)
			{
				wantedNames.Add(transmitterInfo.Uuid);
			}
			else if (aggregationDetails != null)
			{
				wantedNames.UnionWith(aggregationDetails.Mapping.RetrieveTransmittersInDisplayLayouts());
			}

			string? oldSelectedName = null;

			if (MainWindow_IconView_AggregationSelection.SelectedItems.Length > 0)
			{
				Gtk.TreePath oldPath = MainWindow_IconView_AggregationSelection.SelectedItems.ElementAtOrDefault(0);

				if (listStore.GetIter(out Gtk.TreeIter oldIter, oldPath))
				{
					oldSelectedName = listStore.GetValue(oldIter, 1) as string;
				}
			}

			// Kept rows are names both present and wanted, removed rows are present but not
			// wanted, and added rows are wanted but absent.
			IEnumerable<string> intersection = existingIters.Keys.Intersect(wantedNames);
			IEnumerable<string> difference = existingIters.Keys.Except(wantedNames);
			IEnumerable<string> difference2 = wantedNames.Except(existingIters.Keys);

			foreach (string existingName in intersection)
			{
				if (existingIters.TryGetValue(existingName, out Gtk.TreeIter existingIter))
				{
					Gdk.Pixbuf oldIcon = listStore.GetValue(existingIter, 0) as Gdk.Pixbuf;
					string oldSubTitle = listStore.GetValue(existingIter, 2) as string;

					// The name is split into a device type and a subtitle; the subtitle fills
					// column 2, and a None device type leaves the row without an icon.
					existingName.SplitByBackSlashes(out DetailedDeviceType deviceType, out string subTitle);

					if (oldIcon == null)
					{
						Gdk.Pixbuf? icon = null;

						if (deviceType != DetailedDeviceType.None)
						{
							// Appliance-type devices get a copy of the Appliance image and all
							// others a copy of Board; an existing icon is never replaced.
							icon = deviceType.IsAppliance() ? Appliance.Copy() : Board.Copy();

							listStore.SetValue(existingIter, 0, icon);
						}
					}

					if (!string.IsNullOrWhiteSpace(subTitle) && subTitle != oldSubTitle)
					{
						listStore.SetValue(existingIter, 2, subTitle);
					}
				}
			}

			foreach (string oldName in difference)
			{
				if (existingIters.TryGetValue(oldName, out Gtk.TreeIter existingIter))
				{
					listStore.Remove(ref existingIter);
				}
			}

			foreach (string newName in difference2)
			{
				newName.SplitByBackSlashes(out DetailedDeviceType deviceType, out string subTitle);

				Gdk.Pixbuf? icon = null;

				if (deviceType != DetailedDeviceType.None)
				{
					icon = deviceType.IsAppliance() ? Appliance.Copy() : Board.Copy();
				}

				listStore.AppendValues(icon, newName, subTitle);
			}

			// When nothing is selected, the second row is chosen if audio is enabled and a second
			// row exists; otherwise the first row is chosen.
			if ((MainWindow_IconView_AggregationSelection.SelectedItems.Length == 0) && (MainWindow_IconView_AggregationSelection.Model.GetIterFirst(out Gtk.TreeIter firstIter)))
			{
				Gtk.TreeIter secondIter = firstIter;
				bool hasSecondIter = false;

				if (!LatestCommonSettings.DisableAudio)
				{
					hasSecondIter = MainWindow_IconView_AggregationSelection.Model.IterNext(ref firstIter);
				}

				Gtk.TreePath path = MainWindow_IconView_AggregationSelection.Model.GetPath(hasSecondIter ? firstIter : secondIter);

				MainWindow_IconView_AggregationSelection.SelectPath(path);
				MainWindow_IconView_AggregationSelection.SetCursor(path, null, false);
			}
		}
	}
}
