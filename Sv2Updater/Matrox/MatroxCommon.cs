using System.Globalization;
using System.Resources;

namespace Matrox
{
  /// <summary>
  /// Looks up the localized strings and images of Matrox.Properties.Resources by key.
  /// </summary>
  public static class MatroxCommon
  {
    public static ResourceManager GetLocalizedResourcesOld()
    {
      return Properties.Resources.ResourceManager;
    }

    public static object GetResourceObject(string name, CultureInfo culture)
    {
      return Properties.Resources.ResourceManager.GetObject(name, culture);
    }

    public static string GetResourceString(string key)
    {
      return Properties.Resources.ResourceManager.GetString(key, Properties.Resources.Culture);
    }
  }
}
