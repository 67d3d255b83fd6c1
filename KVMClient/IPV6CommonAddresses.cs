/*
 * Parses a loopback address once, in the static constructor, into a shared read-only field.
 */
namespace KVMClient
{
  public static class IPV6CommonAddresses
  {
    public static readonly IPV6Address Loopback;

    static IPV6CommonAddresses()
    {
      IPV6Address.TryParse("0:0:0:0:0:0:0:1", out Loopback);
    }
  }
}
