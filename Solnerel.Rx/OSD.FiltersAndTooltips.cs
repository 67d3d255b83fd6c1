/*
 * Builds and saves multi-transmitter aggregations from the drag-and-drop layout and audio combo
 * boxes, filters the transmitter list and the stream icon view from their search entries, and
 * produces hover tooltips for the transmitter list cells. The search entry handlers save the
 * current selection when the entry gains focus, refilter when the text changes, and restore the
 * saved selection once the text is cleared. FilterTree and FilterIconview are the per-row
 * predicates that each Refilter call runs. The double-click handlers of both views share
 * lastClickTime and lastClickItem, and together with the Enter handlers they trigger the connect
 * actions. A point-to-point reboot prompt and a mirror-settings comparison that builds a readable
 * mismatch list complete the file.
 */
using Solnerel.Types;
using KVM.Types;
using ServiceStack;
using System;
using System.Collections.Generic;
using System.Linq;
using Utilities.Device;

namespace Solnerel.Rx
{
	public partial class OSD : MainWindow
	{
		/// <summary>
		/// Applies the aggregation, i.e. connecting to the multiple transmitters
		/// </summary>
		/// <remarks>
		/// must only be called from the GUI thread!
		/// </remarks>
		private void ApplyAggregation()
		{
			// These hold the edited aggregation's mapping and name, captured before it is removed,
			// so RestoreEditedAggregation can re-add it if validation fails. They stay null when
			// nothing is being edited or when the row is not found.
			ConnectionMapping editingItemMapping = null;
			string editingItemName = null;

			// if edit mode also remove the aggregation of all involved transmitters
			if (editingConnectableItem != null)
			{
				var model = OSD_Treeview_TxList.Model.GetSubModel<Gtk.ListStore>();
				if (TryGetIterByConnectableItem(editingConnectableItem, out var iter))
				{
					// The as-cast yields null if the details column holds anything other than
					// aggregation details, and a null mapping makes any later restore a no-op.
					var itemDetails = model.GetValue(iter, (int)ListStoreColumnIndex.ItemDetails) as ListStoreItemDetailsAggregation;
					editingItemMapping = itemDetails?.Mapping;
					editingItemName = (model.GetValue(iter, (int)ListStoreColumnIndex.ItemInfo) as ListStoreItemInfo)?.Name;
				}
				Receiver.ConnectionsController.GrabConnectedReference();
				// The old aggregation is removed before validation, so every early return below
				// must call RestoreEditedAggregation to put it back.
				RemoveAggregation(editingConnectableItem);
			}

			// A name made only of whitespace is treated the same as a missing name.
			var configName = OSD_Entry_ConfigurationName.Text;
			// Both problems are gathered into one message, so the user sees a missing name and an
			// empty layout together in a single dialog. Nothing new has been registered or saved
			// when this returns, and an edited aggregation is put back as it was.
			if (string.IsNullOrWhiteSpace(configName) || dragDropMainWindowAggregation.IsAggregationEmpty)
			{
				// Each problem adds a blank line and then its message. With both problems, the
				// dialog text is the description, a blank line, the missing-name message, another
				// blank line, and the no-streams message.
				var errorString = string.Empty;
				if (string.IsNullOrWhiteSpace(configName))
				{
					errorString += Environment.NewLine + Environment.NewLine + StringHelper.LoadString("Aggregation_InvalidConfiguration_MissingName");
				}

				if (dragDropMainWindowAggregation.IsAggregationEmpty)
				{
					errorString += Environment.NewLine + Environment.NewLine + StringHelper.LoadString("Aggregation_InvalidConfiguration_NoStreams");
				}

				var messageDialog = new MessageDialog(this,
													  StringHelper.LoadString("Aggregation_ApplyConfiguration_Title"),
													  StringHelper.LoadString("Aggregation_UnableToApplyConfiguration_Description") + errorString,
													  null,
													  Gtk.MessageType.Error,
													  Gtk.ButtonsType.Ok);
				messageDialog.Run();
				RestoreEditedAggregation(editingItemName, editingItemMapping);
				return;
			}

			// The name clash check runs only after the name and layout have passed validation. It
			// shows its own dialog and restores the edited item in the same way.
			if (!Receiver.ConnectionsController.IsNameAvailable(configName))
			{
				var newMessageDialog = new MessageDialog(this,
														 StringHelper.LoadString("Aggregation_ApplyConfiguration_Title"),
														 StringHelper.LoadString("Aggregated_ConfigurationNameNotAvailable_Description"),
														 null,
														 Gtk.MessageType.Error,
														 Gtk.ButtonsType.Ok);
				newMessageDialog.Run();
				RestoreEditedAggregation(editingItemName, editingItemMapping);
				return;
			}

			// The registration for StreamedInputsChanged is no longer needed because the connection to the transmitters will be established.
			// Because of this, the tiled layout is displayed. If the user wants to change a connection in the multi-view area,
			// the configuration window opens and wants to determine the transmitter based on the x-y position but it has already been
			// overwritten by the new connections.
			dragDropMainWindowAggregation.UnregisterStreamedInputsChanged();

			// Each returned context corresponds to one display output, in list order. The out
			// value is discarded.
			List<DragDropMainWindow.StreamedVideoInputContext> aggregation = dragDropMainWindowAggregation.GetAggregation(out _);

			// The four audio combo texts are turned back into enum values by the aggregation
			// widget, which filled those combos.
			var headphoneAudioSource = dragDropMainWindowAggregation.GetEnumValueFromAudioComboboxEntry<AudioOutputSource>(OSD_Combobox_Headphone.ActiveText);
			var lineoutAudioSource = dragDropMainWindowAggregation.GetEnumValueFromAudioComboboxEntry<AudioOutputSource>(OSD_Combobox_Lineout.ActiveText);
			var backchannelAudioSource = dragDropMainWindowAggregation.GetEnumValueFromAudioComboboxEntry<RxBackChannelAudioSource>(OSD_Combobox_Backchannel.ActiveText);
			var backchannelAudioDestination = dragDropMainWindowAggregation.GetEnumValueFromAudioComboboxEntry<RxBackChannelAudioDestination>(OSD_Combobox_BackchannelDestination.ActiveText);

			ConnectionMapping connectionMapping = new ConnectionMapping
			{
				AudioBackChannelSource = backchannelAudioSource,
				AudioBackChannelDestination = backchannelAudioDestination,
				HeadphoneAudioSource = headphoneAudioSource,
				LineoutAudioSource = lineoutAudioSource
			};

			// Every physical output except None first gets an entry with a null layout, so outputs
			// that no stream reaches still appear in the mapping. The loop below overwrites the
			// entries that do receive streams.
			foreach (var output in Receiver.PhysicalMonitorsLayout.OrderedOutputs.Where(o => o != RxDisplayOutputId.None))
			{
				if (!connectionMapping.DisplayOutputLayoutById.Keys.Contains(output))
				{
					connectionMapping.DisplayOutputLayoutById[output] = null;
				}
			}

			foreach (var item in aggregation)
			{
				var displayOutputLayout = new DisplayOutputLayout();
				// The output id is the context's list position plus one, so the context at index 2
				// becomes output value 3. IndexOf returns the first equal element.
				var streamOutput = (RxDisplayOutputId)(aggregation.IndexOf(item) + 1);
				// A context without a thumbnail transmitter or without ids gets no layout. Its
				// output keeps the null entry from above, if it had one.
				List<StreamId> ids = item?.ThumbnailTransmitter?.Ids;
				if (ids != null)
				{
					// A tiled context appends all of its ids in order under LayoutId 1. Otherwise
					// only the first id is used: the layout is Dynamic when that id equals
					// StreamId.Dynamic and Static in every other case. ElementAtOrDefault gives
					// null for an empty list.
					if (item.IsTiled)
					{
						displayOutputLayout.Layout = DisplayOutputLayoutType.Tiled;
						displayOutputLayout.LayoutId = 1;
						foreach (StreamId id in ids)
						{
							AppendStreamToConnectionMapping(id, displayOutputLayout.Streams, streamOutput);
						}
					}
					else
					{
						StreamId id = ids.ElementAtOrDefault(0);
						displayOutputLayout.Layout = id == StreamId.Dynamic ? DisplayOutputLayoutType.Dynamic : DisplayOutputLayoutType.Static;
						AppendStreamToConnectionMapping(id, displayOutputLayout.Streams, streamOutput);
					}

					connectionMapping.DisplayOutputLayoutById[streamOutput] = displayOutputLayout;
				}
			}

			// An edited item keeps its existing Uuid. A new item, or one whose Uuid is blank,
			// receives a fresh GUID string.
			var uuid = editingConnectableItem?.Uuid;
			Receiver.UpdateAggregationMarkInfo();
			if (string.IsNullOrWhiteSpace(uuid))
			{
				uuid = Guid.NewGuid().ToString();
			}

			// The controller gets the mapping as built, and the returned item is the one selected
			// at the end.
			IConnectableItem updatedConnectableItem = Receiver.ConnectionsController.Add(configName, connectionMapping, uuid);
			// In point-to-point mode only the copy written to the settings file is converted with
			// ConvertToAutoUuid. The controller keeps the unconverted mapping.
			var connectionMappingToSave = Receiver.IsPointToPointModeEnabled ? connectionMapping.ConvertToAutoUuid() : connectionMapping;
			var aggregationConfigurationToSave = new AggregationConfigurationSaved(configName, connectionMappingToSave, uuid);
			SettingsFileManager.Instance.Save(aggregationConfigurationToSave, OSD_Label_UserName.Text, false);
			ResetAggregationTable();

			// Selection is posted to the current synchronization context, so it runs after this
			// handler returns rather than in the middle of it. This relies on
			// SynchronizationContext.Current being set on the calling thread, and the lambda
			// ignores its state argument.
			System.Threading.SynchronizationContext.Current.Post(saveEditingConnectableItem =>
			{
				SelectConnectableItem(updatedConnectableItem);
			}, null);
		}

