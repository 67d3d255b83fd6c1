using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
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
                var contents = new MatroxSv2FirmwareComponents().ReadContentsFile(package.Folder);
                var client = new UsbUpdaterClient(package.DevicePath, package.Folder, contents, (percent, message) => messages.Add(message),
                    MatroxCommon.GetLocalizedResourcesOld(), false, true);
                Assert.Contains("lock=" + Environment.MachineName, File.ReadAllText(deviceFile));
                if (changedAfterStart)
                {
                    File.AppendAllText(contents[0].FileName, "changed");
                }
                client.StartUpdateProcess();
                Assert.Equal(changedAfterStart ? UsbUpdaterClient.Status.UpdateProcessFailed : UsbUpdaterClient.Status.UpToDate, client.DeviceStatus);
                Assert.Equal(changedAfterStart, messages.Contains("A1: " + MatroxCommon.GetResourceString("MD5SumDoesNotMatch")));
                Assert.Equal(!changedAfterStart, package.Events.Contains("updated firmware to 4.6-12"));
                Assert.DoesNotContain(Environment.MachineName, File.ReadAllText(deviceFile));
            }
        }
    }
}
