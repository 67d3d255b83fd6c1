/*
 * Defines PUT /api/time, a request carrying the new device time. Its reply type is the shared
 * ResultResponse rather than a dedicated response class.
 */
using System.Runtime.Serialization;
using ServiceStack;
using Solnerel.Types;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Requests time and date modification on the receiver.
    /// </summary>
    [Route("/api/time", "PUT",Summary = "Changes the device time.")]
    [DataContract]
    public class TimeRequest : IReturn<ResultResponse>
    {
        /// <summary>
        /// The parameterless constructor lets serializers create the object before they fill in
        /// Time.
        /// </summary>
        public TimeRequest() { }
        public TimeRequest(SystemTime time)
        {
            Time = time;
        }

        [DataMember]
        [ApiMember(Name = "Time", Description = "Device time", IsRequired = true)]
        public SystemTime Time { get; set; }
    }
}