		/// <summary>
		/// Re-adds the aggregation being edited with its previous name and mapping.
		/// </summary>
		private void RestoreEditedAggregation(string name, ConnectionMapping mapping)
		{
			// When nothing is being edited, or no mapping was captured (the row was missing or its
			// details were not an aggregation), the edited item simply stays removed.
			if (editingConnectableItem == null || mapping == null)
			{
				return;
			}

			var uuid = editingConnectableItem.Uuid;
			Receiver.UpdateAggregationMarkInfo();
			// The field is replaced with the newly added item so that later edits and restores
			// target the re-added entry.
			editingConnectableItem = Receiver.ConnectionsController.Add(name, mapping, uuid);
			// The same point-to-point conversion as in ApplyAggregation is applied, so restored
			// and newly applied configurations are stored in the same form.
			var mappingToSave = Receiver.IsPointToPointModeEnabled ? mapping.ConvertToAutoUuid() : mapping;
			SettingsFileManager.Instance.Save(new AggregationConfigurationSaved(name, mappingToSave, uuid), OSD_Label_UserName.Text, false);
		}

		/// <summary>
		/// Generates the OSD video mode text.
		/// </summary>
		/// <param name="videoMode">The Video Mode.</param>
		/// <returns>The resulting video mode text.</returns>
		private string GenerateVideoModeText(VideoMode videoMode)
		{
			// A missing mode is shown as the NoMode text and is never formatted.
			if (videoMode == null)
			{
				return StringHelper.LoadString("NoMode");
			}

			// The cast makes the division floating-point, so 60000/1001 gives about 59.94 and 30/1
			// gives 30.0. A zero denominator yields infinity or NaN instead of throwing.
			var framerateValue = videoMode.FrameRate.Numerator / (double)videoMode.FrameRate.Denominator;
			// The format arguments are, in order: width, height, "i" for interlaced or "p" for
			// progressive, and the frame rate.
			return string.Format(StringHelper.LoadString("StreamVideoMode_Format"), videoMode.FrameSize.Width, videoMode.FrameSize.Height, videoMode.IsInterlaced ? "i" : "p", framerateValue);
		}

