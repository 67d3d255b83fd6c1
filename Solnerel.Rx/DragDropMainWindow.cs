/*
 * Drives one panel of destination slots in a GTK window where video stream thumbnails are dragged
 * from a source TreeView, or from another slot, and dropped onto numbered output boxes. The class
 * builds each slot's widgets, records what was dropped per slot in the inherited DnDCollection,
 * and finds widgets again by formatted names that end in the slot index. Non-dynamic single
 * streams are registered with ConnectionsController so RendererOutput can later refresh the
 * thumbnail, the tooltip, the audio combobox entries and the seamless-mouse warning. Dynamic and
 * tiled slots get fixed preview images and an orange frame that DoSpecialHighLight paints after
 * each bulk population.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using KVM.Types;

using Solnerel.Types;

using Utilities.Device;

using Gdk;
using Gtk;
using Drag = Gtk.Drag;
using Alignment = Gtk.Alignment;

namespace Solnerel.Rx
{
	/// <summary>
	/// Slot content is StreamedVideoInputContext and the extra build parameter is the physical
	/// monitor layout passed to CreateDndTargetBox for each cell.
	/// </summary>
	internal sealed class DragDropMainWindow : DragDrop<DragDropMainWindow.StreamedVideoInputContext, PhysicalMonitorsLayout>
	{
		/// <summary>
		/// Selects the panel flavour; Aggregation and Tiling change table anchoring, image
		/// rotation, sizing, drag blocking and whether index buttons exist.
		/// </summary>
		readonly OSD.DragDropWMainWindowType dragTargetType;

		/// <summary>
		/// Called with the stream and line-in entries plus the backchannel entry whenever a slot
		/// gains a dynamic stream or receives an input update.
		/// </summary>
		readonly Action<List<string>, string> populateAudioCombobox;

		/// <summary>
		/// Called with the entries to withdraw when a slot is emptied; the single backchannel entry
		/// is wrapped in a list.
		/// </summary>
		readonly Action<List<string>, List<string>> unpopulateAudioCombobox;

		readonly ConnectionsController connectionsController;

		/// <summary>
		/// The name formats below hold a literal {0} placeholder filled with the slot index, so
		/// every per-slot widget can be found by name.
		/// </summary>
		readonly string labelOutputIndexNameBaseFormat = String.Empty;

		readonly string frameStreamIdNameBaseFormat = String.Empty;

		readonly string labelStreamIdNameBaseFormat = String.Empty;

		readonly string buttonOutputIndexNameFormat = String.Empty;

		readonly string imageNameTooltipBaseFormat = String.Empty;

		readonly string destinationTooltipEventboxBaseFormat = String.Empty;

		/// <summary>
		/// Shown with a localized warning or hidden, always from the main thread, by
		/// SetSeamlessMouseWarningMessage.
		/// </summary>
		readonly Label warningSeamlessMouseLabel;

		/// <summary>
		/// Required when the panel is Aggregation; attached to the Clicked event of each output
		/// button allowed to tile.
		/// </summary>
		readonly Action<Object, EventArgs> tilingClickHandler;

		// Aggregation : the tiling output port index
		int tilingOutputPortIndex = -1;

		/// <summary>
		/// Takes the stream UUID, a separator and the one-based port number; labels use a newline
		/// separator, the tiling tooltip a space.
		/// </summary>
		static readonly string StreamIdFormat = StringHelper.LoadString("DragDropMainWindow_StreamId_Format");

		/// <summary>
		/// Orange background applied by DoSpecialHighLight to the frame held in borderColorReset.
		/// </summary>
		static readonly Gdk.Color OrangeSpecialStreamId = new Gdk.Color(255, 128, 0);

		/// <summary>
		/// In an Aggregation panel only outputs listed here get a clickable orange index button
		/// instead of a plain label.
		/// </summary>
		static readonly RxDisplayOutputId[] OutputsAuthorizedForTiling = { RxDisplayOutputId.Output4 };

		// The last highlighted frame, reset when neither a dynamic nor a tiled stream is present
		Widget borderColorReset;

		// For the Audio backchannel, I didn't want to create a dedicated class for a combobox, then I create a property here
		Dictionary<Enum, string> localizedStringValueByEnumValue;

		/// <summary>
		/// These three formats are static and reloaded by the static language handler, so every
		/// instance sees the new language at once.
		/// </summary>
		static string audioBackchannelDestinationStringBaseFormat = StringHelper.LoadString("DragDropMainWindow_AudioBackchannelDestinationBase_Format");

		static string audioVideoMonitorStringBaseFormat = StringHelper.LoadString("DragDropMainWindow_AudioVideoMonitorStringBase_Format");

		static string audioLineInMonitorStringBaseFormat = StringHelper.LoadString("DragDropMainWindow_AudioLineInMonitorStringBase_Format");

		/// <summary>
		/// Cached copy of the layout last handed to CreateDndTargetBox.
		/// </summary>
		PhysicalMonitorsLayout physicalLayout;

		internal DragDropMainWindow(
			OSD.DragDropWMainWindowType dragTargetType,
			ConnectionsController connectionsController,
			Container destinationContainer,
			int outputsCount,
			Action<List<string>, string> populateAudioCombobox,
			Action<List<string>, List<string>> unpopulateAudioCombobox,
			Label warningSeamlessMouseLabel,
			Action<Object, EventArgs> tilingClickHandler = null)
			: base(destinationContainer, outputsCount)
		{
			// Everything the rest of the class relies on is stored before the name formats and the
			// localized dictionary are built.
			this.dragTargetType = dragTargetType;
			this.connectionsController = connectionsController;
			ClonePermitted = true;

			// Subscription
			this.populateAudioCombobox = populateAudioCombobox;
			this.unpopulateAudioCombobox = unpopulateAudioCombobox;
			this.warningSeamlessMouseLabel = warningSeamlessMouseLabel;

			// Name pattern
			ImageNameBaseFormat = $"imageOutput{this.dragTargetType}{{0}}";
			DestinationEventboxBaseFormat = $"destinationEventBox{this.dragTargetType}{{0}}";
			labelOutputIndexNameBaseFormat = $"labelOutputIndex{this.dragTargetType}{{0}}";
			labelStreamIdNameBaseFormat = $"labelStreamId{this.dragTargetType}{{0}}";
			buttonOutputIndexNameFormat = $"buttonStreamId{this.dragTargetType}{{0}}";
			imageNameTooltipBaseFormat = $"imageOutputTooltip{this.dragTargetType}{{0}}";
			destinationTooltipEventboxBaseFormat = $"destinationEventBoxTooltip{this.dragTargetType}{{0}}";
			frameStreamIdNameBaseFormat = $"frame{this.dragTargetType}{{0}}";

			// Inconsistent aggregator set-up as protection if the code changes somehow
			if (this.dragTargetType == OSD.DragDropWMainWindowType.Aggregation && tilingClickHandler == null)
			{
				// Failing here keeps CreateDndTargetBox from later wiring a null handler to the
				// tiling button.
				throw new ArgumentNullException(nameof(dragTargetType), $"If the {nameof(OSD.DragDropWMainWindowType)} is {OSD.DragDropWMainWindowType.Aggregation}, {nameof(tilingClickHandler)} parameter should be given.");
			}
			this.tilingClickHandler = tilingClickHandler;

			// creates localized dictionary used for the audio combobox entries
			ResetLocalizedStringDictonary();

			// Subscription
			LanguageHelper.LanguageChanged += LanguageHelper_LanguageChanged;
		}

		/// <summary>
		/// GTK only accepts drags that offer this single target name.
		/// </summary>
		internal override TargetEntry[] Targets => new TargetEntry[] { new TargetEntry("thumbnailMainWindow", 0, 0) };

		/// <summary>
		/// True as soon as any slot's transmitter lists the Dynamic stream ID; empty slots are
		/// skipped through the null checks.
		/// </summary>
		bool IsDynamicStreamPresent => DnDCollection.Any(i => i?.ThumbnailTransmitter?.Ids?.Any(s => s == StreamId.Dynamic) ?? false);

		/// <summary>
		/// True if any non-empty slot carries more than one valid stream ID.
		/// </summary>
		bool IsTiledStreamPresent => DnDCollection.Any(i => i?.IsTiled ?? false);

		/// <summary>
		/// Hands out a clone so callers cannot change the stored context; an empty or out-of-range
		/// slot yields a placeholder holding four Unused IDs and no analog audio.
		/// </summary>
		internal StreamedVideoInputContext GetStreamedVideoInputContext(int index)
		{
			StreamedVideoInputContext element = DnDCollection.ElementAtOrDefault(index)?.Clone() as StreamedVideoInputContext;

			if (element == null)
			{
				element = new StreamedVideoInputContext(
					false,
					new ListStoreItemDisplayOutputThumbnailTransmitter(new List<StreamId> { StreamId.Unused, StreamId.Unused, StreamId.Unused, StreamId.Unused }));
			}

			return element;
		}

		/// <summary>
		/// Returns clones of every slot in order, with empty slots kept as null, and reports the
		/// tiling port through the out parameter, which is -1 after CleanUp.
		/// </summary>
		internal List<StreamedVideoInputContext> GetAggregation(out int portIndex)
		{
			portIndex = tilingOutputPortIndex;
			var shallowCopy = new List<StreamedVideoInputContext>(OutputsCount);
			foreach (var context in DnDCollection)
			{
				shallowCopy.Add(context?.Clone() as StreamedVideoInputContext);
			}

			return shallowCopy;
		}

		/// <summary>
		/// Besides the base reset, forgets the tiling port and the highlighted frame, and leaves
		/// drag blocked only for an Aggregation panel.
		/// </summary>
		internal override void CleanUp()
		{
			base.CleanUp();
			tilingOutputPortIndex = -1;
			borderColorReset = null;
			IsDragBlocked = dragTargetType == OSD.DragDropWMainWindowType.Aggregation;
		}

		/// <summary>
		/// Function that can be used to init all connections since no content are drop-able and drag-able in the destination outputs only.
		/// </summary>
		/// <param name="connectionMapping">The connection mapping with destination output id as key and the content output selected as value.</param>
		internal void PopulateDropTargetWithExistingAggregation(ConnectionMapping connectionMapping)
		{
			// A null mapping leaves the panel as it is.
			if (connectionMapping == null)
			{
				return;
			}

			foreach (var nextOutput in connectionMapping.DisplayOutputLayoutById)
			{
				if (nextOutput.Value == null)
				{
					continue;
				}

				// The key's integer value minus one gives the zero-based slot suffix, so a key
				// with value 1 targets the box ending in 0.
				var eventBoxName = String.Format(DestinationEventboxBaseFormat, ((int)nextOutput.Key) - 1);
				StreamedVideoInputContext context = null;
				switch (nextOutput.Value.Layout)
				{
					case DisplayOutputLayoutType.FullScreen:
						// A full-screen output becomes a single-stream slot with analog audio left
						// false.
						context = new StreamedVideoInputContext(new ListStoreItemDisplayOutputThumbnailTransmitter(new List<StreamId> { nextOutput.Value.GetFullScreenStream() }));
						break;

					// Seamless mouse is shown as a Dynamic stream slot with analog audio enabled.
					case DisplayOutputLayoutType.SeamlessMouse:
						context = new StreamedVideoInputContext(
							true,
							new ListStoreItemDisplayOutputThumbnailTransmitter(new List<StreamId> { StreamId.Dynamic }));
						break;

					case DisplayOutputLayoutType.AggregatorStream:
						// SetTiledMonitor drops, highlights and blocks drag by itself; the return
						// leaves the whole method, so later mapping entries are not handled and
						// the highlight below is not reached.
						SetTiledMonitor(nextOutput.Key.ToIndex(), nextOutput.Value.Streams);

						// do not forget to return
						return;
				}

				// Passing a null source simulates a drop coming from outside the panel.
				Drop(
					null,
					DestinationContainer.FindChildByName<EventBox>(eventBoxName),
					context,
					true);
			}

			// Must appear after the initialization made above
			DoSpecialHighLight();
		}

		/// <summary>
		/// Function that can be used to init all connections since no content are drop-able and drag-able in the destination outputs only.
		/// This is the legacy version which can consider the previous aggregation has a whole.
		/// </summary>
		/// <param name="context">The container describing the aggregation.</param>
		/// <param name="outputIndex">The output index to retain.</param>
		internal void PopulateDropTargetWithExistingAggregation(StreamedVideoInputContext context, int outputIndex)
		{
			// The legacy form spreads the IDs of one aggregated context across slots by position:
			// ID k goes to the slot with suffix k.
			if (context == null)
			{
				return;
			}

			// Remembered so GetAggregation can report the port later.
			tilingOutputPortIndex = outputIndex;
			var i = 0;
			foreach (var containedStreamId in context.ThumbnailTransmitter.Ids)
			{
				Log.Debug(containedStreamId);
				// Invalid IDs leave their slot empty but still advance the position counter.
				if (containedStreamId.IsValid())
				{
					var eventBoxName = String.Format(DestinationEventboxBaseFormat, i);
					var newContext = new StreamedVideoInputContext(
						new ListStoreItemDisplayOutputThumbnailTransmitter(new List<StreamId> { containedStreamId }));
					Drop(
						// Faking the drag-n-drop operation here
						null,
						DestinationContainer.FindChildByName<EventBox>(eventBoxName),
						newContext,
						true);
				}

				++i;
			}

			// Must appear after the initialization made above
			DoSpecialHighLight();
			// Drag is blocked only when the restored content is tiled and the panel is
			// Aggregation.
			if (IsTiledStreamPresent)
			{
				IsDragBlocked = dragTargetType == OSD.DragDropWMainWindowType.Aggregation;
			}
		}

		internal void UnregisterStreamedInputsChanged()
		{
			// The set passed to the controller is built from the first stream ID of every slot,
			// deduplicated, together with the RendererOutput handler.
			foreach (var i in DnDCollection)
			{
				var streamIds = DnDCollection.Select(i2 => i2?.ThumbnailTransmitter?.Ids?.ElementAtOrDefault(0)).Distinct();
				connectionsController.UnregisterStreamedInputsChanged(streamIds, RendererOutput);
			}
		}

		/// <summary>
		/// Gathers, for every output index, both stream and line-in entries plus one backchannel
		/// entry, treating each output as supporting analog audio.
		/// </summary>
		internal (List<string> allComboboxEntries, List<string> backchannelComboboxEntries) GetAllComboboxAudioEntries()
		{
			var allComboboxEntries = new List<string>();
			var backchannelComboboxEntries = new List<string>();

			// An index above 3 adds no stream entries and contributes an empty backchannel string.
			var outputs = OutputsCount;
			for (var i = 0; i < outputs; i++)
			{
				(List<string> fromActiveScreen, string fromBackchannel) = GetComboboxAudioEntriesRelatedTo(i, true);
				allComboboxEntries.AddRange(fromActiveScreen);
				backchannelComboboxEntries.Add(fromBackchannel);
			}

			return (allComboboxEntries, backchannelComboboxEntries);
		}

		/// <summary>
		/// Reverse lookup from displayed text to enum value; blank text or text not found returns
		/// default(T).
		/// </summary>
		internal T GetEnumValueFromAudioComboboxEntry<T>(string entryText)
			where T : Enum
		{
			if (String.IsNullOrWhiteSpace(entryText))
			{
				return default(T);
			}

			T enumValue = default(T);
			// Matching also on the key's type keeps equal texts from different enums apart.
			var entry = localizedStringValueByEnumValue.FirstOrDefault(p => p.Value == entryText && p.Key.GetType() == typeof(T));
			// Found entries always have a non-null key, so only a miss equals the default pair.
			if (!entry.Equals(default(KeyValuePair<Enum, string>)))
			{
				enumValue = (T)Convert.ChangeType(entry.Key, typeof(T));
			}

			return enumValue;
		}

		internal void SetSeamlessMouseWarningMessage()
		{
			// Evaluated on the calling thread; only the label update is moved to the main thread.
			var showMessage = !IsCurrentAggregationValidForSeamlessMouseOrMonoDevice();
			UIManager.ScheduleOnMainThread(
				() =>
				{
					if (showMessage)
					{
						warningSeamlessMouseLabel.Text = StringHelper.LoadString("OSD_Label_NoSeamlessMouseWarning");
						warningSeamlessMouseLabel.Show();
					}
					else
					{
						warningSeamlessMouseLabel.Text = String.Empty;
						warningSeamlessMouseLabel.Hide();
					}
				});
		}

		/// <summary>
		/// Rebuilds the text-by-value map for the three audio enums from the current language
		/// resources.
		/// </summary>
		internal void ResetLocalizedStringDictonary()
		{
			// Clears the old dictionary before the new one replaces it, so a holder of the old
			// reference sees it empty.
			localizedStringValueByEnumValue?.Clear();
			var audioOutputSources = Enum.GetValues(typeof(AudioOutputSource));
			var audioBackchannelDestinations = Enum.GetValues(typeof(RxBackChannelAudioDestination));
			var backchannelAudioSources = Enum.GetValues(typeof(RxBackChannelAudioSource));

			// Capacity is the next prime after the total enum member count, so all entries fit
			// without regrowth.
			var dictionaryCapacity = MathHelper.FindNextPrimeNumber(audioOutputSources.Length + audioBackchannelDestinations.Length + backchannelAudioSources.Length);
			var dictionary = new Dictionary<Enum, string>(dictionaryCapacity);

			// Boxed enum keys compare by type as well as value, so members of different enums
			// never overwrite each other.
			foreach (AudioOutputSource sourceValue in audioOutputSources)
			{
				dictionary[sourceValue] = StringHelper.LoadString(sourceValue, false);
			}

			foreach (RxBackChannelAudioDestination destinationValue in audioBackchannelDestinations)
			{
				dictionary[destinationValue] = StringHelper.LoadString(destinationValue, false);
			}

			foreach (RxBackChannelAudioSource sourceValue in backchannelAudioSources)
			{
				dictionary[sourceValue] = StringHelper.LoadString(sourceValue, false);
			}

			localizedStringValueByEnumValue = dictionary;
		}

		// to be used after PopulateDropTargetWithExistingAggregation
		internal void SetTiledMonitor(int portIndex, IEnumerable<StreamId> ids)
		{
			// The ID list becomes one context, which counts as tiled when it holds more than one
			// valid ID.
			var context = new StreamedVideoInputContext(new ListStoreItemDisplayOutputThumbnailTransmitter(ids.ToList()));
			// Slots are searched by name; a port index without a matching box only logs an error.
			var name = String.Format(DestinationEventboxBaseFormat, portIndex);
			foreach (var nextChild in this.EventBoxesDestination)
			{
				if (nextChild.Name == name)
				{
					// Unlike the other population paths, the drop is done with the last argument
					// false.
					Drop(null, nextChild, context, false);

					DoSpecialHighLight();
					IsDragBlocked = dragTargetType == OSD.DragDropWMainWindowType.Aggregation;
					return;
				}
			}

			Log.Error($"Event box for port index {portIndex} not found.");
		}

		protected override void OnDragDataReceived(object sender, DragDataReceivedArgs e)
		{
			// Payload is UTF-8 text; from a TreeView it is "rowUuid_column", from another slot it
			// is the slot index.
			var dndData = System.Text.Encoding.UTF8.GetString(e.SelectionData.Data);
			// Stays false unless a drop happens or a clone of a dynamic slot is refused, and is
			// reported to GTK by Drag.Finish.
			var state = false;
			StreamedVideoInputContext newContext = null;
			if (!String.IsNullOrWhiteSpace(dndData))
			{
				if (sender is EventBox eventBox)
				{
					var source = Drag.GetSourceWidget(e.Context);
					if (source is TreeView sourceIcons)
					{
						// For "abc_2", the row with UUID abc is looked up and column 2 read as the
						// transmitter thumbnail.
						var splittedData = dndData.Split('_');
						var rowUuid = splittedData[0];
						var columnIndex = splittedData[1];
						if (sourceIcons.Model.TryGetIterByUuid(rowUuid, out var iterator))
						{
							// A row that cannot be found leaves newContext null, so nothing is
							// dropped.
							var sourceData = sourceIcons.Model.GetValue(iterator, Int32.Parse(columnIndex)) as ListStoreItemDisplayOutputThumbnailTransmitter;
							newContext = new StreamedVideoInputContext(sourceData);
						}
					}
					else
					{
						// The stored context itself is moved, not a clone.
						var index = Int32.Parse(dndData);
						newContext = DnDCollection.ElementAtOrDefault(index);
						if (CloneAskedByUser)
						{
							var streamId = newContext?.ThumbnailTransmitter?.Ids?.ElementAtOrDefault(0);
							// Cloning the Dynamic slot is refused; the drag is still marked
							// finished with success so nothing is dropped.
							if (streamId == StreamId.Dynamic)
							{
								newContext = null;
								state = true;
							}
						}
					}

					if (newContext != null)
					{
						Drop(source, eventBox, newContext, true);
						// Currently this only writes a debug log line.
						OptimizeAudioComboboxEntries();
						state = true;
					}
				}
			}

			Drag.Finish(e.Context, state, true, e.Time);
		}

		protected override void DoFinalizeDrop(Widget source, Widget destination, StreamedVideoInputContext value)
		{
			// Content without an ID list gets no rendering at all.
			if (destination is EventBox eventBox && value.ThumbnailTransmitter.Ids != null)
			{
				if (value.IsTiled)
				{
					// The tooltip lists each valid ID on its own line, with the port shown
					// one-based.
					var streamIds = value.ThumbnailTransmitter.Ids.Where(i => i.IsValid()).ToList();
					var streamIdsSingleBlock = streamIds.Select(i => String.Format(StreamIdFormat, i.Uuid, " ", i.PortIndex + 1));
					var tooltip = String.Format(StringHelper.LoadString("Tooltip_StreamId_Tiling_Format"), String.Join(Environment.NewLine, streamIdsSingleBlock));
					var text = StringHelper.LoadString("StreamId_Tiling");
					ApplyRenderingForSpecificStreamId(eventBox, text, ListStoreItemDisplayOutputThumbnail.TiledPreview, tooltip);
				}
				else
				{
					// Only the first ID matters for a non-tiled slot.
					var streamId = value.ThumbnailTransmitter.Ids.ElementAtOrDefault(0);
					if (streamId == StreamId.Dynamic)
					{
						var text = StringHelper.LoadString("StreamId_Dynamic");
						ApplyRenderingForSpecificStreamId(eventBox, text, ListStoreItemDisplayOutputThumbnail.DynamicPreview);
						// Audio entries for a Dynamic slot use the context's analog audio flag to
						// decide whether line-in and backchannel entries are kept.
						var index = GetIndexFrom(eventBox.Name);
						(List<string> comboboxAudioEntriesAllStreams, string comboboxAudioEntriesBackchannel) = GetComboboxAudioEntriesRelatedTo(index, value.AnalogAudioSupportedOnTx);
						this.populateAudioCombobox?.Invoke(comboboxAudioEntriesAllStreams, comboboxAudioEntriesBackchannel);
					}
					else
					{
						// Registration makes RendererOutput run for later changes of this stream.
						connectionsController.RegisterStreamedInputChanged(streamId, RendererOutput);

						var streamIdLabelControl = GetStreamIdLabelControlRelatedTo(eventBox);
						// Stream ID on two lines, for example port index 0 shown as 1 under the
						// UUID.
						streamIdLabelControl.Text = String.Format(StreamIdFormat, streamId.Uuid, Environment.NewLine, streamId.PortIndex + 1);
						// Refreshes the info tooltip icon for the slot right away.
						DoProcessEventBoxButton1Released(eventBox);
					}
				}

				// The highlight target is only kept while a dynamic or tiled slot remains.
				if (!IsDynamicStreamPresent && !IsTiledStreamPresent)
				{
					borderColorReset = null;
				}
			}
		}

		protected override void UndoFinalizeDrop(EventBox eventBox, StreamedVideoInputContext value)
		{
			if (eventBox != null && value != null)
			{
				(List<string> comboboxAudioEntriesAllStreams, string comboboxAudioEntriesBackchannel) = GetComboboxAudioEntriesRelatedTo(GetIndexFrom(eventBox.Name), value.AnalogAudioSupportedOnTx);
				var streamIdLabelControl = GetStreamIdLabelControlRelatedTo(eventBox);
				// Same text the label is created with in CreateDndTargetBox.
				streamIdLabelControl.Text = Environment.NewLine;
				var streamId = value.ThumbnailTransmitter?.Ids?.ElementAtOrDefault(0);
				if (streamId.IsValid())
				{
					connectionsController.UnregisterStreamedInputChanged(streamId, RendererOutput);
				}

				// This video input connection has been unregistered, so we need to verify we can still support seamless mouse
				this.unpopulateAudioCombobox?.Invoke(comboboxAudioEntriesAllStreams, new List<String> { comboboxAudioEntriesBackchannel });
				// Re-evaluated after unregistering because the set of inputs has just changed.
				SetSeamlessMouseWarningMessage();

				// Must appear after update/unregistration just done above
				if (streamId == StreamId.Dynamic || value.IsTiled)
				{
					var index = GetIndexFrom(eventBox.Name);
					var frame = DestinationContainer.FindChildByName<Frame>(String.Format(frameStreamIdNameBaseFormat, index));
					frame.ModifyBg(StateType.Normal);
					frame.BorderWidth = 1;
				}

				if (IsAggregationEmpty)
				{
					// An empty Aggregation panel blocks drag again; other panel types are
					// unblocked.
					IsDragBlocked = dragTargetType == OSD.DragDropWMainWindowType.Aggregation;
				}
			}
		}

		protected override Box CreateDndTargetBox(int currentIteration, PhysicalMonitorsLayout extraParam)
		{
			// Only the reference is compared, so a new but equal layout object still replaces the
			// cache.
			if (physicalLayout != extraParam)
			{
				// Cache value
				physicalLayout = extraParam;
			}

			Box tableCell = null;

			// iteration means current table row start at 0 to 3 for primary display to quadruple display
			var index = extraParam.OrderedOutputs.ElementAt(currentIteration).ToIndex();

			if (index != -1)
			{
				// Box container initialization
				var isHorizontalPortrait = extraParam.MonitorsLayout.IsHorizontal() || extraParam.MonitorsLayout.IsSquare();
				tableCell = isHorizontalPortrait ? new VBox() : new HBox();
				tableCell.Spacing = 1;
				int width;
				int height;
				// Horizontal monitors and every Tiling panel use the thumbnail size as is;
				// otherwise width and height are swapped for a portrait cell.
				var isUsingFirstMapping = DragDropLayout.MonitorsPixbuf[index].Item3 == Orientation.Horizontal || dragTargetType == OSD.DragDropWMainWindowType.Tiling;
				if (isUsingFirstMapping)
				{
					width = (int)OSD.ThumbnailWidth;
					height = (int)OSD.ThumbnailHeight;
				}
				else
				{
					width = (int)OSD.ThumbnailHeight;
					height = (int)OSD.ThumbnailWidth;
				}

				// Controls initialization
				Widget buttonOutputOrLabelOutputIndex = null;
				if (dragTargetType == OSD.DragDropWMainWindowType.Aggregation)
				{
					// Non-tiling outputs get a plain bold one-based index; for index 0 the markup
					// shows 1.
					if (!OutputsAuthorizedForTiling.Contains(extraParam.OrderedOutputs.ElementAt(currentIteration)))
					{
						buttonOutputOrLabelOutputIndex = new Label
						{
							HeightRequest = 27,
							Justify = Justification.Center,
							Name = String.Format(labelOutputIndexNameBaseFormat, index),
							UseMarkup = true,
							Markup = $"<b>{index + 1}</b>"
						};
					}
					else
					{
						var labelOutputIndex = new Label($"<b>{index + 1}</b>") { UseMarkup = true };
						labelOutputIndex.ModifyFg(StateType.Normal, new Gdk.Color(255, 128, 0));
						var buttonOutputIndex = new Button(labelOutputIndex)
						{
							Name = String.Format(buttonOutputIndexNameFormat, index),
							Relief = ReliefStyle.None,
						};
						// The handler is required by the constructor for Aggregation panels, so it
						// is present here.
						buttonOutputIndex.Clicked += tilingClickHandler.Invoke;
						buttonOutputOrLabelOutputIndex = buttonOutputIndex;
					}
				}

				var streamIdLabelControl = new Label
				{
					Justify = isHorizontalPortrait ? Justification.Center : Justification.Left,
					Name = String.Format(labelStreamIdNameBaseFormat, index),
					Text = Environment.NewLine
				};

				var frame = new Frame
				{
					ShadowType = ShadowType.In,
					Name = String.Format(frameStreamIdNameBaseFormat, index)
				};

				var mainFixed = new Gtk.Fixed
				{
					HasWindow = false,
					WidthRequest = width,
					HeightRequest = height
				};

				var eventBox = new EventBox
				{
					Name = String.Format(DestinationEventboxBaseFormat, index),
					WidthRequest = width,
					HeightRequest = height,
					VisibleWindow = false
				};

				var alignmentDragIcon = new Alignment(0.5f, 0.5f, 0, 0);
				// The base class wires the drag and drop events onto this box.
				SetDnDEvents(eventBox);

				var dndIcon = new Image
				{
					Name = String.Format(ImageNameBaseFormat, index),
					WidthRequest = width,
					HeightRequest = height
				};
				// Each slot gets its own copy so later thumbnail changes do not alter the shared
				// image.
				dndIcon.Pixbuf = DnDImage.Copy();

				var destinationTooltipEventbox = new EventBox
				{
					Name = String.Format(destinationTooltipEventboxBaseFormat, index),
					VisibleWindow = false,
					NoShowAll = true
				};
				// The tooltip box starts hidden through NoShowAll and accepts all events so its
				// tooltip can appear.
				destinationTooltipEventbox.Events = destinationTooltipEventbox.Events | Gdk.EventMask.AllEventsMask;
				var tooltipIcon = new Image { Name = String.Format(imageNameTooltipBaseFormat, index) };
				tooltipIcon.Pixbuf = Stetic.IconLoader.LoadIcon(tooltipIcon, "gtk-dialog-info", IconSize.Menu);

				alignmentDragIcon.Add(dndIcon);
				eventBox.Add(alignmentDragIcon);
				mainFixed.Add(eventBox);
				destinationTooltipEventbox.Add(tooltipIcon);
				mainFixed.Add(destinationTooltipEventbox);
				var fixedDestinationTooltipEventbox = mainFixed[destinationTooltipEventbox] as Gtk.Fixed.FixedChild;
				// The info icon offset is swapped together with the cell's width and height.
				if (isUsingFirstMapping)
				{
					fixedDestinationTooltipEventbox.X = 75;
					fixedDestinationTooltipEventbox.Y = 33;
				}
				else
				{
					fixedDestinationTooltipEventbox.X = 33;
					fixedDestinationTooltipEventbox.Y = 75;
				}

				frame.Add(mainFixed);

				// Only Aggregation panels have an index widget above or beside the frame.
				if (buttonOutputOrLabelOutputIndex != null)
				{
					tableCell.PackStart(buttonOutputOrLabelOutputIndex, true, true, 0);
				}

				tableCell.PackStart(frame, true, true, 0);
				tableCell.PackStart(streamIdLabelControl, true, true, 0);
			}

			return tableCell;
		}

		/// <summary>
		/// Aggregation targets occupy table row 2 to 3 and Tiling targets row 1 to 2, both with no
		/// expand or fill; any other type keeps the anchoring given.
		/// </summary>
		protected override void AnchorDnDTargetTable(Table.TableChild tableChild)
		{
			if (dragTargetType == OSD.DragDropWMainWindowType.Aggregation)
			{
				tableChild.TopAttach = 2;
				tableChild.BottomAttach = 3;
				tableChild.XOptions = 0;
				tableChild.YOptions = 0;
				return;
			}

			if (dragTargetType == OSD.DragDropWMainWindowType.Tiling)
			{
				tableChild.TopAttach = 1;
				tableChild.BottomAttach = 2;
				tableChild.XOptions = 0;
				tableChild.YOptions = 0;
			}
		}

		/// <summary>
		/// Builds the info tooltip of a slot from its last known input state; a slot with no input
		/// yet hides the icon and clears the text.
		/// </summary>
		protected override void DoProcessEventBoxButton1Released(EventBox eventBox)
		{
			var index = GetIndexFrom(eventBox.Name);
			var context = DnDCollection.ElementAtOrDefault(index);
			var name = String.Format(destinationTooltipEventboxBaseFormat, index);
			var tooltipEventBox = DestinationContainer.FindChildByName<EventBox>(name);
			if (context == null || context.StreamedVideoInput == null)
			{
				tooltipEventBox.NoShowAll = true;
				tooltipEventBox.Hide();
				tooltipEventBox.TooltipText = String.Empty;
			}
			else
			{
				var tooltipText = StringHelper.LoadString("DragDropMainWindow_NoStreamDetectedOnPort_Format");
				var streamId = context.ThumbnailTransmitter?.Ids?.ElementAtOrDefault(0);
				if (context.StreamedVideoInput.IsConnected)
				{

					tooltipText = StringHelper.LoadString("DragDropMainWindow_StreamDetectedOnPort_Format");
					// With no stream ID the format placeholders are left unfilled.
					if (streamId != null)
					{
						tooltipText = String.Format(tooltipText, streamId.PortIndex + 1, streamId.Uuid);
					}

					var txNoVideoMessage = StringHelper.LoadString("DragDropMainWindow_NoVideo");
					var audioBool = context.StreamedVideoInput.IsAudioDetected ? StringHelper.LoadString("DragDropMainWindow_AudioDetected") : StringHelper.LoadString("DragDropMainWindow_NoAudio");
					var ediIsFixed = context.StreamedVideoInput.IsEdidFixed ? StringHelper.LoadString("DragDropMainWindow_EdidsFixed") : StringHelper.LoadString("DragDropMainWindow_EdidsDynamic");
					// Manufacturer and model joined with " - ".
					var manufacturerAndModel = String.Join(" - ", context.StreamedVideoInput.Manufacturer, context.StreamedVideoInput.Model);
					if (context.StreamedVideoInput.IsStreamPresent)
					{
						var mode = context.StreamedVideoInput.CurrentMode;
						// Rounds the frame rate to two decimals: 59.94005994 becomes 5994.005994,
						// rounds to 5994 and gives 59.94.
						var rate = Math.Round(mode.FrameRate.AsDouble() * 100) * 0.01;
						txNoVideoMessage = String.Format(
							StringHelper.LoadString("DragDropMainWindow_StreamInfo_Format"),
							mode.FrameSize.Width,
							mode.FrameSize.Height,
							mode.IsInterlaced ? "i" : String.Empty,
							rate);
					}

					// Lines in order: detection text, EDID mode, manufacturer and model, video
					// mode or no-video text, audio state.
					tooltipText = String.Join(
						Environment.NewLine,
						tooltipText,
						ediIsFixed,
						manufacturerAndModel,
						txNoVideoMessage,
						audioBool);
				}
				else if (streamId != null)
				{
					tooltipText = String.Format(
						tooltipText,
						streamId.PortIndex + 1,
						streamId.Uuid);
				}

				// Clearing NoShowAll lets ShowAll reveal the icon.
				tooltipEventBox.NoShowAll = false;
				tooltipEventBox.ShowAll();
				tooltipEventBox.TooltipText = tooltipText;
			}
		}

		/// <summary>
		/// Hides the icon but leaves a "no output selected" tooltip text, then re-evaluates the
		/// seamless-mouse warning.
		/// </summary>
		protected override void UndoProcessEventBoxButton1Released(EventBox eventBox)
		{
			var index = GetIndexFrom(eventBox.Name);
			var name = String.Format(destinationTooltipEventboxBaseFormat, index);
			var tooltipEventBox = DestinationContainer.FindChildByName<EventBox>(name);
			tooltipEventBox.Hide();
			tooltipEventBox.TooltipText = StringHelper.LoadString("DragDropMainWindow_NoOutputSelected");
			SetSeamlessMouseWarningMessage();
		}

		protected override void OnLeftClick(object sender)
		{
			// In an unblocked Aggregation panel a left click on an empty or filled slot drops a
			// Dynamic stream, and only while no slot already holds one.
			if (!IsDragBlocked && dragTargetType == OSD.DragDropWMainWindowType.Aggregation && !IsDynamicStreamPresent)
			{
				var thumbnail = new ListStoreItemDisplayOutputThumbnailTransmitter(new List<StreamId> { StreamId.Dynamic });
				var context = new StreamedVideoInputContext(true, thumbnail);
				var eventBox = sender as EventBox;
				Drop(null, eventBox, context, true);

				DoSpecialHighLight();
			}
		}

		protected override void DoSpecialHighLight()
		{
			// Does nothing until ApplyRenderingForSpecificStreamId has recorded a frame.
			borderColorReset?.ModifyBg(StateType.Normal, OrangeSpecialStreamId);
		}

		protected override void OnEventBoxButtonPress(object sender, ButtonPressEventArgs e)
		{
			base.OnEventBoxButtonPress(sender, e);
			// Pressing on the Dynamic slot while cloning is asked cancels the clone request,
			// matching the refusal in OnDragDataReceived.
			if (CloneAskedByUser && IsDynamicStreamPresent)
			{
				var eventBoxClicked = sender as EventBox;
				var index = GetIndexFrom(eventBoxClicked.Name);
				var context = DnDCollection.ElementAtOrDefault(index);
				var streamId = context?.ThumbnailTransmitter?.Ids?.ElementAtOrDefault(0);
				if (streamId == StreamId.Dynamic)
				{
					CloneAskedByUser = false;
				}
			}
		}

		/// <summary>
		/// Static handler: the subscription keeps no reference to any instance, and each
		/// constructed instance adds one more subscription.
		/// </summary>
		static void LanguageHelper_LanguageChanged(object sender, EventArgs e)
		{
			audioBackchannelDestinationStringBaseFormat = StringHelper.LoadString("DragDropMainWindow_AudioBackchannelDestinationBase_Format");
			audioVideoMonitorStringBaseFormat = StringHelper.LoadString("DragDropMainWindow_AudioVideoMonitorStringBase_Format");
			audioLineInMonitorStringBaseFormat = StringHelper.LoadString("DragDropMainWindow_AudioLineInMonitorStringBase_Format");
		}

		Label GetStreamIdLabelControlRelatedTo(EventBox eventBox)
		{
			if (eventBox == null)
			{
				return null;
			}

			Label output = null;
			// Only the last character of the name is used, so only slot indices 0 to 9 resolve to
			// a label.
			var lastChar = eventBox.Name.Last();
			if (Char.IsDigit(lastChar))
			{
				var numericValue = (int)Char.GetNumericValue(lastChar);
				var name = String.Format(labelStreamIdNameBaseFormat, numericValue);
				output = DestinationContainer.FindChildByName<Label>(name);
			}
			else
			{
				Log.Warn("Eventbox named " + eventBox.Name + " is not supported");
			}

			return output;
		}

		(List<string> comboboxAudioEntriesAllStreams, string comboboxAudioEntriesBackchannel) GetComboboxAudioEntriesRelatedTo(int eventBoxIndex, bool isAppliance)
		{
			var comboboxAudioEntriesAllStreams = new List<string>();
			var comboboxAudioEntriesBackchannel = String.Empty;
			// Only indices 0 to 3 have resource entries; the resource keys use the one-based
			// number, so index 0 loads the keys ending in 1.
			if (eventBoxIndex >= 0 && eventBoxIndex <= 3)
			{
				comboboxAudioEntriesAllStreams.Add(StringHelper.LoadString($"AudioOutputSource_AudioVideoStream{eventBoxIndex + 1}"));
				comboboxAudioEntriesAllStreams.Add(StringHelper.LoadString($"AudioOutputSource_LineInFromTxOnMonitor{eventBoxIndex + 1}"));
				comboboxAudioEntriesBackchannel = StringHelper.LoadString($"RxBackChannelAudioDestination_TxOnMonitor{eventBoxIndex + 1}");
			}
			else
			{
				Log.Warn($"Eventbox at {eventBoxIndex} is not supported");
			}

			// Currently, in a 1 stream exploitation (no stream tiling) only.
			if (!isAppliance)
			{
				comboboxAudioEntriesAllStreams.RemoveAt(comboboxAudioEntriesAllStreams.Count - 1);
				comboboxAudioEntriesBackchannel = String.Empty;
			}

			return (comboboxAudioEntriesAllStreams, comboboxAudioEntriesBackchannel);
		}

		/// <summary>
		/// Event handler for input changes of a registered stream; every slot whose first ID equals
		/// the changed ID is updated, so duplicated streams refresh together.
		/// </summary>
		void RendererOutput(object sender, StreamedVideoInputChangedEventArgs e)
		{
			// The rendering zone is found from the DnDCollection order
			var changed = DnDCollection.Where(i => i != null && i.ThumbnailTransmitter?.Ids?.ElementAtOrDefault(0) == e.StreamId);
			foreach (var changedOutput in changed)
			{
				changedOutput.Update(e);
				// The slot index is recovered from the context's position and names its thumbnail
				// image.
				var actualIndexInDnD = DnDCollection.IndexOf(changedOutput);
				var actualThumbnailName = String.Format(ImageNameBaseFormat, actualIndexInDnD);
				var image = DestinationContainer.FindChildByName<Image>(actualThumbnailName);
				var rotation = dragTargetType == OSD.DragDropWMainWindowType.Aggregation ? DragDropLayout.GetPixbufRotation(actualIndexInDnD) : PixbufRotation.None;
				// An empty or missing thumbnail leaves the current image untouched.
				if (image != null && (e.Thumbnail?.Length ?? 0) != 0)
				{
					UIManager.ScheduleOnMainThread(
						() =>
						{
							try
							{
								// Decoding and rotation happen on the main thread; bytes GDK
								// cannot decode clear the image instead.
								image.Pixbuf = new Gdk.Pixbuf(e.Thumbnail).RotateSimple(rotation);
							}
							catch (GLib.GException ex)
							{
								Log.Warn("An unexpected exception occured while rendering a thumbnail.", ex);
								image.Pixbuf = null;
							}
						});
				}

				(List<string> comboboxAudioEntriesAllStreams, string comboboxAudioEntriesBackchannel) = GetComboboxAudioEntriesRelatedTo(actualIndexInDnD, changedOutput.AnalogAudioSupportedOnTx);
				this.populateAudioCombobox?.Invoke(comboboxAudioEntriesAllStreams, comboboxAudioEntriesBackchannel);
			}

			// Every time output thumbnail is updateable that means the seamless mouse support may have changed following intervening update
			SetSeamlessMouseWarningMessage();
		}

		void OptimizeAudioComboboxEntries()
		{
			Log.Debug("Optimization (to be implemented)...");
		}

		/// <summary>
		/// The current return value is true in every case, so the warning label is always hidden.
		/// </summary>
		bool IsCurrentAggregationValidForSeamlessMouseOrMonoDevice()
		{
			var isCurrentAggregationValidInERTX = IsAggregationEmpty;// 1 output port ERTX can exploit valid Aggregation over multiple screens

			return true; // Currently there is no need to either check for 1 output port ERTX seamless mouse or mono device support
		}

		void ApplyRenderingForSpecificStreamId(EventBox eventBox, string inputText, byte[] thumbnail, string tooltipText = null)
		{
			var index = GetIndexFrom(eventBox.Name);
			var thumbnailName = String.Format(ImageNameBaseFormat, index);
			var image = DestinationContainer.FindChildByName<Image>(thumbnailName);
			// Only Aggregation slots rotate previews to their monitor's orientation.
			var rotation = dragTargetType == OSD.DragDropWMainWindowType.Aggregation ? DragDropLayout.GetPixbufRotation(index) : PixbufRotation.None;
			var streamIdLabelControl = GetStreamIdLabelControlRelatedTo(eventBox);
			// The preview is scaled to three quarters of the thumbnail size before rotation.
			image.Pixbuf = new Gdk.Pixbuf(thumbnail)
				.ScaleSimple((int)(OSD.ThumbnailWidth * 0.75), (int)(OSD.ThumbnailHeight * 0.75), InterpType.Bilinear)
				.RotateSimple(rotation);
			// This frame becomes the one DoSpecialHighLight paints orange.
			borderColorReset = DestinationContainer.FindChildByName<Frame>(String.Format(frameStreamIdNameBaseFormat, index));
			streamIdLabelControl.Text = inputText;
			if (tooltipText != null)
			{
				streamIdLabelControl.TooltipText = tooltipText;
			}
		}

		/// <summary>
		/// Per-slot record of the dropped transmitter thumbnail, the last reported input state and
		/// whether the transmitter supports analog audio; each instance gets a new sequential ID.
		/// </summary>
		internal class StreamedVideoInputContext : ICloneable, IEquatable<StreamedVideoInputContext>
		{
			/// <summary>
			/// Shared counter feeding ID; every constructor, including the one used by Clone, takes
			/// the next value.
			/// </summary>
			static long totalInstanceCreated;

			public StreamedVideoInputContext(bool analogAudioSupportedOnTx, ListStoreItemDisplayOutputThumbnailTransmitter thumbnailTransmitter)
				: this(thumbnailTransmitter)
			{
				AnalogAudioSupportedOnTx = analogAudioSupportedOnTx;
			}

			public StreamedVideoInputContext(ListStoreItemDisplayOutputThumbnailTransmitter thumbnailTransmitter)
			{
				ID = totalInstanceCreated++;
				ThumbnailTransmitter = thumbnailTransmitter;
			}

			StreamedVideoInputContext()
			{
				ID = totalInstanceCreated++;
			}

			public long ID { get; }

			public ListStoreItemDisplayOutputThumbnailTransmitter ThumbnailTransmitter { get; private set; }

			/// <summary>
			/// First ID of the transmitter, or null when there is no transmitter or list.
			/// </summary>
			public StreamId StreamId => ThumbnailTransmitter?.Ids?.FirstOrDefault();

			public StreamedVideoInput StreamedVideoInput { get; private set; }

			public bool AnalogAudioSupportedOnTx { get; private set; }

			/// <summary>
			/// Counts valid IDs: a list with two valid IDs and two Unused entries is tiled, a list
			/// with one valid ID is not.
			/// </summary>
			public bool IsTiled => ThumbnailTransmitter?.Ids?.Count(i => i?.IsValid() ?? false) > 1;

			public static bool operator ==(StreamedVideoInputContext left, StreamedVideoInputContext right)
			{
				// Same reference, including both null, is equal; the object casts below avoid
				// calling this operator recursively.
				if (Object.ReferenceEquals(left, right))
				{
					return true;
				}

				if (((object)left == null) || ((object)right == null))
				{
					return false;
				}

				return left.Equals(right);
			}

			public static bool operator !=(StreamedVideoInputContext left, StreamedVideoInputContext right) => !(left == right);

			public override bool Equals(Object obj) => Equals(obj as StreamedVideoInputContext);

			public bool Equals(StreamedVideoInputContext other)
			{
				if ((object)other == null)
				{
					return false;
				}

				if (ReferenceEquals(this, other))
				{
					return true;
				}

				// An exact type match is required, not just assignability.
				if (GetType() != other.GetType())
				{
					return false;
				}

				// ID is part of equality, so a clone, which always gets a new ID, never equals its
				// source.
				return StreamedVideoInput == other.StreamedVideoInput
					&& ThumbnailTransmitter == other.ThumbnailTransmitter
					&& AnalogAudioSupportedOnTx == other.AnalogAudioSupportedOnTx
					&& ID == other.ID;
			}

			public override int GetHashCode()
			{
				var hashCode = ThumbnailTransmitter?.GetHashCode() ?? 0;
				// When StreamedVideoInput is null the lifted addition gives null, and the running
				// value restarts at 0.
				hashCode = (((hashCode << 2) | (hashCode >> 30)) + StreamedVideoInput?.GetHashCode()) ?? 0;
				hashCode = ((hashCode << 2) | (hashCode >> 30)) + AnalogAudioSupportedOnTx.GetHashCode();
				hashCode = ((hashCode << 2) | (hashCode >> 30)) + ID.GetHashCode();
				return hashCode;
			}

			/// <summary>
			/// Copies all members through their DeepClone methods, but the copy gets a fresh ID
			/// from the counter.
			/// </summary>
			public object Clone()
			{
				var output = new StreamedVideoInputContext();
				output.StreamedVideoInput = StreamedVideoInput?.DeepClone() as StreamedVideoInput;
				output.ThumbnailTransmitter = ThumbnailTransmitter?.DeepClone() as ListStoreItemDisplayOutputThumbnailTransmitter;
				output.AnalogAudioSupportedOnTx = AnalogAudioSupportedOnTx;
				return output;
			}

			/// <summary>
			/// Compares the same members as Equals except ID, so a context and its clone can be
			/// matched.
			/// </summary>
			public bool IsAClone(StreamedVideoInputContext streamedVideoInputContext)
			{
				return StreamedVideoInput == streamedVideoInputContext?.StreamedVideoInput
					&& ThumbnailTransmitter == streamedVideoInputContext?.ThumbnailTransmitter
					&& AnalogAudioSupportedOnTx == streamedVideoInputContext?.AnalogAudioSupportedOnTx;
			}

			/// <summary>
			/// Overwrites the input state and the analog audio flag with the values of the latest
			/// change event.
			/// </summary>
			public void Update(StreamedVideoInputChangedEventArgs e)
			{
				StreamedVideoInput = e.Input;
				AnalogAudioSupportedOnTx = e.IsAppliance;
			}

			/// <summary>
			/// Missing or blank transmitter and input text show as "none".
			/// </summary>
			public override string ToString()
			{
				var thumbnailTransmitter = ThumbnailTransmitter?.ToString();
				var streamedVideoInput = StreamedVideoInput?.ToString();

				return $"{nameof(ID)} = {ID}"
					+ " - "
					+ "ThumbnailTransmitter = " + (String.IsNullOrWhiteSpace(thumbnailTransmitter) ? "none" : thumbnailTransmitter)
					+ ", StreamedVideoInput = " + (String.IsNullOrWhiteSpace(streamedVideoInput) ? "none" : streamedVideoInput)
					+ ", "
					+ $"{nameof(AnalogAudioSupportedOnTx)} = {AnalogAudioSupportedOnTx}, "
					+ $"{nameof(IsTiled)} = {IsTiled}";
			}
		}
	}
}
