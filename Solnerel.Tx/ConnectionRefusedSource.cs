/*
 * Sources of a refused connection; Unknown is zero, the default value.
 */
namespace Solnerel.Tx
{
    internal enum ConnectionRefusedSource
    {
        Unknown=0,
        GuestSetting,
        KsvLimit,
        NetworkBandwithTest
    }
}
