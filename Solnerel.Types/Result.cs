/*
 * General outcome of an operation: a ResultValue, the source it came from and optional details.
 * Success is any value not above ResultValue.Success, and implicit conversions let a Result stand
 * directly for a bool or a ResultValue, with null mapping to false or to
 * ResultValue.InternalNullData. Setters are protected, so only constructors and derived classes
 * change the values.
 */
namespace Solnerel.Types
{
    using System;
    using System.Runtime.Serialization;
    using ServiceStack;

    /// <summary>
    /// Result of an operation.
    /// </summary>
    [Api("Result of an operation.")]
    [Serializable]
    [DataContract]
    public class Result
    {
        #region Constructors

        public Result()
        {
        }

        /// <summary>
        /// Builds a new success result on each access, so callers never share one instance.
        /// </summary>
        public static Result OperationOk => new Result(ResultValue.Success);

        public Result(ResultValue value)
        {
            this.Value = value;
        }

        public Result(ResultValue value, string source)
        {
            this.Value = value;
            this.Source = source;
        }

        /// <summary>
        /// Details must be real text: null throws ArgumentNullException and an empty or whitespace
        /// string throws ArgumentException; callers without details use the two-argument overload.
        /// </summary>
        public Result(ResultValue value, string source, string details)
            : this(value, source)
        {
            if (details == null)
            {
                throw new ArgumentNullException(nameof(details));
            }

            if (string.IsNullOrWhiteSpace(details))
            {
                throw new ArgumentException($"String can't be empty; supply details or use other constructor", nameof(details));
            }

            this.Details = details;
        }

        /// <summary>
        /// Copies value, source and details as they are, without the details check.
        /// </summary>
        public Result(Result result)
        {
            this.Value = result.Value;
            this.Source = result.Source;
            this.Details = result.Details;
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Compares by underlying enum number, so every ResultValue at or below Success counts as
        /// success.
        /// </summary>
        public virtual bool IsSuccess => this.Value <= ResultValue.Success;

        [DataMember]
        [ApiMember(Name = "Source", Description = "Source from which the result originates.", IsRequired = true)]
        public string Source { get; protected set; }

        [DataMember]
        [ApiMember(Name = "Value", Description = "Value representing the result of an operation.", IsRequired = true)]
        [ApiAllowableValues("Value", typeof(ResultValue))]
        public ResultValue Value { get; protected set; }

        [DataMember]
        [ApiMember(Name = "Details", Description = "Message describing the result.", IsRequired = true)]
        public string Details { get; protected set; }

        #endregion

        #region Public operators

        public static implicit operator bool(Result result)
        {
            if (result == null)
            {
                return false;
            }

            return result.IsSuccess;
        }

        public static implicit operator ResultValue(Result result)
        {
            return result?.Value ?? ResultValue.InternalNullData;
        }

        #endregion

        #region Overrides of Object

        /// <summary>
        /// Fills gaps with placeholders, e.g. a Success value with no source or details prints
        /// "Success (from Unknown source): No details".
        /// </summary>
        public override string ToString()
        {
            return $"{this.Value} (from {(string.IsNullOrWhiteSpace(this.Source) ? "Unknown source" : this.Source)}): {(string.IsNullOrWhiteSpace(this.Details) ? "No details" : this.Details)}";
        }

        #endregion
    }
}
