/*
 * Adds an IsDefaultAdmin flag to UserPrivileges and includes it in equality, hashing, text output
 * and cloning. Each of these runs the base logic first and then handles the flag.
 */
using Solnerel.Types;

namespace KVMClient
{
  public sealed class SV2UserPrivileges : UserPrivileges
  {
    internal SV2UserPrivileges(User user, bool isAuthorized)
    {
      IsAdmin = user.IsAdmin;
      IsDefaultAdmin = user.IsDefaultAdmin;
      IsAuthorized = isAuthorized;
    }

    /// <summary>
    /// This is the blank object that DeepClone() fills in.
    /// </summary>
    internal SV2UserPrivileges() =>
      IsDefaultAdmin = false;

    public bool IsDefaultAdmin { get; internal set; }

    public static bool operator ==(SV2UserPrivileges left, SV2UserPrivileges right)
    {
      if (ReferenceEquals(left, right))
        return true;
      if (left is null || right is null)
        return false;
      return left.Equals(right);
    }

    public static bool operator !=(SV2UserPrivileges left, SV2UserPrivileges right) =>
      !(left == right);

    public override bool Equals(object obj) =>
      Equals(obj as SV2UserPrivileges);

    public bool Equals(SV2UserPrivileges other)
    {
      if (other is null)
        return false;
      if (ReferenceEquals(this, other))
        return true;
      // An exact runtime-type match is required, so a plain UserPrivileges never equals this type.
      if (GetType() != other.GetType())
        return false;
      return base.Equals(other)
        && IsDefaultAdmin == other.IsDefaultAdmin;
    }

    public override int GetHashCode()
    {
      int hashCode = base.GetHashCode();
      unchecked
      {
        // The base hash is rotated left by 2 bits and the flag's hash is added. For example, a
        // base hash of 5 becomes 20, and with IsDefaultAdmin true (hash 1) the result is 21.
        hashCode = (hashCode << 2 | hashCode >> 30) + IsDefaultAdmin.GetHashCode();
      }
      return hashCode;
    }

    public override string ToString() =>
      $"{base.ToString()}, IsDefaultAdmin: {IsDefaultAdmin}";

    public override object DeepClone(object obj)
    {
      if (obj is SV2UserPrivileges userPrivileges)
      {
        // The base call copies IsAuthorized and IsAdmin onto the target. A target that is not this
        // type gives null.
        base.DeepClone(userPrivileges);
        userPrivileges.IsDefaultAdmin = IsDefaultAdmin;
        return userPrivileges;
      }
      return null;
    }

    public override object DeepClone() =>
      DeepClone(new SV2UserPrivileges());
  }
}
