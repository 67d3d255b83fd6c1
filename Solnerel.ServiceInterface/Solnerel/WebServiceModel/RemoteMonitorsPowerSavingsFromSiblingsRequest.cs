/*
 * Declares an empty request message routed to /api/rx/sibling/monitorspowersaving for POST or
 * DELETE; it has no data members, and clients expect a ResultResponse.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.WebServiceModel {
	[SuppressMessage ("ReSharper", "InconsistentNaming")]
	[Serializable]
	[DataContract]
	[Route ("/api/rx/sibling/monitorspowersaving", Verbs = "POST, DELETE", Summary = "Request to enter or leave the monitors power savings state from a sibling.")]
	public class RemoteMonitorsPowerSavingsFromSiblingsRequest : IReturn<ResultResponse> {
	}
}
