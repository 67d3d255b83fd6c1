/*
 * Exposes internal operations of the receiver: a USB digitizer display-link check, connection
 * control, a one-shot credential login, network-scan status, transmitter thumbnails, log
 * packaging, statistics collection and teardown. Connect, Disconnect, Update,
 * ValidateConnectionStatus and the managed part of Dispose all hold operationSyncLock, so
 * connection changes and teardown never interleave. Scan status is replaced under
 * receiverInformationSyncLock, and SignalReceiverInfoChanged is raised only after that lock is
 * released. Each statistics pass drains the per-port latency and frame-skip maps and folds
 * per-sample audio durations into lifetime per-port totals. Most results leave this class through
 * events or returned objects rather than exceptions.
 */
using AppAndDevice;
using Solnerel.Device;
using Solnerel.Device.XDirect;
using Solnerel.KeepAlive;
using Solnerel.ServiceInterface;
using Solnerel.Types;
using Solnerel.WebServiceModel;
using KVMClient;
using Nito.AsyncEx;
using ServiceStack;
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Security;
using Utilities.Device;
using Utilities.Internal.Shared;
using System.Net;

namespace Solnerel.Rx
{
   public partial class Receiver : Extio3Device, IWebControllerReceiver
   {
      /// <summary>
      /// Does nothing while a calibration is running. It acts only when some digitizer has its
      /// display enabled but its linked output still NotConfigured. If a local BaseT output with
      /// display enabled is not yet claimed by any digitizer, the user is told a new digitizer
      /// needs identifying. Otherwise every NotConfigured entry is switched to AutoDetect and the
      /// whole map is written back to the USB controller.
      /// </summary>
      public void VerifyIfUsbDigitizerCalibrationIsNeeded()
      {
         if (!UsbController.IsDigitizerCalibrationInProgress)
         {
            var linkedDisplayOutputByDigitizerId = UsbController.LinkedDisplayOutputByDigitizerId;

            var alreadyLinkedDigitizerWithDisabledDisplayOutput
               = linkedDisplayOutputByDigitizerId
                  .Any(i => i.Value.linkedDisplayOutput == DigitizerSettings.LinkedDisplayOutput.NotConfigured &&
                     i.Value.isDigitizerDisplayEnabled);

            if (alreadyLinkedDigitizerWithDisabledDisplayOutput)
            {
               // The cast binds before the addition, so a port index becomes the enum value one
               // higher: ports 0 and 1 map to linked outputs 1 and 2. The query is lazy and is
               // evaluated at the Except call.
               var localHeadsDisplayOutputs = CommonInformation.OutputsInformation
                  .Where(i => i.AVSupport.HasFlag(AVCombination.BaseT) && i.Video.IsDisplayEnabled)
                  .Select(i => (DigitizerSettings.LinkedDisplayOutput) i.PortIndex + 1);

               // Only values above zero count as claimed outputs, and only for digitizers whose
               // display is enabled.
               var linkedDisplayOutputsInUse = linkedDisplayOutputByDigitizerId
                  .Where(i => i.Value.linkedDisplayOutput > 0 && i.Value.isDigitizerDisplayEnabled)
                  .Select(i => i.Value.linkedDisplayOutput)
                  .ToList();

               // Example: local outputs {1, 2} with {1} in use leaves 2 unclaimed, so the event is
               // raised. With {1, 2} both in use nothing remains, and the else branch auto-detects
               // instead.
               if (localHeadsDisplayOutputs.Except(linkedDisplayOutputsInUse).Any())
               {
                  NewUnidentifiedDigitizerDetected?.Invoke(this, EventArgs.Empty);
               }
               else
               {
                  // Copies the entire map, configured entries included, so the controller receives
                  // a complete mapping and not just the changed keys.
                  var linkedDisplayOutputUsbBoundaryToUpdate =
                     linkedDisplayOutputByDigitizerId
                        .ToDictionary(pair => pair.Key, pair => pair.Value.linkedDisplayOutput);

                  // ToList snapshots the keys to change first, so the dictionary is not written
                  // while the Where query is still enumerating it.
                  foreach (var digitizerKey in linkedDisplayOutputUsbBoundaryToUpdate
                     .Where(i => i.Value == DigitizerSettings.LinkedDisplayOutput.NotConfigured)
                     .Select(i => i.Key).ToList())
                  {
                     linkedDisplayOutputUsbBoundaryToUpdate[digitizerKey] = DigitizerSettings.LinkedDisplayOutput.AutoDetect;
                  }

                  UsbController.UpdateLinkedDisplayOutputByDigitizerId(linkedDisplayOutputUsbBoundaryToUpdate);
               }
            }
         }
      }

