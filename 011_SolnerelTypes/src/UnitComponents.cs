/*
 * Bit flags for a unit's hardware; each is one bit, so 0x30 means transmitter and receiver.
 */
using System;

namespace Solnerel.Types
{
    [Flags]
    public enum UnitComponents
    {
        Unknown = 0,
        HasPowerButton = 0x01,
        HasLcdDisplay = 0x02,
        HasWakeOnLanHardware = 0x04,
        HasPhysicalButtons = 0x08,
        HasTransmitterHardware = 0x10,
        HasReceiverHardware = 0x20,
    }
}
