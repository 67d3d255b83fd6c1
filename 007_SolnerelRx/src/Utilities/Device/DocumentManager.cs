/*
 * Produces log and audit packages from the local unit and collects them from remote transmitters.
 * The local getters return a fixed /tmp/zip folder and block until LogGenerator finishes the
 * package. The remote getters return a /tmp/tx_zip folder and start GetRemoteFilesAsync. That
 * method picks transmitters that are authorized and present, as kept by
 * OnTransmitterChangedHandler, and also shown in display layouts, as kept by
 * ConnectionChangedHandler. It recreates the folder and downloads from every picked transmitter at
 * once through ProcessTxDownLoad, merging all outcomes into one AggregateResult. The download path
 * takes syncLock while reading the two handler-maintained lists.
 */
using AppAndDevice;
using Solnerel.Device;
using Solnerel.Rx;
using Solnerel.Types;
using KVMClient;
using NLog;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Utilities.Device;


namespace Utilities.Device
{
    public class DocumentManager : IDocumentManager, IDocumentManagerClient, IDocumentManagerEvents
    {
        private const string TxZipAuditsFolderPath = "/tmp/tx_zip/audits/";
        private const string TxZipLogsFolderPath = "/tmp/tx_zip/logs/";
        private const string RxZipLogsFolderPath = "/tmp/zip/logs/";
        private const string RxZipAuditsFolderPath = "/tmp/zip/audits/";

        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger(), "C:\\Jenkins\\jenkinssv2\\workspace\\QUALETRO-4.12.00\\QUALETRO_Build-W_Solnerel_AppLayer\\Solnerel.Rx.Core\\DocumentManager.cs");

        /// <summary>
        /// The method is not async, which lets it assign the out path before returning; the
        /// returned task is the download itself, which may still be running.
        /// </summary>
        public Task<AggregateResult> GetRemoteAuditsAsync(out string localPath)
        {
            localPath = GetLocalPathFromRemoteDownload(LogFileType.Audits);
            return GetRemoteFilesAsync(LogFileType.Audits, localPath);
        }

        public Task<AggregateResult> GetRemoteLogsAsync(out string localPath)
        {
            localPath = GetLocalPathFromRemoteDownload(LogFileType.AppLogs);
            return GetRemoteFilesAsync(LogFileType.AppLogs, localPath);
        }

        public Result GetLocalLogs(out string localPath)
        {
            localPath = GetLocalPath(LogFileType.AppLogs);
            // Blocking on Result makes the caller wait until the package is generated; localPath
            // only names the folder and is not checked here.
            return LogGenerator.GeneratePackageFile(LogFileType.AppLogs).Result;
        }

        public Result GetLocalAudits(out string localPath)
        {
            localPath = GetLocalPath(LogFileType.Audits);
            return LogGenerator.GeneratePackageFile(LogFileType.Audits).Result;
        }

        public Result GetLocalPublicLogs(out string localPath)
        {
            // PublicAppLogs maps to the same folder as AppLogs, so both packages are reported
            // under one path.
            localPath = GetLocalPath(LogFileType.PublicAppLogs);
            return LogGenerator.GeneratePackageFile(LogFileType.PublicAppLogs).Result;
        }

        private readonly object syncLock = new object();

        private List<string> connectedTxUuids = new List<string>();
        private List<SecureUnitSnapshot> authorizedTransmitters = new List<SecureUnitSnapshot>();

        private async Task<AggregateResult> GetRemoteFilesAsync(LogFileType fileType, string localPath)
        {
            AggregateResult combinedResult = null;
            IEnumerable<(string, UnitUri)> txCoordinates;
            lock (syncLock)
            {
                // Example: A is present and in a layout, B is present but in no layout, and C is
                // in a layout but not present; only A is downloaded.
                txCoordinates = authorizedTransmitters
                                    .Where(t => t.IsPresent && connectedTxUuids.Contains(t.Uuid))
                                    .Select(t => (t.Uuid, t.Uri));
            }

            //opt out of processing if no transmitters are mounted ie no transmitters remote files to collect
            if (!txCoordinates.Any())
                return new AggregateResult(new List<Result>());

            //clear any existings tx zip file folders prior to download
            if (Directory.Exists(localPath))
                Directory.Delete(localPath, true);

            // The folder is deleted recursively and recreated first, so files from an earlier
            // download never mix with this batch; when no transmitter qualifies, the folder is
            // left untouched.
            Directory.CreateDirectory(localPath);

            // One source is shared by every download, so the 40 seconds bound the whole batch, not
            // each transmitter.
            var cts = new CancellationTokenSource(TimeSpan.FromSeconds(40)); //download can timeout based on file size.

            var downloadTasks = txCoordinates.Select(t => ProcessTxDownLoad(t.Item1, t.Item2, fileType, localPath, cts));

            // ToList starts all downloads at once; the loop collects them in completion order, so
            // results follow finish time rather than transmitter order.
            var awaitableTasks = downloadTasks.ToList();
            var results = new List<Result>();
            while (awaitableTasks.Count > 0)
            {
                var finished = await Task.WhenAny(awaitableTasks).ConfigureAwait(false);
                awaitableTasks.Remove(finished);
                // Result does not block here because WhenAny returned a finished task; download
                // exceptions were already turned into results inside ProcessTxDownLoad.
                results.Add(finished.Result);
            }

            try
            {
                // Disposal happens only after every task has finished, so no download still uses
                // the token.
                cts?.Dispose();
            }
            catch (Exception ex) when (ex is NullReferenceException || ex is ObjectDisposedException)
            {
            }

            combinedResult = new AggregateResult(results);

            return combinedResult;
        }