      /// <summary>
      /// Unpacks the event tuple into an AggregationUpdateAction and queues it, so the update is
      /// applied by the action queue rather than on the raising thread.
      /// </summary>
      internal void EnqueueAggregationUpdate(object sender, EventArgs<(string senderTxUuid, string senderTxCalledName, ConnectionMapping connections, bool isStandbyActiveOnTransmitter)> e)
      {
         var (senderTxUuid, senderTxCalledName, newConnections, isStandbyActiveOnTransmitter) = e.Value;
         var action = new AggregationUpdateAction(senderTxUuid, senderTxCalledName, newConnections, isStandbyActiveOnTransmitter);
         AddActionInQueue(action);
      }

      /// <summary>
      /// Runs only when the SV2 controller has no credentials yet. A missing file, or an IO,
      /// security or serialization error, is logged and ends the method without a login request.
      /// </summary>
      internal void VolatileAutomaticLogin()
      {
         if (!UnitAccess.Instance.SV2Controller.AreCredentialsSet)
         {
            Credentials restoredCredentials = null;

            try
            {
               // The file is deleted after any Restore call that returns, successful or not, so
               // stored credentials are consumed at most once.
               if (File.Exists(VolatileAutomaticLoginFile))
               {
                  if (!ProtectedFile.Restore(VolatileAutomaticLoginFile, out restoredCredentials))
                  {
                     Log.Warn(string.Format("{0}: Error restoring the user database from {1}.", nameof(VolatileAutomaticLogin), VolatileAutomaticLoginFile));
                  }

                  // Always delete the file.
                  File.Delete(VolatileAutomaticLoginFile);
               }
               else
               {
                  Log.Warn(string.Format("{0}: User data file '{1}' not found.", nameof(VolatileAutomaticLogin), VolatileAutomaticLoginFile));
                  return;
               }
            }
            catch (Exception e) when (e is IOException || e is SecurityException || e is SerializationException)
            {
               Log.Warn(string.Format("{0}: Error accessing the user database: {1}", nameof(VolatileAutomaticLogin), e));
               return;
            }

            // A failed restore leaves restoredCredentials null, and the null-conditional checks
            // send that case to the warning branch. Both user name and password must be non-blank
            // before a login is requested.
            if (!string.IsNullOrWhiteSpace(restoredCredentials?.UserName) &&
                 !string.IsNullOrWhiteSpace(restoredCredentials?.Password))
            {
               var eventArgs = new RemoteLoginRequestedEventArgs(restoredCredentials.UserName, restoredCredentials.Password);
               RemoteLoginRequested?.Invoke(this, eventArgs);
            }
            else
            {
               Log.Warn("AutomaticLogin: User database is null.");
            }
         }
      }

      /// <summary>
      /// Stop followed by Start restarts the inactivity interval from zero, then monitors are taken
      /// out of power saving. Each member may be null, for example after Dispose clears the timer.
      /// </summary>
      internal void ResetMonitorsPowerSaving()
      {
         inactivityTimer?.Stop();
         inactivityTimer?.Start();
         mediaController?.LeaveMonitorsPowerSaving();
      }

