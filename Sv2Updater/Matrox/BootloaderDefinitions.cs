using System.Collections.Generic;

namespace Matrox
{
  public delegate void LogDelegate(string message);
  /// <summary>
  /// Callers get device output through the out list; the int return's meaning is set by each
  /// implementation, since nothing here defines it.
  /// </summary>
  public delegate int RunCommands(IEnumerable<string> commands, out List<string> response);
  public delegate void UpdateDelegate(int percentComplete, string message);
  public interface IDeviceLock
  {
    bool IsLocked { get; }
    string LockAddress { get; }
    bool IsAvailbleToMe(string address);
    /// <summary>
    /// With allowLockTakeOver false by default, a lock held by another address is not taken over
    /// unless the caller asks.
    /// </summary>
    bool Lock(string address, bool allowLockTakeOver = false);
    void Unlock();
  }
  /// <summary>
  /// Version information for a component.  It contains the current version the component is at and the
  /// Minimum supported version for the Bootloader.
  /// </summary>
  public struct VersionInformation
  {
    public int CurrentVersion;
    public int MinimumSupportedVersion;
  }
}
