/*
 * Lets a user arrange monitor thumbnails by dragging them from a source container into numbered
 * destination slots handled by the DragDrop base class. A static table keyed by port index holds
 * rotated copies of plugged or unplugged monitor images. OnMonitorsChanged rebuilds that table and
 * then raises MonitorsListChanged. Instances read the table when preparing source event boxes and
 * when a drop is finalized. Received drag data is decoded as UTF-8, parsed into a MyInteger and
 * handed to the base Drop, and GetOrderedOutputs reads the final slot order back out of
 * DnDCollection.
 */
using Solnerel.Device;
using Solnerel.Types;
using Gdk;
using Gtk;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Utilities.Device;
using Image = Gtk.Image;
using Drag = Gtk.Drag;

namespace Solnerel.Rx
{
    internal sealed class DragDropLayout : DragDrop<DragDropLayout.MyInteger, int>
    {
        /// <summary>
        /// Wraps a monitor index as the item type of the base class; equality needs the same
        /// runtime type and Index, and the hash uses Index alone, so two wrappers of the same index
        /// are equal.
        /// </summary>
        internal class MyInteger : ICloneable, IEquatable<MyInteger>
        {
            public int Index { get; private set; } = -1;

            public MyInteger(int index)
            {
                Index = index;
            }

            private MyInteger() { }

            public static bool operator ==(MyInteger left, MyInteger right)
            {
                // Two nulls are equal here; exactly one null falls through to false on the next
                // line.
                if (ReferenceEquals(left, right))
                {
                    return true;
                }
                return (left is null || right is null) ? false : left.Equals(right);
            }

            public static bool operator !=(MyInteger left, MyInteger right)
            {
                return !(left == right);
            }

            public override bool Equals(object obj)
            {
                return Equals(obj as MyInteger);
            }

            public bool Equals(MyInteger other)
            {
                if (other is null)
                {
                    return false;
                }
                if (ReferenceEquals(this, other))
                {
                    return true;
                }
                // The GetType check makes a subclass instance with the same Index unequal.
                return (GetType() == other.GetType()) && (Index == other.Index);
            }

            public override int GetHashCode()
            {
                return Index.GetHashCode();
            }

            public object Clone()
            {
                // Uses the private constructor and copies Index, so the clone is equal to the
                // original but a separate reference.
                return new MyInteger() { Index = Index };
            }

            public override string ToString()
            {
                return string.Format("{0}={1}", nameof(Index), Index);
            }
        }

        private readonly Container sourceContainer;

        /// <summary>
        /// Template images are picked by the output's position in the list given to
        /// OnMonitorsChanged (0 to 3); entries in the table are copies, so these templates are
        /// never disposed.
        /// </summary>
        private static readonly List<Pixbuf> PluggedMonitorsPixbuf =
            new List<Pixbuf>(4)
            {
                new Pixbuf(SharedResources.Images.Monitor1.AsSharedStream),
                new Pixbuf(SharedResources.Images.Monitor2.AsSharedStream),
                new Pixbuf(SharedResources.Images.Monitor3.AsSharedStream),
                new Pixbuf(SharedResources.Images.Monitor4.AsSharedStream),
            };

        private static readonly List<Pixbuf> UnpluggedMonitorsPixbuf =
            new List<Pixbuf>(4)
            {
                new Pixbuf(SharedResources.Images.Monitor1Off.AsSharedStream),
                new Pixbuf(SharedResources.Images.Monitor2Off.AsSharedStream),
                new Pixbuf(SharedResources.Images.Monitor3Off.AsSharedStream),
                new Pixbuf(SharedResources.Images.Monitor4Off.AsSharedStream),
            };

        /// <summary>
        /// Keyed by PortIndex; each tuple holds the rotated image, the rotation applied and the
        /// resulting orientation (Vertical only for quarter turns).
        /// </summary>
        internal static Dictionary<int, (Pixbuf, PixbufRotation, Orientation)> MonitorsPixbuf { get; } =
            new Dictionary<int, (Pixbuf, PixbufRotation, Orientation)>(4);