      /// <summary>
      /// A first connection goes through ConnectInternal, and any later one through SwitchInternal
      /// while currentConnection is set. Media is resumed only when the aggregate result converts
      /// to true. The lock keeps this from overlapping with Disconnect, Update, validation or
      /// Dispose.
      /// </summary>
      internal AggregateResult Connect(Connection connection)
      {
         using (new IntervalWatch(""))
         {
            lock (operationSyncLock)
            {
               AggregateResult result;
               if (currentConnection == null)
               {
                  result = ConnectInternal(connection);
               }
               else
               {
                  result = SwitchInternal(connection);
               }

               if (result)
               {
                  mediaController?.ResumeConnection();
               }

               return result;
            }
         }
      }

      /// <summary>
      /// All three flags are passed straight to DisconnectInternal, which runs under the same lock
      /// as the other connection operations.
      /// </summary>
      internal AggregateResult Disconnect(bool suspendConnection = false,
                                           bool userHasLoggedOut = false,
                                           bool fromFailSecure = false)
      {
         using (new IntervalWatch(""))
         {
            lock (operationSyncLock)
            {
               return DisconnectInternal(suspendConnection, userHasLoggedOut, fromFailSecure);
            }
         }
      }

      /// <summary>
      /// Applies a changed connection through UpdateInternal, serialized with the other connection
      /// operations by operationSyncLock.
      /// </summary>
      internal AggregateResult Update(Connection connection)
      {
         using (new IntervalWatch(""))
         {
            lock (operationSyncLock)
            { 
               return UpdateInternal(connection);
            }
         }
      }

