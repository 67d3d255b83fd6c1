using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ServiceStack;
using Solnerel.ServiceInterface;
using Solnerel.ServiceInterface.WebServiceModel;
using Solnerel.Tx;
using Solnerel.WebServiceHost.Utils;
using Solnerel.WebServiceModel;
using Solnerel.Types;
using Xunit;

namespace Tx.Tests
{
    /// <summary>
    /// The routes a receiver or a controller sends to the transmitter, through the web API as Program starts it
    /// after Init (on a free loopback port, over a fresh user store), down to the real Transmitter.
    /// </summary>
    [Collection("Transmitter")]
    public sealed class WebApiRoutesTests : IDisposable
    {
        private const string Address = "127.0.0.2";
        private readonly TransmitterFixture fixture;
        private readonly Transmitter tx;
        private readonly ServiceStackHost appHost;
        private readonly JsonServiceClient client;

        public WebApiRoutesTests(TransmitterFixture fixture)
        {
            Assert.True(fixture.IsInitialized);
            tx = fixture.Transmitter;
            this.fixture = fixture;
            appHost = TransmitterFixture.StartWebApi(out client);
        }

        public void Dispose() => appHost.Dispose();

        /// <summary>As the receiver's BeginTxConnection sends it.</summary>
        private ConnectionFromRxResponse Begin(string manufacturer) => client.Put(new ConnectionFromReceiverRequest
        {
            Address = Address, SerialNumber = TransmitterFixture.Owner, BasePortLowerBound = 6720, DecodeBudget = 100,
            EdidSettingsByOutputIndex = Monitor(manufacturer)
        });

        private static Dictionary<int, EdidSettings> Monitor(string manufacturer) => new Dictionary<int, EdidSettings>
        {
            [0] = new EdidSettings { Information = new EdidInformation(new byte[] { 0, 255, 255, 255, 255, 255, 255, 0 }) { Manufacturer = manufacturer } }
        };

        /// <summary>As the transmitter drops a receiver: on a worker thread.</summary>
        private void Disconnect()
        {
            Assert.True(tx.AcceptDisconnectionFromRx(Address, TransmitterFixture.Owner, false).IsSuccess);
            fixture.WaitForDisconnection();
        }

        [Fact]
        public void KeepAlive_TheIdAReceiverSendsIsKeptAliveWhileItsConnectionStands()
        {
            Assert.True(Begin("ACM").Result.IsSuccess);
            Assert.Equal(KeepAliveAction.Continue, client.Post(new RxKeepAliveRequest { RxUuid = TransmitterFixture.Owner + "_Connection" }).ActionRequested);
            Disconnect();
        }

        [Fact]
        public void EdidUpdate_TheConnectedReceiversNewMonitorReachesTheInputs()
        {
            Assert.True(Begin("ACM").Result.IsSuccess);
            var result = client.Put(new UpdateEdidFromRx { SerialNumber = TransmitterFixture.Owner, EdidSettingsByOutputIndex = Monitor("BCM") }).AggregateResult;
            Assert.True(result.IsSuccess, result.ToString());
            Assert.Equal("BCM", tx.GetFixedEDIDSettings()[0].Information.Manufacturer);
            Disconnect();
        }

        [Fact]
        public void Thumbnail_IsTheCapturesPreviewFile()
        {
            // The capture of the stand-in's input (a signal from the session's start) writes its preview there.
            string path = $"/tmp/previews/{tx.GetCommonInformationClone().SerialNumber}_0.png";
            Assert.True(SpinWait.SpinUntil(() => File.Exists(path)
                && client.Get(new RetrieveThumbnailRequest { PortIndex = 0 }).Thumbnail?.Content?.SequenceEqual(File.ReadAllBytes(path)) == true,
                TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public void Statistics_TheLatestSampleHoldsThisProcesssCpuUsage()
        {
            // Keep a core busy for two samples, so the process's own usage shows.
            var until = DateTime.UtcNow.AddSeconds(2.5);
            while (DateTime.UtcNow < until)
            {
            }
            Assert.True(client.Get(new RetrieveCommonStatistics()).CommonStatistics.ProcessUsage > 0);
        }
    }
}
