using System;
using System.Linq;
using Solnerel.Device;
using Solnerel.Types;
using Xunit;

namespace Device.Tests
{
    public class LowLevelFrontEndTests
    {
        [Fact]
        public void OpensASessionOnTheDeviceAndReadsItsInformationBack()
        {
            // Index 0 is the first device found. Disposing the front end ends the session.
            using (var frontEnd = new LowLevelFrontEnd(0))
            {
                frontEnd.StartSession();

                // No processor on board in the device information: the CPU is an external one.
                Assert.Equal(CPUConfiguration.ExternalCPUOnly, frontEnd.CPUConfiguration);

                var thermometers = frontEnd.RetrieveThermometers();
                // Item1 reports success, and Item2 holds one entry per thermometer the device
                // information counts.
                Assert.True(thermometers.Item1);
                Assert.Equal((int)frontEnd.DeviceInformation.m_uiThermometerCount, thermometers.Item2.Count);
            }
        }

        [Fact]
        public void RefusesADeviceIndexOutsideTheDevicesFound()
        {
            // Valid indexes run from 0 to count - 1. Both the count itself and a negative index
            // are refused.
            Assert.Throws<ArgumentOutOfRangeException>(() => new LowLevelFrontEnd((int)NativeMethods.Xmsl_GetDeviceCount()));
            Assert.Throws<ArgumentOutOfRangeException>(() => new LowLevelFrontEnd(-1));
        }
    }
}
