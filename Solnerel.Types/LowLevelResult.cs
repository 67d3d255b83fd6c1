/*
 * Wraps a low-level return code in a Result, mapping Success to ResultValue.Success and every
 * other code to ResultValue.UnitSpecificationFailed, while keeping the exact code in ReturnCode
 * for callers that need more than pass or fail.
 */
namespace Solnerel.Types
{
    using System;
    using System.Runtime.Serialization;
    using ServiceStack;

    /// <summary>
    /// Result returned from low-level functions.
    /// </summary>
    [Serializable]
    [DataContract]
    public class LowLevelResult : Result
    {
        #region Constructors

        public LowLevelResult()
        {
        }

        public LowLevelResult(LowLevelReturnCode returnCode)
            : base(returnCode == LowLevelReturnCode.Success ? ResultValue.Success : ResultValue.UnitSpecificationFailed)
        {
            this.ReturnCode = returnCode;
        }

        public LowLevelResult(LowLevelReturnCode returnCode, string source)
            : base(returnCode == LowLevelReturnCode.Success ? ResultValue.Success : ResultValue.UnitSpecificationFailed, source)
        {
            this.ReturnCode = returnCode;
        }

        /// <summary>
        /// The base constructor throws on a null, empty or whitespace details string, so this
        /// overload needs real text.
        /// </summary>
        public LowLevelResult(LowLevelReturnCode returnCode, string source, string details)
            : base(returnCode == LowLevelReturnCode.Success ? ResultValue.Success : ResultValue.UnitSpecificationFailed, source, details)
        {
            this.ReturnCode = returnCode;
        }

        /// <summary>
        /// Runs the parameterless base constructor, then copies all four properties; Value is taken
        /// as stored, not re-derived from the return code.
        /// </summary>
        public LowLevelResult(LowLevelResult result)
        {
            this.ReturnCode = result.ReturnCode;
            this.Value = result.Value;
            this.Source = result.Source;
            this.Details = result.Details;
        }

        #endregion

        #region Public properties

        [DataMember]
        [ApiMember(Name = "ReturnCode", Description = "Code returned from the low-level layer.", IsRequired = true)]
        [ApiAllowableValues("ReturnCode", typeof(LowLevelReturnCode))]
        public LowLevelReturnCode ReturnCode { get; protected set; }

        #endregion

        #region Public methods

        /// <summary>
        /// Extends the base text, e.g. a success with no source or details prints "Success (from
        /// Unknown source): No details, Return code = Success".
        /// </summary>
        public override string ToString()
        {
            return $"{base.ToString()}, Return code = {this.ReturnCode}";
        }

        #endregion
    }
}
