using System;

namespace Utilities.Internal.Shared
{
   internal static class WebHelperExtensions
   {
      /// <summary>
      /// Creates a uri from another uri but with a different scheme.
      /// </summary>
      /// <param name="uri">The original uri.</param>
      /// <param name="scheme">The scheme to use within the new uri.</param>
      /// <returns>The new uri.</returns>
      public static Uri WithScheme(this Uri uri, string scheme)
      {
         return new Uri(new UriBuilder(uri) { Scheme = scheme }.Uri.GetComponents(UriComponents.Host | UriComponents.Scheme, UriFormat.Unescaped));
      }

      /// <summary>
      /// Creates a uri from another uri but with a different scheme and path.
      /// </summary>
      /// <param name="uri">The original uri.</param>
      /// <param name="scheme">The scheme to use within the new uri.</param>
      /// <param name="path">The path to use within the new uri.</param>
      /// <returns>The new uri.</returns>
      public static Uri WithScheme(this Uri uri, string scheme, string path)
      {
         return new Uri(new UriBuilder(uri) { Scheme = scheme, Path = path }.Uri.GetComponents(UriComponents.Host | UriComponents.Path | UriComponents.Scheme, UriFormat.Unescaped));
      }
   }
}
