using System.Collections.Generic;
using System.Runtime.Serialization;
using Solnerel.Types;
using ServiceStack;

namespace Solnerel.ServiceInterface.WebServiceModel
{
    /// <summary>
    /// Group together information about network servers
    /// </summary>
    [DataContract]
    public class RetrieveNetServersInformationResponse
    {
        /// <summary>
        /// List of possible reasons for failure
        /// </summary>
        [DataMember]
        public AggregateResult Result { set; get; }

        /// <summary>
        /// A collection of network servers indexed by its module handle
        /// </summary>
        [DataMember]
        public Dictionary<ulong, NetServerInformation> NetServerInformationByModuleHandle { set; get; }

        /// <summary>
        /// A <c>ResponseStatus</c> that serializes appropriately to the selected wire format.
        /// </summary>
        [DataMember]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
