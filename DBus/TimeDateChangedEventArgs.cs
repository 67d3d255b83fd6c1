/*
 * Carries one set of time and date values for the TimeDateChanged event. All four are set once in
 * the constructor, and any of them may be null.
 */
using System;

namespace DBus
{
    public class TimeDateChangedEventArgs : EventArgs
    {
        public TimeDateChangedEventArgs(bool? isNtpEnabled, string timeZone, bool? isNtpSynchronized, string ntpServerAddress)
        {
            IsNtpEnabled = isNtpEnabled;
            TimeZone = timeZone;
            IsNtpSynchronized = isNtpSynchronized;
            NTPServerAddress = ntpServerAddress;
        }

        public bool? IsNtpEnabled { get; }

        public string TimeZone { get; }

        public bool? IsNtpSynchronized { get; }

		public string NTPServerAddress { get; }

        public override string ToString()
        {
            // Null values print as empty text, for example IsNtpEnabled=True | TimeZone=UTC |
            // IsNtpSynchronized= | NTPServerAddress=.
            return $"{nameof(IsNtpEnabled)}={IsNtpEnabled} | {nameof(TimeZone)}={TimeZone} | "+
                $"{nameof(IsNtpSynchronized)}={IsNtpSynchronized} | {nameof(NTPServerAddress)}={NTPServerAddress}";
        }
    }
}
