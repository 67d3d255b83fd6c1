using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using Solnerel.Rx;
using Solnerel.Types;
using Solnerel.WebServiceHost.Utils;
using Xunit;

namespace Rx.Tests
{
    /// <summary>
    /// Builds the receiver and its screens the way Program.Main does (GTK under Xvfb, then
    /// UIManager over Program.Receiver), once for all tests, on a fresh user database.
    /// </summary>
    public sealed class ReceiverFixture
    {
        /// <summary>
        /// The admin that the constructor creates through the first-admin call; tests log in with
        /// it through the login window, through the receiver directly and through Basic
        /// authentication.
        /// </summary>
        public const string Admin = "rxAdmin", AdminPassword = "Rx1!Passw0rd#";

        /// <summary>
        /// The steps run in order: the old users database and earlier event lines are removed
        /// before GTK and the screens start, and the first-admin request comes last, after
        /// UIManager has been built.
        /// </summary>
        public ReceiverFixture()
        {
            if (Directory.Exists("/rw/web"))
                File.Delete("/rw/web/usersauth.db");
            // Truncating the events file leaves only the lines this run appends.
            File.WriteAllText("events", "");
            Gtk.Application.Init();
            UIManager = new UIManager(Program.Receiver);
            // The request is authenticated with the user database's default admin credentials, and
            // the doubled braces in the interpolated body are literal JSON braces; if the
            // assertion fails, the fixture cannot be built and no test in the collection runs.
            var firstAdmin = Send(HttpMethod.Put, "api/users/firstadmin", UserDatabase.DefaultAdminUserName, UserDatabase.DefaultAdminPassword,
                $"{{\"UserName\":\"{Admin}\",\"Password\":\"{AdminPassword}\"}}");
            Assert.True(firstAdmin.IsSuccessStatusCode);
        }

        public UIManager UIManager { get; }

        /// <summary>A physical event on the unit: a line the stand-in follows in the file XMSL_STANDIN_EVENTS names.</summary>
        public static void Event(string line) => File.AppendAllText("events", line + "\n");

