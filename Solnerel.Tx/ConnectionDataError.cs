/*
 * Error kinds for connection data; None is zero, the default value.
 */
namespace Solnerel.Tx
{
    internal enum ConnectionDataError
    {
        None =0,
        NetchannelPortFailure,
        MismatchPort,
        ErrorUnicastAddress
    }
}
