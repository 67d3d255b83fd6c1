// Stand-in for ServiceStack (not served by NuGet): the OpenAPI plugin the AppHosts add, and the namespaces
// the callers import (`using ServiceStack.Logging;` …) without using a type from them.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ServiceStack.DataAnnotations;

namespace ServiceStack.Api.OpenApi
{
    /// <summary>Serves the routes as a plain OpenAPI list at GET /openapi.</summary>
    public class OpenApiFeature : IPlugin
    {
        public void Register(ServiceStackHost appHost) =>
            appHost.PluginHandlers["/openapi"] = req => Describe(appHost);

        /// <summary>Each visible route's verbs with its summary and notes, under the host's name.</summary>
        private static Dictionary<string, object> Describe(ServiceStackHost appHost)
        {
            var paths = new SortedDictionary<string, Dictionary<string, Dictionary<string, string>>>();
            foreach (var type in appHost.RequestTypes.Where(t => t.GetCustomAttribute<ExcludeAttribute>() == null
                         && t.AllAttributes<RestrictAttribute>().All(r => r.VisibilityTo != RequestAttributes.None)))
            {
                foreach (var route in type.GetCustomAttributes<RouteAttribute>(true))
                {
                    if (!paths.TryGetValue(route.Path, out var operations))
                        paths[route.Path] = operations = new Dictionary<string, Dictionary<string, string>>();
                    foreach (var verb in (route.Verbs ?? "GET,POST,PUT,DELETE").Split(new[] { ',', ' ' }, System.StringSplitOptions.RemoveEmptyEntries))
                        operations[verb.ToLowerInvariant()] = new Dictionary<string, string>
                        {
                            ["operationId"] = type.Name,
                            ["summary"] = route.Summary ?? type.GetCustomAttribute<ApiAttribute>()?.Description,
                            ["description"] = route.Notes,
                        };
                }
            }
            return new Dictionary<string, object>
            {
                ["swagger"] = "2.0",
                ["info"] = new Dictionary<string, string> { ["title"] = appHost.ServiceName },
                ["paths"] = paths,
            };
        }
    }
}

namespace ServiceStack.Logging { internal static class NamespaceMarker { } }
namespace ServiceStack.Model { internal static class NamespaceMarker { } }
namespace ServiceStack.Messaging { internal static class NamespaceMarker { } }
namespace ServiceStack.FluentValidation { internal static class NamespaceMarker { } }
namespace ServiceStack.Host { internal static class NamespaceMarker { } }