		private void OnButtonClearCrossTxSearchPressed(object sender, Gtk.ButtonPressEventArgs args)
		{
			// Pressing only switches the cross image to its normal state. The clearing itself is
			// handled on release.
			ChangeImageClearCrossVisibility(OSD_Image_ClearCrossTxSearch, OSD_Image_ClearCrossTxSearch_Prelight, ImageClearCrossState.Normal);
		}

		private void OnButtonClearCrossSearchStreamsPressed(object sender, Gtk.ButtonPressEventArgs args)
		{
			ChangeImageClearCrossVisibility(OSD_Image_ClearCrossSearchStreams, OSD_Image_ClearCrossSearchStreams_Prelight, ImageClearCrossState.Normal);
		}

		private void OnButtonClearCrossTxSearchReleased(object sender, Gtk.ButtonReleaseEventArgs args)
		{
			// The release coordinates are passed along with the entry and both cross images, so
			// OnClearCrossReleased decides what to clear and how to redraw.
			OnClearCrossReleased((int)args.Event.X, (int)args.Event.Y, OSD_Entry_Search, OSD_Image_ClearCrossTxSearch, OSD_Image_ClearCrossTxSearch_Prelight);
		}

		private void OnButtonClearCrossSearchStreamsReleased(object sender, Gtk.ButtonReleaseEventArgs args)
		{
			OnClearCrossReleased((int)args.Event.X, (int)args.Event.Y, OSD_Entry_SearchStreams, OSD_Image_ClearCrossSearchStreams, OSD_Image_ClearCrossSearchStreams_Prelight);
		}

		private void OnFocusInHandler(object sender, Gtk.FocusInEventArgs args)
		{
			// The selection is saved when the filter entry gains focus, so
			// OnFilterEntryTextChanged can restore it once the search text is cleared.
			selectionSave = GetTreeviewSelectedItem();
		}

		private void OnFilterEntryKeyRelease(object sender, Gtk.KeyReleaseEventArgs args)
		{
			// Enter in the filter entry is forwarded to the transmitter list key handler, which
			// connects if the Connect button is sensitive.
			if (args.Event.Key == Gdk.Key.Return || args.Event.Key == Gdk.Key.KP_Enter)
			{
				OnTxListKeyReleased(sender, args);
			}

			// Every key release is marked as handled, not only Enter.
			args.RetVal = true;
		}

		private void OnFilterEntryTextChanged(object sender, EventArgs args)
		{
			Gtk.Entry filterEntry = sender as Gtk.Entry;
			// Refilter reruns FilterTree for each row before the selection is changed below.
			OSD_Treeview_TxList.Model.Refilter();

			if (string.IsNullOrWhiteSpace(filterEntry.Text))
			{
				ChangeImageClearCrossVisibility(OSD_Image_ClearCrossTxSearch, OSD_Image_ClearCrossTxSearch_Prelight, ImageClearCrossState.Hide);
				// Clearing the text brings back the selection saved on focus.
				SelectConnectableItem(selectionSave);
			}
			else
			{
				ChangeImageClearCrossVisibility(OSD_Image_ClearCrossTxSearch, OSD_Image_ClearCrossTxSearch_Prelight, ImageClearCrossState.Prelight);
				// While a search is active, the selection is cleared so that no hidden row stays
				// selected.
				SelectConnectableItem(null);
			}
		}

