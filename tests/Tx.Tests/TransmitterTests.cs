/*
 * Runs one shared Transmitter through its public calls and through the self-hosted web API. The
 * tests check pre-connection filtering, owner and guest roles, keep-alive answers, USB
 * registration cleanup and settings round-trips. TransmitterFixture builds and initialises the
 * transmitter once for the "Transmitter" collection and limits its allowed units to an owner
 * serial and a guest serial, so every test sees the state left by earlier ones. Each test that
 * connects a receiver ends by disconnecting it and waiting until the connected receiver UUID is
 * cleared, so the next test finds the transmitter free.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using ServiceStack;
using Solnerel.ServiceInterface;
using Solnerel.ServiceInterface.WebServiceModel;
using Solnerel.Tx;
using Solnerel.WebServiceHost.Utils;
using Solnerel.Types;
using Xunit;

namespace Tx.Tests
{
    /// <summary>
    /// The transmitter as Program builds it (new Transmitter(), Init()), on the hardware stand-in.
    /// Initialised once: the device layer holds process-wide state.
    /// </summary>
    public sealed class TransmitterFixture
    {
        /// <summary>
        /// These two serials are the only entries the constructor puts in AllowedUnits, so any
        /// other serial, such as "RX-UNKNOWN", falls outside the list.
        /// </summary>
        public const string Owner = "RX-OWNER";
        public const string Guest = "RX-GUEST";

        public TransmitterFixture()
        {
            // Init's result is kept rather than asserted here; each test class checks
            // IsInitialized in its own constructor.
            IsInitialized = Transmitter.Init();
            // The allowed units are replaced on a clone of the common settings, which is then
            // written back; null is passed for the Tx-specific settings.
            var common = Transmitter.GetCommonSettingsClone();
            common.AllowedUnits = new HashSet<string> { Owner, Guest };
            Transmitter.SetSettings(common, null);
        }

        /// <summary>
        /// Property initializers run before the constructor body, so the Transmitter already exists
        /// when Init is called on it.
        /// </summary>
        public Transmitter Transmitter { get; } = new Transmitter();

        public bool IsInitialized { get; }

        /// <summary>
        /// The web API as Program starts it after Init, on a free loopback port, over a fresh user store.
        /// </summary>
        public static ServiceStackHost StartWebApi(out JsonServiceClient client)
        {
            // Each host gets a user database in a new GUID-named temp directory, so it never opens
            // a store left by an earlier host.
            UserDatabase.DatabasePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + "/usersauth.db");
            // Port 0 lets the OS pick a free loopback port; the listener is stopped at once so the
            // web host can bind that same port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
            listener.Stop();
            // The client sends the default admin user name and password with every request.
            client = new JsonServiceClient(url) { UserName = UserDatabase.DefaultAdminUserName, Password = UserDatabase.DefaultAdminPassword };
            // The caller owns the started host and disposes it, which frees the port for the next
            // host.
            return new AppHost("Extio3RxSelfHosted").Init().Start(url);
        }

        /// <summary>
        /// A connection from a receiver, as its connection request gives it.
        /// </summary>
        public AggregateResult Connect(string serialNumber, string address, out bool isGuest)
        {
            // The serial number is passed in two argument positions. 6720 and 100 match the
            // BasePortLowerBound and DecodeBudget that the web requests send. There are no video
            // outputs and no USB devices, and the mode is Unknown; the two discarded outs are not
            // read by any test.
            return Transmitter.AcceptConnectionFromRx(address, serialNumber, "user", serialNumber, 6720,
                new Dictionary<int, VideoOutputInformation>(), 100, new List<USBDeviceInfo>(), false,
                OperationalMode.Unknown, out isGuest, out _, out _);
        }

        /// <summary>
        /// Waits for the transmitter to drop its receiver, which it does on a worker thread.
        /// </summary>
        public void WaitForDisconnection()
        {
            // Polls for at most five seconds; SpinUntil returns false on timeout, so the assert
            // fails if the receiver is never dropped.
            Assert.True(SpinWait.SpinUntil(() => string.IsNullOrEmpty(Transmitter.GetTxInformationClone().ConnectedReceiverUuid), TimeSpan.FromSeconds(5)));
        }
    }

    /// <summary>
    /// xUnit creates one TransmitterFixture for every class marked [Collection("Transmitter")] and
    /// runs those classes one after another, never in parallel.
    /// </summary>
    [CollectionDefinition("Transmitter")]
    public sealed class TransmitterCollection : ICollectionFixture<TransmitterFixture>
    {
    }

    [Collection("Transmitter")]
    public class TransmitterTests
    {
        private readonly TransmitterFixture fixture;
        private readonly Transmitter tx;

        public TransmitterTests(TransmitterFixture fixture)
        {
            // A failed Init makes every test in the class fail here, before it touches the
            // transmitter.
            Assert.True(fixture.IsInitialized);
            this.fixture = fixture;
            tx = fixture.Transmitter;
        }

        [Fact]
        public void Init_ComputesTheTransmitterInformationFromTheDevice()
        {
            var common = tx.GetCommonInformationClone();
            Assert.Equal(DeviceType.Tx, common.DeviceType);
            Assert.False(string.IsNullOrEmpty(common.SerialNumber));
            // The transmitter must report exactly one stream for each input the device lists.
            Assert.Equal(common.InputsInformation.Length, tx.GetTxInformationClone().StreamsInformation.Length);
        }

        /// <summary>
        /// The rows cover an allowed serial (OK), a serial outside AllowedUnits (RxRefused) and an
        /// allowed serial from a whitespace-only address (WrongInput).
        /// </summary>
        [Theory]
        [InlineData(TransmitterFixture.Owner, "127.0.0.2", ResultValue.OK)]
        [InlineData("RX-UNKNOWN", "127.0.0.9", ResultValue.RxRefused)]
        [InlineData(TransmitterFixture.Owner, " ", ResultValue.WrongInput)]
        public void PreConnection_IsAcceptedFromAnAllowedReceiverOnly(string serialNumber, string address, ResultValue expected)
        {
            var result = tx.AcceptPreConnectionFromRx(address, serialNumber, new List<USBDeviceInfo>(), 1);
            Assert.Equal(expected, result.Value);
        }

        [Fact]
        public void Connection_FirstReceiverOwnsTheTransmitterAndAMutedGuestIsRefused()
        {
            var settings = tx.GetTxSettingsClone();
            // Muted makes a second receiver be refused while the owner is connected. The setting
            // is not restored, so later tests in the collection run with it.
            settings.GuestConstraint = GuestConnectionConstraint.Muted;
            Assert.True(tx.SetSettings(null, settings).Item1.IsSuccess);

            var result = fixture.Connect(TransmitterFixture.Owner, "127.0.0.2", out bool isGuest);
            Assert.True(result.IsSuccess, result.ToString());
            Assert.False(isGuest);
            // The owner's serial is kept alive while its connection stands.
            Assert.Equal(KeepAliveAction.Continue, tx.RxKeepAliveHandler(TransmitterFixture.Owner));

            // The guest is allowed but is rejected as a guest; the unknown serial is refused
            // outright, whatever the guest constraint.
            Assert.Equal(ResultValue.RejectedGuest, fixture.Connect(TransmitterFixture.Guest, "127.0.0.3", out _).Value);
            Assert.Equal(ResultValue.RxRefused, fixture.Connect("RX-UNKNOWN", "127.0.0.9", out _).Value);

            Assert.True(tx.AcceptDisconnectionFromRx("127.0.0.2", TransmitterFixture.Owner, false).IsSuccess);
            // Waiting here ensures the next test does not see this owner still connected.
            fixture.WaitForDisconnection();
        }

        [Fact]
        public void WebApi_AReceiversConnectionBeginReachesTheTransmitterAndItsCompleteReadsBackTheRole()
        {
            // The using declaration disposes the host when the test ends, freeing its port.
            using var appHost = TransmitterFixture.StartWebApi(out var client);
            var monitor = new EdidInformation(new byte[] { 0, 255, 255, 255, 255, 255, 255, 0 }) { Manufacturer = "ACM" };

            // As the receiver's BeginTxConnection (PUT) then CompleteTxConnection (GET) send it.
            var begun = client.Put(new ConnectionFromReceiverRequest
            {
                Address = "127.0.0.2", SerialNumber = TransmitterFixture.Owner, BasePortLowerBound = 6720, DecodeBudget = 100,
                EdidSettingsByOutputIndex = new Dictionary<int, EdidSettings> { [0] = new EdidSettings { Information = monitor } }
            });
            // The PUT carries the receiver's EDID for output 0. Reading back the manufacturer from
            // the transmitter's fixed EDID settings shows that the request reached the
            // transmitter.
            Assert.True(begun.Result.IsSuccess, begun.Result.ToString());
            Assert.Equal("ACM", tx.GetFixedEDIDSettings()[0].Information.Manufacturer);
            // The GET completes the connection and reports the role; the base port must match the
            // one the PUT returned.
            var completed = client.Get(new ConnectionFromReceiverRequest { Address = "127.0.0.2", SerialNumber = TransmitterFixture.Owner });
            Assert.True(completed.Result.IsSuccess);
            Assert.False(completed.IsConnectedAsGuest);
            Assert.Equal(begun.NetChannelBasePort, completed.NetChannelBasePort);

            // A GET for a serial that never began a connection is answered NotRunning.
            Assert.Equal(ResultValue.NotRunning, client.Get(new ConnectionFromReceiverRequest { SerialNumber = TransmitterFixture.Guest }).Result.Value);
            // DELETE drops the owner; the disconnection then finishes on a worker thread.
            Assert.True(client.Delete(new ConnectionFromReceiverRequest { Address = "127.0.0.2", SerialNumber = TransmitterFixture.Owner }).Result.IsSuccess);
            fixture.WaitForDisconnection();
        }

        [Fact]
        public void Usb_AReceiverWhoseAddressWentToAnotherIsUnregisteredWhenItsPreConnectionEnds()
        {
            // The guest pre-connects from the address the owner had, so the owner's UUID loses its address.
            Assert.True(tx.AcceptPreConnectionFromRx("127.0.0.5", TransmitterFixture.Owner, new List<USBDeviceInfo>(), 1).IsSuccess);
            Assert.True(tx.AcceptPreConnectionFromRx("127.0.0.5", TransmitterFixture.Guest, new List<USBDeviceInfo>(), 1).IsSuccess);
            // Both pre-connections came from one address, so the guest's pre-connection took the
            // owner's address, and tearing down the owner's pre-connection must also unregister
            // the owner's UUID.
            Assert.True(tx.AcceptPreConnectionTearDownFromRx("127.0.0.5", TransmitterFixture.Owner).IsSuccess);

            // Reflection reaches the private USB controller and its map of registered addresses;
            // keys are matched as strings beginning "UUID:", then the owner serial, then a space.
            var usb = Field<object>(tx, "usbController");
            var registered = Field<IDictionary>(usb, "registeredReceiverAddressByUuid");
            // The teardown runs on a worker thread, under the controller's lock.
            Assert.True(SpinWait.SpinUntil(() =>
            {
                // Reading the map under the controller's own lock keeps the check from racing the
                // worker thread that edits the map.
                lock (Field<object>(usb, "operationLock"))
                    return !registered.Keys.Cast<object>().Any(k => k.ToString().StartsWith($"UUID:{TransmitterFixture.Owner} "));
            }, TimeSpan.FromSeconds(5)));
            // The guest is torn down as well, so no USB registration is left for later tests.
            Assert.True(tx.AcceptPreConnectionTearDownFromRx("127.0.0.5", TransmitterFixture.Guest).IsSuccess);
        }

        /// <summary>
        /// GetField returns null for an unknown name, so a misspelt field makes this throw
        /// NullReferenceException.
        /// </summary>
        private static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

        [Fact]
        public void KeepAlive_FromAnUnknownReceiverTearsDown()
        {
            // A serial with no connection is told to tear down.
            Assert.Equal(KeepAliveAction.TearDown, tx.RxKeepAliveHandler("RX-UNKNOWN"));
        }

        [Fact]
        public void Settings_AChangedFriendlyNameIsReadBackAndNoSettingsAreRefused()
        {
            var common = tx.GetCommonSettingsClone();
            common.FriendlyName = "Tx under test";
            // The new friendly name remains in the shared settings after this test.
            Assert.True(tx.SetSettings(common, null).Item1.IsSuccess);
            Assert.Equal("Tx under test", tx.GetCommonSettingsClone().FriendlyName);

            // Passing null for both parts is answered OperationIncomplete, not success.
            Assert.Equal(ResultValue.OperationIncomplete, tx.SetSettings(null, null).Item1.Value);
        }
    }
}
