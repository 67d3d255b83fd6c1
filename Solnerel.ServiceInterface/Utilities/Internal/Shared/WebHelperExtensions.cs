/*
 * Rebuilds a URI under another scheme, keeping only scheme and host, plus an optional replacement
 * path.
 */
using System;

namespace Utilities.Internal.Shared {
	internal static class WebHelperExtensions {
		/// <summary>
		/// Creates a new uri with a different scheme.
		/// </summary>
		public static Uri WithScheme (this Uri uri, string scheme) {
			var componentsToUse = UriComponents.Scheme | UriComponents.Host;
			return new Uri (new UriBuilder (uri) {Scheme = scheme}.Uri.GetComponents (componentsToUse, UriFormat.Unescaped));
		}

		/// <summary>
		/// Creates a new uri with a different scheme and some path component.
		/// </summary>
		public static Uri WithScheme (this Uri uri, string scheme, string path) {
			// The supplied path replaces the original one, while port and query are still dropped.
			var componentsToUse = UriComponents.Host | UriComponents.Path | UriComponents.Scheme;
			return new Uri (new UriBuilder (uri) {Scheme = scheme, Path = path}.Uri.GetComponents (componentsToUse, UriFormat.Unescaped));
		}
	}
}
