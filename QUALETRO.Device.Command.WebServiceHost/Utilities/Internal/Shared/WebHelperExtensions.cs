namespace Utilities.Internal.Shared
{
    using System;



    internal static class WebHelperExtensions
    {
        /// <summary>
        /// Keeps only the scheme and host, so the port, path and query are dropped.
        /// </summary>
        public static Uri WithScheme(this Uri uri, string scheme)
        {
            var builder = new UriBuilder(uri) { Scheme = scheme };

            return new Uri(builder.Uri.GetComponents(UriComponents.Host | UriComponents.Scheme, System.UriFormat.Unescaped));
        }

        /// <summary>
        /// Keeps the scheme, host and the given path, while the port and query are dropped.
        /// </summary>
        public static Uri WithScheme(this Uri uri, string scheme, string path)
        {
            var builder = new UriBuilder(uri) { Scheme = scheme, Path = path };

            return new Uri(builder.Uri.GetComponents(UriComponents.Host | UriComponents.Path | UriComponents.Scheme, System.UriFormat.Unescaped));
        }
    }
}
