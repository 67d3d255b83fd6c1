namespace Solnerel.Types
{
    /// <summary>
    /// Indicates the content of the related parts of the aggregation report returned by the component.
    /// </summary>
    public enum AggregationContentsRequestType
    {
        /// <summary>
        /// Requests only computed data (sums, for example) as a result of data aggregation.
        /// </summary>
        Summary,

        /// <summary>
        /// Requests detailed lists of measuring points or statistical information.
        /// </summary>
        Detailed,

        // The names the web API uses.
        Summarized = Summary,

        CompleteDetails = Detailed,

        SummarizedAndCompleteDetailsList,
        Details = Detailed,
        ListOfIds = Summary,
    }
}
