/*
 * Holds two URN strings that start with built-in defaults and are shared across the whole process.
 */
namespace KVMClient
{
  public static class UnitURN
  {
    /// <summary>
    /// Both values are replaced at once, so passing null for one of them clears it.
    /// </summary>
    public static void Override(string extio3TxURN, string extio3RxURN)
    {
      Extio3Tx = extio3TxURN;
      Extio3Rx = extio3RxURN;
    }

    public static string Extio3Tx { get; private set; } = "urn:schemas-upnp-org:device:mono-upnp-solnerel-tx-device:1.1";

    public static string Extio3Rx { get; private set; } = "urn:schemas-upnp-org:device:mono-upnp-solnerel-rx-device:1.1";
  }
}