      /// <summary>
      /// Runs the internal status check under operationSyncLock, so it sees a connection state that
      /// no concurrent connect or disconnect is half-way through changing.
      /// </summary>
      [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes", Justification = "<Pending>")]
      internal void ValidateConnectionStatus()
      {
         using (new IntervalWatch(""))
         {
            lock (operationSyncLock)
            {
               ValidateConnectionStatusInternal();
            }
         }
      }

      /// <summary>
      /// A new IPScanInfo replaces the old one rather than being mutated. InProgress and IsCanceled
      /// are carried over, while the counts and the local-time stamp are refreshed.
      /// </summary>
      internal void SetNetworkScanProgressInformation(int completedCount, int totalCount)
      {
         lock (receiverInformationSyncLock)
         {
            var ipScanInfo = receiverInformation.IPScanInfo;
            receiverInformation.IPScanInfo = new IPScanInfo(ipScanInfo.InProgress,
                                                             completedCount,
                                                             totalCount,
                                                             ipScanInfo.IsCanceled,
                                                             DateTime.Now);
         }

         SignalReceiverInfoChanged();
      }

      /// <summary>
      /// A negative count means keep the previous value. For example, (false, true) marks the scan
      /// canceled but keeps its counts, while (true, false, 0, 50) restarts it at 0 of 50.
      /// </summary>
      internal void SetNetworkScanStateInformation(bool inProgress, bool isCanceled, int completedCount = -1, int totalCount = -1)
      {
         lock (receiverInformationSyncLock)
         {
            var ipScanInfo = receiverInformation.IPScanInfo;
            var actualCompletedCount = completedCount >= 0 ? completedCount : ipScanInfo.CompletedCount;
            var actualTotalCount = totalCount >= 0 ? totalCount : ipScanInfo.TotalCount;
            receiverInformation.IPScanInfo = new IPScanInfo(inProgress, actualCompletedCount, actualTotalCount, isCanceled, DateTime.Now);
         }

         SignalReceiverInfoChanged();
      }
      
      /// <summary>
      /// Returns null for a blank address or a null stream id. Otherwise it issues an HTTPS GET to
      /// the transmitter with the logged-in user's credentials and a two-second timeout.
      /// </summary>
      internal ImageFileContent GetThumbnailFromTX(string transmitterAddress, StreamId id)
      {
         if (string.IsNullOrWhiteSpace(transmitterAddress) || id == null)
         {
            return null;
         }

         try
         {
            var request = new RetrieveThumbnailRequest
            {
               PortIndex = id.PortIndex,
            };

            var response = UnitAccess.Instance.SV2Controller.SendRequest(request, "GET", new Uri("https://" + transmitterAddress), loggedInUserCredentials, TimeSpan.FromSeconds(2d));
            return response.Thumbnail;
         }
         catch (Exception e) when (e is WebException || e is WebServiceException)
         {
            // Do not log those kind of failure
         }
         catch (Exception e)
         {
            Log.Warn($"Failed to retrieve TX thumbnail {id}", e);
         }

         return null;
      }

      /// <summary>
      /// Validates logType, runs the compression script and maps the file it reports to a
      /// web-relative path. Size and FilePath are filled only when the file exists.
      /// </summary>
      internal PackageDetails GeneratePackageLogsFile(string logType)
      {
         var packageDetails = new PackageDetails
         {
            LogType = logType,
         };

         // Allowing only letters and digits keeps separators, dots and spaces out of both the
         // script argument and the path built from logType. An empty value is rejected as well.
         if (string.IsNullOrEmpty(logType) || !logType.All(char.IsLetterOrDigit))
         {
            packageDetails.Result = new Result(ResultValue.InternalError, $"{nameof(GeneratePackageLogsFile)}", $"Unable to create {logType} package.");
            return packageDetails;
         }

         // The script's standard output is taken as the package file name, and an exit code of
         // zero means success.
         var result = DeviceHelper.ExecuteProcess("/usr/local/bin/compress_logs.sh", logType, ProcessStartType.WaitForExit, out var message, false, out var error);
         if (result == 0)
         {
            packageDetails.Result = new Result(ResultValue.Success, $"{logType} package creation");
            // Example: logType "logs" with output "pkg.tgz\n" gives
            // /usr/share/apache2/htdocs/files/logs/pkg.tgz on disk and /files/logs/pkg.tgz as
            // FilePath.
            var fileName = message.TrimEnd('\n');
            var filePath = Path.Combine("/usr/share/apache2/htdocs/files/", logType, fileName);
            var logsPackage = new FileInfo(filePath);

            if (logsPackage.Exists)
            {
               packageDetails.Size = logsPackage.Length;
               // Only "logs" maps to /files/logs/, and every other accepted type is exposed under
               // /files/audits/.
               if (logType == "logs")
               {
                  packageDetails.FilePath = Path.Combine("/files/logs/", fileName);
               }
               else
               {
                  packageDetails.FilePath = Path.Combine("/files/audits/", fileName);
               }
            }
            else
            {
               // Overwrites the Success result set earlier when the script succeeded but no file
               // is found.
               packageDetails.Result = new Result(ResultValue.InternalError, $"{logType} package creation", $" generation succeded but file doesn't exist");
            }
         }
         else
         {
            packageDetails.Result = new Result(ResultValue.InternalError, $"{nameof(GeneratePackageLogsFile)}", $"Unable to create {logType} package.");
         }

         return packageDetails;
      }

      internal void InformUserRebootDoneOnTx()
      {
         // Raises an informational dialog with a Close button, using localized title and
         // description strings.
         ShowMessageToUser?.Invoke(this, 
                                   new UserMessageDialogEventArgs(Gtk.MessageType.Info
                                                                , Gtk.ButtonsType.Close
                                                                , StringHelper.LoadString("RebootTransmitter_Title")
                                                                , StringHelper.LoadString("AutomaticRebootTxDescription")));
      }

      /// <summary>
      /// Builds a fresh RxStatistics on every call and stores it in the sample at the end.
      /// </summary>
      protected override void UpdateOtherStatistics(ref StatisticSample statistics)
      {
         var receiverStatistics = new RxStatistics();

         if (mediaController != null)
         {
            var pairedOutputsStatisticsByPortIndex = mediaController.GetPresentGroupsStatistics();

            if (pairedOutputsStatisticsByPortIndex != null)
            {
               foreach (var portIndexOutputStat in pairedOutputsStatisticsByPortIndex)
               {
                  // A region's statistics become the output-level entry when it is mapped to a
                  // virtual screen or is the only region on that output. For example, an output
                  // with one unmapped region still gets an entry. If several mapped regions share
                  // an output, the last one enumerated wins.
                  if (portIndexOutputStat.Value.isVirtualScreenMapped || pairedOutputsStatisticsByPortIndex.Keys.Count(k => k.OutputIndex == portIndexOutputStat.Key.OutputIndex) == 1)
                  {
                     receiverStatistics.OutputsStatisticsByPortIndex[portIndexOutputStat.Key.OutputIndex] = portIndexOutputStat.Value.outputStatistics;
                  }

                  receiverStatistics.OutputsStatisticsByRegion[portIndexOutputStat.Key] = new OutputRegionStatistics(portIndexOutputStat.Value.isVirtualScreenMapped, portIndexOutputStat.Value.outputStatistics);
               }
            }

            // The audio back-channel call returns the statistics object to use from here on, so
            // its result replaces the local reference.
            receiverStatistics = mediaController.GetAudioBackChannelStatistics(receiverStatistics);
         }

         // Latency and frame-skip maps are copied and then cleared, so each sample reports only
         // what was recorded since the previous call.
         lock (worstLatencyByPortIndexSyncLock)
         {
            foreach (var latency in worstLatencyByPortIndex)
            {
               receiverStatistics.LatencyByPortIndex.Add(latency.Key, latency.Value);
            }

            worstLatencyByPortIndex.Clear();
         }

         lock (frameSkipCountByPortIndexSyncLock)
         {
            foreach (var latency in frameSkipCountByPortIndex)
            {
               receiverStatistics.FrameSkipsByPortIndex.Add(latency.Key, latency.Value);
            }

            frameSkipCountByPortIndex.Clear();
         }

         // Each input and output port present in this sample gets a running glitch counter if it
         // has none, so the loops below cover every reported port.
         lock (AudioGlitchesStatisticsByPortIndexSyncLock)
         {
            foreach (var inputStat in receiverStatistics.InputsStatisticsByPortIndex)
            {
               if (!(CurrentInputsAudioGlitchesStatisticsByPortIndex?.ContainsKey(inputStat.Key) ?? false))
               {
                  CurrentInputsAudioGlitchesStatisticsByPortIndex[inputStat.Key] = new AudioGlitchesStatistics();
               }
            }
            foreach (var outputStat in receiverStatistics.OutputsStatisticsByRegion)
            {
               if (!(CurrentOutputsAudioGlitchesStatisticsByPortIndex?.ContainsKey(outputStat.Key.OutputIndex) ?? false))
               {
                  CurrentOutputsAudioGlitchesStatisticsByPortIndex[outputStat.Key.OutputIndex] = new AudioGlitchesStatistics();
               }
            }
            
            foreach (var currentInputStat in CurrentInputsAudioGlitchesStatisticsByPortIndex)
            {
               // The stored TimeRunningAudio is the Duration seen last time, and the difference is
               // added to the lifetime total. Example: stored 100, now 130 adds 30. When Duration
               // is lower than the stored value, as after a stream restart, the whole Duration is
               // added instead.
               if ((receiverStatistics?.InputsStatisticsByPortIndex?.TryGetValue(currentInputStat.Key, out var inputStat) ?? false)
                   && inputStat?.Audio != null)
               {
                  ulong runningAudioDuration = 0;
                  if (inputStat.Audio.Duration > currentInputStat.Value.TimeRunningAudio)
                  {
                     runningAudioDuration = inputStat.Audio.Duration - currentInputStat.Value.TimeRunningAudio;
                  }
                  else
                  {
                     runningAudioDuration = inputStat.Audio.Duration;
                  }

                  if (!GlobalInputsAudioGlitchesStatisticsByPortIndex.TryGetValue(currentInputStat.Key, out var globalStat))
                  {
                     globalStat = new AudioGlitchesStatistics();
                     GlobalInputsAudioGlitchesStatisticsByPortIndex[currentInputStat.Key] = globalStat;
                  }

                  globalStat.TimeRunningAudio += runningAudioDuration;
                  currentInputStat.Value.TimeRunningAudio = inputStat.Audio.Duration;

                  // The sample gets a deep clone, so later changes to the running counters do not
                  // alter statistics already reported.
                  inputStat.Audio.AudioGlitches = currentInputStat.Value.DeepClone() as AudioGlitchesStatistics;
               }
               else
               {
                  // A port with no input statistics or no audio in this sample has its counters
                  // zeroed. When audio reappears, the first delta is then its full Duration.
                  currentInputStat.Value.TimeRunningAudio = 0;
                  currentInputStat.Value.XrunGlitchCount = 0;
                  currentInputStat.Value.SamplesDroppedGlitchCount = 0;
                  currentInputStat.Value.TotalSamplesDroppedCount = 0;
               }
            }

            foreach (var currentOutputAudioGlitchStat in CurrentOutputsAudioGlitchesStatisticsByPortIndex)
            {
               // On each output, a region qualifies when it carries audio and is either the master
               // stream or the only region on that output.
               receiverStatistics?.OutputsStatisticsByRegion?.ForEach(x =>
               {
                  if ((x.Key.OutputIndex == currentOutputAudioGlitchStat.Key) &&
                      (x.Value.IsMasterStream ||
                      receiverStatistics?.OutputsStatisticsByRegion?.Keys.Count(k => k.OutputIndex == currentOutputAudioGlitchStat.Key) == 1) &&
                      (x.Value.Statistics?.Audio != null))
                  {
                     ulong runningAudioDuration = 0;
                     if (x.Value.Statistics.Audio.Duration > currentOutputAudioGlitchStat.Value.TimeRunningAudio)
                     {
                        runningAudioDuration = x.Value.Statistics.Audio.Duration - currentOutputAudioGlitchStat.Value.TimeRunningAudio;
                     }
                     else
                     {
                        runningAudioDuration = x.Value.Statistics.Audio.Duration;
                     }

                     if (!GlobalOutputsAudioGlitchesStatisticsByPortIndex.TryGetValue(currentOutputAudioGlitchStat.Key, out var globalStat))
                     {
                        globalStat = new AudioGlitchesStatistics();
                        GlobalOutputsAudioGlitchesStatisticsByPortIndex[currentOutputAudioGlitchStat.Key] = globalStat;
                     }

                     globalStat.TimeRunningAudio += runningAudioDuration;
                     currentOutputAudioGlitchStat.Value.TimeRunningAudio = x.Value.Statistics.Audio.Duration;

                     x.Value.Statistics.Audio.AudioGlitches = currentOutputAudioGlitchStat.Value.DeepClone() as AudioGlitchesStatistics;
                  }
                  else if (!(receiverStatistics?.OutputsStatisticsByRegion?.Any(r =>
                              (r.Key.OutputIndex == currentOutputAudioGlitchStat.Key) &&
                              (r.Value.IsMasterStream ||
                              receiverStatistics.OutputsStatisticsByRegion.Keys.Count(k => k.OutputIndex == currentOutputAudioGlitchStat.Key) == 1) &&
                              (r.Value.Statistics?.Audio != null)) ?? false))
                  {
                     currentOutputAudioGlitchStat.Value.TimeRunningAudio = 0;
                     currentOutputAudioGlitchStat.Value.XrunGlitchCount = 0;
                     currentOutputAudioGlitchStat.Value.SamplesDroppedGlitchCount = 0;
                     currentOutputAudioGlitchStat.Value.TotalSamplesDroppedCount = 0;
                  }
               });
            }

            // Lifetime totals are not cleared in this method, so every sample carries cumulative
            // per-port figures as independent deep copies.
            foreach(var audioInputGlitchesStat in GlobalInputsAudioGlitchesStatisticsByPortIndex)
            {
               statistics.CommonStatistics?.TotalAudioInputGlitchesStatisticsByPortIndex?.Add(audioInputGlitchesStat.Key, audioInputGlitchesStat.Value.DeepClone() as AudioGlitchesStatistics);
            }

            foreach (var audioOutputGlitchesStat in GlobalOutputsAudioGlitchesStatisticsByPortIndex)
            {
               statistics.CommonStatistics?.TotalAudioOutputGlitchesStatisticsByPortIndex?.Add(audioOutputGlitchesStat.Key, audioOutputGlitchesStat.Value.DeepClone() as AudioGlitchesStatistics);
            }
         }

         statistics.RxStatistics = receiverStatistics;
      }

      /// <summary>
      /// Repeated calls return at once through isDisposed. The managed teardown holds
      /// operationSyncLock, so it cannot run in the middle of a connect or disconnect.
      /// </summary>
      protected override void Dispose(bool disposing)
      {
         if (isDisposed) return;

         if (disposing)
         {
            lock (operationSyncLock)
            {
               // Event handlers are detached before the USB controller is disposed, so it cannot
               // call back into this receiver during teardown.
               if (UsbController != null)
               {
                  UsbController.HotKeyPressed -= OnUsbControllerHotKeyPressed;
                  UsbController.UsbDeviceChanged -= USBDeviceListChanged;
                  UsbController.UsbFocusChanged -= OnUsbFocusChanged;
                  UsbController.LinkedDisplayOutputByDigitizerIdChanged -= LinkedDisplayOutputByDigitizerIdChangedHandler;
                  UsbController.UsbWhitelistChanged -= UsbWhitelistChangedHandler;
                  UsbController.Dispose();
               }

               if (TransmitterMonitor != null)
               {
                  TransmitterMonitor.Dispose();
               }

               // The content key controller and media controller are only unsubscribed from here,
               // not disposed.
               if (ContentKeyController != null)
               {
                  ContentKeyController.ContentKeyStatusChanged -= ContentKeyController_ContentKeyStatusChangedHandler;
               }

               if (mediaController != null)
               {
                  mediaController.OSDVisibilityChanged -= OSDVisibilityChangedHandler;
               }

               if (LowLevelFrontEnd != null)
               {
                  LowLevelFrontEnd.InputSignalChanged -= LowLevelFrontEnd_InputSignalChangedHandler;
                  LowLevelFrontEnd.AnalogAoutCableDetected -= LowLevelFrontEnd_AnalogAoutCableDetectedHandler;
                  LowLevelFrontEnd.StoppedOnFailure -= LowLevelFrontEnd_StoppedOnFailureHandler;
                  LowLevelFrontEnd.FirstFrameIsReady -= LowLevelFrontEnd_FirstFrameReadyHandler;
                  LowLevelFrontEnd.MonitorHotPlugDetected -= LowLevelFrontEnd_MonitorHotPlugDetectedHandler;
                  LowLevelFrontEnd.LatencyStatisticsUpdated -= LowLevelFrontEnd_LatencyStatisticsUpdated;
                  LowLevelFrontEnd.AudioGlitchDetected -= LowLevelFrontEnd_AudioGlitchDetectedEventHandler;
                  LowLevelFrontEnd.FrameSkipped -= LowLevelFrontEnd_FrameSkippedHandler;
                  LowLevelFrontEnd.Dispose();
               }

               // Keep-alive instances are stopped before the network channels they may rely on are
               // disposed. Null entries in the channel map are skipped.
               keepAliveController.StopAllKeepAliveInstances();

               foreach (var netChannel in netChannelByUuid.Values)
               {
                  netChannel?.Dispose();
               }

               // Clearing the field after disposal makes the null-conditional timer calls in
               // ResetMonitorsPowerSaving do nothing from then on.
               if (inactivityTimer != null)
               {
                  inactivityTimer.Elapsed -= OnInactivityTimerElapsed;
                  inactivityTimer.Dispose();
                  inactivityTimer = null;
               }
            }
         }

         // The disposed flag is set before base.Dispose, and it is set even when disposing is
         // false.
         isDisposed = true;
         base.Dispose(disposing);
      }
   }
}
