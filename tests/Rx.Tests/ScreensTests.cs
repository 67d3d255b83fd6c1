/*
 * Tests screen-related receiver state on a first start: monitor information from EDID, display
 * modes, the layout dialog while a monitor is unplugged, and the transmitter and aggregation items
 * the screens show. A module initializer deletes the saved settings and known units files before
 * any test runs, and the tests share the Receiver collection's receiver. Transmitter builds a
 * snapshot of a connected transmitter through UnitSnapshot's non-public constructor, and Update
 * feeds it to a ConnectableItemTransmitter with fixed connection arguments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using KVMClient;
using Solnerel.Rx;
using Solnerel.Types;
using Utilities.Device;
using Xunit;

namespace Rx.Tests
{
    [Collection("Receiver")]
    public class ScreensTests
    {
        public ScreensTests(ReceiverFixture fixture)
        {
        }

        /// <summary>
        /// Runs as the test assembly loads, before ReceiverFixture starts the receiver, so its start is a first start.
        /// </summary>
        [ModuleInitializer]
        internal static void StartWithoutSavedSettings()
        {
            // [ModuleInitializer] runs this method when the module first loads, before any test or
            // the fixture can read these files.
            File.Delete("/rw/config/Solnerel.Settings.json");
            File.Delete("/rw/config/KnownTXUnits");
        }

        [Fact]
        public void FirstStartSettingsHoldTheKnownUnitsTheTransmitterMonitorReads()
        {
            // What SettingsFileManager loads as a List<string> must be empty, since nothing has
            // been saved since the initializer ran.
            Assert.Empty(SettingsFileManager.Instance.Load<List<string>>());
        }

        [Fact]
        public void APluggedMonitorsEdidGivesItsOutputTheModelAndAudio()
        {
            var output = Solnerel.Rx.Program.Receiver.GetCommonInformationClone().OutputsInformation[0];

            // Output 0's model and its embedded audio come from the monitor plugged there.
            Assert.Equal("STANDIN MON", output.Video.MonitorModel);
            Assert.Equal(Solnerel.Types.AudioSignalType.Embedded, output.Audio.AudioSignalType);
        }

        [Fact]
        public void EachMonitorsOutputGivesTheModeItsDisplayRunsAt()
        {
            // Only outputs with video are checked; Assert.All passes on an empty sequence.
            var modes = Solnerel.Rx.Program.Receiver.GetCommonInformationClone().OutputsInformation
                .Where(o => o.AVSupport.HasFlag(AVCombination.Video)).Select(o => o.Video.VideoParameters.Mode);

            Assert.All(modes, m => Assert.Equal((1920, 1080, 60.0), (m.FrameSize.Width, m.FrameSize.Height, m.FrameRate.AsDouble())));
        }

        [Fact]
        public void AMonitorUnpluggedWhileTheLayoutDialogIsOpenKeepsTheLayoutChosenThere()
        {
            // The dialog blocks in its own loop, so it is driven from GTK timeouts: pick a layout, place
            // the monitors, unplug a monitor, and press OK once the dialog has refilled its list.
            var chosen = Program.Receiver.PhysicalMonitorsLayout.MonitorsLayout == MonitorsLayout.L2x2 ? MonitorsLayout.L3x1 : MonitorsLayout.L2x2;
            // Set by the handler below on the GTK thread and read by the inner timeout.
            var listChanged = false;
            EventHandler onListChanged = (o, e) => listChanged = true;
            // The outer timeout runs once: it picks the layout, subscribes, unplugs monitor 1 and
            // starts a 50 ms poll.
            GLib.Timeout.Add(200, () =>
            {
                var dialog = ReceiverFixture.ChooseLayout(chosen).Dialog;
                // Subscribed after the dialog, so it runs once the dialog's own handler is done.
                DragDropLayout.MonitorsListChanged += onListChanged;
                ReceiverFixture.Event("monitor 1 unplug");
                var end = DateTime.UtcNow.AddSeconds(10);
                // Waits up to 10 s for the list change, then presses OK; if the dialog is still
                // open, Cancel closes it so that StartPhysicalLayoutDialog returns and the test
                // does not hang.
                GLib.Timeout.Add(50, () =>
                {
                    if (!listChanged && DateTime.UtcNow < end)
                        return true;
                    dialog.OkButton.Click();
                    if (dialog.Visible)
                        dialog.CancelButton.Click();
                    return false;
                });
                return false;
            });

            try
            {
                typeof(OSD).GetMethod("StartPhysicalLayoutDialog", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(ReceiverTests.OSD, null);
            }
            finally
            {
                // MonitorsListChanged is static, so the handler is removed to keep it from
                // outliving this test.
                DragDropLayout.MonitorsListChanged -= onListChanged;
                ReceiverFixture.Event("monitor 1 plug");
                // The display's mode comes back after the cable, with the display's own event.
                SpinWait.SpinUntil(() => Program.Receiver.GetCommonInformationClone().OutputsInformation[1].Video.VideoParameters != null, 10000);
            }

            Assert.True(listChanged);
            // The saved layout must still be the one chosen before the unplug.
            Assert.Equal(chosen, Program.Receiver.GetRxSettings().PhysicalMonitorsLayout.MonitorsLayout);
        }

        /// <summary>
        /// A dual transmitter as the transmitter monitor reports it: present and responsive, its first
        /// input connected with a preview, its streams unencrypted.
        /// </summary>
        private static TxUnitSnapshot Transmitter(string uuid)
        {
            // A single video input, connected, with thumbnail revision 1 for input 0 and
            // encryption off.
            var context = new Context
            {
                CommonInformation = new CommonInformation { InputsInformation = new[] { new InputInformation { PortIndex = 0, IsConnected = true, AVSupport = AVCombination.Video } } },
                TxInformation = new TxInformation { ThumbnailRevisionByInput = { [0] = 1 } },
                TxSettings = new TxSettings { IsStreamEncrypted = false }
            };
            // The constructor is not public, so Activator.CreateInstance with non-public binding
            // calls it with these 13 arguments.
            var snapshot = (UnitSnapshot)Activator.CreateInstance(typeof(UnitSnapshot), BindingFlags.NonPublic | BindingFlags.Instance, null,
                new object[] { "urn", uuid, true, new Uri("https://127.0.0.2"), UnitResponsiveness.Responsive, null, DeviceType.Transmitter, context, null, null, "Tx",
                    DetailedDeviceType.TransmitterRole | DetailedDeviceType.DualCapacity, "Tx" }, null);
            return new TxUnitSnapshot(snapshot);
        }

        /// <summary>
        /// Every call passes the same connection settings, addresses and flags; only the snapshot
        /// and the generic-preview choice vary.
        /// </summary>
        private static void Update(ConnectableItemTransmitter transmitter, TxUnitSnapshot snapshot, bool useGenericPreview) =>
            transmitter.Update(snapshot, false, null, new ConnectionSettings(1), "127.0.0.1", "eth0", false, true, useGenericPreview, null);

        [Fact]
        public void AnUnencryptedTransmittersGenericPreviewStaysUnencryptedOnItsNextSnapshot()
        {
            var snapshot = Transmitter("generic-preview-tx");
            var transmitter = new ConnectableItemTransmitter(snapshot, null, new HashSet<int> { 0 }, Program.Receiver.GetThumbnailFromTX);

            // Two updates with the same snapshot: the second shows whether the generic preview
            // keeps its unencrypted state.
            Update(transmitter, snapshot, true);
            Update(transmitter, snapshot, true);

            Assert.False(transmitter.DisplayOutputThumbnailByOutputId[RxDisplayOutputId.Output1].IsStreamEncrypted);
        }

        [Fact]
        public void AnAggregationGivenItsMappingLaterTakesItsTransmittersConnection()
        {
            var aggregation = new ConnectableItemAggregation("Aggregation", null, null, false, false, "late-mapping-aggregation", false, false);
            try
            {
                var layout = new DisplayOutputLayout();
                layout.Streams.Add(new StreamId("late-mapping-tx", 0));
                var mapping = new ConnectionMapping();
                mapping.DisplayOutputLayoutById[RxDisplayOutputId.Output1] = layout;
                // The mapping places stream 0 of late-mapping-tx on Output1 before any item for
                // that transmitter exists.
                aggregation.Update(mapping);
                var snapshot = Transmitter("late-mapping-tx");

                // Creating and updating the transmitter afterwards must register its connection
                // parameters with the aggregation.
                Update(new ConnectableItemTransmitter(snapshot, null, new HashSet<int> { 0 }, Program.Receiver.GetThumbnailFromTX), snapshot, false);

                Assert.True(aggregation.GetTransmitterConnectionParametersByUuids().ContainsKey("late-mapping-tx"));
            }
            finally
            {
                // The aggregation is destroyed whether or not the check passed.
                aggregation.Destroy();
            }
        }
    }
}
