/*
 * Configures the web service host. It enables OpenAPI and session cookies, hides the role
 * assignment services, switches to salted password hashes, and prepares the user database. It also
 * adds CORS with credentials, disables the predefined JSON API route, and adds a filter that
 * echoes the Origin header back as Access-Control-Allow-Origin only for same-origin requests.
 */
using System;

using Funq;
using ServiceStack;
using ServiceStack.Api.OpenApi;
using ServiceStack.Auth;
using ServiceStack.Web;

using Solnerel.WebServiceHost.Utils;

namespace Solnerel.ServiceInterface {
	public class AppHost : AppHostBase {
		public AppHost (string name) : base (name, typeof (AppHost).Assembly) {}

		public override void Configure (Container container) {
			Plugins.Add (new OpenApiFeature ());

			Config.AllowSessionCookies = true;

			// In ServiceStack, a visibility of RequestAttributes.None keeps these request types
			// out of the metadata pages.
			typeof (AssignRoles).AddAttributes (new RestrictAttribute {VisibilityTo = RequestAttributes.None});
			typeof (UnAssignRoles).AddAttributes (new RestrictAttribute {VisibilityTo = RequestAttributes.None});

			Config.UseSaltedHash = true;

			// The order matters: the database must exist before the default admin is created. The
			// presence flag is read after that creation, and users are migrated last.
			UserDatabase.InitDatabase (Plugins, container);
			UserDatabase.CreateDefaultAdminIfNeeded ();
			ServicesHelper.Instance.IsDefaultAdminPresent = UserDatabase.IsDefaultAdminPresent ();
			UserDatabase.MigrateUsers ();

			Plugins.Add (new CorsFeature (
				allowedMethods: "GET, POST, PUT, DELETE, PATCH, OPTIONS, HEAD",
				allowedHeaders: "Content-Type, Allow, Authorization",
				allowCredentials: true,
				maxAge: 600
			));

			ConfigurePlugin<PredefinedRoutesFeature> (feature => {
				feature.JsonApiRoute = null;
			}); // Disable JSON API.

			// For each header named origin (case-insensitive), the value is echoed back only when
			// IsSameOrigin accepts it. Any other origin gets no allow-origin header from this
			// filter.
			Action<IRequest, IResponse> headerAction = (httpReq, httpRes) => { // Add allow origin headers.
				var headerNames = httpReq.Headers.AllKeys;
				foreach (var header in headerNames) {
					if (header.EqualsIgnoreCase ("origin")) {
						var originValue = httpReq.Headers[header];
						if (IsSameOrigin (httpReq, originValue))
							httpRes.AddHeader ("Access-Control-Allow-Origin", originValue);
					}
				}
			};

			PreRequestFilters.Add (headerAction);
		}

		private static bool IsSameOrigin (IRequest httpReq, string originValue) {
			Uri origin, requestUri;
			return Uri.TryCreate (originValue, UriKind.Absolute, out origin)
				&& Uri.TryCreate (httpReq.AbsoluteUri, UriKind.Absolute, out requestUri)
				&& Uri.Compare (origin, requestUri, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0;
		}
	}
}
