using System;
using System.IO;
using System.Threading;
using ServiceStack;
using Solnerel.WebServiceModel;
using Xunit;

namespace Tx.Tests
{
    /// <summary>
    /// The video cable of the transmitter's input, pulled out and plugged back, written to the stand-in's events file
    /// (Tx.runsettings).
    /// </summary>
    [Collection("Transmitter")]
    public class VideoInputCableTests
    {
        private static readonly string Events = Environment.GetEnvironmentVariable("XMSL_STANDIN_EVENTS");

        public VideoInputCableTests(TransmitterFixture fixture)
        {
            Assert.True(fixture.IsInitialized);
        }

        [Fact]
        public void WebApi_TheVideoCableOutAndInShowsInTheInputsInformation()
        {
            using var appHost = TransmitterFixture.StartWebApi(out var client);
            Func<bool> isConnected = () => client.Get(new RetrieveCommonInfo()).CommonInformation.InputsInformation[0].IsConnected;

            try
            {
                // If the variable is unset, Events is null and AppendAllText throws.
                File.AppendAllText(Events, "vin 0 unplug\n");
                Assert.True(SpinWait.SpinUntil(() => !isConnected(), TimeSpan.FromSeconds(5)));
            }
            finally
            {
                // Plugged back in finally, so a failed wait doesn't leave the shared transmitter
                // without its cable.
                File.AppendAllText(Events, "vin 0 plug\n");
            }

            // Checked only after the plug command is written.
            Assert.True(SpinWait.SpinUntil(isConnected, TimeSpan.FromSeconds(5)));
        }
    }
}
