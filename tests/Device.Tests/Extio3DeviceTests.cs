using System.IO;
using Solnerel.Device;
using Solnerel.Types;
using Xunit;

namespace Device.Tests
{
    public class Extio3DeviceTests
    {
        // The programs' devices (009 Transmitter, 006 Receiver) derive from Extio3Device and call DeviceInit from their Init.
        private class Device : Extio3Device
        {
            public Device() : base(DeviceType.Tx) { }
            public bool Init() => DeviceInit(false);
            protected override void OnBondingInterfaceDown() { }
            protected override void CompleteCommonInformation() { }
            protected override void OnEthernetInterfaceChanged() { }
            protected override void RestartModulesIP(bool interfaceIdChanged, bool fromFailSecure = false) { }
            protected override void UpdateOtherStatistics(ref StatisticSample statistics) { }
        }

        [Fact]
        public void InitializesTheDeviceAndReadsItsInformationBack()
        {
            // The device's writable file system (the factory info files fall back to /rw/firmware).
            Directory.CreateDirectory("/rw/firmware");
            using (var device = new Device())
            {
                Assert.True(device.Init());

                var information = device.GetCommonInformationClone();
                Assert.Equal(DeviceType.Tx, information.DeviceType);
                Assert.NotEmpty(information.InputsInformation);
                Assert.NotEmpty(information.OutputsInformation);
                Assert.Equal(CPUConfiguration.ExternalCPUOnly, information.CPUConfiguration);
            }
        }
    }
}
