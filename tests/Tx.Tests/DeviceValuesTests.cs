/*
 * Checks the shared transmitter's input preview, a PNG under /tmp/previews named by serial number
 * and input index. One test waits for a fresh preview and reads its size from the PNG header. The
 * other turns off previews for connected receivers, connects one and expects the device's default
 * image, then restores the connection and the setting.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Tx.Tests
{
    /// <summary>
    /// Classes in the "Transmitter" collection share one fixture and don't run in parallel.
    /// </summary>
    [Collection("Transmitter")]
    public class DeviceValuesTests
    {
        private readonly TransmitterFixture fixture;

        public DeviceValuesTests(TransmitterFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void APreviewOfTheInputIsWrittenAtThumbnailHeightKeepingTheSignalsAspect()
        {
            // The device reports a 1920x1080 signal on input 0; the capture snapshots it 48 pixels high.
            var common = fixture.Transmitter.GetCommonInformationClone();
            var path = $"/tmp/previews/{common.SerialNumber}_0.png";
            var started = Process.GetCurrentProcess().StartTime.ToUniversalTime();
            // Polls up to 100 times at 100 ms, about 10 s; a file older than this process's start
            // is left from an earlier run and doesn't count.
            for (int i = 0; i < 100 && !(File.Exists(path) && File.GetLastWriteTimeUtc(path) >= started); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(File.GetLastWriteTimeUtc(path) >= started);

            var header = new byte[24];
            using (var file = File.OpenRead(path))
            {
                file.ReadExactly(header);
            }
            Assert.True(fixture.Transmitter.GetCommonInformationClone().InputsInformation[0].Video.IsVideoSignalPresent);
            // PNG's IHDR holds width then height as big-endian 32-bit values at bytes 16 to 23; 48
            // × 1920 / 1080 is 85.3, and the expected width is 86.
            Assert.Equal(86, (header[16] << 24) | (header[17] << 16) | (header[18] << 8) | header[19]);
            Assert.Equal(48, (header[20] << 24) | (header[21] << 16) | (header[22] << 8) | header[23]);
        }

        [Fact]
        public void WhileAReceiverIsConnectedWithoutPreviewsThePreviewIsTheDevicesDefaultImage()
        {
            var tx = fixture.Transmitter;
            var settings = tx.GetTxSettingsClone();
            // Saved so the finally block can restore it for later tests on the same fixture.
            bool showPreviews = settings.ShowPreviewsWhenUserConnected;
            settings.ShowPreviewsWhenUserConnected = false;
            Assert.True(tx.SetSettings(null, settings).Item1.IsSuccess);
            var path = $"/tmp/previews/{tx.GetCommonInformationClone().SerialNumber}_0.png";
            var defaultImage = File.ReadAllBytes("/usr/local/QUALETRO/MonitorPreview.png");
            try
            {
                Assert.True(fixture.Connect(TransmitterFixture.Owner, "127.0.0.2", out _).IsSuccess);
                // The capture copies the image over its preview, which can't be read while it is being written.
                Assert.True(SpinWait.SpinUntil(() =>
                {
                    try { return File.ReadAllBytes(path).SequenceEqual(defaultImage); }
                    catch (IOException) { return false; }
                }, TimeSpan.FromSeconds(5)));
            }
            finally
            {
                // Disconnect and restore run even when an assertion fails, so the shared
                // transmitter returns to its earlier state.
                tx.AcceptDisconnectionFromRx("127.0.0.2", TransmitterFixture.Owner, false);
                fixture.WaitForDisconnection();
                settings.ShowPreviewsWhenUserConnected = showPreviews;
                tx.SetSettings(null, settings);
            }
        }
    }
}
