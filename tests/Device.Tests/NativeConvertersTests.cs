/*
 * Checks the conversions between managed values and the board's native forms. These cover IPv4
 * addresses, hotkey bit masks, power recovery policies and video timings, and most of them are
 * checked in both directions.
 */
using System.Linq;
using Solnerel.Device;
using Solnerel.Types;
using Xunit;

namespace Device.Tests
{
    public class NativeConvertersTests
    {
        [Theory]
        [InlineData("192.168.1.20", new byte[] { 20, 1, 168, 192 })]
        [InlineData("192.168.1.256", new byte[] { 0, 0, 0, 0 })]
        [InlineData("192.168.1", new byte[] { 0, 0, 0, 0 })]
        public void AddressesAreWrittenInReverseByteOrderOrZeroedWhenInvalid(string address, byte[] expected)
        {
            // The buffer starts as 9s, so zeroing on invalid input shows up rather than matching a
            // fresh array.
            var bytes = new byte[] { 9, 9, 9, 9 };

            NativeConverters.ParseAddressString(address, ref bytes);

            Assert.Equal(expected, bytes);
            // Only addresses that parsed to non-zero bytes are formatted back and compared with
            // the input.
            if (expected.Any(b => b != 0))
            {
                Assert.Equal(address, NativeConverters.FormatAddressString(bytes));
            }
        }

        [Fact]
        public void HotkeysKeepTheActiveKeyInTheLowByteAndTheModifiersAbove()
        {
            var combination = new KeyCombination(Key.F1, new[] { Key.LeftControl, Key.RightAlt });

            uint native = combination.ToNative();

            // The active key and each modifier are ORed into one value, so the modifiers' order in
            // the array doesn't matter.
            Assert.Equal((uint)Key.F1 | (uint)DeadKey.LeftControl | (uint)DeadKey.RightAlt, native);
            // Converting the native value back must give a combination equal to the original.
            Assert.Equal(combination, native.ToManaged());
        }

        [Fact]
        public void PowerRecoveryPoliciesMapToTheBoardRestartBehaviours()
        {
            Assert.Equal(NativeMethods.AutoRestartBehavior.StayInS5, PowerRecoveryPolicy.NoBoot.ToNative());
            Assert.Equal(NativeMethods.AutoRestartBehavior.GoToS0, PowerRecoveryPolicy.AutoBoot.ToNative());
            Assert.Equal(PowerRecoveryPolicy.LastState, NativeMethods.AutoRestartBehavior.GoToLastRecordedState.ToManaged());
            // A native value outside the named behaviours maps to Unknown rather than throwing.
            Assert.Equal(PowerRecoveryPolicy.Unknown, ((NativeMethods.AutoRestartBehavior)7).ToManaged());
        }

        [Fact]
        public void VideoTimingsConvertToTheBoardsRates()
        {
            var parameters = new NativeMethods.Xmsl_VideoParameters();
            parameters.m_oMode.m_oFrameSize = new NativeMethods.Xmsl_Size(1920, 1080);
            // The clock is in kHz here. 148500 kHz divided by the 2200 pixels of a full line (1920
            // + 88 + 44 + 148) gives 67.5.
            parameters.m_uiPixelClock = 148500;
            (parameters.m_uiHorzFrontPorch, parameters.m_uiHorzSync, parameters.m_uiHorzBackPorch) = (88, 44, 148);
            (parameters.m_uiVertFrontPorch, parameters.m_uiVertSync, parameters.m_uiVertBackPorch) = (4, 5, 36);
            parameters.m_bHorzSyncPolarity = true;

            var board = parameters.XmslToLiberatusNative();
            var back = board.LiberatusToXmslNative();

            // The horizontal rate 67.5 kHz is kept as 67. The vertical rate is 148500000 / (2200 ×
            // 1125) = 60 Hz, where 1125 = 1080 + 4 + 5 + 36 lines.
            Assert.Equal((67u, 60u), (board.uiHRate_kHz, board.uiVRate_Hz));
            Assert.Equal((1920u, 1080u, 148500u), (back.m_oMode.m_oFrameSize.m_uiWidth, back.m_oMode.m_oFrameSize.m_uiHeight, back.m_uiPixelClock));
            Assert.True(back.m_bHorzSyncPolarity);
            // The vertical polarity is never set, so it stays false through both conversions.
            Assert.False(back.m_bVertSyncPolarity);
        }
    }
}
