/*
 * Combines results into one. The value comes either from a given result or, when built from a list
 * alone, from whether every listed result succeeded, and Results keeps the parts for the client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.Types
{
    /// <summary>
    /// A result that carries the results it was made of. Built from a list alone, its value is
    /// Success when every result succeeded and AggregatedFailure otherwise.
    /// </summary>
    [Api("Result of an operation, with the results it was made of.")]
    [Serializable]
    [DataContract]
    public class AggregateResult : Result
    {
        public AggregateResult()
        {
        }

        public AggregateResult(ResultValue resultValue) : base(resultValue)
        {
        }

        public AggregateResult(ResultValue resultValue, string resultTitle) : base(resultValue, resultTitle)
        {
        }

        public AggregateResult(ResultValue resultValue, string resultTitle, string resultDescription)
            : base(resultValue, resultTitle, resultDescription)
        {
        }

        /// <summary>
        /// A null result becomes InternalNullData. An AggregateResult passed in also hands over its
        /// parts, as the same Result objects rather than copies.
        /// </summary>
        public AggregateResult(Result result) : base(result ?? new Result(ResultValue.InternalNullData))
        {
            if (result is AggregateResult aggregate)
            {
                Results.AddRange(aggregate.Results);
            }
        }

        public AggregateResult(IEnumerable<Result> results)
            : base(AreAllSuccess(results) ? ResultValue.Success : ResultValue.AggregatedFailure)
        {
            Results.AddRange(results ?? Enumerable.Empty<Result>());
        }

        /// <summary>
        /// The value is taken from result alone; the listed parts are attached without being
        /// judged.
        /// </summary>
        public AggregateResult(Result result, IEnumerable<Result> results) : base(result ?? new Result(ResultValue.InternalNullData))
        {
            Results.AddRange(results ?? Enumerable.Empty<Result>());
        }

        [DataMember]
        [ApiMember(Name = "Results", Description = "Results the operation is made of.", IsRequired = false)]
        public List<Result> Results { get; set; } = new List<Result>();

        /// <summary>
        /// A null or empty list counts as all success, while a null entry counts as a failure: [ok,
        /// null] gives false.
        /// </summary>
        public static bool AreAllSuccess(IEnumerable<Result> results)
        {
            return results?.All(r => r != null && r.IsSuccess) ?? true;
        }
    }
}
