/*
 * Adds a settable CredentialsDetails to the base Credentials type.
 */
using KVMClient;

namespace Utilities.Device
{
  public class CredentialsExt : Credentials
  {
    public CredentialsDetails Details { get; set; }
  }
}
