/*
 * Drives the receiver's AVController with a one-stream connection and checks the results through
 * private fields, read by name. The checks cover the net client it creates, its link to the first
 * output's compositor, the stream's on-screen message and the cleanup on disconnect. All tests
 * share one receiver, so each connect is paired with DisconnectAndWait.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Solnerel.Device.XDirect;
using Solnerel.Rx;
using Solnerel.Types;
using Xunit;

namespace Rx.Tests
{
    /// <summary>
    /// The receiver's output pipeline as the receiver drives it: a connection handed to its
    /// AVController shows each stream on the output its layout names, through a net client made for
    /// the transmitter.
    /// </summary>
    [Collection("Receiver")]
    public class PresentGroupTests
    {
        /// <summary>
        /// The same UUID keys the connection's address map and is expected back in the controller's
        /// net client UUID map.
        /// </summary>
        private const string TxUuid = "present-group-tx";

        /// <summary>
        /// xUnit supplies the shared fixture of the "Receiver" collection here; the tests reach the
        /// receiver through Program.Receiver.
        /// </summary>
        public PresentGroupTests(ReceiverFixture fixture)
        {
        }

        /// <summary>
        /// These tests read private fields by name, such as "mediaController" here, so renaming one
        /// of them breaks the tests.
        /// </summary>
        private static AVController MediaController => ReceiverFixture.Field<AVController>(Program.Receiver, "mediaController");

        /// <summary>The first output's controller (the output the stand-in reports first).</summary>
        private static DisplayOutputController FirstOutput()
        {
            var presentGroup = ReceiverFixture.Field<RxPresentGroup>(MediaController, "receiverPresentGroupPublic");
            // Key 0 is taken as the first output.
            return ReceiverFixture.Field<Dictionary<int, DisplayOutputController>>(presentGroup, "displayOutputControllers")[0];
        }

        /// <summary>
        /// The first output's clients are keyed by index, and the stream shown first is expected at
        /// index 0.
        /// </summary>
        private static ConcurrentDictionary<int, ClientData> FirstOutputClients() =>
            ReceiverFixture.Field<ConcurrentDictionary<int, ClientData>>(FirstOutput(), "clientDataByIndex");

        /// <summary>
        /// One transmitter whose connection completed (base port 12346, net channel base port 8809),
        /// its first stream shown full screen on the first output.
        /// </summary>
        private static CompleteConnectionParameters OneStreamOnTheFirstOutput()
        {
            // This is stream index 0 of the transmitter; the layout, the stream info map and the
            // expected client index all use it.
            var streamId = new StreamId(TxUuid, 0);
            var layout = new DisplayOutputLayout();
            layout.Streams.Add(streamId);
            var mapping = new ConnectionMapping();
            mapping.DisplayOutputLayoutById[RxDisplayOutputId.Output1] = layout;
            var streamInfo = new StreamInfo(new FixedStreamInfo(AVCombination.AUDIOVISUAL))
            {
                Variable = new VariableStreamInfo(true, true, true, true, false, null, "Tx", null, null, ConnectionMethod.Unicast, "eth0"),
                AtConnectionTime = new ParametersEtablishedAtConnectionTime(12346, 8809)
            };
            return new CompleteConnectionParameters(mapping, new Dictionary<string, string> { [TxUuid] = "127.0.0.2" },
                new Dictionary<StreamId, StreamInfo> { [streamId] = streamInfo }, new Dictionary<string, StreamId>(), false);
        }

        private static XNetClient WaitForTheConnectedNetClient()
        {
            // Polls every 50 ms for up to 10 seconds until client 0 is linked and the controller
            // lists its handle.
            var end = DateTime.UtcNow.AddSeconds(10);
            while (DateTime.UtcNow < end)
            {
                // The net clients' list is published once every output was handed its streams.
                if (FirstOutputClients().TryGetValue(0, out var client) && (client.NetClientToCompositorLink?.IsConnected ?? false) &&
                    MediaController.GetUuidOfNetClients().ContainsKey(((XNetClient)client.NetClientToCompositorLink.Source).Handle))
                    return (XNetClient)client.NetClientToCompositorLink.Source;
                Thread.Sleep(50);
            }

            // On timeout the caller's Assert.NotNull fails, instead of an exception being thrown
            // here.
            return null;
        }

        [Fact]
        public void AnActivatedOutputSendsItsCompositorToTheDisplay()
        {
            // These checks need no connection, because an activated output links its compositor to
            // the display on its own.
            Assert.True(FirstOutput().IsActivated);
            Assert.True(ReceiverFixture.Field<XVideoLink>(FirstOutput(), "compositorToDisplayLink").IsConnected);
        }

        [Fact]
        public void ConnectLinksANetClientForTheTransmitterStreamToTheOutputCompositor()
        {
            // The finally block disconnects even when an assert fails, so the next test on the
            // shared receiver starts unconnected.
            try
            {
                MediaController.Connect(OneStreamOnTheFirstOutput());

                var netClient = WaitForTheConnectedNetClient();

                Assert.NotNull(netClient);
                Assert.True(netClient.Exists);
                // The ports checked next are the 12346 and 8809 given at connection time.
                Assert.Equal("rtsp://127.0.0.2:3049/S1", netClient.Parameters.m_szUrl);
                Assert.Equal(12346, netClient.Parameters.m_uiBasePort);
                Assert.Equal(8809, netClient.Parameters.m_uiNetChannelPort);
                Assert.Equal(TxUuid, MediaController.GetUuidOfNetClients()[netClient.Handle]);
                // The statistics for region (0, 0) must report its virtual screen mapped.
                Assert.True(MediaController.GetPresentGroupsStatistics()[new RegionKey(0, 0)].isVirtualScreenMapped);
            }
            finally
            {
                MediaController.DisconnectAndWait();
            }
        }

        [Fact]
        public void TheStreamsFirstFrameClearsItsConnectingMessage()
        {
            try
            {
                MediaController.Connect(OneStreamOnTheFirstOutput());
                Assert.NotNull(WaitForTheConnectedNetClient());
                var messages = ReceiverFixture.Field<MessageOnDisplayController>(FirstOutput(), "messagesOnDisplay");
                // Quadrant 0 holds the state message of the single full-screen stream.
                var message = ReceiverFixture.Field<Dictionary<int, StreamStateMessage>>(messages, "stateMessageByQuadrantIndex")[0];

                var end = DateTime.UtcNow.AddSeconds(10);
                // The loop ends as soon as the first frame hides the message, or after 10 seconds.
                while (message.PeekVisibility() && DateTime.UtcNow < end)
                    Thread.Sleep(50);

                Assert.False(message.PeekVisibility());
            }
            finally
            {
                MediaController.DisconnectAndWait();
            }
        }

        [Fact]
        public void DisconnectReleasesTheNetClientAndItsLink()
        {
            // There is no try/finally here, because the disconnect is the step under test.
            MediaController.Connect(OneStreamOnTheFirstOutput());
            var netClient = WaitForTheConnectedNetClient();
            Assert.NotNull(netClient);

            MediaController.DisconnectAndWait();

            // After DisconnectAndWait the net client is gone, and both the output's client map and
            // the controller's UUID map are empty.
            Assert.False(netClient.Exists);
            Assert.Empty(FirstOutputClients());
            Assert.Empty(MediaController.GetUuidOfNetClients());
        }
    }
}