        public DragDropLayout(Container sourceContainer,
                              Container destinationContainer,
                              int outputsCount)
            : base(destinationContainer, outputsCount)
        {
            this.sourceContainer = sourceContainer;
            ClonePermitted = false;
            InitializeSourceContainer();
        }

        public static event EventHandler MonitorsListChanged;

        /// <summary>
        /// A single target name is used both for source boxes and for re-armed destination boxes,
        /// so thumbnails can move between them; a new array is built on each access.
        /// </summary>
        internal override TargetEntry[] Targets =>
           new TargetEntry[]
           {
               new TargetEntry("thumbnailLayout", 0, 0)
           };

        public static void OnMonitorsChanged(IList<OutputInformation> videoOutputInformation,
                                             MonitorOrientation[] monitorOrientations)
        {
            // A null list leaves the current table in place and raises no event.
            if (videoOutputInformation is null)
            {
                return;
            }

            // Iterates a snapshot so entries can be removed from the dictionary inside the loop;
            // each stored image is disposed because the table owns its copies.
            List<KeyValuePair<int, (Pixbuf, PixbufRotation, Orientation)>> toDispose = MonitorsPixbuf.ToList();
            foreach(KeyValuePair<int, (Pixbuf, PixbufRotation, Orientation)> actualSavedPixbuf in toDispose)
            {
                MonitorsPixbuf.Remove(actualSavedPixbuf.Key);
                actualSavedPixbuf.Value.Item1.Dispose();
            }

            foreach (OutputInformation actualOutputInformation in videoOutputInformation)
            {
                Pixbuf monitorPixbuf;
                // A null entry or one that is not connected gets the "off" image.
                if (actualOutputInformation?.IsConnected == true)
                {
                    // IndexOf returns the first match, so the position, not PortIndex, chooses the
                    // template; Copy keeps the shared template alive when the table is later
                    // cleared.
                    monitorPixbuf = PluggedMonitorsPixbuf[videoOutputInformation.IndexOf(actualOutputInformation)]?.Copy();
                }
                else
                {
                    monitorPixbuf = UnpluggedMonitorsPixbuf[videoOutputInformation.IndexOf(actualOutputInformation)]?.Copy();
                }
                MonitorOrientation orientation = monitorOrientations[actualOutputInformation.PortIndex];
                PixbufRotation rotation = PixbufRotation.None;
                Orientation monitorOrientation = Orientation.Horizontal;
                // Clockwise and Counterclockwise rotate a quarter turn and become Vertical,
                // Reverse turns the image upside down but stays Horizontal, and any other value
                // leaves it unrotated and Horizontal. Example: port 1 set to Clockwise is stored
                // as (rotated copy, Clockwise, Vertical).
                switch (orientation)
                {
                    case MonitorOrientation.Clockwise:
                        rotation = PixbufRotation.Clockwise;
                        monitorOrientation = Orientation.Vertical;
                        break;
                    case MonitorOrientation.Reverse:
                        rotation = PixbufRotation.Upsidedown;
                        break;
                    case MonitorOrientation.Counterclockwise:
                        rotation = PixbufRotation.Counterclockwise;
                        monitorOrientation = Orientation.Vertical;
                        break;
                    default:
                        break;
                }

                // Dictionary.Add throws if two outputs report the same PortIndex.
                MonitorsPixbuf.Add(
                    actualOutputInformation.PortIndex,
                    (monitorPixbuf.RotateSimple(rotation), rotation, monitorOrientation));
            }

            // The event is static, so the sender is null.
            MonitorsListChanged?.Invoke(null, EventArgs.Empty);
        }

