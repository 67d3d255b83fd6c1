/*
 * Defines GET /api/test/network_bandwidth_test_result, which takes no parameters. The response
 * reports the most recent bandwidth test: when it finished, the ping it measured and the maximum
 * bandwidth it measured, plus a Result and a ResponseStatus.
 */
using ServiceStack;
using System;
using System.Runtime.Serialization;
using Solnerel.Types;
using ServiceStack.DataAnnotations;
using ServiceStack.Web;

namespace Solnerel.WebServiceModel
{
	[Serializable]
	[Route("/api/test/network_bandwidth_test_result", "GET", Summary = "Retrieve results of the latest network bandwidth test.")]
	[DataContract]
	public class NetworkBandwidthTestResultRequest : IReturn<NetworkBandwidthTestResultResponse>
	{
	}

	[Serializable]
	[Api(Description = "Response to a request to retrieve the latest network bandwidth test result.")]
	[DataContract]
	public class NetworkBandwidthTestResultResponse
	{
		[DataMember]
		[ApiMember(Name = "Result", Description = "Result of the operation.", IsRequired = true)]
		public Result Result { get; set; }

		/// <summary>
		/// If this is never set, it serializes as DateTime.MinValue, the default for the type.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "TimeStamp", Description = "The time stamp of the moment when the test completed.", IsRequired = true)]
		public System.DateTime TimeStamp { get; set; }

		/// <summary>
		/// Holds whole milliseconds only, because the type is int.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "MeasuredPing", Description = "Ping measured during the test, in milliseconds.", IsRequired = true)]
		public int MeasuredPing { get; set; }

		/// <summary>
		/// Holds a whole number of MB/s, because the type is int.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "MaximumMeasuredBandwidth", Description = "Maximum usable bandwidth measured during the test, in MB/s.", IsRequired = true)]
		public int MaximumMeasuredBandwidth { get; set; }

		[DataMember]
		[ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
		public ResponseStatus ResponseStatus { get; set; }
	}
}