		private void OnSearchStreamsEntryFocusInHandler(object sender, Gtk.FocusInEventArgs args)
		{
			// The stream icon view keeps its own saved selection, separate from the transmitter
			// list's.
			streamSelectionSave = GetStreamIdSelectedItemInIconView();
		}

		private void OnSearchStreamsEntryKeyRelease(object sender, Gtk.KeyReleaseEventArgs args)
		{
			if (args.Event.Key == Gdk.Key.Return || args.Event.Key == Gdk.Key.KP_Enter)
			{
				OnStreamsIconViewKeyReleased(sender, args);
			}

			args.RetVal = true;
		}

		private void OnSearchStreamsEntryTextChanged(object sender, EventArgs args)
		{
			Gtk.Entry filterEntry = sender as Gtk.Entry;
			// The selection stays null while search text is present. The saved stream is chosen
			// only once the text is cleared.
			StreamId selectedItemForSelectAfterRefilter = null;
			var imageState = ImageClearCrossState.Prelight;
			if (string.IsNullOrWhiteSpace(filterEntry.Text))
			{
				imageState = ImageClearCrossState.Hide;
				selectedItemForSelectAfterRefilter = streamSelectionSave;
			}

			ChangeImageClearCrossVisibility(OSD_Image_ClearCrossSearchStreams, OSD_Image_ClearCrossSearchStreams_Prelight, imageState);
			// Selection is applied after Refilter so it targets the filtered model.
			OSD_Iconview_Streams.Model.Refilter();
			SelectStreamIconviewInView(selectedItemForSelectAfterRefilter);
		}

		private bool FilterTree(Gtk.ITreeModel model, Gtk.TreeIter iter)
		{
			// FilterSourcesList.None makes every row visible by default. The other settings must
			// earn visibility in the switch below.
			var filter = latestReceiverSettings.FilterSourcesList;
			var show = filter == FilterSourcesList.None;

			// Three kinds of row are rejected outright: rows without a ListStoreItemInfo,
			// aggregations while an aggregation is being configured, and, in point-to-point mode,
			// aggregations whose mapping contains the default auto uuid.
			if (!(model.GetValue(iter, (int)ListStoreColumnIndex.ItemInfo) is ListStoreItemInfo info) ||
				aggregationConfigInProgress && info is ListStoreItemInfoAggregation ||
				Receiver.IsPointToPointModeEnabled &&
				model.GetValue(iter, (int)ListStoreColumnIndex.ItemDetails) is ListStoreItemDetailsAggregation aggregationDetails &&
				aggregationDetails.Mapping.ContainDefaultAutoUuid())
			{
				return false;
			}

			// With empty search text, normal mode under None shows every row, and
			// aggregation-configuration mode shows only transmitters. Any other case falls
			// through. Because IndexOf of an empty string returns 0, the name match then succeeds
			// for any non-null name, and the outcome rests on show.
			if (string.IsNullOrWhiteSpace(OSD_Entry_Search.Text))
			{
				// There's no text for searching
				var acceptFilterForNormalMode = !aggregationConfigInProgress && show;
				var acceptFilterForAggregationMode = aggregationConfigInProgress && info is ListStoreItemInfoTransmitter;
				// Accept no filtering in normal mode, accept filtering on transmitters only in aggregation mode
				if (acceptFilterForNormalMode || acceptFilterForAggregationMode)
				{
					return true;
				}
			}

			string name = info.Name;
			var usernameFilter = false;
			var ipFilter = false;
			var connectedUsernameFilter = false;
			// A null name makes the comparison null, and null > -1 is false, so such a row cannot
			// match by name.
			var nameFilter = name?.IndexOf(OSD_Entry_Search.Text, StringComparison.CurrentCultureIgnoreCase) > -1;

			IEnumerable<ListStoreItemInfoTransmitter> filteringTransmitterInfos = null;
			switch (info)
			{
				case ListStoreItemInfoTransmitter transmitterInfo:
				{
					// Under ConnectableOnly a transmitter always counts as displayable. Under
					// FreeOnly it counts only when no receiver is connected to it or when it is
					// the item this receiver is connected to.
					var displayInfo = filter == FilterSourcesList.ConnectableOnly ||
						filter == FilterSourcesList.FreeOnly && (!transmitterInfo.IsAReceiverConnected ||
							transmitterInfo.Uuid == Receiver.ConnectionsController.ConnectedItem?.Uuid);
					show = show || displayInfo;
					filteringTransmitterInfos = new[] { transmitterInfo };
					break;
				}
				// This branch applies only when the details column holds aggregation details.
				// Otherwise no case matches, filteringTransmitterInfos stays null, and only the
				// name match is used.
				case ListStoreItemInfoAggregation _ when (model.GetValue(iter, (int)ListStoreColumnIndex.ItemDetails) is ListStoreItemDetailsAggregation details):
				{
					// Because && binds tighter than ||, the connected-item Uuid check stands
					// alone, so the aggregation this receiver is connected to is shown under any
					// filter. ConnectableOnly shows aggregations without a MappingMismatch.
					var displayInfo = show ||
										(filter == FilterSourcesList.FreeOnly && !details.TransmittersItemByUuid.Values.Any(x => x.Info.IsAReceiverConnected) ||
										info.Uuid == Receiver.ConnectionsController.ConnectedItem?.Uuid) ||
										(filter == FilterSourcesList.ConnectableOnly && !((ListStoreItemInfoAggregation)info).MappingMismatch);
					show = show || displayInfo;

					// Searching an aggregation also searches every transmitter inside it.
					filteringTransmitterInfos = details.TransmittersItemByUuid.Values.Select(v => v.Info);
					break;
				}
			}

			// The secondary matches are computed only when the row could be shown, because the
			// result requires show in any case.
			if (show && filteringTransmitterInfos != null)
			{
				var uuidList = filteringTransmitterInfos.Select(i => i.Uuid);
				var ipList = filteringTransmitterInfos.Select(i => i.Uri.Host);
				var connectedUsernameList = filteringTransmitterInfos.Select(i => i.ConnectedUsername);

				// usernameFilter compares the search text with each transmitter's Uuid. The IP and
				// connected-username matches tolerate null values through the ?. operator.
				usernameFilter = uuidList.Any(u => u.IndexOf(OSD_Entry_Search.Text, StringComparison.CurrentCultureIgnoreCase) > -1);
				ipFilter = ipList.Any(i => i?.IndexOf(OSD_Entry_Search.Text, StringComparison.CurrentCultureIgnoreCase) > -1);
				connectedUsernameFilter = connectedUsernameList.Any(u => u?.IndexOf(OSD_Entry_Search.Text, StringComparison.CurrentCultureIgnoreCase) > -1);
			}

			// A row is accepted when any text match succeeds and the filter setting allows it.
			bool accepted = nameFilter || usernameFilter || ipFilter || connectedUsernameFilter;

			return accepted && show;
		}