        /// <summary>
        /// Each call creates and disposes its own HttpClient and sends synchronously. With a user,
        /// it adds a Basic header holding base64 of UTF-8 "user:password", and a null password
        /// yields "user:". With JSON, the body goes as application/json. The response is returned
        /// unchecked, so callers test its status or parse its content themselves.
        /// </summary>
        public static HttpResponseMessage Send(HttpMethod method, string path, string user = null, string password = null, string json = null)
        {
            using var client = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:8080/") };
            var request = new HttpRequestMessage(method, path);
            if (user != null)
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password)));
            if (json != null)
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            return client.Send(request);
        }

        /// <summary>
        /// Runs the GTK loop for a while, so work scheduled on the UI thread is done; with a
        /// condition, until it holds (the splash screen stays 4 s after start).
        /// </summary>
        public static void PumpUi(int milliseconds = 500, Func<bool> until = null)
        {
            // The condition is checked before each pass, so one that is already true returns at
            // once without pumping. With no condition, the loop runs to the deadline: PumpUi()
            // takes about 500 ms in 20 ms steps. A timeout returns silently, so callers assert the
            // condition afterwards.
            var end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (DateTime.UtcNow < end && !(until?.Invoke() ?? false))
            {
                // All pending GTK events are handled before the sleep, so the 20 ms pause only
                // spaces out the condition checks.
                while (Gtk.Application.EventsPending())
                    Gtk.Application.RunIteration();
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Reads a non-public instance field by name; an unknown name makes GetField return null
        /// and the call throw, and a wrong T fails the cast.
        /// </summary>
        public static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

        /// <summary>
        /// In the open layout dialog, picks the layout and places the monitors in its slots, as a user drags them.
        /// Returns the dialog and the layouts it lists.
        /// </summary>
        public static (ConfigureLayoutDialog Dialog, string[] Listed) ChooseLayout(MonitorsLayout chosen)
        {
            // Takes the last visible layout dialog among the top-level windows, which is the one
            // the test's blocked call has opened.
            var dialog = Gtk.Window.ListToplevels().OfType<ConfigureLayoutDialog>().Last(d => d.Visible);
            var layouts = Field<Gtk.ComboBoxText>(dialog, "ConfigureLayoutDialog_Combobox_Layouts");
            var listed = layouts.Model.GetEntries<string>().ToArray();
            // Selects the layout by the position of its text among the listed entries.
            layouts.Active = Array.IndexOf(listed, chosen.GetLayoutText());
            var grid = Field<object>(dialog, "dragDropLayout");
            // The grid's slots and its Drop method are private, so both are reached by reflection;
            // calling Drop with MyInteger(i) for each slot i fills every slot in order.
            var slots = (List<Gtk.EventBox>)grid.GetType().GetProperty("EventBoxesDestination", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(grid);
            var drop = grid.GetType().GetMethod("Drop", BindingFlags.NonPublic | BindingFlags.Instance);
            for (int i = 0; i < slots.Count; i++)
                drop.Invoke(grid, new object[] { null, slots[i], new DragDropLayout.MyInteger(i), true });
            return (dialog, listed);
        }
    }

    /// <summary>
    /// Links the name in each [Collection("Receiver")] attribute to ReceiverFixture, so the three
    /// test classes share a single receiver and xUnit runs their tests one at a time.
    /// </summary>
    [CollectionDefinition("Receiver")]
    public class ReceiverCollection : ICollectionFixture<ReceiverFixture>
    {
    }

    [Collection("Receiver")]
    public class ReceiverTests
    {
        /// <summary>
        /// UIManager keeps the login window and the OSD in private static fields; these read them
        /// once, and CablesTests and ScreensTests reach the OSD through this class.
        /// </summary>
        private static readonly LoginWindow LoginWindow = (LoginWindow)typeof(UIManager).GetField("LoginWindow", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        internal static readonly OSD OSD = (OSD)typeof(UIManager).GetField("OSD", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        public ReceiverTests(ReceiverFixture fixture)
        {
        }

        /// <summary>
        /// Matches the raw JSON text, so it relies on the pair being written with no spaces.
        /// </summary>
        private static bool IsUserLoggedIn() =>
            ReceiverFixture.Send(HttpMethod.Get, "api/context/info/rx").Content.ReadAsStringAsync().Result.Contains("\"IsUserLoggedIn\":true");

        /// <summary>
        /// Fills in the login window's fields and clicks Login as a user would, then pumps for the
        /// default 500 ms so the handlers run.
        /// </summary>
        private static void LogIn(string userName, string password)
        {
            ReceiverFixture.Field<Gtk.Entry>(LoginWindow, "LoginWindow_Entry_UserName").Text = userName;
            ReceiverFixture.Field<Gtk.Entry>(LoginWindow, "LoginWindow_Entry_Password").Text = password;
            ReceiverFixture.Field<Gtk.Button>(LoginWindow, "LoginWindow_Button_Login").Click();
            ReceiverFixture.PumpUi();
        }

        [Fact]
        public void ReceiverInitOnTheStandInAnswersTheWebApi()
        {
            Assert.Equal(DeviceType.Receiver, Program.Receiver.GetCommonInformationClone().DeviceType);

            // No credentials are sent; the test checks only that the call succeeds and that the
            // reply holds an RxInformation object.
            var response = ReceiverFixture.Send(HttpMethod.Get, "api/context/info/rx");

            Assert.True(response.IsSuccessStatusCode);
            Assert.Contains("\"RxInformation\":{", response.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void LoginWindowAcceptsTheFirstAdminAndOpensTheOsd()
        {
            try
            {
                LogIn(ReceiverFixture.Admin, ReceiverFixture.AdminPassword);

                Assert.True(IsUserLoggedIn());
                ReceiverFixture.PumpUi(10000, () => OSD.Visible);
                Assert.True(OSD.Visible);
                Assert.False(LoginWindow.Visible);
            }
            finally
            {
                // Logging out in finally returns the UI to the login window for later tests, even
                // if an assertion failed.
                Program.Receiver.LogoutUser(true);
                ReceiverFixture.PumpUi();
            }
        }

        [Fact]
        public void AFriendlyNameWithMarkupCharactersShowsAsTypedOnTheLoginWindow()
        {
            var label = ReceiverFixture.Field<Gtk.Label>(LoginWindow, "LoginWindow_Label_FriendlyName");

            // The name is set through the API with the admin's credentials, and the label is then
            // compared by Text, so the ampersand and angle brackets must show exactly as typed.
            ReceiverFixture.Send(HttpMethod.Put, "api/context/settings/common/friendly_name", ReceiverFixture.Admin, ReceiverFixture.AdminPassword,
                "{\"FriendlyName\":\"R&D <lab>\"}");
            ReceiverFixture.PumpUi(10000, () => label.Text == "R&D <lab>");

            Assert.Equal("R&D <lab>", label.Text);
        }

        [Fact]
        public void LoginWindowRefusesAWrongPassword()
        {
            // LogIn pumps for 500 ms before the checks: no session may start, and the failure row
            // must be visible.
            LogIn(ReceiverFixture.Admin, "wrong password");

            Assert.False(IsUserLoggedIn());
            Assert.True(ReceiverFixture.Field<Gtk.HBox>(LoginWindow, "LoginWindow_HBox_LoginFailed").Visible);
        }

        [Fact]
        public void LoginWithEmptyUserNameIsIgnored()
        {
            // Calls the receiver directly, bypassing the login window.
            Program.Receiver.LoginUser(string.Empty, ReceiverFixture.AdminPassword);

            Assert.False(IsUserLoggedIn());
        }

        [Fact]
        public void Rs232DialogSavesTheSettings()
        {
            // The check box is set to the opposite of the saved value, so a save shows up as a
            // change.
            bool enabled = Program.Receiver.GetRxSettings().Rs232.Enable;
            var dialog = new Rs232Dialog(OSD, "RS232");
            ReceiverFixture.Field<Gtk.CheckButton>(dialog, "RS232Dialog_CheckBox_Enable").Active = !enabled;

            // OK must both save the settings and close the dialog.
            dialog.OkButton.Click();

            Assert.Equal(!enabled, Program.Receiver.GetRxSettings().Rs232.Enable);
            Assert.False(dialog.Visible);
        }

        [Fact]
        public void Rs232DialogSavesTheSettingsWhileTheUnitHasAStopBitCountItDoesNotList()
        {
            var original = Program.Receiver.GetRxSettings();
            var settings = Program.Receiver.GetRxSettings();
            // R1Point5 is saved through SetSettings first, so the dialog opens on a value its list
            // lacks; the original settings are put back in finally.
            settings.Rs232.StopBits = RS232StopBits.R1Point5;
            Assert.True(Program.Receiver.SetSettings(null, settings).Item1.IsSuccess);
            try
            {
                var dialog = new Rs232Dialog(OSD, "RS232");
                ReceiverFixture.Field<Gtk.CheckButton>(dialog, "RS232Dialog_CheckBox_Enable").Active = !settings.Rs232.Enable;

                dialog.OkButton.Click();

                Assert.Equal(!settings.Rs232.Enable, Program.Receiver.GetRxSettings().Rs232.Enable);
            }
            finally
            {
                Program.Receiver.SetSettings(null, original);
            }
        }

        [Fact]
        public void AScanNetworkWithAnInvalidPrefixLengthIsRefusedAndNotApplied()
        {
            var settings = Program.Receiver.GetRxSettings();
            // A /32 network must be refused, and the next check confirms that no /32 entry reached
            // the saved settings.
            settings.IPV4NetworksToScan = new HashSet<IPV4Network> { new IPV4Network("198.51.100.0", 32) };

            Assert.False(Program.Receiver.SetSettings(null, settings).Item1.IsSuccess);
            Assert.DoesNotContain(Program.Receiver.GetRxSettings().IPV4NetworksToScan, n => n.NetmaskBitCount == 32);
        }

        [Fact]
        public void LayoutDialogListsTheBoardLayoutsAndSavesTheChosenOne()
        {
            // The dialog blocks in its own loop, so it is driven from a GTK timeout: pick a layout
            // other than the current one, place the monitors, press OK.
            string[] listed = null;
            // Chooses whichever of 2x2 and 3x1 is not current, so the saved value can match only
            // if the dialog's choice was applied.
            var chosen = Program.Receiver.PhysicalMonitorsLayout.MonitorsLayout == MonitorsLayout.L2x2 ? MonitorsLayout.L3x1 : MonitorsLayout.L2x2;
            // The timeout is added before the dialog opens and runs from the dialog's own loop;
            // returning false removes it after one run.
            GLib.Timeout.Add(200, () =>
            {
                (var dialog, listed) = ReceiverFixture.ChooseLayout(chosen);
                dialog.OkButton.Click();
                return false;
            });

            // Invoke returns only after the dialog closes, so listed is filled in by then.
            typeof(OSD).GetMethod("StartPhysicalLayoutDialog", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(OSD, null);

            Assert.Equal(new[] { "3x1", "2x2", "4x1" }, listed);
            Assert.Equal(chosen, Program.Receiver.GetRxSettings().PhysicalMonitorsLayout.MonitorsLayout);
        }

        [Fact]
        public void RotatingAMonitorAfterTheLayoutDialogClosedTurnsIt()
        {
            GLib.Timeout.Add(200, () =>
            {
                // Cancel closes the dialog without changing the layout.
                Gtk.Window.ListToplevels().OfType<ConfigureLayoutDialog>().Last(d => d.Visible).CancelButton.Click();
                return false;
            });
            typeof(OSD).GetMethod("StartPhysicalLayoutDialog", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(OSD, null);
            // Selects the first monitor in the preview so that the rotation button acts on it.
            ReceiverFixture.Field<Gtk.IconView>(OSD, "OSD_IconView_PhysicalLayoutPreview").SelectPath(new Gtk.TreePath("0"));
            var localSettings = Program.Receiver.OSDViewModel.LocalSettingsViewModel;
            var before = localSettings.Monitor1Orientation;

            ReceiverFixture.Field<Gtk.Button>(OSD, "OSD_Button_ClockwiseRotation").Click();

            // Each click adds 90 degrees and wraps at 360: from 270 the expected value is (270 +
            // 90) % 360 = 0.
            Assert.Equal(((int)before + 90) % 360, (int)localSettings.Monitor1Orientation);
        }

        [Fact]
        public void PointToPointOsdShowsItSavesTheOsdHotkey()
        {
            // The OSD's controls as InitControls sets them up on a unit in point-to-point mode.
            typeof(OSD).GetMethod("InitControlsForPointToPointMode", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(OSD, null);
            ReceiverFixture.PumpUi(300);

            Assert.Equal(StringHelper.LoadString("KeyboardShortcuts_Saving"), ReceiverFixture.Field<Gtk.Label>(OSD, "OSD_Label_SetSettingsState").Text);
        }

        [Fact]
        public void LogsDialogCopiesTheReceiversLogsToThePluggedUsbDrive()
        {
            // The USB drive: a disk image that the get-usb-drive-device.sh stand-in finds by its serial number.
            var drives = Directory.CreateTempSubdirectory("usb-drives").FullName;
            // Points the drive lookup at this temporary folder through the environment.
            Environment.SetEnvironmentVariable("USB_DRIVES_STANDIN", drives);
            var image = Path.Combine(drives, "DRIVE42.img");
            // The image is 8 << 20 = 8,388,608 bytes; mkfs.ext4 -F formats the plain file, -q
            // silences it, and the exit code must be 0.
            File.WriteAllBytes(image, new byte[8 << 20]);
            Assert.Equal(0, Run("mkfs.ext4", $"-q -F {image}"));
            // A new GUID in the log text ties the zipped copy checked at the end to this run.
            string noDrive = null, withDrive = null, result = null, log = $"receiver log {Guid.NewGuid()}";
            Directory.CreateDirectory("/rw/log"); // the device's log folder
            File.WriteAllText("/rw/log/receiver.log", log);
            LogIn(ReceiverFixture.Admin, ReceiverFixture.AdminPassword);
            // The Logs button is on the OSD, so the admin logs in and the test waits for the OSD
            // to show.
            ReceiverFixture.PumpUi(10000, () => OSD.Visible);

            // The dialog blocks in its own loop: the drive is plugged while it is open, then chosen (or, unlisted, cancelled).
            var deadline = DateTime.UtcNow.AddSeconds(20);
            // Runs every 200 ms while the drive dialog is open. The first pass records the
            // no-drive message and plugs the drive. Later passes wait for the list to have a row,
            // then record the message, select the row and press OK. After 20 s with no row, it
            // cancels. Returning true keeps polling.
            GLib.Timeout.Add(200, () =>
            {
                var dialog = Gtk.Window.ListToplevels().OfType<MessageAndWidgetDialog>().Last(d => d.Visible);
                var message = ReceiverFixture.Field<Gtk.Label>(dialog, "MessageAndWidgetDialog_Label_Message").Text;
                var drivesList = (Gtk.TreeView)dialog.Widget;
                if (noDrive == null)
                {
                    noDrive = message;
                    ReceiverFixture.Event("usb plug 1-4 0 0x100 0x07815567 \"SanDisk\" \"Cruzer\" \"DRIVE42\"");
                }
                else if (drivesList.Model.GetIterFirst(out var row))
                {
                    withDrive = message;
                    drivesList.Selection.SelectIter(row);
                    dialog.OkButton.Click();
                    return false;
                }
                else if (DateTime.UtcNow > deadline)
                {
                    dialog.CancelButton.Click();
                    return false;
                }
                return true;
            });
            // Turns the middle notebook to its third page before Logs is clicked.
            ReceiverFixture.Field<Gtk.Notebook>(OSD, "OSD_Notebook_Middle").CurrentPage = 2;
            ReceiverFixture.Field<Gtk.Button>(OSD, "OSD_Button_Logs").Click();

            // The copying message (no button) closes when the copy ends; the result is closed by the user. Each blocks
            // the UI thread in its own loop: past the limit, those still open are hidden, and the test fails.
            bool late = false, done = false;
            var end = DateTime.UtcNow.AddSeconds(30);
            // Every 100 ms, closes the newest visible message that has a Close button and keeps
            // its text as result, so result ends as the last such message; messages without one
            // are left to close by themselves. After 30 s it hides every open message and sets
            // late. It stops once a result is kept and no message is open, or after 40 s.
            GLib.Timeout.Add(100, () =>
            {
                var open = Gtk.Window.ListToplevels().OfType<MessageDialog>().Where(d => d.Visible).ToList();
                var dialog = open.LastOrDefault(d => d.CloseButton != null);
                result = dialog == null ? result : ReceiverFixture.Field<Gtk.Label>(dialog, "MessageDialog_Label_Description").Text;
                dialog?.CloseButton.Click();
                if (DateTime.UtcNow > end)
                    open.ForEach(d => { late = true; d.Hide(); });
                done = (result != null && open.Count == 0) || DateTime.UtcNow > end.AddSeconds(10);
                return !done;
            });
            // The 45 s limit is longer than the callback's 40 s cut-off.
            ReceiverFixture.PumpUi(45000, () => done);
            // The drive is unplugged and the user logged out before the assertions, so a failure
            // below still leaves the receiver as later tests expect.
            ReceiverFixture.Event("usb unplug 1-4");
            Program.Receiver.LogoutUser(true);
            ReceiverFixture.PumpUi();

            // Each format string takes the line break as its {0}.
            Assert.Equal(string.Format(StringHelper.LoadString("GetLogs_NoUsbFoundFormat"), Environment.NewLine), noDrive);
            Assert.Equal(string.Format(StringHelper.LoadString("GetLogs_UsbSelectionFormat"), Environment.NewLine), withDrive);
            // No transmitter here: the receiver's part alone succeeds.
            Assert.Equal(StringHelper.LoadString("GetLogs_TxCopyFail") + Environment.NewLine + StringHelper.LoadString("GetLogs_RxCopySuccess"), result);
            Assert.False(late, "a message stayed open past the limit");
            // The /media/usb-drive-getlogs mount must no longer be listed by the kernel once the
            // messages have closed.
            Assert.DoesNotContain("/media/usb-drive-getlogs", File.ReadAllText("/proc/self/mounts"));
            var mountPoint = Directory.CreateTempSubdirectory("usb-drive").FullName;
            // The test mounts the image itself to read what was written to it.
            Assert.Equal(0, Run("mount", $"{image} {mountPoint}"));
            try
            {
                // The logs this job packed, zipped.
                using var zip = System.IO.Compression.ZipFile.OpenRead(Assert.Single(Directory.GetFiles(mountPoint, "*.zip")));
                using var entry = new StreamReader(Assert.Single(zip.Entries, e => e.FullName == "log/receiver.log").Open());
                Assert.Equal(log, entry.ReadToEnd());
            }
            finally
            {
                // Cleanup runs even when the zip checks fail; the recursive delete of drives also
                // removes the image.
                Run("umount", mountPoint);
                File.Delete("/rw/log/receiver.log");
                Directory.Delete(mountPoint);
                Directory.Delete(drives, true);
            }

            // Starts the command, waits for it and returns its exit code, which callers compare
            // with 0.
            static int Run(string fileName, string arguments)
            {
                using var process = System.Diagnostics.Process.Start(fileName, arguments);
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        [Fact]
        public void TheOsdHotkeyShowsTheOsdOnceClosedAndTheQuickViewItsStreams()
        {
            // Close hides the OSD through the receiver's media controller (while connected).
            var mediaController = ReceiverFixture.Field<AVController>(Program.Receiver, "mediaController");
            mediaController.HideOSD();
            ReceiverFixture.PumpUi(5000, () => !Program.Receiver.IsOsdVisible);
            Assert.False(Program.Receiver.IsOsdVisible);

            ReceiverFixture.Event("key 0x47"); // Scroll Lock, the default OSD hotkey
            ReceiverFixture.PumpUi(5000, () => Program.Receiver.IsOsdVisible);
            Assert.True(Program.Receiver.IsOsdVisible); // before the quick view, which shows it too

            bool quickView = false;
            // Subscribed before the quick-view key is sent, so the event cannot be missed.
            Program.Receiver.QuickViewRequested += (_, _) => quickView = true; // the OSD turns to its streams page
            ReceiverFixture.Event("key 0x2047"); // Right Shift + Scroll Lock, the default quick view
            ReceiverFixture.PumpUi(5000, () => quickView);

            Assert.True(quickView);
        }

        [Fact]
        public void ATouchAfterYesOnTheNewTouchscreenPromptLinksItToTheMonitorShown()
        {
            // Yes on the prompt; a touch while the identification dialog shows monitor 1; OK once it shows monitor 2.
            string monitor2 = string.Format(StringHelper.LoadString("DigitizerIdentificationDialog_Label_TouchDigitizerMonitorFormat"), 2);
            bool touched = false;
            var end = DateTime.UtcNow.AddSeconds(20);
            // Every 200 ms it presses Yes on the prompt; once an OK dialog shows, it sends one
            // touch, then presses OK when the label names monitor 2. After 20 s any open dialog is
            // hidden. It keeps running while no touch has been sent and time remains, or while a
            // dialog is still open.
            GLib.Timeout.Add(200, () =>
            {
                var dialog = Gtk.Window.ListToplevels().OfType<MessageAndWidgetDialog>().LastOrDefault(d => d.Visible);
                if (DateTime.UtcNow > end)
                    dialog?.Hide();
                else if (dialog?.YesButton != null)
                    dialog.YesButton.Click();
                else if (dialog?.OkButton != null && !touched)
                    ReceiverFixture.Event("touch 3-1");
                else if (dialog?.OkButton != null && ((Gtk.Container)dialog.Widget).FindFirstChild<Gtk.Label>().Text.Contains(monitor2))
                    dialog.OkButton.Click();
                // Set on the same pass that sends the touch, so the touch is sent only once.
                touched |= dialog?.OkButton != null;
                return (!touched && DateTime.UtcNow < end) || dialog != null;
            });

            // The timeout is added before the login so it is already polling when the prompt
            // appears.
            LogIn(ReceiverFixture.Admin, ReceiverFixture.AdminPassword); // the OSD, which brings up the prompt
            try
            {
                ReceiverFixture.PumpUi(10000, () => OSD.Visible);
                // Plugging the device after the OSD shows brings up the new-touchscreen prompt.
                ReceiverFixture.Event("usb plug 3-1 4 8 0x0eef0001 \"eGalax\" \"Touch Screen\" \"TS001\"");
                ReceiverFixture.PumpUi(25000, () => touched);
            }
            finally
            {
                // Unplugging and logging out in finally run whether or not the dialogs finished.
                ReceiverFixture.Event("usb unplug 3-1");
                Program.Receiver.LogoutUser(true);
                ReceiverFixture.PumpUi();
            }

            Assert.Equal(Utilities.Device.DigitizerSettings.LinkedDisplayOutput.Display0, Program.Receiver.UsbController.LinkedDisplayOutputByDigitizerId["TS001_0EEF_0001"].linkedDisplayOutput);
        }

        [Fact]
        public void UsbDevicesPluggedInAreInTheReceiversInformationUntilUnplugged()
        {
            // The devices as the stand-in's events file tells them: bus id, type, class, device id, names.
            string[] Listed() => JsonNode.Parse(ReceiverFixture.Send(HttpMethod.Get, "api/context/info/rx").Content.ReadAsStringAsync().Result)["RxInformation"]["USBDevices"]
                .AsArray().Select(d => $"{d["BusID"]} {d["Type"]} {d["VendorName"]} {d["ProductName"]}").ToArray();
            // Two lines in one append, so both plugs arrive together.
            ReceiverFixture.Event("usb plug 1-1 1 0x8 0x046dc31c \"Logitech\" \"USB Keyboard\" \"KB001\"\n" +
                "usb plug 1-2 2 0x8 0x046dc077 \"Logitech\" \"USB Optical Mouse\" \"MS002\"");
            ReceiverFixture.PumpUi(10000, () => Listed().Length == 2);

            Assert.Equal(new[] { "1-1 DeviceType_Keyboard Logitech USB Keyboard", "1-2 DeviceType_Mouse Logitech USB Optical Mouse" }, Listed());

            ReceiverFixture.Event("usb unplug 1-1\nusb unplug 1-2");
            ReceiverFixture.PumpUi(10000, () => Listed().Length == 0);

            Assert.Empty(Listed());
        }

        [Fact]
        public void IncompleteRxSettingsAreRefused()
        {
            var rxSettings = Program.Receiver.GetRxSettings();
            // Nulling HotKeys leaves the settings incomplete; they must be refused and the saved
            // hot keys kept.
            rxSettings.HotKeys = null;

            Assert.False(Program.Receiver.SetSettings(null, rxSettings).Item1.IsSuccess);
            Assert.NotNull(Program.Receiver.GetRxSettings().HotKeys);
        }

        [Fact]
        public void AnEmptyPerTransmitterConnectionSettingsMapClearsTheSavedOnesToo()
        {
            var original = Program.Receiver.GetRxSettings();
            var settings = Program.Receiver.GetRxSettings();
            // A first save with one entry makes sure there is something to clear.
            settings.ConnectionSettingsByTransmitters["settings-tx"] = new ConnectionSettings(1);
            Assert.True(Program.Receiver.SetSettings(null, settings).Item1.IsSuccess);
            try
            {
                settings = Program.Receiver.GetRxSettings();
                settings.ConnectionSettingsByTransmitters.Clear();

                Assert.True(Program.Receiver.SetSettings(null, settings).Item1.IsSuccess);

                // What the receiver starts with again after a restart.
                Assert.Empty(Utilities.Device.SettingsFileManager.Instance.Load<Utilities.Device.RxSavedSettings>().RxSettings.ConnectionSettingsByTransmitters);
            }
            finally
            {
                Program.Receiver.SetSettings(null, original);
            }
        }

        [Fact]
        public void AUsersFileThatCannotBeRestoredFailsTheAutomaticLoginAndIsReplacedOnAnEdit()
        {
            // Makes the fixture's admin the auto-login user.
            Assert.True(Program.Receiver.SetAutoLoginUserName(ReceiverFixture.Admin).IsSuccess);
            // Setting the user logs it in, in the background.
            ReceiverFixture.PumpUi(10000, IsUserLoggedIn);
            // The file's bytes are kept so that finally can restore it exactly.
            var usersFile = File.ReadAllBytes(Receiver.UsersPasswordFile);
            try
            {
                // Text that is not a protected file makes the restore of the users fail.
                File.WriteAllText(Receiver.UsersPasswordFile, "not a protected file");
                // The restored users stay cached until the change of the file evicts them.
                SpinWait.SpinUntil(() => !System.Runtime.Caching.MemoryCache.Default.Contains(Path.GetFileNameWithoutExtension(Receiver.UsersPasswordFile)), 5000);

                // With the file unreadable, the automatic login must fail.
                Assert.False(Program.Receiver.AutomaticLogin());
                // An edit of the users then starts the cache afresh.
                var edit = new UserEdition { User = { Name = "cached" }, Password = "Cached123!", OverwritePassword = true };
                // An edit that writes one user with a new password must then succeed.
                Assert.True(Program.Receiver.UpdateUsersPasswordCache(new List<UserEdition> { edit }, false, out _).IsSuccess);
            }
            finally
            {
                // Restores the file and clears the auto-login user even if an assertion failed.
                File.WriteAllBytes(Receiver.UsersPasswordFile, usersFile);
                Program.Receiver.SetAutoLoginUserName(string.Empty);
                // Clearing it logs the user out, in the background too.
                ReceiverFixture.PumpUi(10000, () => !IsUserLoggedIn());
            }
        }
    }
}
