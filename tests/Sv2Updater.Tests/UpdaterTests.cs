/*
 * Drives the updater end to end and tests some of its classes directly. Run copies the test
 * build's binaries into a StandInPackage folder and starts Sv2Updater.exe under mono, with
 * USBHID_STANDIN naming the package's devices; tests then check the exit code, stdout and the
 * device's events log. The other tests load the package's contents.json and verify signatures.
 * They also call the form's private downgrade check through reflection and feed a ProgressTracker
 * on a live form.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Matrox;
using Xunit;
using static Matrox.MatroxSv2FirmwareComponents;

namespace Sv2Updater.Tests
{
    public class UpdaterTests
    {
        /// <summary>
        /// Runs the updater from the package folder under Mono with the stand-in device attached.
        /// </summary>
        internal static string Run(StandInPackage package, string arguments, out int exitCode)
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            // Every .dll, .exe and .config beside the test assembly is copied over into the
            // package folder, because the process runs with that folder as its working directory.
            foreach (string file in Directory.GetFiles(bin).Where(f => f.EndsWith(".dll") || f.EndsWith(".exe") || f.EndsWith(".config")))
            {
                File.Copy(file, Path.Combine(package.Folder, Path.GetFileName(file)), true);
            }
            var start = new ProcessStartInfo("mono", "Sv2Updater.exe " + arguments)
            {
                WorkingDirectory = package.Folder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            start.EnvironmentVariables["USBHID_STANDIN"] = package.StandIn;
            using (Process process = Process.Start(start))
            {
                // Reading stdout starts before the wait, so a full output pipe can't stall the
                // child while the test waits for it to exit.
                var output = process.StandardOutput.ReadToEndAsync();
                // A hung updater is killed after 60 s, and Assert.Fail then throws, so no exit
                // code is returned on that path.
                if (!process.WaitForExit(60000))
                {
                    process.Kill();
                    process.WaitForExit();
                    Assert.Fail("Sv2Updater.exe " + arguments + " did not exit within 60 s");
                }
                exitCode = process.ExitCode;
                return output.Result;
            }
        }

        /// <summary>
        /// Per case: 4.5-3 is below the package's 4.6-12, so /g updates; at 4.6-12, plain /g leaves
        /// the device alone while /G /U=All still updates; "&lt; info" must appear in stdout
        /// exactly when the arguments hold /ex.
        /// </summary>
        [Theory]
        [InlineData("/g /ex", "4.5-3", true)]
        [InlineData("/g", "4.6-12", false)]
        [InlineData("/G /U=All", "4.6-12", true)]
        public void UpdateSwitchesSendThePackageToTheDevice(string arguments, string txVersion, bool updated)
        {
            using (var package = new StandInPackage(txVersion))
            {
                int exitCode;
                string output = Run(package, arguments, out exitCode);
                Assert.Equal(0, exitCode);
                Assert.Equal(updated, package.Events.Contains("updated firmware to 4.6-12"));
                Assert.Equal(arguments.Contains("/ex"), output.Contains("< info"));
            }
        }

        /// <summary>
        /// Each switch must log a normal reboot of its own side and no reboot of the other.
        /// </summary>
        [Theory]
        [InlineData("/reboottx", "reboot local normal", "reboot remote")]
        [InlineData("/rebootrx", "reboot remote normal", "reboot local")]
        public void RebootSwitchesRebootOneSide(string arguments, string expected, string notExpected)
        {
            using (var package = new StandInPackage("4.6-12"))
            {
                int exitCode;
                Run(package, arguments, out exitCode);
                Assert.Equal(0, exitCode);
                Assert.Contains(expected, package.Events);
                Assert.DoesNotContain(notExpected, package.Events);
            }
        }

        [Theory]
        [InlineData(true, true)]
        [InlineData(false, false)]
        public void PackageFilesAreListedAndCheckedAgainstTheirSignature(bool signed, bool valid)
        {
            using (var package = new StandInPackage())
            {
                package.AddFile("tx.bin", signed);
                List<UpdatePackageContents> contents = new MatroxSv2FirmwareComponents().ReadContentsFile(package.Folder);
                Assert.Equal(2, contents.Count);
                // contents[0] is taken as tx.bin, the first entry in contents.json.
                Assert.Equal(valid, new SignatureValidator().VerifySignature(contents[0].FileName));
                // With its sum file gone, rx.bin fails verification even though the constructor
                // signed it.
                File.Delete(contents[1].FileName + ".md5");
                Assert.False(new SignatureValidator().VerifySignature(contents[1].FileName));
            }
        }

        /// <summary>
        /// Per case, a downgrade is expected when the TX or the RX version is above the package's,
        /// and not when both are below it; the last case expects none against a package version
        /// with a trailing letter.
        /// </summary>
        [Theory]
        [InlineData("4.6-14", "4.6-12", "4.6-12", true)]
        [InlineData("4.5-3", "4.5-3", "4.6-12", false)]
        [InlineData("4.5-3", "4.7-1", "4.6-12", true)]
        [InlineData("4.6-14", "4.6-14", "4.6-12b", false)]
        public void DowngradeIsFoundOnSelectedDevices(string txVersion, string rxVersion, string packageVersion, bool downgrade)
        {
            using (var package = new StandInPackage(txVersion, rxVersion, packageVersion))
            using (var form = new FormUpdaterOverUSB())
            {
                var contents = new MatroxSv2FirmwareComponents().ReadContentsFile(package.Folder);
                var row = new DeviceProgressIndicatorControl("A1");
                ((FlowLayoutPanel)Field(form, "flowLayoutPanelDeviceList")).Controls.Add(row);
                // Reading Handle forces the row's window handle to be created before a device is
                // attached.
                Assert.NotEqual(IntPtr.Zero, row.Handle);
                row.Device = new UsbUpdaterClient(package.DevicePath, package.Folder, contents, null, MatroxCommon.GetLocalizedResourcesOld(), false, false);
                row.IsSelected = true;
                // The check is non-public, so it is looked up by name; a rename makes GetMethod
                // return null and the test throw.
                var verify = typeof(FormUpdaterOverUSB).GetMethod("VerifySelectedDevicesDowngrade", BindingFlags.Instance | BindingFlags.NonPublic);
                Assert.Equal(downgrade, (bool)verify.Invoke(form, null));
            }
        }

        /// <summary>
        /// Worked cases: 100 and 49 average 74.5, truncated to 74; 100 and 100 average 100, but the
        /// bar must show 99.
        /// </summary>
        [Theory]
        [InlineData(100, 49, 74)]
        [InlineData(100, 100, 99)]
        [InlineData(-150, 100, 75)]
        public void OverallProgressIsTheTruncatedAverageBelow100(int first, int second, int overall)
        {
            using (var form = new Form())
            {
                var container = new FlowLayoutPanel { Dock = DockStyle.Fill };
                var mainBar = new ProgressBar { Dock = DockStyle.Bottom };
                form.Controls.Add(container);
                form.Controls.Add(mainBar);
                // The form is shown and messages are pumped after each step, so the controls exist
                // and the bar's updates are handled before Value is read.
                form.Show();
                var tracker = new ProgressTracker(mainBar, container);
                tracker.AddItem("A1");
                tracker.AddItem("R1");
                Application.DoEvents();
                tracker.UpdateItem("A1", first, "done");
                Application.DoEvents();
                tracker.UpdateItem("R1", second, "done");
                Application.DoEvents();
                tracker.Update();
                Application.DoEvents();
                Assert.Equal(overall, mainBar.Value);
            }
        }

        /// <summary>
        /// Reads a non-public instance field by name, for controls the form doesn't expose.
        /// </summary>
        internal static object Field(object target, string name)
        {
            return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }
    }
}
