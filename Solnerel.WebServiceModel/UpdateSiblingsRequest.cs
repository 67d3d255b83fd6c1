/*
 * Sends a set of sibling serial numbers of one device type to the device. POST and DELETE on the
 * same route share this body, so the verb alone tells the two calls apart.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Solnerel.Types;
using ServiceStack;

namespace Solnerel.WebServiceModel
{
    [Route("/api/siblings", "POST, DELETE",
    Summary = "The list of siblings")]
    [Serializable]
    [DataContract]
    public class UpdateSiblingsRequest : IReturn<ResultResponse>
    {
        [DataMember]
        [ApiMember(Name = "SiblingsType",
                    Description = "Device type of siblings.",
                    IsRequired = true)]
        public DeviceType SiblingsType { get; set; }

        /// <summary>
        /// The HashSet drops repeated serial numbers, compared case-sensitively by default. The
        /// initializer gives an empty set instead of null whenever the object is built through its
        /// constructor.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Siblings", 
                   Description = "List of serial numbers of siblings units.", 
                   IsRequired = true,
        AllowMultiple = true)]
        public HashSet<string> Siblings { get; set; } = new HashSet<string>();
    }
}
