/*
 * Describes USB handling with uint-backed enums: attach rules, combinable device class bits,
 * attach state and device kind.
 */
using System;

namespace Solnerel.Types
{
    public enum USBDeviceAttachRule : uint
    {
        Default = 0,
        Virtualize = 1,
        Attach = 2,
        Follow = 3,
        Detach = 4
    }

    [Flags]
    public enum USBDeviceClass : uint
    {
        None = 0,
        /// <summary>
        /// Each class is a single bit, so classes combine; Audio | Hid gives 0xA.
        /// </summary>
        Audio = 0x2,
        Comm = 0x4,
        Hid = 0x8,
        Physical = 0x20,
        Still_Image = 0x40,
        Printer = 0x80,
        Mass_Storage = 0x100
    }

    public enum USBDeviceState : uint
    {
        Detached = 0,
        Attached = 1,
        Virtualized = 2,
        Removed = 3
    }

    public enum USBDeviceType : uint
    {
        DeviceType_Other = 0,
        DeviceType_Keyboard = 1,
        DeviceType_Mouse = 2,
        DeviceType_Composite = 3
    }
}