		private bool FilterIconview(Gtk.ITreeModel model, Gtk.TreeIter iter)
		{
			// The connectable flag decides the base visibility. Search text can only hide further
			// rows, and a null stream name hides the row while searching.
			var show = (bool)model.GetValue(iter, (int)StreamsListStoreColumnIndex.TransmitterIsConnectable);

			if (show && !string.IsNullOrWhiteSpace(OSD_Entry_SearchStreams?.Text))
			{
				var name = model.GetValue(iter, (int)StreamsListStoreColumnIndex.StreamName) as string;
				show = name?.IndexOf(OSD_Entry_SearchStreams.Text, StringComparison.CurrentCultureIgnoreCase) > -1;
			}

			return show;
		}

		private void ChangeImageMuteButton(bool mute, Gtk.Button button)
		{
			// A new Gtk.Image is created on every call, choosing between the mute and unmute
			// pixbufs.
			button.Image = mute ? new Gtk.Image(MuteVolumeImage) : new Gtk.Image(UnmuteVolumeImage);
		}

		private void BuildTreeViewActiveKey()
		{
			// The store has a single column of Key values, and RenderOSDKey draws them as text.
			var listStore = new Gtk.ListStore(typeof(Solnerel.Types.Key));
			var column = new Gtk.TreeViewColumn();
			var cellRenderer = new Gtk.CellRendererText();

			column.Title = StringHelper.LoadString("ActiveKey");

			column.PackStart(cellRenderer, false);
			column.SetCellDataFunc(cellRenderer, new Gtk.CellLayoutDataFunc(RenderOSDKey));

			OSD_Treeview_ActiveKey.AppendColumn(column);
			OSD_Treeview_ActiveKey.Model = listStore;

			// The first entry of the StringFromExtioSettings keys is skipped. The rest are
			// appended in the order the Keys collection enumerates them.
			foreach (var stringData in KeyTranslator.StringFromExtioSettings.Keys.ToList().GetRange(1, KeyTranslator.StringFromExtioSettings.Count - 1))
			{
				listStore.AppendValues(stringData);
			}

			// Selection changes in this list go to the shared integer-settings handler.
			OSD_Treeview_ActiveKey.Selection.Changed += OnOSDSettingsIntChanged;
		}

