/*
 * Holds the IsAdmin and IsAuthorized flags, which only code in this assembly can set. Two objects
 * are equal only when they have the same runtime type and matching flags, and the hash combines
 * both flags. DeepClone copies the flags onto a target object that the caller or a subclass
 * supplies, so subclasses can reuse it.
 */
using Solnerel.Types;

namespace KVMClient
{
  public class UserPrivileges : IDeepCloneable
  {
    protected UserPrivileges()
    {
      IsAdmin = false;
      IsAuthorized = false;
    }

    public bool IsAdmin { get; internal set; }

    public bool IsAuthorized { get; internal set; }

    public static bool operator ==(UserPrivileges left, UserPrivileges right)
    {
      if (ReferenceEquals(left, right))
        return true;
      if (left is null || right is null)
        return false;
      return left.Equals(right);
    }

    public static bool operator !=(UserPrivileges left, UserPrivileges right) =>
      !(left == right);

    public override bool Equals(object obj) =>
      Equals(obj as UserPrivileges);

    public bool Equals(UserPrivileges other)
    {
      if (other is null)
        return false;
      if (ReferenceEquals(this, other))
        return true;
      // The exact-type check keeps a base object from equaling an SV2UserPrivileges that has the
      // same flags.
      if (GetType() != other.GetType())
        return false;
      return IsAuthorized == other.IsAuthorized
        && IsAdmin == other.IsAdmin;
    }

    public override int GetHashCode()
    {
      int hashCode = IsAdmin.GetHashCode();
      unchecked
      {
        // With IsAdmin true, the hash 1 shifts to 4. Adding 1 for IsAuthorized true gives 5.
        hashCode = (hashCode << 2 | hashCode >> 30) + IsAuthorized.GetHashCode();
      }
      return hashCode;
    }

    public override string ToString() =>
      $"IsAuthorized: {IsAuthorized}, IsAdmin: {IsAdmin}";

    /// <summary>
    /// Returns the filled target, or null if obj is not a UserPrivileges.
    /// </summary>
    public virtual object DeepClone(object obj)
    {
      if (obj is UserPrivileges userPrivileges)
      {
        userPrivileges.IsAuthorized = IsAuthorized;
        userPrivileges.IsAdmin = IsAdmin;
        return userPrivileges;
      }
      return null;
    }

    public virtual object DeepClone() =>
      DeepClone(new UserPrivileges());
  }
}
