using System.Runtime.Serialization;
using ServiceStack;
using ServiceStack.DataAnnotations;
using Solnerel.Types;

namespace Solnerel.WebServiceModel
{
 /// <summary>
 /// Request for RxKeepAlive. <seealso cref="RxKeepAliveResponse"/>
 /// </summary>
 [DataContract]
 [Route("/api/keepalive", "POST")]
 [Exclude(Feature.All)]
 public class RxKeepAliveRequest : IReturn<RxKeepAliveResponse>
 {
  /// <summary>
  /// Device UUID for the transmitter that is sending the KeepAlive Request.
  /// </summary>
  [DataMember]
  public string Uuid { get; set; }
 }
}
