/*
 * Manages drag and drop of TClonable items onto a grid of numbered event boxes, with a subclass
 * supplying the widgets, the drop handling and the finalize and undo hooks. DnDCollection holds
 * one slot per output, and null means empty. BuildDropTable builds the grid, and each box is then
 * expected to be registered through SetDnDEvents. A drag starts in OnDragBegin, which highlights
 * the registered boxes and turns them into drop targets only when a thumbnail is found.
 * OnDragDataGet encodes the payload, and the subclass's OnDragDataReceived calls Drop. OnDragDrop
 * or OnDragFailed then removes the highlight and the drop targets and resets the drag flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solnerel.Device;
using Solnerel.Types;
using Gdk;
using Gtk;
using NLog;
using ServiceStack;
using Utilities.Device;
using AppAndDevice;
using Drag = Gtk.Drag;
using Image = Gtk.Image;

namespace Solnerel.Rx
{
    /// <summary>
    /// TClonable must be a reference type so that a null slot can mean an empty position, and it
    /// must be cloneable so Ctrl-drags can copy an item between boxes.
    /// </summary>
    internal abstract class DragDrop<TClonable, TExtraParam> where TClonable : class, ICloneable, IEquatable<TClonable>
    {
        /// <summary>
        /// Every event box registered through SetDnDEvents, whether it acts as a source or a
        /// destination; highlighting and drop targets are applied to each of them.
        /// </summary>
        private readonly List<EventBox> eventBoxesDestination = new List<EventBox>();

        /// <summary>
        /// Set for every drag that begins (even when no target is enabled) and cleared on drop,
        /// failure or cleanup, so a Button1 release can tell the end of a drag from a plain click.
        /// </summary>
        private bool dragInProgress;

        internal DragDrop(Container destinationContainer, int outputsCount)
        {
            DestinationContainer = destinationContainer;
            OutputsCount = outputsCount;
            // The capacity only reserves space; InitializeCollection then adds OutputsCount null
            // entries so indexing by slot is valid.
            DnDCollection = new List<TClonable>(OutputsCount);

            InitializeCollection();
        }

        internal bool IsAggregationEmpty => !DnDCollection.Any(i => i != null);
        /// <summary>
        /// Compares filled slots with registered boxes, not with OutputsCount, so the result
        /// depends on how many boxes were registered.
        /// </summary>
        internal bool IsAggregationComplete => DnDCollection.Count(i => i != null) == eventBoxesDestination.Count;
        internal abstract TargetEntry[] Targets { get; }

        /// <summary>
        /// Placeholder image at 75% of the thumbnail size, copied into a box's image whenever its
        /// slot is cleared.
        /// </summary>
        internal static readonly Pixbuf DnDImage =
            new Pixbuf(SharedResources.Images.DragAndDrop.AsSharedStream).ScaleSimple((int) (OSD.ThumbnailWidth * 0.75),
                (int) (OSD.ThumbnailHeight * 0.75), InterpType.Bilinear);

        protected static readonly string SourceEventboxBaseFormat = "ConfigureDialog_EventBox_SourceEventBox{0}";
        protected static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());
        private static readonly Pixbuf WhitePreview = new Pixbuf(SharedResources.Images.WhitePreview.AsSharedStream);
        private static readonly Gdk.Color BlueTargetDestination = new Gdk.Color(0, 128, 255);
        protected string ImageNameBaseFormat { get; set; } = "imageOutput{0}";
        protected string DestinationEventboxBaseFormat { get; set; } = "destinationEventBox{0}";
        protected string TableName { get; set; } = "table";
        protected bool IsDragBlocked { get; set; }
        protected Container DestinationContainer { get; }
        protected int OutputsCount { get; }
        /// <summary>
        /// Returns a copy, so callers can iterate while boxes are registered or removed.
        /// </summary>
        protected List<EventBox> EventBoxesDestination => eventBoxesDestination.ToList();
        protected List<TClonable> DnDCollection { get; }
        protected bool CloneAskedByUser { get; set; }
        protected bool ClonePermitted { get; set; }
        protected abstract void OnDragDataReceived(object sender, DragDataReceivedArgs e);
        protected abstract Box CreateDndTargetBox(int currentIteration, TExtraParam extraParam);
        protected abstract void AnchorDnDTargetTable(Table.TableChild tableChild);

        protected abstract void DoFinalizeDrop(Widget source, Widget destination, TClonable value);
        protected abstract void UndoFinalizeDrop(EventBox eventBox, TClonable value);
        protected abstract void DoProcessEventBoxButton1Released(EventBox eventBox);
        protected abstract void UndoProcessEventBoxButton1Released(EventBox eventBox);

        /// <summary>
        /// Returns before resetting anything when no child named TableName exists, for example
        /// before the first BuildDropTable.
        /// </summary>
        internal virtual void CleanUp()
        {
            if (!(DestinationContainer.FindChildByName<Table>(TableName) is Table table))
                return;

            CloneAskedByUser = false;
            dragInProgress = false;

            UnsetTargetDestinations();

            // Iterates a copy because UnsetDnDEvents removes each box from the list.
            foreach (var eventBox in eventBoxesDestination.ToList())
            {
                ClearEventBoxChildrenAndDependencies(eventBox);
                UnsetDnDEvents(eventBox);
            }

            table.Destroy();
            InitializeCollection();
        }

        /// <summary>
        /// Starts from a white preview and replaces it with the dragged item's thumbnail when one
        /// can be read.
        /// </summary>
        internal void OnDragBegin(object sender, DragBeginArgs e)
        {
            if (IsDragBlocked)
                return;

            var pixbuf = WhitePreview.Copy();
            var isThumbnailPresent = false;

            if (sender is TreeView treeView)
            {
                treeView.GetCursor(out var path, out var column);
                treeView.Model.GetIter(out var iter, path);
                // Column 0 is moved to 1 so the first column maps to a thumbnail column.
                var columnIndex = treeView.GetColumnIndex(column);
                if (columnIndex == 0)
                    columnIndex++;

                var index = OSD.ConvertTreeViewColumnIndexToListStoreIndex(columnIndex);

                if (treeView.Model.GetValue(iter, index) is ListStoreItemDisplayOutputThumbnail itemDisplayIp &&
                    (itemDisplayIp?.Thumbnail?.Length ?? 0) != 0)
                {
                    try
                    {
                        // Pixbuf parsing of the stored bytes can throw GException; the white
                        // preview is then kept and drop targets stay disabled.
                        pixbuf = new Pixbuf(itemDisplayIp.Thumbnail);
                        isThumbnailPresent = true;
                    }
                    catch (GLib.GException ex)
                    {
                        Log.Warn("An unexpected exception occured while rendering a thumbnail.", ex);
                    }
                }
            }
            else if (sender is EventBox eventBox)
            {
                Image image;
                // A box whose first child is an Image uses it directly; otherwise the image is
                // found by name using the box's trailing digit.
                var savedElement = eventBox.Children.ElementAtOrDefault(0) as Image;

                if (savedElement == null)
                {
                    var eventBoxIndex = GetIndexFrom(eventBox.Name);
                    var imageName = string.Format(ImageNameBaseFormat, eventBoxIndex);
                    image = DestinationContainer.FindChildByName<Image>(imageName);
                }
                else
                {
                    image = savedElement;
                }

                if (image?.Pixbuf != null)
                {
                    pixbuf = image.Pixbuf.Copy();
                    isThumbnailPresent = true;
                }
            }

            // Targets are enabled only when a real image was found, so dragging an empty box or a
            // row without a thumbnail offers no drop destination.
            if (isThumbnailPresent)
            {
                HighlightsDestinations();
                SetTargetDestinations();
            }

            dragInProgress = true;
            // Centers the drag icon under the pointer.
            Drag.SetIconPixbuf(e.Context, pixbuf, pixbuf?.Width / 2 ?? 0, pixbuf?.Height / 2 ?? 0);
        }

        /// <summary>
        /// Produces the payload: "uuid_index" for a tree-view row (first Id's Uuid plus the
        /// list-store column), or just the slot digit for an event box.
        /// </summary>
        internal void OnDragDataGet(object sender, DragDataGetArgs e)
        {
            var targetType = e.Context.ListTargets();
            byte[] data = null;

            if (sender is TreeView treeView)
            {
                treeView.GetCursor(out var path, out var column);
                treeView.Model.GetIter(out var iter, path);
                var columnIndex = treeView.GetColumnIndex(column);
                if (columnIndex == 0)
                    columnIndex++;

                var index = OSD.ConvertTreeViewColumnIndexToListStoreIndex(columnIndex);

                // Only rows whose cell holds a ListStoreItemDisplayOutputThumbnailTransmitter with
                // Ids produce data; otherwise nothing is set.
                if (treeView.Model.GetValue(iter, index) is ListStoreItemDisplayOutputThumbnailTransmitter itemDisplayIp &&
                    itemDisplayIp?.Ids != null)
                {
                    var uuid = itemDisplayIp.Ids.ElementAtOrDefault(0).Uuid;
                    data = $"{uuid}_{index}".ToUtf8Bytes();
                }
            }
            else if (sender is EventBox eventBox)
            {
                data = GetIndexFrom(eventBox.Name).ToString().ToUtf8Bytes();
            }

            if (data != null)
                e.SelectionData.Set(targetType[0], 8, data);
        }

        /// <summary>
        /// Runs for every drag-failed signal, but clears the dragged box only when the result is
        /// not Success and the box is not a source-group box, so dragging a filled destination to
        /// nowhere empties it.
        /// </summary>
        internal void OnDragFailed(object sender, DragFailedArgs e)
        {
            if (e.Result != DragResult.Success)
            {
                if (sender is EventBox eventBox && !IsASource(eventBox))
                    ClearEventBoxChildrenAndDependencies(eventBox);
            }

            UnhighlightsDestinations();
            UnsetTargetDestinations();

            CloneAskedByUser = false;
            dragInProgress = false;
        }

        /// <summary>
        /// Cells are numbered row by row: with 2 columns and 2 rows, (row 0, col 0)=0, (0,1)=1,
        /// (1,0)=2, (1,1)=3, and that number goes to CreateDndTargetBox.
        /// </summary>
        internal void BuildDropTable(uint columnsNumber, uint rowsNumber, TExtraParam extraParam = default(TExtraParam))
        {
            // Removes any earlier table and resets every slot before the new grid is built.
            CleanUp();

            Table dndTable = new Table(rowsNumber, columnsNumber, false)
            {
                Name = TableName,
                RowSpacing = 2,
                ColumnSpacing = 2
            };

            var i = 0;
            for (uint row = 0; row < rowsNumber; row++)
            {
                for (uint column = 0; column < columnsNumber; column++)
                {
                    var box = CreateDndTargetBox(i , extraParam);
                    dndTable.Add(box);

                    var child = (Table.TableChild)dndTable[box];
                    // Zero attach options means the cells neither expand nor fill.
                    child.XOptions = 0;
                    child.YOptions = 0;
                    child.LeftAttach = column;
                    child.RightAttach = column + 1;
                    child.TopAttach = row;
                    child.BottomAttach = row + 1;

                    i++;
                }
            }

            DestinationContainer.Add(dndTable);
            // Only a Table parent has table-child properties, so anchoring is done only in that
            // case.
            if (DestinationContainer is Table)
                AnchorDnDTargetTable((Table.TableChild)DestinationContainer[dndTable]);

            DestinationContainer.ShowAll();
        }

        protected virtual void OnLeftClick(object sender)
        {
        }

        protected virtual void DoSpecialHighLight()
        {
        }

        /// <summary>
        /// With cleanSource the item moves and the source slot is emptied; otherwise both boxes are
        /// un-finalized, their slots exchanged, and the item now in the source slot is finalized
        /// onto the source box.
        /// </summary>
        protected void Swap(EventBox source, EventBox destination, bool cleanSource)
        {
            var destinationIndex = GetIndexFrom(destination.Name);
            var sourceIndex = GetIndexFrom(source.Name);

            // Either name lacking a trailing digit gives -1, and the swap is skipped.
            if (!IsIndexValid(destinationIndex) || !IsIndexValid(sourceIndex))
                return;

            if (cleanSource)
            {
                DnDCollection[destinationIndex] = DnDCollection[sourceIndex];
                // Clearing happens after the copy; ClearEventBoxChildrenAndDependencies nulls the
                // source slot, runs the undo hooks, removes the source's drag-source role and
                // resets its image.
                ClearEventBoxChildrenAndDependencies(source);
            }
            else
            {
                UndoFinalizeDrop(destination, DnDCollection[destinationIndex]);
                UndoFinalizeDrop(source, DnDCollection[sourceIndex]);
                var swap = DnDCollection[destinationIndex];
                DnDCollection[destinationIndex] = DnDCollection[sourceIndex];
                DnDCollection[sourceIndex] = swap;
                DoFinalizeDrop(destination, source, DnDCollection[sourceIndex]);
            }
        }

        protected void Clone(EventBox source, EventBox destination)
        {
            var destinationIndex = GetIndexFrom(destination.Name);
            var sourceIndex = GetIndexFrom(source.Name);
            // ElementAtOrDefault gives null for a source index outside the list, so the
            // destination slot is emptied.
            DnDCollection[destinationIndex] = DnDCollection.ElementAtOrDefault(sourceIndex)?.Clone() as TClonable;
        }

        /// <summary>
        /// Picks one of three paths: clone when Ctrl was held and both ends are boxes, move or swap
        /// inside one box group, or insertion of an external entry into the destination slot.
        /// </summary>
        protected void Drop(Widget source, Widget destination, TClonable entry, bool setDragSource = true)
        {
            var sourceEventBox = source as EventBox;
            var destinationEventBox = destination as EventBox;

            var cleanSource = true;

            if (CloneAskedByUser && sourceEventBox != null && destinationEventBox != null)
            {
                Clone(sourceEventBox, destinationEventBox);
            }
            else if (IsItSwap(sourceEventBox, destinationEventBox, out var itemPresentAtIndex))
            {
                Swap(sourceEventBox, destinationEventBox, !itemPresentAtIndex);
                // A swap leaves the source filled, so it must not be re-made a drag source below.
                cleanSource = !itemPresentAtIndex;
            }
            else
            {
                var destinationIndex = GetIndexFrom(destinationEventBox?.Name);
                var spotAllreadyTaken = DnDCollection.ElementAtOrDefault(destinationIndex) != null;

                if (spotAllreadyTaken)
                    ClearEventBoxChildrenAndDependencies(destination as EventBox);

                if (IsIndexValid(destinationIndex))
                    DnDCollection[destinationIndex] = entry;
            }

            // Makes the filled destination draggable with Button1 or Ctrl, so it can be moved,
            // swapped or cloned later.
            if (cleanSource && setDragSource)
                Drag.SourceSet(destination, ModifierType.Button1Mask | ModifierType.ControlMask, Targets,
                    DragAction.Copy);

            // The finalize hook runs on every path, with the original entry argument.
            DoFinalizeDrop(source, destination, entry);
        }

        /// <summary>
        /// Only the last character is read, so "destinationEventBox3" gives 3 and
        /// "destinationEventBox12" gives 2; a null name or a non-digit ending gives -1.
        /// </summary>
        protected int GetIndexFrom(string eventBoxName)
        {
            var result = -1;

            var lastChar = eventBoxName?.Last() ?? 'a';

            if (string.IsNullOrWhiteSpace(eventBoxName) || !char.IsDigit(lastChar))
                return result;

            return (int) char.GetNumericValue(lastChar);
        }

        /// <summary>
        /// A swap needs both boxes to share the same name apart from the final digit, such as two
        /// "destinationEventBox" boxes; itemPresentAtIndex is set before the null check so callers
        /// always receive it.
        /// </summary>
        protected bool IsItSwap(EventBox sourceEventBox, EventBox destinationEventBox, out bool itemPresentAtIndex)
        {
            var result = false;
            var destinationIndex = GetIndexFrom(destinationEventBox?.Name);
            itemPresentAtIndex = DnDCollection.ElementAtOrDefault(destinationIndex) != null;

            if (sourceEventBox == null || destinationEventBox == null)
                return result;

            var sourceIndependentPart = sourceEventBox.Name.Substring(0, sourceEventBox.Name.Length - 1);
            var destinationIndependentPart = destinationEventBox.Name.Substring(0, destinationEventBox.Name.Length - 1);

            return sourceIndependentPart == destinationIndependentPart;
        }

        protected bool IsIndexValid(int index)
        {
            return index >= 0 && index < DnDCollection.Count;
        }

        /// <summary>
        /// Ctrl on press marks the next drop as a clone; the flag is reset by drop, drag failure
        /// and cleanup.
        /// </summary>
        protected virtual void OnEventBoxButtonPress(object sender, ButtonPressEventArgs e)
        {
            if (sender is EventBox && e.Event.State.HasFlag(ModifierType.ControlMask) && !IsDragBlocked)
                CloneAskedByUser = true;
        }

        protected void SetDnDEvents(EventBox eventBox)
        {
            eventBox.DragDataReceived += OnDragDataReceived;
            eventBox.DragBegin += OnDragBegin;
            eventBox.DragDataGet += OnDragDataGet;
            eventBox.DragFailed += OnDragFailed;
            eventBox.ButtonReleaseEvent += OnEventBoxButtonReleased;
            eventBox.DragDrop += OnDragDrop;
            // ClonePermitted must hold the same value when UnsetDnDEvents runs, or the press
            // handler is left attached.
            if (ClonePermitted)
                eventBox.ButtonPressEvent += OnEventBoxButtonPress;

            eventBoxesDestination.Add(eventBox);
        }

        private void UnsetDnDEvents(EventBox eventBox)
        {
            eventBox.DragDataReceived -= OnDragDataReceived;
            eventBox.DragBegin -= OnDragBegin;
            eventBox.DragDataGet -= OnDragDataGet;
            eventBox.DragFailed -= OnDragFailed;
            eventBox.ButtonReleaseEvent -= OnEventBoxButtonReleased;
            eventBox.DragDrop -= OnDragDrop;
            if (ClonePermitted)
                eventBox.ButtonPressEvent -= OnEventBoxButtonPress;

            eventBoxesDestination.Remove(eventBox);
        }

        /// <summary>
        /// Runs on the destination when a drop occurs, before data is received, and only resets
        /// visuals and flags; storing the item is left to OnDragDataReceived.
        /// </summary>
        private void OnDragDrop(object sender, DragDropArgs e)
        {
            UnhighlightsDestinations();
            UnsetTargetDestinations();

            dragInProgress = false;
            CloneAskedByUser = false;
        }

        private void HighlightsDestinations()
        {
            foreach (var eventBox in eventBoxesDestination)
            {
                // The highlight is drawn on the nearest Frame ancestor; boxes without one are
                // skipped.
                var frame = eventBox.FindFirstParent<Frame>();
                frame?.ModifyBg(StateType.Normal, BlueTargetDestination);
            }
        }

        private void UnhighlightsDestinations()
        {
            foreach (var eventBox in eventBoxesDestination)
            {
                var frame = eventBox.FindFirstParent<Frame>();
                // Calling ModifyBg without a color restores the default background.
                frame?.ModifyBg(StateType.Normal);
            }

            DoSpecialHighLight();
        }

        private void SetTargetDestinations()
        {
            // Destinations are enabled only during a drag and removed afterwards, so boxes don't
            // accept drops otherwise.
            foreach (var eventBox in eventBoxesDestination)
                Drag.DestSet(eventBox, DestDefaults.All, Targets, DragAction.Copy);
        }

        private void UnsetTargetDestinations()
        {
            foreach (var eventBox in eventBoxesDestination)
                Drag.DestUnset(eventBox);
        }

        /// <summary>
        /// Does nothing when the slot is empty or the name gives no valid index.
        /// </summary>
        private void ClearEventBoxChildrenAndDependencies(EventBox eventBox)
        {
            if (eventBox == null)
                return;

            var output = GetImageControlRelatedTo(eventBox);

            var index = GetIndexFrom(eventBox.Name);
            var tClonable = DnDCollection.ElementAtOrDefault(index);

            if (tClonable != null)
            {
                // The slot is emptied before the undo hook runs, so the hook already sees the
                // collection without the item.
                DnDCollection[index] = default(TClonable);

                UndoFinalizeDrop(eventBox, tClonable);

                Drag.SourceUnset(eventBox);

                // Resets the related image to the placeholder.
                output.Pixbuf = DnDImage.Copy();
                UndoProcessEventBoxButton1Released(eventBox);
            }
        }

        private Image GetImageControlRelatedTo(EventBox eventBox)
        {
            if (eventBox == null)
                return null;

            Image output = null;
            var lastChar = eventBox.Name.Last();

            if (char.IsDigit(lastChar))
            {
                var eventBoxIndex = (int) char.GetNumericValue(lastChar);
                var imageName = string.Format(ImageNameBaseFormat, eventBoxIndex);
                output = DestinationContainer.FindChildByName<Image>(imageName);
            }
            else
            {
                Log.Warn("Eventbox named " + eventBox.Name + " is not supported");
            }

            return output;
        }

        /// <summary>
        /// A right-button release clears the box; a left release ends a drag through the subclass
        /// hook or counts as a click when no drag was running.
        /// </summary>
        private void OnEventBoxButtonReleased(object sender, ButtonReleaseEventArgs e)
        {
            if (sender is EventBox eventBox)
            {
                if (e.Event.State.HasFlag(ModifierType.Button3Mask))
                {
                    ClearEventBoxChildrenAndDependencies(eventBox);
                    return;
                }

                if (e.Event.State.HasFlag(ModifierType.Button1Mask))
                {
                    if (dragInProgress)
                        DoProcessEventBoxButton1Released(eventBox);
                    else
                        OnLeftClick(sender);
                }
            }
        }

        /// <summary>
        /// A null box counts as a source, so OnDragFailed never clears it; otherwise the name minus
        /// its digit is looked for inside SourceEventboxBaseFormat.
        /// </summary>
        private bool IsASource(EventBox eventBox)
        {
            if (eventBox == null)
                return true;

            var independentPart = eventBox.Name.Substring(0, eventBox.Name.Length - 1);
            return SourceEventboxBaseFormat.Contains(independentPart);
        }

        /// <summary>
        /// Refills the list with OutputsCount nulls so every index below OutputsCount is
        /// addressable.
        /// </summary>
        private void InitializeCollection()
        {
            DnDCollection.Clear();
            for (var i = 0; i < OutputsCount; i++)
                DnDCollection.Add(default(TClonable));
        }
    }
}
