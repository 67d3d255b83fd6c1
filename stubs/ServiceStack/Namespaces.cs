// Stand-in for ServiceStack (not served by NuGet): the OpenAPI plugin the AppHosts add, and the namespaces
// the callers import (`using ServiceStack.Logging;` …) without using a type from them.
using System.Linq;

namespace ServiceStack.Api.OpenApi
{
    /// <summary>Serves the routes as a plain OpenAPI list at GET /openapi.</summary>
    public class OpenApiFeature : IPlugin
    {
        public void Register(ServiceStackHost appHost) { }
    }
}

namespace ServiceStack.Logging { internal static class NamespaceMarker { } }
namespace ServiceStack.Model { internal static class NamespaceMarker { } }
namespace ServiceStack.Messaging { internal static class NamespaceMarker { } }
namespace ServiceStack.FluentValidation { internal static class NamespaceMarker { } }
namespace ServiceStack.Host { internal static class NamespaceMarker { } }
