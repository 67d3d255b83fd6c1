/*
 * Mirrors device change events into the window's GTK list stores and the widgets that depend on
 * them. UpdateTreeviewListStoreItem keeps one connection-list row per device, and
 * UpdateStreamIconviewListStoreItem keeps one stream-iconview row per transmitter video port. Both
 * handle Added, Updated and Removed events, then restore a default selection when nothing is
 * selected. On update, the treeview path records which parts changed and refreshes only the
 * matching detail controls, and only when the changed item is the selected one. The USB helpers
 * rebuild a list of mass-storage devices and report through a label or a dialog whether any were
 * found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mono.Unix;
using Solnerel.Types;
using KVMClient;

namespace Solnerel.Rx
{
	public partial class MainWindow
	{
		/// <summary>
		/// Connection-list row layout: column 0 is the id, 1 info, 2 to 5 output thumbnails, 6
		/// details, 7 network, 8 streams and 9 settings. An Added event for an id that already has
		/// a row is ignored, as are Updated and Removed events for ids with no row.
		/// </summary>
		private void UpdateTreeviewListStoreItem(ListStoreItemChangedEventArgs e)
		{
			Gtk.ListStore listStore = MainWindow_Treeview_ConnectionList.Model.GetSubModel<Gtk.ListStore>();

			bool hasIter = listStore.TryGetIter(e.Id, out Gtk.TreeIter iter);

			if (e.Type == ItemChangeType.Added)
			{
				if (!hasIter)
				{
					object[] listStoreColumns = new object[10];

					listStoreColumns[0] = e.Id;

					listStoreColumns[1] = e.Info;
					listStoreColumns[6] = e.Details;
					listStoreColumns[7] = e.Network;
					listStoreColumns[8] = e.Streams;
					listStoreColumns[9] = e.Settings;

					if (e.OutputPreviewByIds != null)
					{
						foreach (KeyValuePair<RxDisplayOutputId, ListStoreItemDisplayOutputThumbnail> kv in e.OutputPreviewByIds)
						{
							if (kv.Key != RxDisplayOutputId.AggregationPreview)
							{
								// A thumbnail goes to column key + 1, so an output id with value 1
								// lands in column 2; the aggregation preview entry has no column
								// and is skipped.
								listStoreColumns[(int) kv.Key + 1] = kv.Value;
							}
						}
					}

					listStore.AppendValues(listStoreColumns);

					// In point-to-point mode with no aggregation rows, this selects the second row
					// of the filtered model, and only if that row exists; IterNext has already
					// moved firstIter onto it.
					if ((LatestCommonInformation.OperationalMode == OperationalMode.PointToPoint) && (MainWindow_Treeview_ConnectionList.Model.AggregationItersCount() == 0) && (MainWindow_Treeview_ConnectionList.Model.GetIterFirst(out Gtk.TreeIter firstIter)) && MainWindow_Treeview_ConnectionList.Model.IterNext(ref firstIter))
					{
						MainWindow_Treeview_ConnectionList.Selection.SelectIter(firstIter);
					}
				}
			}
			else if (e.Type == ItemChangeType.Updated)
			{
				if (hasIter)
				{
					// Each changed part sets flags instead of refreshing at once, so a single
					// event triggers at most one refilter and one call to each detail updater.
					bool needTreeFilterRefilter = false;
					bool needSelectedItemDetailUIsUpdate = false;
					bool needSelectedItemPreviewUpdate = false;
					bool needMirrorControlsUpdate = false;
					bool needFixedEdidControlsUpdate = false;
					bool needRxSettingsControlsUpdate = false;

					if (e.Info != null)
					{
						listStore.SetValue(iter, 1, e.Info);

						needSelectedItemDetailUIsUpdate = true;
						needSelectedItemPreviewUpdate = true;
						needTreeFilterRefilter = true;
						needRxSettingsControlsUpdate = LatestCommonInformation.OperationalMode == OperationalMode.PointToPoint;
					}

					if (e.Details != null)
					{
						listStore.SetValue(iter, 6, e.Details);

						needSelectedItemPreviewUpdate = true;
						needTreeFilterRefilter = true;
					}

					if (e.Network != null)
					{
						listStore.SetValue(iter, 7, e.Network);

						needSelectedItemPreviewUpdate = true;
						needTreeFilterRefilter = true;
					}

					if (e.Streams != null)
					{
						// Stream updates are merged into the stored dictionaries key by key, so
						// streams missing from the event keep their old values; a full replacement
						// happens only when the row has no streams object yet.
						if (listStore.GetValue(iter, 8) is ListStoreItemStreams currentStreams)
						{
							foreach (KeyValuePair<StreamId, StreamedAudioInput> kv in e.Streams.AudioStreamedInputs)
							{
								currentStreams.AudioStreamedInputs[kv.Key] = kv.Value;
							}

							foreach (KeyValuePair<StreamId, StreamedVideoInput> kv in e.Streams.VideoStreamedInputs)
							{
								currentStreams.VideoStreamedInputs[kv.Key] = kv.Value;
							}
						}
						else
						{
							listStore.SetValue(iter, 8, e.Streams);
						}

						needSelectedItemPreviewUpdate = true;
						needTreeFilterRefilter = true;
						needFixedEdidControlsUpdate = LatestCommonInformation.OperationalMode == OperationalMode.PointToPoint;
					}

					if (e.Settings != null)
					{
						listStore.SetValue(iter, 9, e.Settings);

						needRxSettingsControlsUpdate = true;
						needMirrorControlsUpdate = true;
					}

					if (e.OutputPreviewByIds != null)
					{
						// A mapping change first puts an empty aggregation thumbnail into columns
						// 2 through 5, so outputs missing from the new preview set do not keep
						// stale images.
						if (e.HasMappingChanged)
						{
							int count = 2;

							for (int i = count; i < count + 4; i++)
							{
								listStore.SetValue(iter, i, new ListStoreItemDisplayOutputThumbnailAggregation(null));
							}
						}

						// Null thumbnails in the event are skipped, which leaves the stored
						// thumbnail for that output unchanged.
						foreach (KeyValuePair<RxDisplayOutputId, ListStoreItemDisplayOutputThumbnail> kv in e.OutputPreviewByIds.Where(i => i.Value != null))
						{
							if (kv.Key != RxDisplayOutputId.AggregationPreview)
							{
								listStore.SetValue(iter, (int) kv.Key + 1, kv.Value);
							}
						}
					}

					if (needTreeFilterRefilter)
					{
						MainWindow_Treeview_ConnectionList.Model.Refilter();
					}

					// Detail controls are refreshed only when the changed item is the current
					// selection; UpdatePointToPointControls runs for any update to it, whatever
					// changed.
					if (GetSelectedConnectableItemId() == e.Id)
					{
						if (needSelectedItemDetailUIsUpdate)
						{
							UpdateSelectionButton();
						}

						if (needSelectedItemPreviewUpdate)
						{
							UpdateSelectionDetailsVisibility();
						}

						if (needTreeFilterRefilter)
						{
							UpdateSelectionDetails();
						}

						if (needMirrorControlsUpdate)
						{
							UpdateMirrorSettingsControls();
						}

						if (needRxSettingsControlsUpdate)
						{
							// Driven by needRxSettingsControlsUpdate, which is set by a settings
							// change or, in point-to-point mode, by an info change.
							UpdateTxSettingsControls();
						}

						if (needFixedEdidControlsUpdate)
						{
							UpdateFixedEdidSettingsControls();
						}

						UpdatePointToPointControls();
					}
				}
			}
			else if (e.Type == ItemChangeType.Removed)
			{
				if (hasIter)
				{
					listStore.Remove(ref iter);

					// The selection id is compared after the row is removed.
					if (GetSelectedConnectableItemId() == e.Id)
					{
						UpdateSelectionControls();
					}

					MainWindow_Treeview_ConnectionList.Model.Refilter();
				}
			}

			// Runs after every event type: if the visible list ends up with no selection, the
			// selection is cleared through SelectConnectableItem(null), and on the routing page
			// the list also takes keyboard focus when originallySelectedItemUuid is null.
			if ((MainWindow_Treeview_ConnectionList.IsVisible) && (MainWindow_Treeview_ConnectionList.Selection.CountSelectedRows() == 0))
			{
				if ((MainWindow_Notebook_Middle.CurrentPage == (int) ApplicationPage.Routing) && (originallySelectedItemUuid == null))
				{
					MainWindow_Treeview_ConnectionList.GrabFocus();
				}

				SelectConnectableItem(null);
			}
		}

		/// <summary>
		/// Stream-iconview row layout: 0 StreamId, 1 transmitter name, 2 display name, 3 thumbnail,
		/// 4 transmitter connectable, 5 video usable. Nothing runs in point-to-point mode.
		/// </summary>
		private void UpdateStreamIconviewListStoreItem(ListStoreItemChangedEventArgs e)
		{
			if (LatestCommonInformation.OperationalMode != OperationalMode.PointToPoint)
			{
				Gtk.ListStore listStore = MainWindow_Iconview_Streams.Model.GetSubModel<Gtk.ListStore>();
				bool hasIters = listStore.TryGetIters(e.Id, out Gtk.TreeIter[] iters);

				if ((e.Type == ItemChangeType.Updated) || (e.Type == ItemChangeType.Added))
				{
					if (GetItemListStoreData(e.Id, out ListStoreItemInfo selectedItemInfo, out ListStoreItemDetails selectedItemDetails, out ListStoreItemSettings selectedItemSettings, out ListStoreItemStreams selectedItemStreams, out ListStoreItemNetworkInformation selectedItemNetwork))
					{
						if (selectedItemInfo is ListStoreItemInfoTransmitter transmitterItemInfo)
						{
							// A transmitter seen for the first time gets one placeholder row per
							// video port, with empty names, no thumbnail and both flags false, so
							// it counts as unusable until stream data arrives.
							if (!hasIters && transmitterItemInfo != null)
							{
								int streamCount = transmitterItemInfo.DeviceType.VideoIOCount();

								if (streamCount > 0)
								{
									List<Gtk.TreeIter> newIters = new List<Gtk.TreeIter>(streamCount);

									for (int i = 0; i < streamCount; i++)
									{
										StreamId streamId = new StreamId(transmitterItemInfo.Uuid, i);

										newIters.Add(listStore.AppendValues(streamId, string.Empty, string.Empty, (Gdk.Pixbuf) null, false, false));
									}

									iters = newIters.ToArray();

									hasIters = true;
								}
							}

							// Each row is written only where the stored value differs from the new
							// one; the locals then hold the effective values that the naming pass
							// uses.
							if (hasIters && (transmitterItemInfo != null || e.Streams != null || e.OutputPreviewByIds != null))
							{
								Dictionary<StreamId, (string nameWithIndex, bool isTxConnectable, Gtk.TreeIter iter)> streamDataByStreamIds = new Dictionary<StreamId, (string, bool, Gtk.TreeIter)>(4);
								int connectableStreamCount = 0;

								foreach (Gtk.TreeIter iter in iters)
								{
									string currentTxNameOrNull = listStore.GetValue(iter, 1) as string;
									bool currentIsTxConnectableOrNull = (bool) listStore.GetValue(iter, 4);
									bool currentIsVideoUsableOrNull = (bool) listStore.GetValue(iter, 5);

									if (listStore.GetValue(iter, 0) is StreamId streamId)
									{
										if (transmitterItemInfo != null)
										{
											bool isTxConnectable = transmitterItemInfo.ConnectableState.IsConnectable();

											if (transmitterItemInfo.Name != currentTxNameOrNull)
											{
												listStore.SetValue(iter, 1, transmitterItemInfo.Name);

												currentTxNameOrNull = transmitterItemInfo.Name;
											}

											if (isTxConnectable != currentIsTxConnectableOrNull)
											{
												listStore.SetValue(iter, 4, isTxConnectable);

												currentIsTxConnectableOrNull = isTxConnectable;
											}
										}

										if (e.Streams != null && e.Streams.VideoStreamedInputs.TryGetValue(streamId, out StreamedVideoInput streamedVideoInput))
										{
											// A port is usable when connected and either its EDID
											// is not fixed or an EDID is present; for example,
											// connected with a fixed EDID but none present gives
											// false.
											bool isVideoUsable = streamedVideoInput.IsConnected && (!streamedVideoInput.IsEdidFixed || streamedVideoInput.IsEdidPresent);

											if (isVideoUsable != currentIsVideoUsableOrNull)
											{
												listStore.SetValue(iter, 5, isVideoUsable);

												currentIsVideoUsableOrNull = isVideoUsable;
											}
										}

										streamDataByStreamIds[streamId] = (currentTxNameOrNull, currentIsTxConnectableOrNull && currentIsVideoUsableOrNull, iter);

										if (currentIsTxConnectableOrNull && currentIsVideoUsableOrNull)
										{
											connectableStreamCount++;
										}

										// Only thumbnails with an image are written, so an entry
										// that carries no image keeps the previous picture.
										if (e.OutputPreviewByIds != null && RxDisplayOutputIdHelper.FromPortIndex(streamId.PortIndex) != RxDisplayOutputId.AggregationPreview && e.OutputPreviewByIds.TryGetValue(RxDisplayOutputIdHelper.FromPortIndex(streamId.PortIndex), out ListStoreItemDisplayOutputThumbnail thumbnailOrError))
										{
											if (thumbnailOrError.Thumbnail != null)
											{
												listStore.SetValue(iter, 3, thumbnailOrError.Thumbnail);
											}
										}
									}
								}

								foreach (KeyValuePair<StreamId, (string nameWithIndex, bool isTxConnectable, Gtk.TreeIter iter)> kv in streamDataByStreamIds)
								{
									string currentNameOrNull = listStore.GetValue(kv.Value.iter, 2) as string;
									string targetName;
									// The plain transmitter name is used only when exactly one
									// port is connectable and usable and this row is that port;
									// every other row is formatted with a 1-based port number. For
									// example, with two ports and only port 0 usable, port 0 shows
									// the plain name and port 1 the formatted name with 2.
									bool onlyStreamTxConnectableAndVideoUsable = (connectableStreamCount == 1) && kv.Value.isTxConnectable;

									if (onlyStreamTxConnectableAndVideoUsable)
									{
										targetName = kv.Value.nameWithIndex;
									}
									else
									{
										targetName = string.Format(MultipleStreamsOnTxNameFormat, kv.Value.nameWithIndex, kv.Key.PortIndex + 1);
									}

									if (currentNameOrNull != targetName)
									{
										listStore.SetValue(kv.Value.iter, 2, targetName);
									}
								}
							}
						}
					}
				}
				else if (e.Type == ItemChangeType.Removed)
				{
					if (hasIters)
					{
						// Every row that belongs to the transmitter id is removed, one per port.
						for (int id = 0; id < iters.Length; id++)
						{
							listStore.Remove(ref iters[id]);
						}
					}
				}

				// With no selection left, the first row of the filtered model is selected and
				// given the cursor, if the filtered model has any row.
				if (MainWindow_Iconview_Streams.SelectedItems.Any() == false)
				{
					if (MainWindow_Iconview_Streams.Model is Gtk.TreeModelFilter filteredModel)
					{
						if (filteredModel.GetIterFirst(out Gtk.TreeIter firstIter))
						{
							Gtk.TreePath firstPath = filteredModel.GetPath(firstIter);

							MainWindow_Iconview_Streams.SelectPath(firstPath);
							MainWindow_Iconview_Streams.SetCursor(firstPath, null, false);
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns true when no mass-storage devices were listed, and also when the store is null.
		/// The store is cleared and refilled from LatestRxInformation, keeping only device-type
		/// entries whose class includes mass storage.
		/// </summary>
		private bool UpdateUsbListStore(Gtk.ListStore listStore)
		{
			if (listStore == null)
			{
				return true;
			}

			listStore.Clear();

			IEnumerable<USBDeviceInfo> usbMassStorageDevices = LatestRxInformation.USBDevices.Where(u => (u.Type == USBDeviceType.Device) && u.Class.HasFlag(USBDeviceClass.MassStorage));

			foreach (USBDeviceInfo usbMassStorageDevice in usbMassStorageDevices)
			{
				listStore.AppendValues(usbMassStorageDevice);
			}

			// The first row is preselected only when the USB treeview has no selection, so an
			// existing selection is kept.
			if (listStore.GetIterFirst(out Gtk.TreeIter firstIter) && MainWindow_Treeview_USBDevice.Selection.CountSelectedRows() == 0)
			{
				MainWindow_Treeview_USBDevice.Selection.SelectIter(firstIter);
			}

			// The query is deferred, so Any() enumerates LatestRxInformation.USBDevices again.
			return !usbMassStorageDevices.Any();
		}

		/// <summary>
		/// With no dialog, the message goes to the main window's VPN USB label; with a dialog, it
		/// goes into the dialog, whose OK button is enabled only when at least one device was
		/// found.
		/// </summary>
		private void UpdateUsbListStoreAndMessage(Gtk.ListStore listStore, MessageAndWidgetDialog? dialog = null)
		{
			if (listStore == null)
			{
				return;
			}

			bool noUsbFound = UpdateUsbListStore(listStore);
			bool isMain = dialog == null;

			// The button name quoted in the message matches the target: the import button on the
			// main window, OK in a dialog, and empty when nothing was found.
			string buttonText = noUsbFound ? string.Empty : isMain ? StringHelper.LoadString("MainWindow_Button_Import_VPN_Configuration") : StringHelper.LoadString("MassStorage_OK");
			string text = string.Format(StringHelper.LoadString(noUsbFound ? "MassStorage_NoUsbFoundFormat" : "MassStorage_UsbSelectionFormat"), Environment.NewLine, buttonText);

			if (isMain)
			{
				MainWindow_Label_VpnUsbInstruction.Text = text;
			}
			else
			{
				dialog.OkButton.Sensitive = !noUsbFound;
				dialog.UpdateMessage(text, false);
			}
		}
	}
}