        public void ConnectionChangedHandler(object sender, EventArgs e)
        {
            // Only EventArgs carrying ConnectionStateData are handled; any other event leaves the
            // list as it was.
            if (e is EventArgs<ConnectionStateData> ecd)
            {
                lock (syncLock)
                {
                    // Clearing first means a null value or mapping leaves no connected
                    // transmitters; otherwise the layout list replaces the old one.
                    connectedTxUuids.Clear();
                    var currentConns = ecd.Value?.Mapping?.RetrieveTransmittersInDisplayLayouts().ToList();
                    if (currentConns != null)
                        connectedTxUuids = currentConns;
                }
            }
        }

        public void OnTransmitterChangedHandler(object sender, EventArgs e)
        {
            // Changes are applied to a copy taken under the lock, and the copy is assigned back at
            // the end.
            List<SecureUnitSnapshot> allTxs;
            lock (syncLock)
                allTxs = authorizedTransmitters.ToList();

            if (e is NotifyCollectionChangedEventArgs ncc)
            {
                // Removed items are taken out by Uuid before new ones are added, so a replaced
                // transmitter keeps only its new snapshot.
                if (ncc.OldItems != null)
                    foreach (var old in ncc.OldItems.OfType<SecureUnitSnapshot>())
                        allTxs.RemoveAll(t => t.Uuid == old.Uuid);

                if (ncc.NewItems != null)
                    allTxs.AddRange(ncc.NewItems.OfType<SecureUnitSnapshot>());
            }
            else
            {
                // An update swaps in the new snapshot for the entry with the same Uuid; an unknown
                // Uuid returns early, leaving the stored list unchanged.
                if (e is EventArgs<(SecureUnitSnapshot, ItemUpdateType)> eitc)
                {
                    var unit = eitc.Value.Item1;
                    var allIndex = allTxs.FindIndex(u => u.Uuid == unit.Uuid);
                    if (allIndex == -1)
                        return;

                    allTxs[allIndex] = unit;
                }
            }

            authorizedTransmitters = allTxs;
        }

        private async Task<AggregateResult> ProcessTxDownLoad(string txUuid, UnitUri txUri, LogFileType fileType, string localPath, CancellationTokenSource cts)
        {
            var sV2Controller = UnitAccess.Instance.SV2Controller; // Unit Access wraps around SV2Controller and we need this to ensure it's already constructed.
            AggregateResult aggResult = null;

            try
            {
                var result = await sV2Controller.DownloadLogFilesAsync(txUuid, txUri, localPath, fileType, cts.Token).ConfigureAwait(false);
                aggResult = result;
                Log.Debug($"{nameof(ProcessTxDownLoad)} for {fileType}: TxUuid={txUuid} returned {aggResult}");
            }
            catch (Exception ex)
            {
                // Any exception from the download becomes a RemoteCallFailed result, so one
                // failing transmitter does not fault the batch.
                aggResult = new AggregateResult(ResultValue.RemoteCallFailed, nameof(ProcessTxDownLoad));
                Log.Warn(aggResult, ex);
                //base case we do not need to update the IsPresent status of this Tx because it will be updated on Next Snapshot 
            }

            return aggResult;
        }

        /// <summary>
        /// Only AppLogs and Audits have a remote download folder; every other type gets an empty
        /// string.
        /// </summary>
        private string GetLocalPathFromRemoteDownload(LogFileType fileType)
        {
            switch (fileType)
            {
                case LogFileType.AppLogs: return TxZipLogsFolderPath;
                case LogFileType.Audits: return TxZipAuditsFolderPath;
                default: return string.Empty;
            }
        }

        /// <summary>
        /// The local folders are separate from the remote tx_zip folders, so local packages and
        /// downloads do not share a directory.
        /// </summary>
        private string GetLocalPath(LogFileType fileType)
        {
            switch (fileType)
            {
                case LogFileType.AppLogs: return RxZipLogsFolderPath;
                case LogFileType.Audits: return RxZipAuditsFolderPath;
                case LogFileType.PublicAppLogs: return RxZipLogsFolderPath;
                default: return string.Empty;
            }
        }


    }
}
