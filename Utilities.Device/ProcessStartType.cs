namespace Utilities.Device
{
  public enum ProcessStartType
  {
    /// <summary>
    /// Launch is 0 and Wait is 1 by declaration order, so reordering changes stored values.
    /// </summary>
    Launch,
    Wait,
    /// <summary>
    /// Waits like Wait, the command run through sudo when the process is not root.
    /// </summary>
    Sudo,

    // Other names for the same two ways of starting a process.
    Asynchronous = Launch,
    ReturnImmediately = Launch,
    FireAndForget = Launch,
    NoWait = Launch,
    Synchronous = Wait,
    Synchronized = Wait,
    WaitForExit = Wait,
    WaitTillExit = Wait,
    WaitUntilExit = Wait,
    WaitForCompletion = Wait,
    Console = Wait,
    Quiet = Wait,
    Binary = Wait,
    Shell = Wait,
    LoadProfile = Wait,
    RunWithSameUser = Wait
  }
}
