/*
 * Names the authentication kinds, with Unknown as the default zero value.
 */
namespace Utilities.Device
{
    public enum AuthenticationType
    {
        Unknown,
        Eap,
        Ntlm,
        Xauth,
        Ike,
        PrivateKey,
        Pkcs12
    }
}
