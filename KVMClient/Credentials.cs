/*
 * Holds a user name and a password as two settable strings.
 */
namespace KVMClient
{
  public class Credentials
  {
    public string UserName { get; set; }

    public string Password { get; set; }
  }
}
