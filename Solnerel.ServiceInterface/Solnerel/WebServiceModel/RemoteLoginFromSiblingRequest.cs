/*
 * Declares an empty request message for POST or DELETE to /api/rx/sibling/remotelogin; typed
 * ServiceStack clients sending it expect a RemoteLoginResponse back.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.WebServiceModel {
	[SuppressMessage ("ReSharper", "InconsistentNaming")]
	[Serializable]
	[DataContract]
	[Route ("/api/rx/sibling/remotelogin", Verbs = "POST, DELETE", Summary = "Remote log in a user from a sibling")]
	public class RemoteLoginFromSiblingRequest : IReturn<RemoteLoginResponse> {
	}
}
