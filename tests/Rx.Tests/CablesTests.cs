/*
 * Checks that cable events on the receiver's outputs reach both the on-screen display and the
 * common information from the web API. Each test appends a plug or unplug line through
 * ReceiverFixture.Event. It then polls either the GTK widgets with PumpUi or the JSON from
 * OutputInformation with SpinWait. A finally block puts the cable back, so later tests in the
 * shared Receiver collection find the outputs connected.
 */
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading;
using Solnerel.Rx;
using Xunit;

namespace Rx.Tests
{
    /// <summary>
    /// Cables plugged in and out of the receiver, written to the stand-in's events file (ReceiverFixture.Event).
    /// </summary>
    [Collection("Receiver")]
    public class CablesTests
    {
        /// <summary>
        /// Taking the fixture as a parameter ties each test to the one receiver built for the
        /// Receiver collection; the tests then reach it only through static members.
        /// </summary>
        public CablesTests(ReceiverFixture fixture)
        {
        }

        /// <summary>
        /// Sends a fresh GET on each call and blocks on the reply, so a SpinUntil around it polls
        /// the receiver's live state; portIndex indexes the OutputsInformation array, where these
        /// tests use 4 for the headphone and 1 for a monitor.
        /// </summary>
        private static JsonNode OutputInformation(int portIndex) =>
            JsonNode.Parse(ReceiverFixture.Send(HttpMethod.Get, "api/context/info/common").Content.ReadAsStringAsync().Result)["CommonInformation"]["OutputsInformation"][portIndex];

        [Fact]
        public void AHeadphoneCablePluggedInMakesItsVolumeRowUsableAndTheVolumeAndMuteSetThereAreKeptAndShown()
        {
            var row = ReceiverFixture.Field<Gtk.HBox>(ReceiverTests.OSD, "OSD_HBox_Headphone");
            Program.Receiver.LoginUser(ReceiverFixture.Admin, ReceiverFixture.AdminPassword);
            try
            {
                // The headphone row starts insensitive with nothing plugged; waiting for the OSD
                // as well makes sure the login has taken effect before the plug event is sent.
                ReceiverFixture.PumpUi(10000, () => ReceiverTests.OSD.Visible && !row.Sensitive);
                Assert.False(row.Sensitive);

                // The headphone is the first analog audio output, after the four video outputs' embedded ones.
                ReceiverFixture.Event("aout 4 plug");
                ReceiverFixture.PumpUi(10000, () => row.Sensitive);
                Assert.True(row.Sensitive);

                // Setting Value raises the scale's change handler; the pump lets the work it
                // schedules on the UI thread finish before the settings are read.
                ReceiverFixture.Field<Gtk.HScale>(ReceiverTests.OSD, "OSD_HScale_HeadphoneVolume").Value = 70;
                ReceiverFixture.PumpUi();

                Assert.Equal(70, Program.Receiver.GetLocalSettings().AnalogAudioOutSettings.HeadphoneVolume);
                Assert.True(SpinWait.SpinUntil(() => (int)OutputInformation(4)["Audio"]["CurrentGainInDb"] == 70, 10000));
                Assert.Equal(70, (int)OutputInformation(4)["Audio"]["CurrentGain"]);

                // The mute set there shows in the receiver's information too, and so does the unmute.
                var mute = ReceiverFixture.Field<Gtk.Button>(ReceiverTests.OSD, "OSD_Button_MuteHeadphone");
                mute.Click();
                Assert.True(SpinWait.SpinUntil(() => (bool)OutputInformation(4)["Audio"]["Mute"], 10000));
                mute.Click();
                Assert.True(SpinWait.SpinUntil(() => !(bool)OutputInformation(4)["Audio"]["Mute"], 10000));

                // Its Default value button puts back the hardware's default volume (50 on the stand-in), unmuted.
                mute.Click();
                Assert.True(SpinWait.SpinUntil(() => (bool)OutputInformation(4)["Audio"]["Mute"], 10000));
                ReceiverFixture.Field<Gtk.Button>(ReceiverTests.OSD, "OSD_Button_ResetHeadphone").Click();
                ReceiverFixture.PumpUi();
                Assert.Equal(50, ReceiverFixture.Field<Gtk.HScale>(ReceiverTests.OSD, "OSD_HScale_HeadphoneVolume").Value);
                Assert.Equal(50, Program.Receiver.GetLocalSettings().AnalogAudioOutSettings.HeadphoneVolume);
                // The is-var pattern reads the audio node once per poll, so the gain and the mute
                // are checked on the same reply.
                Assert.True(SpinWait.SpinUntil(() => OutputInformation(4)["Audio"] is var audio && (int)audio["CurrentGain"] == 50 && !(bool)audio["Mute"], 10000));
            }
            finally
            {
                // Unplugging, logging out and waiting for both the row and the OSD to hide restore
                // the state that the first wait of this test expects.
                ReceiverFixture.Event("aout 4 unplug");
                Program.Receiver.LogoutUser(true);
                ReceiverFixture.PumpUi(10000, () => !row.Sensitive && !ReceiverTests.OSD.Visible);
            }
        }

        [Fact]
        public void AMonitorUnpluggedAndPluggedBackShowsInTheReceiversInformation()
        {
            try
            {
                // The finally block plugs the monitor back even when an assertion fails, since
                // later tests read monitor 1's model and mode.
                ReceiverFixture.Event("monitor 1 unplug");
                Assert.True(SpinWait.SpinUntil(() => !(bool)OutputInformation(1)["IsConnected"], 10000));
                Assert.Equal(string.Empty, (string)OutputInformation(1)["Video"]["MonitorModel"]);
            }
            finally
            {
                ReceiverFixture.Event("monitor 1 plug");
            }

            Assert.True(SpinWait.SpinUntil(() => (bool)OutputInformation(1)["IsConnected"], 10000));
            // The display's mode comes back after the cable; later tests read it.
            SpinWait.SpinUntil(() => OutputInformation(1)["Video"]["VideoParameters"] != null, 10000);
            Assert.Equal("STANDIN MON", (string)OutputInformation(1)["Video"]["MonitorModel"]);
        }
    }
}