        internal static Pixbuf GetMonitorPixbuf(int index)
        {
            // Returns a copy so the caller owns it and later table rebuilds cannot dispose a
            // displayed image; an unknown index such as -1 falls back to a copy of DnDImage.
            return MonitorsPixbuf.TryGetValue(index, out (Pixbuf Pixbuf, PixbufRotation, Orientation) output) ?
                output.Pixbuf.Copy() :
                DnDImage.Copy();
        }

        internal static PixbufRotation GetPixbufRotation(int index)
        {
            return MonitorsPixbuf.TryGetValue(index, out (Pixbuf, PixbufRotation Rotation, Orientation) output) ?
                output.Rotation :
                PixbufRotation.None;
        }

        /// <summary>
        /// Produces one entry per slot in DnDCollection order; an empty slot becomes
        /// default(RxDisplayOutputId). Example: slots [2, null] give [2 converted, default].
        /// </summary>
        internal List<RxDisplayOutputId> GetOrderedOutputs()
        {
            List<RxDisplayOutputId> outputs = new List<RxDisplayOutputId>(OutputsCount);
            foreach (MyInteger actualMyInteger in DnDCollection)
            {
                outputs.Add((actualMyInteger?.Clone() as MyInteger)?.Index.ToRxDisplayOutputId() ?? default(RxDisplayOutputId));
            }
            return outputs;
        }

        internal void RedrawSourceEventboxes()
        {
            // Reset runs first so event handlers are detached before being attached again, keeping
            // each source box at one subscription per event.
            ResetSourceContainer();
            InitializeSourceContainer();
            foreach (EventBox actualEventBox in EventBoxesDestination)
            {
                // Passes null source and value because DoFinalizeDrop reads only the destination
                // name and the stored slot content.
                DoFinalizeDrop(null, actualEventBox, null);
            }
        }

        protected override void OnDragDataReceived(object sender,
                                                   DragDataReceivedArgs e)
        {
            bool success = true;
            string data = Encoding.UTF8.GetString(e.SelectionData.Data);
            // Empty or whitespace data ends the drag as failed without changing any slot.
            if (string.IsNullOrWhiteSpace(data))
            {
                success = false;
            }
            else
            {
                Widget source = Drag.GetSourceWidget(e.Context);
                EventBox sourceEventBox = source as EventBox;
                EventBox destination = sender as EventBox;
                // int.Parse throws on text that is not a whole number.
                MyInteger inputValue = new MyInteger(int.Parse(data));
                Drop(source, destination, inputValue, true);
                // Makes the filled destination a drag source too (left button, optionally with
                // Control) so a placed thumbnail can be moved again.
                Drag.SourceSet(sender as Widget, Gdk.ModifierType.Button1Mask | Gdk.ModifierType.ControlMask, Targets, Gdk.DragAction.Move);
            }
            // Reports the outcome to GTK, asking it to delete the data at the source on a move.
            Drag.Finish(e.Context, success, true, e.Time);
        }

        protected override void DoFinalizeDrop(Widget source, Widget destination, MyInteger value)
        {
            var eventBox = destination as EventBox;
            // The slot index comes from the event box name built in CreateDndTargetBox; the stored
            // slot item is used instead of the value argument, so null values work.
            int index = GetIndexFrom(eventBox.Name);
            int imageIndex = DnDCollection.ElementAtOrDefault(index)?.Index ?? -1;
            // The image is updated only if the first child is an Image.
            var image = eventBox?.Children?.ElementAtOrDefault(0) as Image;
            if (image != null)
            {
                image.Pixbuf = GetMonitorPixbuf(imageIndex);
            }
            // Hides the placed monitor's source box so each monitor can occupy one slot; an empty
            // slot looks up index -1.
            GetEventboxSource(imageIndex)?.Parent.Hide();
            SetSourceFrameVisibility();
        }

        protected override void UndoFinalizeDrop(EventBox eventBox, MyInteger value)
        {
            // Shows the source box again so the removed monitor can be dragged anew.
            GetEventboxSource(value.Index)?.Parent.Show();
            SetSourceFrameVisibility();
        }

