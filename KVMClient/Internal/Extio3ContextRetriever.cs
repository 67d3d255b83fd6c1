/*
 * Fetches a unit's context from its URI and remembers the change marks of the last context
 * received, so the next request carries them. RetrieveNewContextAsync sends the stored
 * RetrieveContext as a GET through UnitAccess.Instance.SV2Controller. When the reply carries
 * general data, it copies seven marks from that data back into the same request object.
 * SaveContextRetrieverMarks copies those marks out to a separate RetrieveContext, and
 * LoadContextRetrieverMarks copies them back in, so a new retriever can resume where an earlier
 * one stopped. All three methods share the one contextRequest field, so concurrent calls would
 * read and write the same marks.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Solnerel.Types;
using Solnerel.WebServiceModel;

namespace KVMClient.Internal
{
    /// <summary>
    /// Concrete internal implementation of <see cref="IContextRetriever"/>.
    /// </summary>
    internal sealed class Extio3ContextRetriever : IContextRetriever
    {
        private static readonly ILogger Log = LoggerManager.GetLogger(typeof(Extio3ContextRetriever));
        /// <summary>
        /// Reused for every request. Its marks start at whatever a new RetrieveContext holds and
        /// change only when a context is received or LoadContextRetrieverMarks runs.
        /// </summary>
        private readonly RetrieveContext contextRequest = new RetrieveContext();
        private readonly string uuid;
        private readonly Uri uri;

        public Extio3ContextRetriever(string uuid, Uri uri)
        {
            this.uuid = uuid;
            this.uri = uri;
        }

        public async Task<Context> RetrieveNewContextAsync(CancellationToken cancelToken)
        {
            Context context = null;
            Log.Debug($"[Monitoring-internal]{Log.Separator}{this.uuid}{Log.Separator}{this.uri}{Log.Separator}" +
                      $"Calling context GetAsync with stats mark = {this.contextRequest.StatisticsMark}");
            var response =
                await
                    UnitAccess.Instance.SV2Controller.SendRequestAsync<RetrieveContextResponse>(this.contextRequest, "GET", this.uri, null, cancelToken).ConfigureAwait(false);

            // Checked after the reply arrives, so a cancelled call throws
            // OperationCanceledException and leaves the stored marks untouched even if a response
            // came back.
            cancelToken.ThrowIfCancellationRequested();

            if (response != null)
            {
                // A null response yields null. A context without General is still returned, but
                // the marks stay as they were.
                context = response.Context;
                if (response.Context != null && response.Context.General != null)
                {
                    var recContext = response.Context;
                    Log.Debug($"[Monitoring-internal]{Log.Separator}{this.uuid}{Log.Separator}{this.uri}{Log.Separator}" +
                              $"Response stats mark is {recContext.General.StatisticsMark}," +
                              $" received {recContext.Statistics?.Length ?? 0} stats");
                    this.contextRequest.BootMark = recContext.General.BootMark;
                    this.contextRequest.CommonInfoMark = recContext.General.CommonInfoMark;
                    this.contextRequest.InfoMark = recContext.General.InfoMark;
                    this.contextRequest.CommonSettingsMark = recContext.General.CommonSettingsMark;
                    this.contextRequest.SettingsMark = recContext.General.SettingsMark;
                    this.contextRequest.StatisticsMark = recContext.General.StatisticsMark;
                    this.contextRequest.EDIDsMark = recContext.General.EdidSettingsMark;
                }
            }

            return context;
        }

        /// <summary>
        /// Copies the values field by field, so the caller's object is not kept and later changes
        /// to it have no effect here.
        /// </summary>
        public void LoadContextRetrieverMarks(RetrieveContext contextRequest)
        {
            this.contextRequest.BootMark = contextRequest.BootMark;
            this.contextRequest.CommonInfoMark = contextRequest.CommonInfoMark;
            this.contextRequest.InfoMark = contextRequest.InfoMark;
            this.contextRequest.CommonSettingsMark = contextRequest.CommonSettingsMark;
            this.contextRequest.SettingsMark = contextRequest.SettingsMark;
            this.contextRequest.StatisticsMark = contextRequest.StatisticsMark;
            this.contextRequest.EDIDsMark = contextRequest.EDIDsMark;
        }

        public RetrieveContext SaveContextRetrieverMarks()
        {
            // Returns a fresh object, so the caller can keep or change it without touching the
            // marks this retriever sends.
            return new RetrieveContext
            {
                BootMark = this.contextRequest.BootMark,
                CommonInfoMark = this.contextRequest.CommonInfoMark,
                InfoMark = this.contextRequest.InfoMark,
                CommonSettingsMark = this.contextRequest.CommonSettingsMark,
                SettingsMark = this.contextRequest.SettingsMark,
                StatisticsMark = this.contextRequest.StatisticsMark,
                EDIDsMark = this.contextRequest.EDIDsMark,
            };
        }
    }
}