		private void QueryTooltips(object o, Gtk.QueryTooltipArgs args)
		{
			try
			{
				// A tooltip is only considered when the pointer is over a row whose iter can be
				// resolved. Otherwise RetVal stays unset and nothing is shown.
				if (OSD_Treeview_TxList.GetPathAtPos(args.X, args.Y, out var path, out var column) && OSD_Treeview_TxList.Model.GetIter(out var iter, path))
				{
					if (OSD_Treeview_TxList.Model.GetValue(iter, (int)ListStoreColumnIndex.IConnectableItem) is IConnectableItem connectableItem &&
						OSD_Treeview_TxList.Model.GetValue(iter, (int)ListStoreColumnIndex.ItemInfo) is ListStoreItemInfo info &&
						connectableItem != null)
					{
						// The x position and width of four renderers in the hit column are read up
						// front. The checks below test availability, user, shortcut, then name,
						// and the first range containing the pointer wins, even if that branch
						// ends up setting no tooltip.
						var cellWidthRenderer = column.Cells.ElementAtOrDefault((int)ItemInfoRendererIndex.Availability);
						column.CellGetPosition(cellWidthRenderer, out var xPosOfCurrentRendererForWidth, out var widthOfCurrentRendererForWidth);

						var cellNameRenderer = column.Cells.ElementAtOrDefault((int)ItemInfoRendererIndex.Name);
						column.CellGetPosition(cellNameRenderer, out var xPosOfCurrentRendererForName, out var widthOfCurrentRendererForName);

						var cellShortcutRenderer = column.Cells.ElementAtOrDefault((int)ItemInfoRendererIndex.KeyCombination);
						column.CellGetPosition(cellShortcutRenderer, out var xPosOfCurrentRendererForShortcut, out var widthOfCurrentRendererForShortcut);

						var cellUserRenderer = column.Cells.ElementAtOrDefault((int)ItemInfoRendererIndex.UserName);
						column.CellGetPosition(cellUserRenderer, out var xPosOfCurrentRendererForUser, out var widthOfCurrentRendererForUser);

						// The bounds are strict, so a pointer exactly on a renderer edge matches
						// neither side.
						if (xPosOfCurrentRendererForWidth < args.X && args.X < xPosOfCurrentRendererForWidth + widthOfCurrentRendererForWidth)
						{
							if (info is ListStoreItemInfoAggregation itemInfoAggregation)
							{
								if (itemInfoAggregation.IsSeamlessMouseSupported)
								{
									args.Tooltip.Text = StringHelper.LoadString("SeamlessMouseSupported");
								}
								else
								{
									args.Tooltip.Text = StringHelper.LoadString("SeamlessMouseNotSupported");
								}

								OSD_Treeview_TxList.SetTooltipCell(args.Tooltip, path, column, cellWidthRenderer);
								args.RetVal = true;
							}
						}
						else if (xPosOfCurrentRendererForUser < args.X && args.X < xPosOfCurrentRendererForUser + widthOfCurrentRendererForUser)
						{
							if (info is ListStoreItemInfoTransmitter transmitterInfo)
							{
								var connectedUsername = transmitterInfo.ConnectedUsername;
								if (!string.IsNullOrEmpty(connectedUsername))
								{
									// Only the first line of a multi-line connected username is
									// shown.
									args.Tooltip.Text = connectedUsername.Contains('\n') ? connectedUsername.Split('\n')[0] : connectedUsername;
									OSD_Treeview_TxList.SetTooltipCell(args.Tooltip, path, column, cellUserRenderer);
									args.RetVal = true;
								}
							}
						}
						else if (xPosOfCurrentRendererForShortcut < args.X && args.X < xPosOfCurrentRendererForShortcut + widthOfCurrentRendererForShortcut)
						{
							if (info.KeyCombination != null && info.KeyCombination != Solnerel.Types.KeyCombination.None)
							{
								// The tooltip is a centered custom label: the formatted name line,
								// then the long form of the key combination.
								var tooltipText = string.Format(StringHelper.LoadString("KeyboardShortcutTooltip_Format"), info.Name) + Environment.NewLine;
								tooltipText += KeyTranslator.BuildString(info.KeyCombination, KeyTranslator.KeyLength.LongVersion);
								Gtk.Widget customLabel = new Gtk.Label(tooltipText) { Justify = Gtk.Justification.Center };
								args.Tooltip.Custom = customLabel;
								OSD_Treeview_TxList.SetTooltipCell(args.Tooltip, path, column, cellShortcutRenderer);
								args.RetVal = true;
							}
						}
						else if (xPosOfCurrentRendererForName < args.X && args.X < xPosOfCurrentRendererForName + widthOfCurrentRendererForName)
						{
							var tooltipText = info.Name;
							// The Uuid is added as a second line only when it differs from the
							// displayed name, which avoids showing the same text twice.
							if (info is ListStoreItemInfoTransmitter transmitterInfo && transmitterInfo.Name != transmitterInfo.Uuid)
							{
								tooltipText += Environment.NewLine + transmitterInfo.Uuid;
							}

							args.Tooltip.Text = tooltipText;
							OSD_Treeview_TxList.SetTooltipCell(args.Tooltip, path, column, cellNameRenderer);
							args.RetVal = true;
						}
						else
						{
							// Columns not covered above are the multi-view thumbnail columns, each
							// expected to hold exactly one renderer.
							var columnIndex = OSD_Treeview_TxList.GetColumnIndex(column);
							if (column.Cells.Length == 1)
							{
								var cellAggregationWidthRenderer = column.Cells[0];
								column.CellGetPosition(cellAggregationWidthRenderer, out _, out var aggregationColumnWidth);

								// Get position in MultiView TreeViewColumn and check whether the mouse x position is within the area of the list store column
								var firstTreeViewColumn = OSD_Treeview_TxList.GetColumn(0);
								// The range assumes equal-width thumbnail columns after the first
								// column. With a 200 px first column, 120 px cells and column
								// index 3, the start is 200 + 2*120 = 440 and the end is 560.
								var listStoreColumnStartPosition = firstTreeViewColumn.Width + (columnIndex - 1) * aggregationColumnWidth;
								var listStoreColumnEndPosition = listStoreColumnStartPosition + aggregationColumnWidth;

								if (listStoreColumnStartPosition < args.X && args.X < listStoreColumnEndPosition)
								{
									// The tree view column index must be translated, because the
									// list store column layout differs from the visible columns.
									var connectableItemColumnIndex = ConvertTreeViewColumnIndexToListStoreIndex(columnIndex);
									var display = OSD_Treeview_TxList.Model.GetValue(iter, connectableItemColumnIndex);
									if (display is ListStoreItemDisplayOutputThumbnail thumbnailHolder)
									{
										var thumbnailBytes = thumbnailHolder.Thumbnail;
										string tooltipText = string.Empty;
										// A tooltip appears only when the thumbnail has bytes.
										// Empty or null thumbnails show nothing.
										if (thumbnailBytes != null && thumbnailBytes.Length > 0)
										{
											var firstStreamId = thumbnailHolder.Ids.ElementAtOrDefault(0);
											// Specific revision values just below ulong.MaxValue
											// each select a dedicated format string. Any other
											// revision uses the capture format, and port indexes
											// are shown starting from 1.
											if (thumbnailHolder.ThumbnailRevision == ulong.MaxValue - 3)
											{
												tooltipText = string.Format(StringHelper.LoadString("Thumbnail_TreeviewTooltip_NoCable_Format"), firstStreamId.PortIndex + 1, firstStreamId.Uuid);
											}
											else if (thumbnailHolder.ThumbnailRevision == ulong.MaxValue - 4)
											{
												tooltipText = string.Format(StringHelper.LoadString("Thumbnail_TreeviewTooltip_NoSignal_Format"), firstStreamId.PortIndex + 1, firstStreamId.Uuid);
											}
											else if (thumbnailHolder.ThumbnailRevision == ulong.MaxValue - 2)
											{
												tooltipText = string.Format(StringHelper.LoadString("Thumbnail_TreeviewTooltip_ContactAdmin_Format"), firstStreamId.Uuid);
											}
											else if (thumbnailHolder.ThumbnailRevision == ulong.MaxValue - 1)
											{
												tooltipText = string.Format(StringHelper.LoadString("Thumbnail_TreeviewTooltip_TxLost_Format"), firstStreamId.Uuid);
											}
											else if (thumbnailHolder.ThumbnailRevision == ulong.MaxValue - 5)
											{
												tooltipText = string.Format(StringHelper.LoadString("Thumbnail_TreeviewTooltip_Privacy_Format"), firstStreamId.PortIndex + 1, firstStreamId.Uuid);
											}
											else
											{
												tooltipText = string.Format(StringHelper.LoadString("Thumbnail_TreeviewTooltip_VinCapture_Format"), firstStreamId.PortIndex + 1, firstStreamId.Uuid);
											}

											// The not-encrypted notice is appended to whichever
											// message was chosen above.
											if (!thumbnailHolder.IsStreamEncrypted)
											{
												tooltipText += string.Format(StringHelper.LoadString("Thumbnail_TreeviewTooltip_StreamNotEncrypted_Format"), firstStreamId.Uuid);
											}

											args.Tooltip.Text = tooltipText;
											OSD_Treeview_TxList.SetTooltipCell(args.Tooltip, path, column, cellAggregationWidthRenderer);
											args.RetVal = true;
										}
									}
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Any exception while building the tooltip is logged and swallowed, so hovering
				// never breaks the event loop.
				Log.Error(ex);
			}
		}

		private void OnTxListButtonReleased(object o, Gtk.ButtonReleaseEventArgs args)
		{
			// Implements double click action for left mouse button
			if (args.Event.Button == 1)
			{
				// A double click needs two left-button releases on the same selected item less
				// than 500 ms apart (GDK event times are in milliseconds) while Connect is
				// sensitive. Releases at 1000 and 1350 give 350, which triggers a connect.
				var currentSelectedItem = GetTreeviewSelectedItem();
				var timeBetweenClick = args.Event.Time - lastClickTime;
				if (timeBetweenClick < 500 && lastClickItem == currentSelectedItem && OSD_Button_Connect.Sensitive)
				{
					OnConnectButtonClicked(this, new EventArgs());
				}

				// The time and item are updated on every left release, so a third quick click on
				// the same item triggers another connect.
				lastClickTime = args.Event.Time;
				lastClickItem = currentSelectedItem;
			}
		}

		private void OnTxListKeyReleased(object o, Gtk.KeyReleaseEventArgs args)
		{
			if (args.Event.Key == Gdk.Key.Return || args.Event.Key == Gdk.Key.KP_Enter)
			{
				if (OSD_Button_Connect.Sensitive)
				{
					OnConnectButtonClicked(this, new EventArgs());
				}
			}
		}

		private void OnStreamsIconview_SelectionChanged(object sender, EventArgs e)
		{
			UpdateStreamSelectionButton();
		}

		/// <summary>
		/// ConnectBefore makes this run before the icon view's default release handling.
		/// </summary>
		[GLib.ConnectBefore]
		private void OnStreamsIconViewButtonReleased(object o, Gtk.ButtonReleaseEventArgs args)
		{
			// Implements double click action for left mouse button
			if (args.Event.Button == 1)
			{
				var currentSelectedItem = GetStreamIdSelectedItemInIconView();
				var timeBetweenClick = args.Event.Time - lastClickTime;
				// This handler shares lastClickTime and lastClickItem with the transmitter list
				// handler. The as-cast compares only against a stored StreamId.
				if (timeBetweenClick < 500 && lastClickItem as StreamId == currentSelectedItem && OSD_Button_ConnectDynamic.Sensitive)
				{
					OnConnectDynamicButtonClicked(this, new EventArgs());
				}

				lastClickTime = args.Event.Time;
				lastClickItem = currentSelectedItem;
			}
		}

		private void OnStreamsIconViewKeyReleased(object o, Gtk.KeyReleaseEventArgs args)
		{
			if (args.Event.Key == Gdk.Key.Return || args.Event.Key == Gdk.Key.KP_Enter)
			{
				if (OSD_Button_ConnectDynamic.Sensitive)
				{
					OnConnectDynamicButtonClicked(this, new EventArgs());
				}
			}
		}

		private void OnContainerHidden(object o, EventArgs args)
		{
			// Only direct children are checked, so combo boxes nested in inner containers are not
			// popped down.
			foreach (var child in (o as Gtk.Container)?.Children)
			{
				// we need to close the popdown list of drop down
				// because of a weakness in gtk it does not do it automatically
				if (child is Gtk.ComboBox comboBox)
				{
					comboBox.Popdown();
				}
			}
		}

		private void OnPointToPointRebootBothButtonClicked(object sender, EventArgs e)
		{
			// Only the button-bar info output is used, and only when it is a transmitter.
			GetSelectedItem(out _, out var buttonBarInfo, out _, out _, out _, out _);

			var txInfo = buttonBarInfo as ListStoreItemInfoTransmitter;

			// Both guard failures log and return without showing the prompt.
			if (!Receiver.IsPointToPointModeEnabled)
			{
				Log.Error("[MainWindow] Point to point mode is disabled, unable to reboot Tx");
				return;
			}

			if (txInfo == default(ListStoreItemInfoTransmitter))
			{
				Log.Error("[MainWindow] No transmitter information");
				return;
			}

			var rebootMessage = string.Format(StringHelper.LoadString("RebootPrompt_Both"), txInfo.Name);
			var messageDialog = new MessageDialog(this,
												  StringHelper.LoadString("RebootBoth_Title"),
												  rebootMessage,
												  null,
												  Gtk.MessageType.Question,
												  Gtk.ButtonsType.OkCancel);
			messageDialog.Run();

			// Only an Ok response acts. The transmitter reboot request is issued before the local
			// reboot process is started.
			if (messageDialog.ResponseType == Gtk.ResponseType.Ok)
			{
				Receiver.RebootConnectedTxInPointToPoint(txInfo.Uuid);
				DeviceHelper.ExecuteProcess("/usr/local/bin/SolvitraReboot");
			}
		}

		private bool AreMirrorSettingsInMismatch(
			ListStoreItemSettingsTransmitter transmitterSettings,
			MirrorSettingsInPointToPoint mirrorSettings,
			out string settingsInMismatch)
		{
			// Missing transmitter settings count as no mismatch and produce no text.
			if (transmitterSettings == null)
			{
				settingsInMismatch = null;
				return false;
			}

			var settingsInMismatchList = new List<string>(4);
			settingsInMismatch = null;
			// Each differing setting adds its localized label in a fixed order: audio, bonding,
			// power recovery, power button, HDCP. If bonding and HDCP differ, the labels for
			// NetworkBonding_Enable and EnableHDCP are joined with ", " and inserted into the
			// MirrorSettingsMismatch format.
			if (transmitterSettings.DisableAudio != mirrorSettings.DisableAudio)
			{
				settingsInMismatchList.Add(StringHelper.LoadString("DisableAudio"));
			}

			if (transmitterSettings.IsBondingEnabled != mirrorSettings.EnableNetworkBonding)
			{
				settingsInMismatchList.Add(StringHelper.LoadString("NetworkBonding_Enable"));
			}

			if (transmitterSettings.PowerRecoveryPolicy != mirrorSettings.PowerRecoveryPolicy)
			{
				settingsInMismatchList.Add(StringHelper.LoadString("PowerRecoveryPolicy"));
			}

			if (transmitterSettings.DisablePowerButton != mirrorSettings.DisablePowerButton)
			{
				settingsInMismatchList.Add(StringHelper.LoadString("DisablePowerButton"));
			}

			if (transmitterSettings.IsHdcpEnabled != mirrorSettings.EnableHdcp)
			{
				settingsInMismatchList.Add(StringHelper.LoadString("EnableHDCP"));
			}

			var foundAnyMismatch = settingsInMismatchList.Any();
			if (foundAnyMismatch)
			{
				var formatedSettingsInMismatch = string.Join(", ", settingsInMismatchList);
				settingsInMismatch = string.Format(StringHelper.LoadString("MirrorSettingsMismatch"), formatedSettingsInMismatch);
			}
			// When the result is false, settingsInMismatch stays null.
			return foundAnyMismatch;
		}
	}
}
