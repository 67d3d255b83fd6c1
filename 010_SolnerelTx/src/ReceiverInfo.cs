/*
 * Holds per-receiver data as mutable properties: address, serial number, guest and connection
 * state, video outputs keyed by output index, USB devices, RS-232 flag, base port and a boot mark.
 */
using System.Collections.Generic;
using Solnerel.Types;

namespace Solnerel.Tx;

public class ReceiverInfo
{
    public string Address { get; set; }

    public string SerialNumber { get; set; }

    public Solnerel.Types.GuestConnectionConstraint GuestConstraint { get; set; }

    public Dictionary<int, VideoOutputInformation> VideoOutputInfoByOutputIndex { get; set; }
    public ConnectionState ConnectionState { get; set; }
    public bool IsGuest { get; set; }
    public bool IsPreConnected { get; set; }
    public List<Solnerel.Types.USBDeviceInfo> UsbDevices { get; set; }
    public bool IsRs232Enabled { get; set; }
    
    public int BasePort { get; set; }

    /// <summary>
    /// Stays -1 until a value is assigned.
    /// </summary>
    public long BootMark { get; set; } = -1;
}
