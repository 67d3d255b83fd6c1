/*
 * RxHost starts the self-hosted Rx AppHost on a free loopback port over a new user store, with the
 * static TestReceiver registered through ServicesHelper. Its static Send is the HTTP helper that
 * both test classes use. RxWebApiTests shares one RxHost as a class fixture, so all its tests see
 * one user store and one receiver, whatever order they run in. They check the JSON text of
 * responses and the receiver's LastCall.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using ServiceStack;
using ServiceStack.Auth;
using Solnerel.ServiceInterface;
using Solnerel.WebServiceHost.Utils;
using Xunit;

namespace WebApi.Tests
{
    /// <summary>
    /// Both host test classes join this collection, which xUnit runs one test at a time; each class
    /// sets the static UserDatabase.DatabasePath, and RxHost also sets the ServicesHelper
    /// singleton.
    /// </summary>
    [CollectionDefinition("hosts", DisableParallelization = true)]
    public class HostsCollection { }

    /// <summary>The Rx web API as Program.StartAppHost starts it, on a loopback port, over a fresh user store.</summary>
    public sealed class RxHost : IDisposable
    {
        /// <summary>
        /// Static, so tests reach it directly to change settings or read LastCall while the host
        /// serves it.
        /// </summary>
        public static readonly TestReceiver Receiver = new TestReceiver();
        private readonly ServiceStackHost appHost;

        public RxHost()
        {
            // A database file in a new temp folder, set before the AppHost starts, so the store
            // holds no users from earlier runs.
            UserDatabase.DatabasePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + "/usersauth.db");
            // The same object is passed for both controller arguments.
            ServicesHelper.Instance.Init(Receiver, Receiver, null);
            BaseUrl = $"http://127.0.0.1:{FreePort()}/";
            appHost = new AppHost("Extio3RxSelfHosted").Init().Start(BaseUrl);
        }

        public string BaseUrl { get; }

        /// <summary>
        /// Binding port 0 lets the system choose a free port, and the listener is stopped so that
        /// the host can bind it.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Each call uses its own HttpClient and blocks on the synchronous Send; with a null user
        /// no Authorization header is sent, so the request is anonymous.
        /// </summary>
        public static HttpResponseMessage Send(string baseUrl, HttpMethod method, string path, string user = null, string password = null, string json = null)
        {
            using var client = new HttpClient { BaseAddress = new Uri(baseUrl) };
            var request = new HttpRequestMessage(method, path);
            if (user != null)
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password)));
            if (json != null)
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            return client.Send(request);
        }

        public void Dispose() => appHost.Dispose();
    }

    [Collection("hosts")]
    public class RxWebApiTests : IClassFixture<RxHost>
    {
        private const string Admin = "firstAdmin", AdminPassword = "Adm1n!Passw0rd#";
        private readonly RxHost host;

        /// <summary>
        /// xUnit builds this class for each test but shares the fixture, so only the first test
        /// finds the default admin and replaces it with firstAdmin; later ones skip this step.
        /// </summary>
        public RxWebApiTests(RxHost host)
        {
            this.host = host;
            if (UserDatabase.IsDefaultAdminPresent())
            {
                Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Put, "api/users/firstadmin", UserDatabase.DefaultAdminUserName, UserDatabase.DefaultAdminPassword,
                    $"{{\"UserName\":\"{Admin}\",\"Password\":\"{AdminPassword}\"}}").StatusCode);
            }
        }

        /// <summary>
        /// Defaults to firstAdmin's credentials; tests pass others to act as another user.
        /// </summary>
        private HttpResponseMessage Send(HttpMethod method, string path, string user = Admin, string password = AdminPassword, string json = null) =>
            RxHost.Send(host.BaseUrl, method, path, user, password, json);

        /// <summary>
        /// Fails the test on any status other than 200 and returns the body read synchronously.
        /// </summary>
        private string Body(HttpMethod method, string path, string json = null)
        {
            var response = Send(method, path, json: json);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return response.Content.ReadAsStringAsync().Result;
        }

        [Fact]
        public void FirstAdminReplacesTheDefaultAdminOnce()
        {
            Assert.False(UserDatabase.IsDefaultAdminPresent());
            Assert.False(ServicesHelper.Instance.IsDefaultAdminPresent);
            // The default admin is gone: creating the first admin again is refused.
            Assert.Equal(HttpStatusCode.Unauthorized, Send(HttpMethod.Put, "api/users/firstadmin", UserDatabase.DefaultAdminUserName,
                UserDatabase.DefaultAdminPassword, "{\"UserName\":\"other\",\"Password\":\"Other1!Passw0rd\"}").StatusCode);
        }

        [Fact]
        public void AdminManagesUsers()
        {
            // The list names firstAdmin, still an admin and with no password, beside the new
            // operator, which has a password and OverwritePassword set to true.
            Body(HttpMethod.Put, "api/users", $"{{\"Users\":[{{\"User\":{{\"Name\":\"{Admin}\",\"IsAdmin\":true}}}},{{\"User\":{{\"Name\":\"operator\",\"IsAdmin\":false}},\"Password\":\"Op3rator!Passw0rd\",\"OverwritePassword\":true}}]}}");
            string users = Body(HttpMethod.Get, "api/users");
            Assert.Contains("\"operator\"", users);
            Assert.Contains($"\"{Admin}\"", users);
            // A plain user is authenticated but holds no Admin role.
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Get, "api/users/user/access", "operator", "Op3rator!Passw0rd").StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, Send(HttpMethod.Get, "api/users", "operator", "Op3rator!Passw0rd").StatusCode);
        }

        [Fact]
        public void LastAdminKeepsTheAdminRoleWhenTheNewAdminIsNotCreated()
        {
            // The new admin's name is reserved, so its creation is refused.
            Body(HttpMethod.Put, "api/users", $"{{\"Users\":[{{\"User\":{{\"Name\":\"{Admin}\",\"IsAdmin\":false}}}},{{\"User\":{{\"Name\":\"mtxp2pAdmin\",\"IsAdmin\":true}},\"Password\":\"N3wAdmin!Passw0rd\",\"OverwritePassword\":true}}]}}");
            // The request asked for IsAdmin false, yet firstAdmin is still listed as an admin.
            Assert.Contains($"{{\"Name\":\"{Admin}\",\"IsAdmin\":true", Body(HttpMethod.Get, "api/users"));
        }

        [Fact]
        public void WanModeRefusesAPlainUser()
        {
            Body(HttpMethod.Put, "api/users", $"{{\"Users\":[{{\"User\":{{\"Name\":\"{Admin}\",\"IsAdmin\":true}}}},{{\"User\":{{\"Name\":\"viewer\",\"IsAdmin\":false}},\"Password\":\"V1ewer!Passw0rd\",\"OverwritePassword\":true}}]}}");
            // The viewer account exists, yet the WAN-mode route answers 401 rather than 403.
            Assert.Equal(HttpStatusCode.Unauthorized, Send(HttpMethod.Put, "api/operation/rx/wan", "viewer", "V1ewer!Passw0rd", "{\"EnableWanMode\":true}").StatusCode);
        }

        [Fact]
        public void ContextResendsOnlyWhatChanged()
        {
            // The first request carries no marks, so the whole context comes back, friendly name
            // included.
            string first = Body(HttpMethod.Get, "api/context");
            Assert.Contains("rx-under-test", first);
            long bootMark = ServicesHelper.Instance.BootMark;
            // Only the out value is used; it is the current common-settings mark, which is sent
            // back below.
            ServicesHelper.Instance.GetCommonSettings(0, 0, out long commonSettingsMark);
            // With both marks current, the unchanged common settings are left out, so the name is
            // absent.
            string again = Body(HttpMethod.Get, $"api/context?BootMark={bootMark}&CommonSettingsMark={commonSettingsMark}");
            Assert.DoesNotContain("rx-under-test", again);
            // After SetSettings the same marks are stale, so the next request carries the new
            // name.
            RxHost.Receiver.SetSettings(new Solnerel.Types.CommonSettings { FriendlyName = "renamed" }, null);
            Assert.Contains("renamed", Body(HttpMethod.Get, $"api/context?BootMark={bootMark}&CommonSettingsMark={commonSettingsMark}"));
        }

        [Fact]
        public void EachServiceAnswersForAReceiver()
        {
            RxHost.Receiver.AddAggregation("A1", "Desk", new Solnerel.Types.ConnectionMapping());
            RxHost.Receiver.RaiseStatistics(new Solnerel.Types.StatisticSample { CommonStatistics = new Solnerel.Types.CommonStatistics { ProcessUsage = 42 } });
            // Settings and information hold the receiver's part, no transmitter's.
            string settings = Body(HttpMethod.Get, "api/context/settings");
            Assert.Contains("\"RxSettings\":{", settings);
            Assert.DoesNotContain("TxSettings", settings);
            Assert.Contains("\"RxInformation\":{", Body(HttpMethod.Get, "api/context/info"));
            Assert.Contains("\"ProcessUsage\":42", Body(HttpMethod.Get, "api/context/statistics"));
            // Summarized entries pair the aggregation id with its name, here A1 with Desk.
            Assert.Contains("\"SummarizedList\":[{\"Key\":\"A1\",\"Value\":\"Desk\"}]", Body(HttpMethod.Get, "api/rx/aggregations?AggregationContentType=Summarized"));
            // A transmitter's route.
            Assert.Contains("\"Value\":\"FunctionNotSupported\"", Body(HttpMethod.Put, "api/operation/tx/preconnect", "{}"));
        }

        [Theory]
        [InlineData("PUT", "api/rx/connect/TX1", "RemoteConnect TX1")]                  // ConnectionRequest
        [InlineData("DELETE", "api/rx/connect/TX1", "RemoteDisconnect")]
        [InlineData("PUT", "api/rx/connect/switch/TX1", "RemoteSwitch TX1")]            // ModifyConnectionRequest
        [InlineData("PUT", "api/rx/connect", "RemoteConnectToTx TX2")]                  // CreateConnectionToTx
        [InlineData("PUT", "api/rx/connect/switch", "RemoteSwitchToTx TX2")]            // ModifyConnectionToTx
        [InlineData("DELETE", "api/rx/connect", "RemoteDisconnect")]                    // DeleteConnectionToTx
        [InlineData("PUT", "api/rx/advanced_connect", "RemoteConnect ConnectionMapping")] // CreateAdvancedConnectionToTxRequest
        [InlineData("POST", "api/rx/sibling/monitorspowersaving", "SetMonitorsPowerSavingState True")]
        [InlineData("DELETE", "api/rx/sibling/monitorspowersaving", "SetMonitorsPowerSavingState False")]
        [InlineData("POST", "api/rx/remotelogin", "AutomaticLogin")]                   // RemoteLoginRequest
        [InlineData("DELETE", "api/rx/remotelogin", "LogoutCurrentUserAndShowWarning")]
        public void RemoteControlPowerSavingAndLoginReachTheReceiver(string verb, string path, string expectedCall)
        {
            // One body serves every row. Routes without an id in the path take SerialNumber, so
            // PUT api/rx/connect gives "RemoteConnectToTx TX2", and the empty ConnectionMapping
            // object gives "RemoteConnect ConnectionMapping".
            Body(new HttpMethod(verb), path, "{\"Address\":\"127.0.0.1\",\"SerialNumber\":\"TX2\",\"ConnectionMapping\":{}}");
            // LastCall holds only the latest call, so it names the call that this request reached.
            Assert.Equal(expectedCall, RxHost.Receiver.LastCall);
        }
    }
}
