/*
 * Sets up the ServiceStack host for the command web service. It adds OpenAPI, hides the
 * role-assignment services, prepares the user database and a default administrator, and enables
 * CORS. It also removes the predefined JSON API route. A pre-request filter then copies each
 * request's Origin header into the response as the allowed origin.
 */
using System;
using System.Reflection;
using Solnerel.WebServiceHost.Utils;
using Funq;
using Microsoft.AspNetCore.Hosting;
using ServiceStack;
using ServiceStack.Api.OpenApi;

namespace QUALETRO.Device.Command.WebServiceHost
{
    public class AppHost : AppHostBase
    {
        /// <summary>
        /// The assembly that holds CommandService is the one scanned for the services this host
        /// exposes.
        /// </summary>
        public AppHost() : base("Extio3SelfHostCommand", typeof(ServiceInterface.CommandService).Assembly) { }

        public override void Configure(Container container)
        {
            Plugins.Add(new OpenApiFeature());

            //以下で作成するアクセス可否のルールを、ユーザー登録を行うルールにも適用する
            typeof(AssignRoles).AddAttributes(new RestrictAttribute { VisibilityTo = RequestAttributes.None });
            typeof(UnAssignRoles).AddAttributes(new RestrictAttribute { VisibilityTo = RequestAttributes.None });

            //使っていない暗号化法を上書き
            Config.UseSaltedHash = true;

            // The user database is set up first, then CreateDefaultAdminIfNeeded runs against it.
            UserDatabase.InitDatabase(Plugins, container);
            UserDatabase.CreateDefaultAdminIfNeeded();

            Plugins.Add(
                new CorsFeature(
                    allowOriginWhitelist: null,
                    allowedHeaders: "Content-Type, Allow, Authorization",
                    allowCredentials: false,
                    maxAge: 600
                ));

            // With JsonApiRoute set to null, no predefined JSON API route is registered.
            ConfigurePlugin<PredefinedRoutesFeature>(feature => { feature.JsonApiRoute = null; });

            PreRequestFilters.Add((httpReq, httpRes) => {
                // Header names are compared without regard to case, so an Origin header in any
                // casing is matched. A request without one gets no Access-Control-Allow-Origin
                // header from this filter.
                foreach (var ori in httpReq.Headers.AllKeys)
                {
                    if (ori.EqualsIgnoreCase("origin"))
                    {
                        var header = httpReq.Headers[ori];
                        httpRes.AddHeader("Access-Control-Allow-Origin", header);
                    }
                }
            });
        }
    }
}
