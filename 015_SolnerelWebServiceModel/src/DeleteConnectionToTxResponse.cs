using System.Runtime.Serialization;
using ServiceStack;
using Solnerel.Types;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Response to the DeleteConnectionToTx request.
    /// </summary>
    [DataContract][Api(Description="Response to the DeleteConnectionToTx request.")]
    public class DeleteConnectionToTxResponse
    {
        /// <summary>
        /// The device context once a disconnection request is processed.
        /// </summary>
        [DataMember][ApiMember(Name="Context", Description="Device context once the operation is completed.", IsRequired=true)]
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
