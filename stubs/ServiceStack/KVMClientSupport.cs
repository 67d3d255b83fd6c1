// Stand-in for ServiceStack's Net40PclExportClient (not served by NuGet), written from its caller: the KVM
// client's UnitAccess calls Configure() once before it makes any service client. In ServiceStack it picks
// the platform layer the clients run on; this stand-in's clients run on .NET's own HTTP stack, so there is
// nothing to pick.
namespace ServiceStack
{
    public class Net40PclExportClient
    {
        public static void Configure()
        {
        }
    }
}
