/*
 * Carries the outcome of an operation as a ResultValue plus optional source and details text,
 * which only derived classes can change after construction. Success is read from Value through
 * IsSuccess. Implicit conversions let a Result be used directly as a bool or as a ResultValue.
 */
using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.Types
{
    // Result object type helper
    [Api(Description = "Result of an operation.")]
    [DataContract]
    public class Result
    {
        #region Public Instance Constructors

        public Result()
        {
        }

        public Result(ResultValue value)
        {
            Value = value;
        }

        public Result(ResultValue value, string source)
        {
            Value = value;
            Source = source;
        }

        /// <summary>
        /// Chains to the two-argument constructor first, so Value and Source are already set when
        /// details is checked. Null details throws ArgumentNullException, and empty or
        /// whitespace-only details throws ArgumentException.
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
                throw new ArgumentException("String can't be empty; supply details or use other constructor", nameof(details));
            }

            Details = details;
        }

        /// <summary>
        /// Copies the three properties from an existing result, which must not be null because it
        /// is read at once.
        /// </summary>
        public Result(Result result)
        {
            Value = result.Value;
            Source = result.Source;
            Details = result.Details;
        }

        /// <summary>
        /// Compares the enum's underlying value, so zero and any negative value count as success
        /// and positive values as failure. It is virtual, so a derived class may redefine success.
        /// </summary>
        public virtual bool IsSuccess => Value <= 0;

        #endregion

        #region Public Instance Properties

        [ApiMember(Name = "Source", Description = "Source from which the result originates.", IsRequired = true)]
        [DataMember]
        public string Source
        {
            get;
            protected set;
        }

        [ApiMember(Name = "Value", Description = "Value representing the result of an operation.", IsRequired = true)]
        [DataMember]
        [ApiAllowableValues("Value", typeof(ResultValue))]
        public ResultValue Value
        {
            get;
            protected set;
        }

        [ApiMember(Name = "Details", Description = "Message describing the result.", IsRequired = true)]
        [DataMember]
        public string Details
        {
            get;
            protected set;
        }

        #endregion

        #region Operators

        /// <summary>
        /// Defers to the virtual IsSuccess, so an override in a derived class also changes how a
        /// result tests as a bool.
        /// </summary>
        public static implicit operator bool(Result result)
        {
            return result.IsSuccess;
        }

        public static implicit operator ResultValue(Result result)
        {
            // A null result converts to InternalNullData instead of throwing.
            return result?.Value ?? ResultValue.InternalNullData;
        }

        #endregion

        #region Public Instance Methods

        /// <inheritdoc />
        public override string ToString()
        {
            // Substitutes placeholders for a blank source or blank details: a result with neither
            // prints its value followed by " (from Unknown source): No details".
            return $"{Value} (from {(string.IsNullOrWhiteSpace(Source) ? "Unknown source" : Source)}): " +
                $"{(string.IsNullOrWhiteSpace(Details) ? "No details" : Details)}";
        }

        #endregion
    }
}
