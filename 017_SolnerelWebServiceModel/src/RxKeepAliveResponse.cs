using System.Runtime.Serialization;
using ServiceStack;
using Solnerel.Types;

namespace Solnerel.WebServiceModel
{
 /// <summary>
 /// Response to the RxKeepAliveRequest. <seealso cref="RxKeepAliveRequest"/>
 /// </summary>
 [DataContract]
 public class RxKeepAliveResponse
 {
  /// <summary>
  /// The action the transmitter asks the sender of the keep-alive to take.
  /// </summary>
  [DataMember]
  public KeepAliveAction ActionRequested { get; set; }
 }
}
