/*
 * Bit flags: PreConnection (1) and Connection (2) combine to 3.
 */
using System;

namespace Utilities.Device
{
  [Flags]
  public enum ConnectionType
  {
    Unknown = 0,
    PreConnection = 1 << 0,
    Connection = 1 << 1
  }
}
