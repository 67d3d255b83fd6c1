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
    /// <summary>The command host (014) as its Program.Main builds it after the licence check.</summary>
    [Collection("hosts")]
    public class CommandHostTests : IDisposable
    {
        private readonly IWebHost webHost;
        private readonly string baseUrl = $"http://127.0.0.1:{RxHost.FreePort()}/";

        private class Startup : ModularStartup
        {
            public void Configure(IApplicationBuilder app) => app.UseServiceStack(new QUALETRO.Device.Command.WebServiceHost.AppHost());
        }

        public CommandHostTests()
        {
            UserDatabase.DatabasePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + "/usersauth.db");
            webHost = new WebHostBuilder().UseKestrel().UseModularStartup<Startup>().UseUrls(baseUrl).Build();
            webHost.Start();
        }

        [Fact]
        public void AliveAnswersWithoutCredentialsAndSyslogNeedsAdmin()
        {
            Assert.Equal(HttpStatusCode.OK, RxHost.Send(baseUrl, HttpMethod.Get, "api/command/alive").StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, RxHost.Send(baseUrl, HttpMethod.Get, "api/command/syslog/local?Process=Streamer").StatusCode);
            // The default admin holds DefaultAdmin only, not Admin.
            Assert.Equal(HttpStatusCode.Forbidden, RxHost.Send(baseUrl, HttpMethod.Get, "api/command/syslog/local?Process=Streamer",
                UserDatabase.DefaultAdminUserName, UserDatabase.DefaultAdminPassword).StatusCode);
            UserDatabase.Container.Resolve<IUserAuthRepository>().CreateUserAuth(
                new UserAuth { UserName = "admin", Roles = new System.Collections.Generic.List<string> { "Admin" } }, "Adm1n!Passw0rd#");
            var local = RxHost.Send(baseUrl, HttpMethod.Get, "api/command/syslog/local?Process=Streamer", "admin", "Adm1n!Passw0rd#");
            Assert.Equal(HttpStatusCode.OK, local.StatusCode);
            Assert.Contains("Streamer", local.Content.ReadAsStringAsync().Result);
        }

        public void Dispose() => webHost.Dispose();
    }
}
