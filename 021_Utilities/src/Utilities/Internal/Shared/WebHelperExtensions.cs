/*
 * Rebuilds a Uri with another scheme and keeps only the scheme and host, plus a replaced path in
 * the second overload.
 */
using System;

namespace Utilities.Internal.Shared
{
    internal static class WebHelperExtensions
    {
        public static Uri WithScheme(this Uri uri, string scheme)
        {
            UriBuilder builder = new UriBuilder(uri)
            {
                Scheme = scheme
            };
            return new Uri(builder.Uri.GetComponents(UriComponents.Host | UriComponents.Scheme, UriFormat.Unescaped));
        }

        public static Uri WithScheme(this Uri uri, string scheme, string path)
        {
            UriBuilder builder = new UriBuilder(uri)
            {
                Scheme = scheme,
                Path = path
            };
            return new Uri(builder.Uri.GetComponents(UriComponents.Host | UriComponents.Scheme | UriComponents.Path, UriFormat.Unescaped));
        }
    }
}
