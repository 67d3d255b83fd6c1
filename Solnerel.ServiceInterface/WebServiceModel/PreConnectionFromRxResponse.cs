using System.Runtime.Serialization;
using Solnerel.Types;
using ServiceStack;

namespace Solnerel.ServiceInterface.WebServiceModel
{
    /// <summary>
    /// Response to a preconnect from Rx request.
    /// </summary>
    [DataContract]
    public class PreConnectionFromRxResponse
    {
        /// <summary>
        /// List of possible reasons for failure, empty if success
        /// </summary>
        [DataMember]
        public AggregateResult Result { set; get; }

        /// <summary>
        /// A <c>ResponseStatus</c> that serializes appropriately to the selected wire format.
        /// </summary>
        [DataMember]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
