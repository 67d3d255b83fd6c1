/*
 * Tests KVMClient parts against local counterparts. A UDP socket on the unicast SSDP port answers
 * searches as a unit would, and an HttpListener serves a unit's reboot command. A loopback port
 * with nothing listening makes an FTP upload that can't happen. The address-range test only
 * enumerates an IPV4AddressRange.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using KVMClient;
using KVMClient.Internal;
using Solnerel.Types;
using Xunit;

namespace Utilities.Tests
{
    // Not run beside the upload test, whose retries hold pool threads for seconds: the searches' waits are timed.
    [Collection(nameof(UnicastSsdpContactTests))]
    public class UnicastSsdpContactTests
    {
        [Fact]
        public async Task UnitAnsweringTheSearchIsPresentWithItsUuidAndLocation()
        {
            // The test's socket takes the unicast SSDP port on loopback, so the client's search
            // reaches it.
            using var unit = new UdpClient(new IPEndPoint(IPAddress.Loopback, int.Parse(SsdpUtils.UnicastSsdpPort)));
            var answer = Task.Run(async () =>
            {
                var request = await unit.ReceiveAsync();
                var search = Encoding.UTF8.GetString(request.Buffer);
                Assert.Contains("M-SEARCH * HTTP/1.1", search);
                Assert.Contains($"ST: {UnitURN.Extio3Tx}", search);
                // The client must take Uuid from the USN text between "uuid:" and "::" and Uri
                // from LOCATION.
                var response = "HTTP/1.1 200 OK\r\nCACHE-CONTROL: max-age=1800\r\n" +
                               "LOCATION: https://127.0.0.1:8080/\r\n" +
                               $"USN: uuid:0a1b2c3d-0000-1111-2222-333344445555::{UnitURN.Extio3Tx}\r\n\r\n";
                var bytes = Encoding.UTF8.GetBytes(response);
                await unit.SendAsync(bytes, bytes.Length, request.RemoteEndPoint);
            });

            // Bounds the search to 10 s.
            using var cancel = new CancellationTokenSource(TimeSpan.FromSeconds(10));
            // The URI passed has no port; the result's Uri, with port 8080, must come from
            // LOCATION.
            var entry = await new UnicastSsdpUnitContactClient().ContactUnitAsync(UnitURN.Extio3Tx, new Uri("https://127.0.0.1"), cancel.Token);
            // Awaiting the answer task surfaces its assertions on the received search.
            await answer;

            Assert.True(entry.PresentOnNetwork);
            Assert.Equal("0a1b2c3d-0000-1111-2222-333344445555", entry.Uuid);
            Assert.Equal(new Uri("https://127.0.0.1:8080/"), entry.Uri);
        }

        [Fact]
        public async Task UnitThatMissesTheFirstSearchIsFoundByTheRetry()
        {
            using var unit = new UdpClient(new IPEndPoint(IPAddress.Loopback, int.Parse(SsdpUtils.UnicastSsdpPort)));
            // The unit misses the first search and answers every later one.
            _ = Task.Run(async () =>
            {
                await unit.ReceiveAsync();
                var bytes = Encoding.UTF8.GetBytes("HTTP/1.1 200 OK\r\nLOCATION: https://127.0.0.1/\r\n" +
                                                   $"USN: uuid:tx-2::{UnitURN.Extio3Tx}\r\n\r\n");
                while (true)
                    await unit.SendAsync(bytes, bytes.Length, (await unit.ReceiveAsync()).RemoteEndPoint);
            });

            using var cancel = new CancellationTokenSource(TimeSpan.FromSeconds(10));
            // Passes only if the client searches again after the first search gets no answer.
            var entry = await new UnicastSsdpUnitContactClient().ContactUnitAsync(UnitURN.Extio3Tx, new Uri("https://127.0.0.1"), cancel.Token);

            Assert.True(entry.PresentOnNetwork);
            Assert.Equal("tx-2", entry.Uuid);
        }
    }

    public class IPV4AddressRangeTests
    {
        [Fact]
        public void RangeOverTwoSubnetsYieldsOnlyItsUsableAddresses()
        {
            var range = new IPV4AddressRange(new IPV4Address(0x0A0000FA), new IPV4Address(0x0A000105), IPV4Address.CreateHostMask(8));

            var hosts = range.Select(uri => uri.Host).ToList();

            Assert.Equal(range.UsableAddressCount, hosts.Count);
            Assert.DoesNotContain("10.0.1.0", hosts);
        }
    }

    public class SV2ControllerTests
    {
        [Fact]
        public async Task RequestReachesTheUnitWithTheCredentialsAndItsResultComesBack()
        {
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            // Port 0 lets the system pick a free port, which is read and then released for the
            // HttpListener.
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            var uri = new Uri($"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}");
            port.Stop();

            using var unit = new HttpListener();
            unit.Prefixes.Add(uri + "/");
            unit.Start();
            var served = Task.Run(async () =>
            {
                var context = await unit.GetContextAsync();
                // Decodes the Basic authorization header to "user:password" so the credentials can
                // be compared.
                var auth = Encoding.UTF8.GetString(Convert.FromBase64String(context.Request.Headers["Authorization"].Substring("Basic ".Length)));
                var body = Encoding.UTF8.GetBytes("{\"Result\":{\"Value\":\"RebootPending\"}}");
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(body);
                context.Response.Close();
                // Method, path and credentials are returned together for a single tuple
                // comparison.
                return (context.Request.HttpMethod, context.Request.Url.AbsolutePath, auth);
            });

            // Set on the shared UnitAccess instance, so they hold for every later use of it.
            UnitAccess.Instance.SV2Credentials = new Credentials { UserName = "admin", Password = "pw" };
            var result = await UnitAccess.Instance.SV2Controller.RebootAsync("tx-1", uri, CancellationToken.None);

            Assert.Equal(("POST", "/api/command/reboot", "admin:pw"), await served);
            // The JSON value "RebootPending" must map to ResultValue.RebootPending.
            Assert.Equal(ResultValue.RebootPending, result.Value);
        }
    }

    [Collection(nameof(UnicastSsdpContactTests))]
    public class FtpCommunicationTests
    {
        [Fact]
        public async Task UploadThatCannotHappenReportsFailureAndEnds()
        {
            // Nothing listens on the released port, so the upload can't connect.
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            var remote = $"ftp://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/up.bin";
            port.Stop();
            var local = System.IO.Path.GetTempFileName();

            // A missing local file must give false.
            Assert.False(await FtpCommunication.SendFileAsync(local + ".missing", remote, null));
            var upload = FtpCommunication.SendFileAsync(local, remote, null);
            // The upload must end within 60 s; WhenAny returns the upload task only if it finished
            // first.
            Assert.Same(upload, await Task.WhenAny(upload, Task.Delay(TimeSpan.FromSeconds(60))));
            Assert.False(await upload);
        }
    }
}
