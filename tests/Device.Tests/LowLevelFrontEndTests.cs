/*
 * Exercises LowLevelFrontEnd on device 0: a started session reports its CPU configuration and
 * thermometers, a pausable capture stopped while paused ends neither started nor paused, and
 * out-of-range device indexes throw at construction. Each front end is disposed by its using
 * block.
 */
using System;
using System.Linq;
using Solnerel.Device;
using Solnerel.Device.XDirect;
using Solnerel.Types;
using Xunit;

namespace Device.Tests
{
    public class LowLevelFrontEndTests
    {
        [Fact]
        public void OpensASessionOnTheDeviceAndReadsItsInformationBack()
        {
            using (var frontEnd = new LowLevelFrontEnd(0))
            {
                frontEnd.StartSession();

                // No processor on board in the device information: the CPU is an external one.
                Assert.Equal(CPUConfiguration.ExternalCPUOnly, frontEnd.CPUConfiguration);

                var thermometers = frontEnd.RetrieveThermometers();
                Assert.True(thermometers.Item1);
                // The retrieved list must hold exactly as many thermometers as the device
                // information counts.
                Assert.Equal((int)frontEnd.DeviceInformation.m_uiThermometerCount, thermometers.Item2.Count);
            }
        }

        // A capture that can also be paused, as a module both startable and pausable is.
        private class PausableCapture : XCapture, IXPausable
        {
            /// <summary>
            /// Adds nothing but the IXPausable interface; the base constructor ties the capture to
            /// the given session.
            /// </summary>
            public PausableCapture(XSession session) : base(session) { }
        }

        [Fact]
        public void StoppingAPausedModuleStopsAndUnpausesIt()
        {
            using (var frontEnd = new LowLevelFrontEnd(0))
            {
                frontEnd.StartSession();
                var capture = new PausableCapture(frontEnd.Session);
                Assert.Equal(LowLevelReturnCode.Success, capture.Create());
                Assert.Equal(LowLevelReturnCode.Success, capture.Start());
                Assert.Equal(LowLevelReturnCode.Success, capture.Pause(true));

                Assert.Equal(LowLevelReturnCode.Success, capture.Stop());
                Assert.False(capture.IsStarted);
                Assert.False(capture.IsPaused);
                capture.Destroy();
            }
        }

        [Fact]
        public void RefusesADeviceIndexOutsideTheDevicesFound()
        {
            // Valid indexes run from 0 to the count minus one, so with 1 device found, both index
            // 1 and index -1 must throw.
            Assert.Throws<ArgumentOutOfRangeException>(() => new LowLevelFrontEnd((int)NativeMethods.Xmsl_GetDeviceCount()));
            Assert.Throws<ArgumentOutOfRangeException>(() => new LowLevelFrontEnd(-1));
        }
    }
}
