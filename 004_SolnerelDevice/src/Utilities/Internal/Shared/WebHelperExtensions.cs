using System;

namespace Utilities.Internal.Shared
{
  internal static class WebHelperExtensions
  {
    /// <summary>
    /// Keeps only the scheme and host, so port, path, query and fragment are dropped.
    /// </summary>
    public static Uri WithScheme(this Uri uri, string scheme)
    {
      UriBuilder uriBuilder = new UriBuilder(uri);
      uriBuilder.Scheme = scheme;
      return new Uri(uriBuilder.Uri.GetComponents(UriComponents.Host | UriComponents.Scheme, UriFormat.Unescaped));
    }

    /// <summary>
    /// Keeps the scheme, host and new path. The port and query are still dropped.
    /// </summary>
    public static Uri WithScheme(this Uri uri, string scheme, string path)
    {
      UriBuilder uriBuilder = new UriBuilder(uri);
      uriBuilder.Scheme = scheme;
      uriBuilder.Path = path;
      return new Uri(uriBuilder.Uri.GetComponents(UriComponents.Host | UriComponents.Path | UriComponents.Scheme, UriFormat.Unescaped));
    }
  }
}
