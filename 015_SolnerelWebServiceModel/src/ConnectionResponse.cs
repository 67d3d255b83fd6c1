using System.Runtime.Serialization;
using ServiceStack;
using Solnerel.Types;

namespace Solnerel.WebServiceModel
{
	/// <summary>
    /// Response to a connection-related request.
    /// </summary>
    [DataContract][Api(Description="Response to a connection-related request.")]
	public class ConnectionResponse
	{
        /// <summary>
        /// The device context once a connection-related request is processed.
        /// </summary>
        [DataMember][ApiMember(Name="Context", Description="The device context once the connection-related request is processed.", IsRequired=true)]
        public Context Context { get; set; }

        /// <summary>
        /// The list of resuls pertaining to performing the operation.
        /// </summary>
        [DataMember][ApiMember(Name="Result", Description="Results accumulated while performing the operation.", IsRequired=true)]
        public AggregateResult Result { get; set; }

		/// <summary>
		/// The status of the response.
		/// </summary>
        [DataMember][ApiMember(Name="ResponseStatus", Description="Status of the response.", IsRequired=true)]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
