using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using Matrox;
using Xunit;

namespace Sv2Updater.Tests
{
    public class DeviceJobTests
    {
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void UpdateSendsThePackageCheckedAgainstItsMd5ThenUnlocks(bool changedAfterStart)
        {
            using (var package = new StandInPackage())
            {
                string deviceFile = Path.Combine(package.DeviceFolder, "device.txt");
                var messages = new List<string>();
                // The contents are read before any change, so their recorded checksum belongs to
                // the original file.
                var contents = new MatroxSv2FirmwareComponents().ReadContentsFile(package.Folder);
                var client = new UsbUpdaterClient(package.DevicePath, package.Folder, contents, (percent, message) => messages.Add(message),
                    MatroxCommon.GetLocalizedResourcesOld(), false, true);
                // Creating the client already locks the device under this machine's name, before
                // StartUpdateProcess.
                Assert.Contains("lock=" + Environment.MachineName, File.ReadAllText(deviceFile));
                if (changedAfterStart)
                {
                    // The appended text makes the file no longer match its recorded checksum.
                    File.AppendAllText(contents[0].FileName, "changed");
                }
                client.StartUpdateProcess();
                Assert.Equal(changedAfterStart ? UsbUpdaterClient.Status.UpdateProcessFailed : UsbUpdaterClient.Status.UpToDate, client.DeviceStatus);
                // The mismatch message is reported with the device's "A1: " prefix.
                Assert.Equal(changedAfterStart, messages.Contains("A1: " + MatroxCommon.GetResourceString("MD5SumDoesNotMatch")));
                // The firmware is reported updated only when the checksum matched.
                Assert.Equal(!changedAfterStart, package.Events.Contains("updated firmware to 4.6-12"));
                // The lock is removed whether the update succeeded or failed.
                Assert.DoesNotContain(Environment.MachineName, File.ReadAllText(deviceFile));
            }
        }

        [Fact]
        public void UpdateReportsEachPercentOnce()
        {
            using (var package = new StandInPackage())
            {
                package.AddFile("tx.bin", true, 300 * 1536);
                var percents = new List<int>();
                var contents = new MatroxSv2FirmwareComponents().ReadContentsFile(package.Folder);
                new UsbUpdaterClient(package.DevicePath, package.Folder, contents, (percent, message) => percents.Add(percent),
                    MatroxCommon.GetLocalizedResourcesOld(), false, true).StartUpdateProcess();
                // Negative percents are filtered out. The rest must be exactly 1 through 100 in
                // order, with no repeats or gaps.
                Assert.Equal(Enumerable.Range(1, 100), percents.Where(p => p >= 0));
            }
        }

        [Fact]
        public void CopyLogsCopiesTheLogsOfEachDeviceAgainAndExits()
        {
            // Devices A1 and A2 must get log archives and B1 none.
            using (var package = new StandInPackage("4.6-12"))
            {
                package.AddDevice("device2", "A2", "001d");
                package.AddDevice("other", "B1", "0042");
                // The second run must also succeed and finish in time, with the archives from the
                // first run already present.
                for (int run = 0; run < 2; run++)
                {
                    int exitCode;
                    var watch = Stopwatch.StartNew();
                    UpdaterTests.Run(package, "/copylogs", out exitCode);
                    Assert.Equal(0, exitCode);
                    // The time bound checks that the program exits by itself after copying.
                    Assert.InRange(watch.Elapsed.TotalSeconds, 0, 20);
                    Assert.True(File.Exists(Path.Combine(package.Folder, "A1_logs.zip")));
                    Assert.True(File.Exists(Path.Combine(package.Folder, "A2_logs.zip")));
                    Assert.False(File.Exists(Path.Combine(package.Folder, "B1_logs.zip")));
                }
            }
        }

        [Fact]
        public void EulaNotAcceptedExitsAtOnce()
        {
            using (var package = new StandInPackage())
            {
                string contentsFile = Path.Combine(package.Folder, "contents.json");
                // The flag is added by plain text replacement, which only matches when DeviceId is
                // written exactly as "DeviceId":"7514" with no spaces.
                File.WriteAllText(contentsFile, File.ReadAllText(contentsFile).Replace("\"DeviceId\":\"7514\"", "\"DeviceId\":\"7514\",\"RequiresEula\":true"));
                int exitCode;
                var watch = Stopwatch.StartNew();
                // The run must exit with 0 within 15 seconds, leave no acceptance file and send
                // nothing to the device.
                UpdaterTests.Run(package, "/g", out exitCode);
                Assert.Equal(0, exitCode);
                Assert.InRange(watch.Elapsed.TotalSeconds, 0, 15);
                Assert.False(File.Exists(Path.Combine(package.Folder, "EULA_ACCEPTED.txt")));
                Assert.Equal(string.Empty, package.Events);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AdvancedButtonFollowsItsResourceAndTheRemoteRowShowsTheRemoteUnit(bool allow)
        {
            // This is the generated resource class's static cache. Replacing it affects every
            // reader in the process, so the finally block puts the original back.
            FieldInfo manager = typeof(MatroxCommon).Assembly.GetType("Matrox.Properties.Resources").GetField("resourceMan", BindingFlags.Static | BindingFlags.NonPublic);
            object resources = manager.GetValue(null);
            manager.SetValue(null, new AdvancedFormResource(allow));
            try
            {
                using (var package = new StandInPackage())
                using (var form = new Form())
                {
                    var row = new DeviceProgressIndicatorControl("R1");
                    form.Controls.Add(row);
                    // Reading Handle forces the control's window to be created before the device
                    // is assigned.
                    Assert.NotEqual(IntPtr.Zero, row.Handle);
                    var contents = new MatroxSv2FirmwareComponents().ReadContentsFile(package.Folder);
                    row.Device = new UsbUpdaterClient(package.DevicePath, package.Folder, contents, null, MatroxCommon.GetLocalizedResourcesOld(), false, false);
                    row.DeviceType = "RX";
                    // Pending window messages run here, so the button's state is settled before it
                    // is read.
                    Application.DoEvents();
                    // The edit button's Enabled state follows the AllowAdvancedForm value.
                    Assert.Equal(allow, ((Button)UpdaterTests.Field(row, "buttonEdit")).Enabled);
                    using (var advanced = new FormAdvanced(row))
                    {
                        // Opened for row "R1", the advanced form must show "PCB-R1" and "SUB-R1".
                        Assert.Equal("PCB-R1", ((Label)UpdaterTests.Field(advanced, "labelPcbValue")).Text);
                        Assert.Equal("SUB-R1", ((Label)UpdaterTests.Field(advanced, "labelSubSysIdValue")).Text);
                    }
                }
            }
            finally
            {
                manager.SetValue(null, resources);
            }
        }

        /// <summary>The program's resources with AllowAdvancedForm set.</summary>
        private class AdvancedFormResource : ResourceManager
        {
            private readonly bool allow;

            /// <summary>
            /// The base manager reads the assembly's real resources for every name not overridden.
            /// </summary>
            public AdvancedFormResource(bool allow) : base("Matrox.Properties.Resources", typeof(MatroxCommon).Assembly)
            {
                this.allow = allow;
            }

            public override string GetString(string name, CultureInfo culture)
            {
                // Only AllowAdvancedForm is answered here, as bool.ToString gives it ("True" or
                // "False"); every other name comes from the real resources.
                return name == "AllowAdvancedForm" ? allow.ToString() : base.GetString(name, culture);
            }
        }
    }
}
