/*
 * Immutable progress message holding a message id of type T and up to two optional string format
 * parameters, which default to null.
 */
using System.Linq.Expressions;

namespace Solnerel.Rx
{
    public class PointToPointProgressInfo<T>
    {
        public PointToPointProgressInfo(T messageId, string formatParameter1 = null, string formatParameter2 = null)
        {
            MessageId = messageId;
            FormatParameter1 = formatParameter1;
            FormatParameter2 = formatParameter2;
        }

        public T MessageId { get; }
        public string FormatParameter1 { get; }
        public string FormatParameter2 { get; }
    }
}
