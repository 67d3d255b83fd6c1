/*
 * Tests device utilities. They cover saving a protected file, restoring it and refusing it once
 * tampered; parsing connmanctl service output and timedatectl status; UPnP names read from the
 * persistent info file; and the watchdog's step timeout. The persistent-info tests write the
 * device's real info file, then restore its earlier content or delete it in finally. One of them
 * clears the private static instance by reflection, so the next Instance read parses the file
 * again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Utilities.Device;
using Xunit;

namespace Utilities.Tests
{
    public class ProtectedFileTests
    {
        [Fact]
        public void SavedFileRestoresAndTamperedFileIsRefused()
        {
            // A GUID in the name keeps parallel runs apart; finally deletes the file even when an
            // assert fails.
            var path = Path.Combine(Path.GetTempPath(), $"protected-{Guid.NewGuid():N}.bin");
            try
            {
                var users = new Dictionary<string, string> { ["admin"] = "s3cret", ["operator"] = "pa55" };
                Assert.True(ProtectedFile.Save(path, users));
                // A plain-text secret must not appear anywhere in the saved file.
                Assert.DoesNotContain("s3cret", File.ReadAllText(path));

                Assert.True(ProtectedFile.Restore(path, out Dictionary<string, string> restored));
                Assert.Equal(users, restored);

                var bytes = File.ReadAllBytes(path);
                // XOR with 0xFF flips every bit of the middle byte, and restoring from disk must
                // then refuse the file.
                bytes[bytes.Length / 2] ^= 0xFF;
                File.WriteAllBytes(path, bytes);
                Assert.False(ProtectedFile.RestoreFromDisk(path, out Dictionary<string, string> _));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }

    public class NetworkSettingsParsingTests
    {
        // "connmanctl services <service>" output, as DeviceNetworkSettings hands it to the parser.
        private const string ConnmanService =
            "/net/connman/service/ethernet_0800270a1b2c_cable\n" +
            "  Type = ethernet\n  Security = [  ]\n  State = online\n  AutoConnect = True\n  Name = Wired\n" +
            "  Ethernet = [ Method=auto, Interface=eth0, Address=08:00:27:0A:1B:2C, MTU=1500 ]\n" +
            "  IPv4 = [ Method=dhcp, Address=192.168.1.20, Netmask=255.255.255.0 ]\n" +
            "  IPv4.Configuration = [ Method=dhcp, Gateway=192.168.1.1 ]\n" +
            "  IPv6 = [  ]\n" +
            "  Nameservers = [ 192.168.1.1, 8.8.8.8 ]\n  Timeservers = [ 192.168.1.1 ]\n  Domains = [ example.local ]\n";

        [Fact]
        public void ConnmanServiceOutputBecomesInterfaceSettings()
        {
            // ParseProcessContent turns the lines into a lookup by key. The interface is built
            // from that lookup and the service name, which is the last segment of the output's
            // first line.
            var parsed = UniversalUnixParser.ParseProcessContent(ConnmanService);
            var settings = new DeviceNetworkInterface(parsed, "ethernet_0800270a1b2c_cable");

            Assert.Equal("ethernet", settings.InterfaceType);
            Assert.Equal("online", settings.InterfaceState);
            Assert.True(settings.InterfaceAutoConnect);
            Assert.Equal("eth0", settings.Ethernet.Interface);
            Assert.Equal("08:00:27:0A:1B:2C", settings.Ethernet.Address);
            Assert.Equal("dhcp", settings.IPV4.Method);
            Assert.Equal("192.168.1.20", settings.IPV4.Address);
            Assert.Equal("255.255.255.0", settings.IPV4.Netmask);
            // No gateway in IPv4: the configured one is taken.
            Assert.Equal("192.168.1.1", settings.IPV4.Gateway);
            // The nameserver list comes back joined with single spaces.
            Assert.Equal("192.168.1.1 8.8.8.8", settings.Nameserversettings.Nameservers);
            // An empty bracket list, as Security has here, parses to null.
            Assert.Null(parsed["Security"]);
        }
    }

    public class TimeDateCtlParserTests
    {
        [Fact]
        public void DebianStatusOutputGivesNtpState()
        {
            // "timedatectl status" of systemd 252 (Debian 12).
            var status = string.Join(Environment.NewLine,
                "               Local time: Mon 2024-03-04 18:55:01 CET",
                "           Universal time: Mon 2024-03-04 17:55:01 UTC",
                "                Time zone: Europe/Paris (CET, +0100)",
                "System clock synchronized: yes",
                "              NTP service: active",
                "          RTC in local TZ: no");
            // The expected time zone name omits the parenthesised abbreviation and offset; "yes"
            // and "active" must read as true.
            var parsed = new TimeDateCtlParser(status);

            Assert.Equal("Europe/Paris", parsed.TimeZoneName);
            Assert.True(parsed.IsNTPEnabled);
            Assert.True(parsed.IsNTPSynchronized);
        }
    }

    public class DevicePersistentInfoTests
    {
        [Fact]
        public void BlankUPnPPrefixTakesTheDefault()
        {
            const string info4 = "/rw/firmware/info4.gg";
            // Null marks that no file existed, so finally deletes the file instead of writing it
            // back.
            string saved = File.Exists(info4) ? File.ReadAllText(info4) : null;
            File.WriteAllText(info4, "SerialNumber=SN42\nUPnPDevicePrefix=\n");
            try
            {
                // A blank prefix falls back to the default device name.
                Assert.Equal("mono-upnp-solnerel-rx-device", DevicePersistentInfo.Instance.UPnPRxDevice);
            }
            finally
            {
                if (saved == null) File.Delete(info4); else File.WriteAllText(info4, saved);
            }
        }

        [Fact]
        public void OwnUPnPPrefixNamesBothDevices()
        {
            const string info4 = "/rw/firmware/info4.gg";
            string saved = File.Exists(info4) ? File.ReadAllText(info4) : null;
            // The instance reads the files once per process: a new one is made as at a start.
            var instance = typeof(DevicePersistentInfo).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static);
            File.WriteAllText(info4, "SerialNumber=SN42\nUPnPDevicePrefix=acme-kvm\n");
            try
            {
                // Clearing the static field makes Instance build a new object that reads the file
                // just written.
                instance.SetValue(null, null);
                // The custom prefix must appear in both the Rx and the Tx URN.
                Assert.Equal("urn:schemas-upnp-org:device:acme-kvm-rx-device:1.1", DevicePersistentInfo.Instance.RxUrn);
                Assert.Equal("urn:schemas-upnp-org:device:acme-kvm-tx-device:1.1", DevicePersistentInfo.Instance.TxUrn);
            }
            finally
            {
                if (saved == null) File.Delete(info4); else File.WriteAllText(info4, saved);
                // The field is cleared again so later callers parse the restored file.
                instance.SetValue(null, null);
            }
        }
    }

    public class WatchdogProcessInitTests
    {
        [Fact]
        public void StepTimeoutStopsAliveUntilNextStepAndCompleteEndsInit()
        {
            var init = new WatchdogProcessInit();
            // A new init starts alive and not completed.
            Assert.True(init.IsAlive);
            Assert.False(init.InitCompleted);

            init.StartStep(TimeSpan.FromMilliseconds(100));
            // A 100 ms step with no follow-up lets IsAlive turn false within three seconds.
            Assert.True(SpinWait.SpinUntil(() => !init.IsAlive, TimeSpan.FromSeconds(3)));

            // Starting a new step makes the init alive again.
            init.StartStep(TimeSpan.FromSeconds(30));
            Assert.True(init.IsAlive);

            // Complete marks init as done and leaves it alive.
            init.Complete();
            Assert.True(init.InitCompleted);
            Assert.True(init.IsAlive);
        }
    }
}
