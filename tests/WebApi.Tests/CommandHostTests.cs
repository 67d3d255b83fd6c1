/*
 * Starts the command web host on Kestrel at a loopback port for each test, over a new user
 * database holding one Admin-role user, and drives its api/command routes over HTTP with Basic
 * credentials. The tests then check what lands in the device's folders: log files, packages under
 * the web root, the debug control file, the syslog settings and the reboot log. xUnit builds a new
 * instance for each test, so the constructor and Dispose bracket every test with its own host and
 * user store.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using ServiceStack;
using ServiceStack.Auth;
using Solnerel.Device;
using Solnerel.ServiceInterface;
using Solnerel.Types;
using Solnerel.WebServiceHost.Utils;
using Solnerel.WebServiceModel;
using Xunit;

namespace WebApi.Tests
{
    /// <summary>
    /// The command host as its Program.Main builds it after the licence check. Its jobs run the device's
    /// scripts in /usr/local/bin and write to the device's web folder: the tests run with the device's folders
    /// (device-folders.sh) in a mount namespace of their own (build-and-test.sh).
    /// </summary>
    [Collection("hosts")]
    public class CommandHostTests : IDisposable
    {
        private const string Admin = "admin", AdminPassword = "Adm1n!Passw0rd#";
        private readonly IWebHost webHost;
        /// <summary>
        /// The port comes from binding port 0 on loopback, so each instance gets one that the
        /// system reported free.
        /// </summary>
        private readonly string baseUrl = $"http://127.0.0.1:{RxHost.FreePort()}/";

        private class Startup : ModularStartup
        {
            /// <summary>
            /// UseModularStartup calls this Configure to mount the command AppHost's services in
            /// the Kestrel pipeline.
            /// </summary>
            public void Configure(IApplicationBuilder app) => app.UseServiceStack(new QUALETRO.Device.Command.WebServiceHost.AppHost());
        }

        // The programs' devices (the Transmitter, the Receiver) derive from Extio3Device and call these from Init and SetSettings.
        private class Device : Extio3Device
        {
            /// <summary>
            /// Built as a transmitter; the overrides below are empty, so those hooks do nothing in
            /// the test.
            /// </summary>
            public Device() : base(DeviceType.Tx) { }
            public bool Init() => DeviceInit(false);
            public void ReadHardwareSettings() => InitHardwareComponents();
            /// <summary>
            /// SetSettings returns a tuple, and only its first item, the AggregateResult with its
            /// per-source results, is kept.
            /// </summary>
            public AggregateResult Apply(CommonSettings settings) => SetSettings(settings).Item1;
            protected override void OnBondingInterfaceDown() { }
            protected override void CompleteCommonInformation() { }
            protected override void OnEthernetInterfaceChanged() { }
            protected override void RestartModulesIP(bool interfaceIdChanged, bool fromFailSecure = false) { }
            protected override void UpdateOtherStatistics(ref StatisticSample statistics) { }
        }

        public CommandHostTests()
        {
            // The static database path moves to a new folder under the temp directory before the
            // host is built, so no users carry over from an earlier test.
            UserDatabase.DatabasePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + "/usersauth.db");
            webHost = new WebHostBuilder().UseKestrel().UseModularStartup<Startup>().UseUrls(baseUrl).Build();
            webHost.Start();
            // This is the one user that the tests log in with, and it holds the Admin role that
            // the syslog route asks for.
            UserDatabase.Container.Resolve<IUserAuthRepository>().CreateUserAuth(
                new UserAuth { UserName = Admin, Roles = new System.Collections.Generic.List<string> { "Admin" } }, AdminPassword);
        }

        private string Body(HttpMethod method, string path, string json = null)
        {
            // Sends with the admin's Basic credentials, fails the test on any status other than
            // 200, and reads the body synchronously.
            var response = RxHost.Send(baseUrl, method, path, Admin, AdminPassword, json);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return response.Content.ReadAsStringAsync().Result;
        }

        [Fact]
        public void AliveAnswersWithoutCredentialsAndSyslogNeedsAdmin()
        {
            Assert.Equal(HttpStatusCode.OK, RxHost.Send(baseUrl, HttpMethod.Get, "api/command/alive").StatusCode);
            // Without credentials the syslog route refuses with 401, not 403.
            Assert.Equal(HttpStatusCode.Unauthorized, RxHost.Send(baseUrl, HttpMethod.Get, "api/command/syslog/local?Process=Streamer").StatusCode);
            // The default admin holds DefaultAdmin only, not Admin.
            Assert.Equal(HttpStatusCode.Forbidden, RxHost.Send(baseUrl, HttpMethod.Get, "api/command/syslog/local?Process=Streamer",
                UserDatabase.DefaultAdminUserName, UserDatabase.DefaultAdminPassword).StatusCode);
            Assert.Contains("Streamer", Body(HttpMethod.Get, "api/command/syslog/local?Process=Streamer"));
        }

        [Fact]
        public void LogAndAuditPackagesAreMadeAndListed()
        {
            Directory.CreateDirectory("/rw/log/audit");
            // The audit package is later decrypted and expected to hold exactly this text.
            File.WriteAllText("/rw/log/audit/audit.log", "audit line");
            var log = Body(HttpMethod.Post, "api/command/create_log_package", "{\"PackageType\":\"Log\"}").FromJson<CreateLogPackageResponse>();
            Assert.StartsWith("/files/logs/logs_", log.PackagesDetails[0].FilePath);
            // Made in the web folder, it is in the file list and at its web path.
            Assert.Contains(Path.GetFileName(log.PackagesDetails[0].FilePath), Body(HttpMethod.Get, "api/command/files/logs"));
            // A web path maps under the web root on disk, and the reported size must equal that
            // file's length.
            Assert.Equal(new FileInfo("/usr/share/nginx/htdocs" + log.PackagesDetails[0].FilePath).Length, log.PackagesDetails[0].Size);

            // An audit package needs its password, which encrypts it as given.
            Assert.Contains("Empty custom password", Body(HttpMethod.Post, "api/command/create_log_package", "{\"PackageType\":\"Audit\"}"));
            // The string holds a backslash, a quote and a space; ToJson escapes them for the
            // request body.
            const string password = "a\\\" b\\";
            var audit = Body(HttpMethod.Post, "api/command/create_log_package", "{\"PackageType\":\"Audit\",\"PackagePassword\":" + password.ToJson() + "}")
                .FromJson<CreateLogPackageResponse>();
            Assert.Matches("^/files/audits/audits_.*\\.enc$", audit.PackagesDetails[0].FilePath);
            // The password reaches openssl through the PASSWORD environment variable rather than
            // the command line, so the shell never reparses it; tar -xzO writes the archive's file
            // contents to standard output.
            var decrypt = new ProcessStartInfo("sh", "-c \"openssl enc -d -aes-256-cbc -pbkdf2 -pass env:PASSWORD -in /usr/share/nginx/htdocs" +
                audit.PackagesDetails[0].FilePath + " | tar -xzO\"") { RedirectStandardOutput = true, Environment = { ["PASSWORD"] = password } };
            Assert.Equal("audit line", Process.Start(decrypt).StandardOutput.ReadToEnd());
        }

        [Fact]
        public void DeleteLogsRemovesLogsAndPackages()
        {
            Directory.CreateDirectory("/rw/log");
            File.WriteAllText("/rw/log/device.log", "log line");
            // A package is made first, so the deletion is shown to remove packages as well as the
            // /rw/log files.
            string package = "/usr/share/apache2/htdocs" + Body(HttpMethod.Post, "api/command/create_log_package", "{\"PackageType\":\"Log\"}")
                .FromJson<CreateLogPackageResponse>().PackagesDetails[0].FilePath;
            Assert.True(File.Exists(package));

            Assert.Contains("\"Value\":\"SUCCESS\"", Body(HttpMethod.Delete, "api/command/files/log_files?Criteria=All"));
            Assert.False(File.Exists("/rw/log/device.log"));
            Assert.False(File.Exists(package));
        }

        [Fact]
        public void DebugControlIsRecorded()
        {
            // The response still holds the string as sent; the file gets streamer=3;x with = and ;
            // dropped, which is streamer3x, and Trim absorbs any trailing newline.
            Assert.Contains("streamer=3;x", Body(HttpMethod.Post, "api/command/DebugControlString", "{\"ControlString\":\"streamer=3;x\"}"));
            // Only letters, digits, '_', ' ' and '-' reach the script.
            Assert.Equal("streamer3x", File.ReadAllText("/rw/config/debugcontrol").Trim());
        }

        [Fact]
        public void SyslogServerSettingIsWrittenAndReadBack()
        {
            // Audit logs go to a remote server only with a CA certificate.
            Directory.CreateDirectory("/rw/config/syslog-ng/ca.d");
            File.WriteAllText("/rw/config/syslog-ng/ca.d/ca.pem", "certificate");
            Directory.CreateDirectory("/rw/firmware");
            var wanted = new SyslogServerSettings
            {
                EnableAuditLogs = true, ServerAddress = "192.0.2.10", ServerPort = "6514", BsdFormat = true, AuditLogMinLevel = LogLevel.LogLevelWarning
            };
            using (var device = new Device())
            {
                // Init must succeed before the settings clone is taken and changed.
                Assert.True(device.Init());
                var settings = device.GetCommonSettingsClone();
                settings.SyslogServerSettings = wanted;
                // Passes only if the result list has a successful entry from the syslog-server
                // step.
                Assert.Contains(device.Apply(settings).Results, r => r.Source == "SetSettingsAsync.SyslogServerSettings" && r.IsSuccess);
            }
            // A device started afterwards reads them back.
            using (var device = new Device())
            {
                Assert.True(device.Init());
                device.ReadHardwareSettings();
                Assert.Equal(wanted, device.GetCommonSettingsClone().SyslogServerSettings);
            }
        }

        [Fact]
        public void RebootAnswersAndIsAskedOfTheDevice()
        {
            Directory.CreateDirectory("/rw/log");
            // Deleting the log first means that its later existence comes from this request.
            File.Delete("/rw/log/reboot.log");
            Assert.Contains("\"Value\":\"SUCCESS\"", Body(HttpMethod.Post, "api/command/reboot"));
            // The reboot starts a second after the answer.
            for (int i = 0; i < 50 && !File.Exists("/rw/log/reboot.log"); i++)
            {
                // Polls every 100 ms for up to 50 rounds, five seconds in all, which covers the
                // one-second delay.
                Thread.Sleep(100);
            }
            Assert.Contains("MtxReboot: reboot requested", File.ReadAllText("/rw/log/reboot.log"));
        }

        /// <summary>
        /// Stops Kestrel after each test, before the next instance starts its own host.
        /// </summary>
        public void Dispose() => webHost.Dispose();
    }
}
