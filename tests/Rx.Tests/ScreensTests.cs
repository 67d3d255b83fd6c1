using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Solnerel.Types;
using Utilities.Device;
using Xunit;

namespace Rx.Tests
{
    [Collection("Receiver")]
    public class ScreensTests
    {
        /// <summary>
        /// The fixture is taken only so the Receiver collection has started the receiver before any
        /// test here runs.
        /// </summary>
        public ScreensTests(ReceiverFixture fixture)
        {
        }

        /// <summary>
        /// Runs as the test assembly loads, before ReceiverFixture starts the receiver, so its start is a first start.
        /// </summary>
        [ModuleInitializer]
        internal static void StartWithoutSavedSettings()
        {
            // With both files gone, the receiver starts with no saved settings and no known TX
            // units, so the first-start test can expect an empty list.
            File.Delete("/rw/config/Solnerel.Settings.json");
            File.Delete("/rw/config/KnownTXUnits");
        }

        [Fact]
        public void FirstStartSettingsHoldTheKnownUnitsTheTransmitterMonitorReads()
        {
            Assert.Empty(SettingsFileManager.Instance.Load<List<string>>());
        }

        [Fact]
        public void APluggedMonitorsEdidGivesItsOutputTheModelAndAudio()
        {
            var output = Solnerel.Rx.Program.Receiver.GetCommonInformationClone().OutputsInformation[0];

            Assert.Equal("STANDIN MON", output.Video.MonitorModel);
            Assert.Equal(Solnerel.Types.AudioSignalType.Embedded, output.Audio.AudioSignalType);
        }

        [Fact]
        public void EachMonitorsOutputGivesTheModeItsDisplayRunsAt()
        {
            var modes = Solnerel.Rx.Program.Receiver.GetCommonInformationClone().OutputsInformation
                .Where(o => o.AVSupport.HasFlag(AVCombination.Video)).Select(o => o.Video.VideoParameters.Mode);

            // Every output that carries video must report 1920x1080 at 60 frames per second;
            // audio-only outputs are skipped.
            Assert.All(modes, m => Assert.Equal((1920, 1080, 60.0), (m.FrameSize.Width, m.FrameSize.Height, m.FrameRate.AsDouble())));
        }
    }
}
