/*
 * Holds the state the transmitter tracks for one receiver: its identity, connection status, video
 * outputs, USB devices and mode flags. It has no behavior of its own.
 */
using System.Collections.Generic;
using Solnerel.Types;

namespace Solnerel.Tx
{
  public class ReceiverInfo
  {
    /// <summary>
    /// Starts at -1 until a value is assigned.
    /// </summary>
    public long BootMark { get; set; } = -1;
    public string Address { get; set; }
    public string SerialNumber { get; set; }
    public GuestConnectionConstraint GuestConstraint { get; set; }
    /// <summary>
    /// Keyed by output index, so each index maps to at most one entry.
    /// </summary>
    public Dictionary<int, VideoOutputInformation> VideoOutputInfoByOutputIndex { get; set; }
    public ConnectionState ConnectionState { get; set; }
    public bool IsGuest { get; set; }
    public bool IsPreConnected { get; set; }
    public List<USBDeviceInfo> UsbDevices { get; set; }
    public bool IsRs232Enabled { get; set; }
    public int BasePort { get; set; }
    public OperationalMode OperationalMode { get; set; }
  }
}
