/*
 * Reads settings once, in the static constructor, from the lines of
 * SimpleSettings.SettingsContent; each key falls back to its built-in default when absent or
 * unparsable.
 */
using System.Linq;
using Solnerel.Device;

namespace Solnerel.Tx;

public static class SimpleTxSettings
{
    static SimpleTxSettings()
    {
        // initialize values
        QPMin = GetAssignedValue("QPMin", 20);
        QPMax = GetAssignedValue("QPMax", 51);
        AllowFrameSkip = GetAssignedValue("AllowFrameSkip", true);
        MaxBitrate = GetAssignedValue("MaxBitrate", 400000);
        TargetBitrate = GetAssignedValue("TargetBitrate", 200000);
        MaxLatency = GetAssignedValue("MaxLatency", 0);
        IFrameInterval = GetAssignedValue("IFrameInterval", 180);
        PFrameInterval = GetAssignedValue("PFrameInterval", 1);
    }

    public static uint QPMin { get; }
    public static uint QPMax { get; }
    public static bool AllowFrameSkip { get; }
    public static uint MaxBitrate { get; }
    public static uint TargetBitrate { get; }
    public static uint MaxLatency { get; }
    public static uint IFrameInterval { get; }
    public static uint PFrameInterval { get; }

    private static string GetAssignedValue(string key, string defaultValue)
    {
        // Matching ignores case and needs '=' right after the key, and the first matching line
        // wins; the value keeps its own case, e.g. 'qpmax=40' gives "40".
        var keyText = key.ToUpperInvariant() + "=";
        var settingText = SimpleSettings.SettingsContent.FirstOrDefault(t => t.ToUpperInvariant().StartsWith(keyText));
        return settingText?.Substring(keyText.Length) ?? defaultValue;
    }

    private static uint GetAssignedValue(string key, uint defaultValue)
    {
        uint retVal = defaultValue;
        // A missing key returns the default's own text, which parses back to it; negative or
        // non-numeric text also falls back to the default.
        if (!uint.TryParse(GetAssignedValue(key, defaultValue.ToString()), out retVal))
            retVal = defaultValue;
        return retVal;
    }
    
    private static bool GetAssignedValue(string key, bool defaultValue)
    {
        bool retVal = defaultValue;
        // Text that bool.TryParse rejects gives the default.
        if (!bool.TryParse(GetAssignedValue(key, defaultValue.ToString()), out retVal))
            retVal = defaultValue;
        return retVal;
    }
}
