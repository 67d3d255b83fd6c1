/*
 * Unit tests of value types and of the credential rules, each building its own objects with no
 * shared state. Covered are result success and aggregation, equality and hashing of settings,
 * hotkeys, contexts and information objects, multicast address generation, tolerance-based
 * equality, and CSV rows of statistics samples. Where a type is checked for equality, the test
 * usually also checks that GetHashCode agrees or that a HashSet finds the value, because
 * hash-based collections need both.
 */
using System.Collections.Generic;
using System.Linq;
using AppAndDevice;
using Solnerel.Types;
using Xunit;

namespace Types.Tests
{
    public class ResultValueTests
    {
        /// <summary>
        /// SuccessNoChange and Success must count as success and the two error values must not; the
        /// explicit bool conversion must agree with IsSuccess.
        /// </summary>
        [Theory]
        [InlineData(ResultValue.SuccessNoChange, true)]
        [InlineData(ResultValue.Success, true)]
        [InlineData(ResultValue.InvalidParameters, false)]
        [InlineData(ResultValue.ConnectionRefused, false)]
        public void ValueAtOrBelowZeroIsSuccess(ResultValue value, bool success)
        {
            Result result = new Result(value, "test");
            Assert.Equal(success, result.IsSuccess);
            Assert.Equal(success, (bool)result);
        }

        [Fact]
        public void AggregateOfResultsFailsWhenOneFails()
        {
            // One plain success is paired with one failing low-level result.
            var results = new List<Result> { new Result(ResultValue.Success), new LowLevelResult(LowLevelReturnCode.Fail) };

            var aggregate = new AggregateResult(results);

            Assert.False(aggregate.IsSuccess);
            // One failure is enough for the aggregate to take AggregatedFailure, yet it still
            // keeps both inner results; the aggregate of the first result alone succeeds.
            Assert.Equal(ResultValue.AggregatedFailure, aggregate.Value);
            Assert.Equal(2, aggregate.Results.Count);
            Assert.True(new AggregateResult(results.Take(1)).IsSuccess);
        }

        [Fact]
        public void DetailsMustNotBeBlank()
        {
            // Whitespace-only details throw ArgumentException.
            Assert.Throws<System.ArgumentException>(() => new Result(ResultValue.OperationFailed, "test", " "));
            // A null Result converts to InternalNullData instead of throwing.
            Assert.Equal(ResultValue.InternalNullData, (ResultValue)(Result)null);
        }
    }

    public class SettingsTests
    {
        [Fact]
        public void EapolVersionCountsOnlyWithEapTls()
        {
            var first = new CommonSettings { EapolVersion = EapolVersion.Version1 };
            // Changing the clone's EapolVersion leaves the first object at Version1, so the Equals
            // check below compares two distinct values.
            var second = (CommonSettings)first.DeepClone();
            second.EapolVersion = EapolVersion.Version2;

            // While EAP-TLS is off, a differing EapolVersion does not affect equality; once both
            // enable it, the two differ.
            Assert.True(first.Equals(second));

            first.EnableEapTls = second.EnableEapTls = true;
            Assert.False(first.Equals(second));
        }

        [Fact]
        public void HiddenFocusBorderColourCountsNeitherForEqualityNorHash()
        {
            // With the focus border indicator hidden, a different border colour must change
            // neither Equals nor GetHashCode.
            var first = new RxSettings { ShowUsbFocusBorderIndicator = false, DefaultOSDKeyboard = new KeyboardLayoutDetails("us", "English (US)", "en") };
            var second = (RxSettings)first.DeepClone();
            second.UsbFocusBorderIndicatorColor = new ArgbPixel { Red = 255 };

            Assert.True(first.Equals(second));
            Assert.Equal(first.GetHashCode(), second.GetHashCode());
        }

        [Theory]
        [InlineData("", CredentialValidity.StringIsEmpty)]
        [InlineData(Sv2CredentialValidation.DefaultAdmin, CredentialValidity.UsernameError_DefaultAdmin)]
        [InlineData("operator1", CredentialValidity.NoError)]
        public void UserNameRules(string userName, CredentialValidity expected)
        {
            // ValidateUserName takes isDomainUser by ref; the test starts it at false and checks
            // only the returned validity.
            bool isDomainUser = false;
            Assert.Equal(expected, Sv2CredentialValidation.ValidateUserName(userName, ref isDomainUser));
        }

