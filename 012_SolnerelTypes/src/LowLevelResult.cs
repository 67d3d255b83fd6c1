using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.Types
{
    /// <summary>
    /// Result of a low-level layer function.
    /// </summary>
    [DataContract]
    public class LowLevelResult : Result
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public LowLevelResult()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="returnCode">Return code of the low-level call</param>
        public LowLevelResult(LowLevelReturnCode returnCode)
            : base(returnCode == LowLevelReturnCode.Success ? ResultValue.Success : ResultValue.InternalError)
        {
            // Every code other than Success maps to InternalError in the base Value. The exact
            // code is kept here.
            ReturnCode = returnCode;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="returnCode">Return code of the low-level call</param>
        /// <param name="source">Source of the error (usually will be "low-level")</param>
        public LowLevelResult(LowLevelReturnCode returnCode, string source)
            : base(returnCode == LowLevelReturnCode.Success ? ResultValue.Success : ResultValue.InternalError, source)
        {
            // Same mapping to Success or InternalError. The source is passed through unchanged.
            ReturnCode = returnCode;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="returnCode">Return code of the low-level call</param>
        /// <param name="source">Source of the error (usually will be "low-level")</param>
        /// <param name="details">Details of the error</param>
        public LowLevelResult(LowLevelReturnCode returnCode, string source, string details)
            : base(returnCode == LowLevelReturnCode.Success ? ResultValue.Success : ResultValue.InternalError, source, details)
        {
            // Same mapping. The source and details are passed to the base unchanged.
            ReturnCode = returnCode;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="result">Result</param>
        public LowLevelResult(LowLevelResult result)
        {
            // The copy constructor takes Value as stored rather than deriving it again from
            // ReturnCode, so the two can differ if Value was set separately.
            ReturnCode = result.ReturnCode;
            Value = result.Value;
            Source = result.Source;
            Details = result.Details;
        }

        /// <summary>
        /// Code returned from the low-level layer.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ReturnCode", Description = "Code returned from the low-level layer.", IsRequired = true)]
        [ApiAllowableValues("ReturnCode", typeof(LowLevelReturnCode))]
        public LowLevelReturnCode ReturnCode { get; protected set; }

        /// <summary>
        /// Converts this instance to a printable string.
        /// </summary>
        /// <returns>A printable string</returns>
        public override string ToString()
        {
            // Appends the raw return code to the base text, so the generic InternalError can be
            // traced to its specific cause.
            return base.ToString() + ", " + "Return code = " + ReturnCode.ToString();
        }
    }
}