        protected override Box CreateDndTargetBox(int currentIteration, int extraParam)
        {
            // Builds VBox, Frame, EventBox and Image; both names embed currentIteration so the
            // slot index can be recovered from the name later.
            VBox box = new VBox();
            Frame frame = new Frame { ShadowType = ShadowType.In };
            EventBox eventBox = new EventBox
            {
                Name = string.Format(DestinationEventboxBaseFormat, currentIteration)
            };
            SetDnDEvents(eventBox);
            Image image = new Image
            {
                Name = string.Format(ImageNameBaseFormat, currentIteration),
                Pixbuf = DnDImage.Copy()
            };
            eventBox.Add(image);
            frame.Add(eventBox);
            box.PackStart(frame, true, true, 0);
            return box;
        }

        /// <summary>
        /// Adds no extra anchoring to the table child.
        /// </summary>
        protected override void AnchorDnDTargetTable(Table.TableChild tableChild)
        {
        }

        /// <summary>
        /// Adds no extra handling when button 1 is released on a slot.
        /// </summary>
        protected override void DoProcessEventBoxButton1Released(EventBox eventBox)
        {
        }

        /// <summary>
        /// Has nothing to reverse, as the release handler does nothing.
        /// </summary>
        protected override void UndoProcessEventBoxButton1Released(EventBox eventBox)
        {
        }

        private void SetSourceFrameVisibility()
        {
            // The whole source area is hidden once the base reports all slots filled.
            if (IsAggregationComplete)
            {
                sourceContainer.Hide();
            }
            else
            {
                sourceContainer.Show();
            }
        }

        private void InitializeSourceContainer()
        {
            // Covers the four fixed source boxes; boxes not found are skipped.
            for (int i = 0; i < 4; i++)
            {
                EventBox eventBox = GetEventboxSource(i);
                if (eventBox != null)
                {
                    // Boxes at or above OutputsCount are hidden with NoShowAll so a later ShowAll
                    // on the container does not reveal them.
                    if (i < OutputsCount)
                    {
                        Image image =
                            GtkHelper.FindChildByName<Image>(sourceContainer,
                                                             string.Format("ConfigureDialog_Image_Monitor{0}", i));
                        image.Pixbuf = GetMonitorPixbuf(i);
                        Drag.SourceSet(eventBox, Gdk.ModifierType.Button1Mask, Targets, Gdk.DragAction.Move);
                        eventBox.DragBegin += OnDragBegin;
                        eventBox.DragDataGet += OnDragDataGet;
                        eventBox.DragFailed += OnDragFailed;
                    }
                    else
                    {
                        eventBox.Parent.NoShowAll = true;
                        eventBox.Parent.Hide();
                    }
                }
            }
        }

        private void ResetSourceContainer()
        {
            // Mirrors InitializeSourceContainer: clears the image, removes the drag source and
            // detaches exactly the handlers attached there.
            for (int i = 0; i < 4; i++)
            {
                EventBox eventBox = GetEventboxSource(i);
                if (eventBox != null)
                {
                    if (i < OutputsCount)
                    {
                        Image image =
                            GtkHelper.FindChildByName<Image>(sourceContainer,
                                                             string.Format("ConfigureDialog_Image_Monitor{0}", i));
                        image.Pixbuf = null;
                        Drag.SourceUnset(eventBox);
                        eventBox.DragBegin -= OnDragBegin;
                        eventBox.DragDataGet -= OnDragDataGet;
                        eventBox.DragFailed -= OnDragFailed;
                    }
                    else
                    {
                        eventBox.Parent.NoShowAll = true;
                        eventBox.Parent.Hide();
                    }
                }
            }
        }

        private EventBox GetEventboxSource(int index)
        {
            // Source box names come from SourceEventboxBaseFormat with the monitor index filled
            // in.
            string eventboxName = string.Format(SourceEventboxBaseFormat, index);
            return GtkHelper.FindChildByName<EventBox>(sourceContainer, eventboxName);
        }
    }
}
