/*
 * Bit flags naming on-screen messages, combinable with |.
 */
using System;

namespace Solnerel.Rx {

  [Flags]
  public enum MessageOnDisplayID : uint {
    None = 0,
    CenterMessage = 1 << 0,
    BottomRightMessage = 1 << 1,
    BottomLeftMessage = 1 << 2,
    TopLeftMessage = 1 << 3,
    /// <summary>
    /// All 32 bits set, so it includes every flag.
    /// </summary>
    AllMessages = 0xFFFFFFFF
  }

}