        /// <summary>
        /// The user name is fixed to "operator1", so the second row hits the same-as-user-name
        /// rule, "abc" is too short, and the space triggers the whitespace rule.
        /// </summary>
        [Theory]
        [InlineData("abc", CredentialValidity.PasswordError_Length)]
        [InlineData("operator1", CredentialValidity.PasswordError_SameAsUserName)]
        [InlineData("secret passwd", CredentialValidity.PasswordError_Whitespace)]
        [InlineData("s3cretPass", CredentialValidity.NoError)]
        public void PasswordRules(string password, CredentialValidity expected)
        {
            Assert.Equal(expected, Sv2CredentialValidation.ValidatePassword("operator1", password));
        }
    }

    public class MulticastAddressTests
    {
        [Fact]
        public void OneIPv4AndOneIPv6GroupPerInput()
        {
            // Built for two inputs, the settings must hold exactly one IPv4 and one IPv6 group per
            // input.
            var settings = new TxSettings(2);

            Assert.Equal(2, settings.MulticastAddresses.Count);
            for (int index = 0; index < 2; index++)
            {
                var octets = settings.MulticastAddresses[index].Split('.');
                // For index 1, the IPv4 group must start "239.1" as its first two octets.
                Assert.Equal(new[] { "239", index.ToString() }, octets.Take(2));
                var words = settings.MulticastAddressesIPv6[index];
                Assert.StartsWith("FF18::", words);
                // The IPv6 group must end with the index in hex, after a colon.
                Assert.EndsWith(":" + index.ToString("X"), words);
                // Split length minus one counts the colons, which must be exactly five.
                Assert.Equal(5, words.Split(':').Length - 1);
            }
        }
    }

    public class KeyCombinationTests
    {
        [Fact]
        public void DeadKeyOrderDoesNotMatter()
        {
            var first = new KeyCombination(Key.F1, new[] { Key.LeftControl, Key.LeftAlt });
            var second = new KeyCombination(Key.F1, new[] { Key.LeftAlt, Key.LeftControl });

            // The same active key with its modifiers in either order must be equal and hash alike;
            // dropping one modifier makes them unequal.
            Assert.True(first == second);
            Assert.Equal(first.GetHashCode(), second.GetHashCode());
            Assert.False(first == new KeyCombination(Key.F1, new[] { Key.LeftControl }));
        }

        [Fact]
        public void UnusedActiveKeyIsUnassigned()
        {
            // A default combination is unassigned; one with only an active key counts as assigned.
            Assert.False(new KeyCombination().IsAssigned());
            Assert.True(new KeyCombination(Key.ScrollLock).IsAssigned());
        }

        [Fact]
        public void TextNamesEachKeyAsTheRxDoes()
        {
            var deadKeys = new[] { Key.F1, Key.F2, Key.LeftControl, Key.LeftShift, Key.LeftAlt, Key.LeftMeta, Key.RightControl, Key.RightShift, Key.RightAlt, Key.RightMeta };
            // The expected text names each dead key in the order passed and joins them with " + ",
            // with the active key last.
            Assert.Equal("F1 + F2 + Left control + Left shift + Left alt + Left meta + Right control + Right shift + Right alt + Right meta + ScrollLock",
                new KeyCombination(Key.ScrollLock, deadKeys).ToFriendlyString());
        }
    }

    public class HotKeysSettingsTests
    {
        [Fact]
        public void HotkeyMapsFilledInAnotherOrderHashAlike()
        {
            var f1 = new KeyCombination(Key.F1);
            var f2 = new KeyCombination(Key.F2);
            var first = new HotKeysSettings(null, new Dictionary<string, KeyCombination> { { "tx-a", f1 }, { "tx-b", f2 } }, true,
                new Dictionary<RxDisplayOutputId, KeyCombination> { { RxDisplayOutputId.Display0, f1 }, { RxDisplayOutputId.Display1, f2 } });
            // Both settings hold the same entries inserted in opposite order, so equality and
            // hashing must not depend on the order a dictionary enumerates.
            var second = new HotKeysSettings(null, new Dictionary<string, KeyCombination> { { "tx-b", f2 }, { "tx-a", f1 } }, true,
                new Dictionary<RxDisplayOutputId, KeyCombination> { { RxDisplayOutputId.Display1, f2 }, { RxDisplayOutputId.Display0, f1 } });

            Assert.True(first == second);
            Assert.Equal(first.GetHashCode(), second.GetHashCode());
        }
    }

    public class ContextTests
    {
        [Fact]
        public void CloneWithConnectionDetailsEqualsItsSource()
        {
            var context = new Context { ConnectionDetails = new[] { new ConnectionDetails { PeerName = "tx-1" } } };
            // A deep clone carrying one ConnectionDetails entry must compare equal to its source
            // and hash alike.
            var clone = (Context)context.DeepClone();

            Assert.True(context == clone);
            Assert.Equal(context.GetHashCode(), clone.GetHashCode());
        }
    }

