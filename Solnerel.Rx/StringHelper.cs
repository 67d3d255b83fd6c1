/*
 * Looks up localized strings in the generated resource set and fills in device-specific
 * placeholders. The single-key overload reads the current resource culture and turns escaped
 * newline sequences into real line breaks. It then swaps each percent-delimited token for the
 * matching value from the shared persistent device info. The locale overload returns the raw
 * resource text for a named culture with no substitution. The enum overload builds a key from the
 * enum's type name and member name, and falls back to that key when no resource exists.
 */
using Solnerel.Device;
using Solnerel.Rx.Localization;
using System;

namespace Solnerel.Rx
{
  public static class StringHelper
  {
    /// <summary>
    /// Tokens recognised in resource text. Each token is replaced only when the matching
    /// persistent-info value is not null, empty or whitespace, so an unknown value leaves the token
    /// visible in the result.
    /// </summary>
    private static readonly string ModelNameToken = @"%ModelName%";
    private static readonly string ManufacturerNameToken = @"%ManufacturerName%";
    private static readonly string ModelDescriptionToken = @"%ModelDescription%";
    private static readonly string ManufacturerUrlToken = @"%ManufacturerUrl%";
    private static readonly string ModelUrlToken = @"%ModelUrl%";

    private static readonly string TransmitterNameToken = @"%TransmitterName%";
    private static readonly string ReceiverNameToken = @"%ReceiverName%";

    /// <summary>
    /// Device info is read on every lookup, so the replacements reflect its values at the time of
    /// the call.
    /// </summary>
    public static readonly Utilities.Device.DevicePersistentInfo PersistentInfo = Utilities.Device.DevicePersistentInfo.Instance;

    public static string LoadString(string key)
    {
      var localized = Resource.ResourceManager.GetString(key, Resource.Culture);
      if (localized != null)
      {
        // Resource text stores a line break as a backslash followed by n. For example, a stored
        // Line1\nLine2 comes back as two lines.
        localized = localized.Replace(@"\n", "\n");
      }

      // Null or whitespace-only results skip substitution and are returned as they are, so callers
      // may get null for a missing key.
      if (!string.IsNullOrWhiteSpace(localized))
      {
        if (localized.Contains(ModelNameToken) && !string.IsNullOrWhiteSpace(PersistentInfo.ModelName))
        {
          localized = localized.Replace(ModelNameToken, PersistentInfo.ModelName);
        }
        if (localized.Contains(ManufacturerNameToken) && !string.IsNullOrWhiteSpace(PersistentInfo.Manufacturer))
        {
          localized = localized.Replace(ManufacturerNameToken, PersistentInfo.Manufacturer);
        }
        if (localized.Contains(ModelDescriptionToken) && !string.IsNullOrWhiteSpace(PersistentInfo.ModelDescription))
        {
          localized = localized.Replace(ModelDescriptionToken, PersistentInfo.ModelDescription);
        }
        if (localized.Contains(ManufacturerUrlToken) && !string.IsNullOrWhiteSpace(PersistentInfo.ManufacturerUrl))
        {
          localized = localized.Replace(ManufacturerUrlToken, PersistentInfo.ManufacturerUrl);
        }
        if (localized.Contains(ModelUrlToken) && !string.IsNullOrWhiteSpace(PersistentInfo.ModelUrl))
        {
          localized = localized.Replace(ModelUrlToken, PersistentInfo.ModelUrl);
        }
        if (localized.Contains(ReceiverNameToken) && !string.IsNullOrWhiteSpace(PersistentInfo.ReceiverName))
        {
          localized = localized.Replace(ReceiverNameToken, PersistentInfo.ReceiverName);
        }
        if (localized.Contains(TransmitterNameToken) && !string.IsNullOrWhiteSpace(PersistentInfo.TransmitterName))
        {
          localized = localized.Replace(TransmitterNameToken, PersistentInfo.TransmitterName);
        }
      }
      return localized;
    }

    public static string LoadString(string key, string localeName)
    {
      var cultureInfo = System.Globalization.CultureInfo.GetCultureInfo(localeName);
      var localized = string.Empty;

      if (cultureInfo != null)
      {
        localized = Resource.ResourceManager.GetString(key, cultureInfo);
      }

      return localized;
    }

    public static string LoadString(Enum enumValue, bool getExplanation = false)
    {
      // The key has the form TypeName_Member. For example, member Red of enum Color gives
      // Color_Red, or Color_Red_Explanation when an explanation is requested.
      var resourceKey = enumValue.GetType().Name + @"_" + enumValue.ToString();
      if (getExplanation)
      {
        resourceKey += @"_Explanation";
      }
      var localized = LoadString(resourceKey);
      // Only a null lookup falls back to the key itself. An empty or whitespace resource string is
      // returned unchanged.
      if (localized != null)
      {
        return localized;
      }
      return resourceKey;
    }
  }
}
