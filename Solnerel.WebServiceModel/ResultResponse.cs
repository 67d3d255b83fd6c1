using System;
using Solnerel.Types;
using ServiceStack;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Generic response wrapping a result code.
    /// </summary>
    [Serializable]
    [Api(Description = "Response to a request.")]
    [DataContract]
    public class ResultResponse
    {
        /// <summary>
        /// Result code of the operation.
        /// </summary>
        [ApiMember(Name = "Result", Description = "Result of the operation.", IsRequired = true)]
        [DataMember]
        public Result Result { get; set; }

        /// <summary>
        /// Status.
        /// </summary>
        [ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
        [DataMember]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
