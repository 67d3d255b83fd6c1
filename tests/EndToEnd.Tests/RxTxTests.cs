using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using Solnerel.Types;
using Solnerel.WebServiceHost.Utils;
using Xunit;

namespace EndToEnd.Tests
{
    /// <summary>
    /// A Tx and a Rx as rx-tx/run-rx-tx.sh starts them (as root), each in namespaces of its own. The test talks to
    /// each program's web API from inside its network namespace, as a management tool on the device's network does.
    /// </summary>
    public sealed class RxTxTests : IDisposable
    {
        private const string Admin = "admin1:Secret-123";
        private readonly Process run;
        private readonly string tx, rx;
        /// <summary>The Rx's physical events, which its hardware stand-in follows (XMSL_STANDIN_EVENTS, .rx added).</summary>
        private readonly string rxEvents = Path.Combine(AppContext.BaseDirectory, "events.rx");
        /// <summary>The pair's last lines but the statistics' (what a timed out step tells), and its errors.</summary>
        private readonly ConcurrentQueue<string> output = new ConcurrentQueue<string>();
        /// <summary>Where the Rx's log last told a USB device attached ("... is now Attached(local)" or the Tx's serial).</summary>
        private volatile string usbAttached;

        public RxTxTests()
        {
            string root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));
            File.WriteAllText(rxEvents, "");
            run = Process.Start(new ProcessStartInfo("sh", Path.Combine(root, "rx-tx/run-rx-tx.sh"))
            {
                RedirectStandardOutput = true, RedirectStandardError = true,
                Environment = { ["XMSL_STANDIN_EVENTS"] = Path.Combine(AppContext.BaseDirectory, "events") }
            });
            run.ErrorDataReceived += (_, e) => Keep(e.Data);
            run.BeginErrorReadLine();
            string[] pids = run.StandardOutput.ReadLine().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            (tx, rx) = (pids[2], pids[5]);
            new Thread(() => { for (string line; (line = run.StandardOutput.ReadLine()) != null;) Keep(line); }) { IsBackground = true }.Start();
        }

        private void Keep(string line)
        {
            if (line == null || line.Contains("Extio3Device - ")) return;
            line = Regex.Replace(line, @" - /\S+\(\d+\) \| ", " | ");
            var attached = Regex.Match(line, @"^rx: .* is now Attached\(([^)]*)\)");
            if (attached.Success) usbAttached = attached.Groups[1].Value;
            output.Enqueue(line.Length > 200 ? line[..200] : line);
            while (output.Count > 30) output.TryDequeue(out _);
        }

        public void Dispose()
        {
            Process.Start("kill", $"{run.Id}").WaitForExit();
            run.WaitForExit(10000);
        }

        /// <summary>curl inside a side's network namespace; returns the JSON answer.</summary>
        private JsonNode Call(string side, string method, string url, string user = Admin, JsonNode body = null)
        {
            var curl = new ProcessStartInfo("nsenter", $"-t {side} -n curl -sk -m 30 -u {user} -X {method} " +
                "-H Content-Type:application/json --data-binary @- " + url) { RedirectStandardInput = true, RedirectStandardOutput = true };
            using var process = Process.Start(curl);
            process.StandardInput.Write(body?.ToJsonString() ?? "");
            process.StandardInput.Close();
            string answer = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return answer.Length > 0 && answer[0] == '{' ? JsonNode.Parse(answer) : null;
        }

        private void WaitFor(Func<bool> condition, string what)
        {
            for (var deadline = DateTime.Now.AddMinutes(2); !condition(); Thread.Sleep(1000))
            {
                Assert.True(DateTime.Now < deadline, $"Timed out waiting until {what}; the pair's last lines:\n{string.Join("\n", output)}");
            }
        }

        private string Serial(string side) =>
            Call(side, "GET", "http://127.0.0.1:8080/api/context")?["Context"]?["CommonInformation"]?["SerialNumber"]?.GetValue<string>();

        private void Allow(string side, string serialNumber)
        {
            var settings = Call(side, "GET", "http://127.0.0.1:8080/api/context/settings/common");
            settings["CommonSettings"]["AllowedUnits"] = new JsonArray(serialNumber);
            Assert.Equal("SUCCESS", Call(side, "PUT", "http://127.0.0.1:8080/api/context/settings/common", body: settings)["Result"]["Results"]
                .AsArray().First(r => r["Source"].GetValue<string>().EndsWith("SetAllowedUnits"))["Value"].GetValue<string>());
        }

        /// <summary>A keep-alive as the Rx's keep-alive client posts it: over http, through the Tx's web server.</summary>
        private string KeepAlive(string rxSerial) =>
            Call(rx, "POST", "http://198.51.100.1/api/keepalive", body: new JsonObject { ["RxUuid"] = rxSerial + "_Connection" })?["ActionRequested"]?.GetValue<string>();

        [Fact]
        public void TheReceiverFindsTheTransmitterByItsScanConnectsIsKeptAliveDisconnectsAndConnectsByItsHotkey()
        {
            string defaultAdmin = UserDatabase.DefaultAdminUserName + ":" + UserDatabase.DefaultAdminPassword;
            foreach (string side in new[] { tx, rx })
            {
                var firstAdmin = new JsonObject { ["UserName"] = "admin1", ["Password"] = "Secret-123" };
                // Made once: when an answer is lost (curl gives up after 30 s on a slow start), a retry finds the admin made.
                WaitFor(() => Call(side, "PUT", "http://127.0.0.1:8080/api/users/firstadmin", defaultAdmin, firstAdmin)?["Value"]?.GetValue<string>() == "SUCCESS" ||
                    Call(side, "GET", "http://127.0.0.1:8080/api/users")?["Users"] != null, $"the {(side == tx ? "Tx" : "Rx")}'s first admin is made");
            }
            string txSerial = Serial(tx), rxSerial = Serial(rx);
            Allow(tx, rxSerial);
            Allow(rx, txSerial);
            // The receiver's user, logged in as the login window does.
            Call(rx, "PUT", "http://127.0.0.1:8080/api/rx/autologin", body: new JsonObject { ["UserName"] = "admin1", ["Password"] = "Secret-123" });
            Call(rx, "POST", "http://127.0.0.1:8080/api/rx/remotelogin");

            // The address to scan, as a management tool sets it once the Tx is on the network (its UPnP service listens
            // on 11900, hex 2E7C): the scan finds the Tx (its web server and UPnP answer).
            WaitFor(() => File.ReadAllText($"/proc/{tx}/net/udp").Contains(":2E7C "), "the Tx's UPnP service listens");
            var rxSettings = Call(rx, "GET", "http://127.0.0.1:8080/api/context/settings/rx");
            rxSettings["RxSettings"]["IPV4AddressesToScan"] = new JsonArray("198.51.100.1");
            Call(rx, "PUT", "http://127.0.0.1:8080/api/context/settings/rx", body: rxSettings);
            WaitFor(() => Call(rx, "GET", "http://127.0.0.1:8080/api/context")?["Context"]?["RxInformation"]?["TransmittersDetected"]?.AsArray()
                .Any(t => t.GetValue<string>() == txSerial) == true, "the scan finds the Tx");

            var connect = new JsonObject { ["Address"] = "198.51.100.1", ["SerialNumber"] = txSerial };
            // Until the Rx has the Tx's first snapshot, it can't connect yet ("Connection is null"), as the OSD shows.
            WaitFor(() => Call(rx, "PUT", "http://127.0.0.1:8080/api/rx/connect", body: connect)?["Result"]?["Value"]?.GetValue<string>() == "SUCCESS", "the Rx connects");
            WaitFor(() => KeepAlive(rxSerial) == nameof(KeepAliveAction.Continue), "the Tx keeps the connection alive");
            // A keyboard plugged on the Rx follows the connection (the OSD closed): it is attached to the Tx.
            File.AppendAllText(rxEvents, "usb plug 1-1 1 0x8 0x046dc31c \"Logitech\" \"USB Keyboard\" \"KB001\"\n");
            WaitFor(() => usbAttached == txSerial, "the keyboard plugged on the Rx is attached to the Tx");
            Thread.Sleep(TimeSpan.FromSeconds(5));
            Assert.Equal(nameof(KeepAliveAction.Continue), KeepAlive(rxSerial));

            Assert.Equal("SUCCESS", Call(rx, "DELETE", "http://127.0.0.1:8080/api/rx/connect?SerialNumber=" + txSerial)?["Result"]?["Value"]?.GetValue<string>());
            WaitFor(() => KeepAlive(rxSerial) == nameof(KeepAliveAction.TearDown), "the Tx tears the connection down");

            // The Tx's connect hotkey, Left Ctrl + F5, pressed on the Rx's keyboard.
            rxSettings = Call(rx, "GET", "http://127.0.0.1:8080/api/context/settings/rx");
            rxSettings["RxSettings"]["HotKeys"]["TransmitterInvokesByUuid"] = new JsonObject { [txSerial] = new JsonObject { ["ActiveKey"] = "F5", ["DeadKeys"] = new JsonArray("LeftControl") } };
            Call(rx, "PUT", "http://127.0.0.1:8080/api/context/settings/rx", body: rxSettings);
            // The settings' answer comes before the Rx has handed the new hotkey to its hardware, which takes a press
            // before that as any key: as a user would, the test presses again when nothing comes of a press.
            var pressed = DateTime.MinValue;
            WaitFor(() =>
            {
                if (DateTime.Now - pressed > TimeSpan.FromSeconds(10))
                {
                    File.AppendAllText(rxEvents, "key 0x13E\n");
                    pressed = DateTime.Now;
                }
                return KeepAlive(rxSerial) == nameof(KeepAliveAction.Continue);
            }, "the hotkey connects the Rx again");
        }
    }
}
