using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Solnerel.Device;
using Solnerel.Device.XDirect;
using Solnerel.Types;
using Utilities.Device;
using static Solnerel.Device.NativeConverters;
using ServiceStack.DataAnnotations;
using ServiceStack;

namespace Solnerel.Tx
{
    /// <summary>
    /// Loads additional settings from settings file. If the file or the setting is not found, compiled
    /// default value is used. This class is designed specially for the simple service.
    /// </summary>
    public static class SimpleTxSettings
    {
        static SimpleTxSettings()
        {
            // Each setting falls back to its default when the key is missing or its value does not
            // parse.
            QPMin = GetAssignedValue("QPMin", 20u);
            QPMax = GetAssignedValue("QPMax", 51u);
            AllowFrameSkip = GetAssignedValue("AllowFrameSkip", true);
            MaxBitrate = GetAssignedValue("MaxBitrate", 400000u);
            TargetBitrate = GetAssignedValue("TargetBitrate", 200000u);
            MaxLatency = GetAssignedValue("MaxLatency", 0u);
            IFrameInterval = GetAssignedValue("IFrameInterval", 180u);
            PFrameInterval = GetAssignedValue("PFrameInterval", 1u);
        }

        /// <summary>
        /// The QP parameter defines the variability of compression which means that higher QP values indicate higher
        /// compression levels and more artifacts in the picture. The these constraints will be propagated to the driver
        /// and it will select the best value for the given AVC block.
        /// </summary>
        public static uint QPMin { get; private set; }
        public static uint QPMax { get; private set; }

        /// <summary>
        /// If true, the driver can skip frame if the network channel gets congested.
        /// </summary>
        public static bool AllowFrameSkip { get; private set; }

        /// <summary>
        /// Maximum bitrate which will never be exceeded in kbps. 
        /// </summary>
        public static uint MaxBitrate { get; private set; }

        /// <summary>
        /// Target bitrate which the driver will attempt to stay in kbps.
        /// </summary>
        public static uint TargetBitrate { get; private set; }

        /// <summary>
        /// Maximum acceptable latency in milliseconds, The lower value can cause bitrate less stable because the
        /// QP parameter will have to be balanced using a simple approach.
        /// </summary>
        public static uint MaxLatency { get; private set; }

        /// <summary>
        /// Determines an interval between key frames. If this parameter is zero, the default constant of 180 will be used.
        /// The longer interval can cause video stream to be unusable for a reasonable time.
        /// </summary>
        public static uint IFrameInterval { get; private set; }

        /// <summary>
        /// Determines an interval between predicted frames.
        /// </summary>
        public static uint PFrameInterval { get; private set; }

        private static string GetAssignedValue(string key, string defaultValue)
        {
            // The key is matched without regard to case and must be followed directly by "=". Only
            // the first matching line counts, and the match is on prefix, so the key "QPMin" would
            // also match a line starting "QPMIN2=".
            var keyText = key.ToUpperInvariant() + "=";
            var valueString = SimpleSettings.SettingsContent.FirstOrDefault(t => t.ToUpperInvariant().StartsWith(keyText))?.Substring(keyText.Length);
            // An empty value after "=" is returned as an empty string and not as the default. The
            // typed overloads then fail to parse it and fall back to the default themselves.
            return valueString ?? defaultValue;
        }

        private static uint GetAssignedValue(string key, uint defaultValue)
        {
            var value = defaultValue;
            // On failure TryParse sets the value to 0, so the default has to be assigned again. A
            // negative number or a value above uint.MaxValue also falls back to the default.
            if (!uint.TryParse(GetAssignedValue(key, defaultValue.ToString()), out value))
                value = defaultValue;

            return value;
        }

        private static bool GetAssignedValue(string key, bool defaultValue)
        {
            var value = defaultValue;
            // bool.TryParse accepts only "true" or "false" in any case, with surrounding
            // whitespace allowed. Values such as "1" or "yes" fall back to the default.
            if (!bool.TryParse(GetAssignedValue(key, defaultValue.ToString()), out value))
                value = defaultValue;

            return value;
        }
    }
}
