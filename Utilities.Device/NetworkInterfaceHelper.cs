/*
 * Reads Ethernet link settings by running ethtool on a named interface and parsing its text
 * output. GetFirstNetworkInterfaceUp calls GetInterfaceSettings once per fixed interface name
 * until one reports a link of "yes".
 */
using System;
using System.Linq;
using AppAndDevice;

namespace Utilities.Device;

public static class NetworkInterfaceHelper
{
    internal const string EthernetTool = "ethtool";

    internal const string RxFirstEthernetInterfaceName = "enp2s0";
    internal const string RxSecondEthernetInterfaceName = "enp3s0";

    internal const string TxFirstEthernetInterfaceName = "enp4s0";
    internal const string TxSecondEthernetInterfaceName = "enp5s0";

    internal const string BondingInterfaceName = "bond0";

    /// <summary>
    /// Each value is the text after the first colon of the first output line holding its label; a
    /// missing label, or a call not returning 0, leaves that value an empty string.
    /// </summary>
    public static (string Speed, string Duplex, string LinkDetected) GetInterfaceSettings(string interfaceName)
    {
        var speed = string.Empty;
        var duplex = string.Empty;
        var linkDetected = string.Empty;

        if (0 == DeviceHelper.ExecuteProcess(EthernetTool, interfaceName,
                ProcessStartType.Wait, out var stdout, false, out _))
        {
            var stdoutLines = stdout.Split(Environment.NewLine).ToList();
            int line = stdoutLines?.FindIndex(s => s.Contains("Speed: ")) ?? -1;
            if (line != -1)
            {
                var lineString = stdoutLines[line];
                // Adding 2 skips the colon and the following space: in "Speed: 1000Mb/s" the colon
                // is at index 5, so the value starts at 7 and is "1000Mb/s".
                int valueIndex = stdoutLines[line].IndexOf(':') + 2;
                speed = lineString.Substring(valueIndex, lineString.Length - valueIndex);
            }

            line = stdoutLines?.FindIndex(s => s.Contains("Duplex: ")) ?? -1;
            if (line != -1)
            {
                var lineString = stdoutLines[line];
                int valueIndex = stdoutLines[line].IndexOf(':') + 2;
                duplex = lineString.Substring(valueIndex, lineString.Length - valueIndex);
            }

            line = stdoutLines?.FindIndex(s => s.Contains("Link detected:")) ?? -1;
            if (line != -1)
            {
                var lineString = stdoutLines[line];
                int valueIndex = stdoutLines[line].IndexOf(':') + 2;
                linkDetected = lineString.Substring(valueIndex, lineString.Length - valueIndex);
            }
        }

        return (speed, duplex, linkDetected);
    }

    public static string GetFirstNetworkInterfaceUp()
    {
        // Checks run in a fixed order (first Rx, first Tx, bond, second Rx, second Tx), so the
        // first link reading exactly "yes" wins even if a later one is also up.
        if (GetInterfaceSettings(RxFirstEthernetInterfaceName).LinkDetected == "yes")
        {
            return RxFirstEthernetInterfaceName;
        }
        if (GetInterfaceSettings(TxFirstEthernetInterfaceName).LinkDetected == "yes")
        {
            return TxFirstEthernetInterfaceName;
        }
        if (GetInterfaceSettings(BondingInterfaceName).LinkDetected == "yes")
        {
            return BondingInterfaceName;
        }
        if (GetInterfaceSettings(RxSecondEthernetInterfaceName).LinkDetected == "yes")
        {
            return RxSecondEthernetInterfaceName;
        }
        if (GetInterfaceSettings(TxSecondEthernetInterfaceName).LinkDetected == "yes")
        {
            return TxSecondEthernetInterfaceName;
        }
        // Reached only when none of the five interfaces reports a link.
        throw new ArgumentNullException("Could not get first available network interface. No Network Interface present.");
    }

}
