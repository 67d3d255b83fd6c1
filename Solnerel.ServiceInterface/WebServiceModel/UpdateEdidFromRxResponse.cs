using System.Runtime.Serialization;
using Solnerel.Types;
using ServiceStack;

namespace Solnerel.ServiceInterface.WebServiceModel
{
    /// <summary>
    /// Response to a push Edid from Rx Request.
    /// </summary>
    [DataContract]
    public class UpdateEdidFromRxResponse
    {
        /// <summary>
        /// List of possible reasons for failure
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