    public class TxInformationTests
    {
        [Fact]
        public void UnsupportedUsbDevicesCompareAndCloneByContent()
        {
            var first = new TxInformation();
            var second = new TxInformation();
            first.UnsupportedUsbDevices.Add(new UnsupportedUsbDevice("10.0.0.2", "1-1"));
            second.UnsupportedUsbDevices.Add(new UnsupportedUsbDevice("10.0.0.2", "1-1"));

            // Lists holding equal devices make the two objects equal with the same hash.
            Assert.True(first.Equals(second));
            Assert.Equal(first.GetHashCode(), second.GetHashCode());

            var clone = (TxInformation)first.DeepClone();
            clone.UnsupportedUsbDevices.Clear();
            // Clearing the clone's list leaves the source with its single entry, so DeepClone
            // gives the clone its own list.
            Assert.Single(first.UnsupportedUsbDevices);
        }
    }

    public class DisplayOutputLayoutTests
    {
        [Fact]
        public void FullScreenLayoutShowsItsStream()
        {
            var stream = new StreamId("tx-1", 0);
            var layout = new DisplayOutputLayout { Layout = DisplayOutputLayoutType.FullScreen };
            layout.Streams.Add(stream);

            Assert.Equal(stream, layout.GetFullScreenStream());
            layout.Layout = DisplayOutputLayoutType.Unused;
            // The stream stays in the list, yet an Unused layout reports StreamId.Unused.
            Assert.Equal(StreamId.Unused, layout.GetFullScreenStream());
        }
    }

    public class StatisticSampleTests
    {
        [Fact]
        public void CsvRowHasTheHeaderColumns()
        {
            var sample = new StatisticSample
            {
                CommonStatistics = new CommonStatistics { Thermometers = new[] { new Thermometer { Id = 1, Name = "cpu", Temperature = 41.26 } } },
                TxStatistics = new TxStatistics()
            };
            // These ranges size the per-port columns; the header is expected to contain an "In #1"
            // column.
            var ranges = new IOPortRanges { VideoInputPortIndexMax = 1, AudioOutputPortIndexMax = 0 };

            string header = sample.ToCsvHeaderString(ranges);
            string row = sample.ToCsvString(ranges);

            Assert.StartsWith("CPU Usage|Process usage|Temperatures|(1) ", header);
            Assert.Contains("|In #1|", header);
            // The header and the row must split on '|' into the same number of columns.
            Assert.Equal(header.Split('|').Length, row.Split('|').Length);
            // 41.26 appears rounded to one decimal, as 41.3.
            Assert.Contains("|41.3|", row);
        }
    }

    public class ToleranceEqualityTests
    {
        [Fact]
        public void AudioInformationWithinTheDbToleranceIsFoundInASet()
        {
            var first = new AudioOutputInformation { IsGainAdjustable = true, MinGainInDb = -60, CurrentGainInDb = -6.0 };
            var second = (AudioOutputInformation)first.DeepClone();
            // The gains differ by 0.000001 dB. Finding the clone in a HashSet needs GetHashCode to
            // agree within the tolerance as well, and the set is typed on the base class
            // CommonAudioInformation.
            second.CurrentGainInDb = -6.000001;

            Assert.True(first.Equals(second));
            Assert.Contains(second, new HashSet<CommonAudioInformation> { first });
        }

        [Fact]
        public void RectangleWithinTheToleranceIsFoundInASet()
        {
            var first = new RectangleFloat { Left = 0, Top = 0, Right = 0.5f, Bottom = 1 };
            // Right differs by 0.000001; both Equals and the set lookup must treat the two
            // rectangles as the same.
            var second = new RectangleFloat { Left = 0, Top = 0, Right = 0.500001f, Bottom = 1 };

            Assert.True(first.Equals(second));
            Assert.Contains(second, new HashSet<RectangleFloat> { first });
        }
    }

    public class RxRegionSelectionTests
    {
        [Fact]
        public void AudioSelectionsOfOneRegionDifferByAudioAlsoAsRegionSelections()
        {
            var digital = new RxRegionAudioPlaybackSelection { DisplayOutputId = RxDisplayOutputId.Display0, RegionId = 1, AudioPlayback = RxRegionAudioPlayback.DigitalAudio };
            var analog = (RxRegionAudioPlaybackSelection)digital.DeepClone();
            analog.AudioPlayback = RxRegionAudioPlayback.AnalogAudio;
            // Both selections are compared as the base RxRegionSelection type, through == and
            // through the default comparer, and each must still see the differing audio playback.
            RxRegionSelection first = digital, second = analog;

            Assert.False(first == second);
            Assert.False(EqualityComparer<RxRegionSelection>.Default.Equals(first, second));
        }
    }
}
