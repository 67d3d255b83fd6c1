/*
 * Runs an external profiling executable, in server or client mode, on a background thread and
 * reports the outcome through Changed. A start call checks for an existing process by name,
 * launches a worker thread and returns NoError at once, so its Result never reflects how the run
 * went. The worker raises InProgress first, then Stopped or Completed on success, or Fail. Stop
 * kills the process by name and raises Stopped. NetworkChangedHandler records the local address
 * used in the client-mode command line and queues a Stop.
 */
using AppAndDevice;
using Solnerel.Device.Interfaces;
using Solnerel.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Utilities.Device;
using Utilities.Internal.Shared;

namespace Solnerel.Device
{
    public class NetworkProfilerPseudoController : INetworkProfilerPseudoController
    {
        /* Fields */
        private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger(), "C:\\Jenkins\\jenkinssv2\\workspace\\QUALETRO-4.12.00\\QUALETRO_Build-W_Solnerel_AppLayer\\Solnerel.Device.Core\\NetworkProfilerPseudoController.cs");

        /// <summary>
        /// Serializes the running-process check and thread launch of both start methods with Stop;
        /// the worker threads run outside it.
        /// </summary>
        private readonly object syncLock = new object();

        private const string ProfilerName = "MatroxLinkProfiler";
        private const string ProfilerPath = "/usr/local/bin/";
        /// <summary>
        /// Written by NetworkChangedHandler. It stays null until the first network change, and a
        /// null value interpolates as empty text in the client command.
        /// </summary>
        private string latestIpAddress;

        /* Public Method */

        #region INetworkProfilerPseudoControllerClient

        public event EventHandler<EventArgs> Changed;

        public Result StartServerMode()
        {
            lock (syncLock)
            {
                // A second start is refused while a process with this name exists, and no event is
                // raised.
                if (DeviceHelper.GetProcessIdFromName(ProfilerName) != null)
                {
                    Log.Debug("Profiling tool is already running.", nameof(StartServerMode));
                    return new Result(ResultValue.Failled, nameof(StartServerMode), "Process already running.");
                }

                // Handlers of Changed run on this worker thread, not on the caller's.
                new Thread(() =>
                {
                    Changed?.Invoke(this, new EventArgs<NetworkProfilerState>(NetworkProfilerState.InProgress));

                    // One-shot timer: after 10.5 minutes it calls Stop, which kills the process so
                    // the blocking ExecuteProcess can return. Disposing it at the end of the using
                    // block cancels it once the run finishes.
                    using (new Timer(state =>
                    (state as NetworkProfilerPseudoController)?.Stop(), this, TimeSpan.FromMinutes(10.5), Timeout.InfiniteTimeSpan)) // Just in case the process doesn't time out
                    {
                        try
                        {
                            var executionResult = DeviceHelper.ExecuteProcess(System.IO.Path.Combine(ProfilerPath, ProfilerName), "-s robot", ProcessStartType.WaitForExit, out var output, true, out var error);
                            // Exit code 0 in server mode reports Stopped, not Completed. A nonzero
                            // code or an exception falls through to Fail.
                            if (executionResult == 0)
                            {
                                Changed?.Invoke(this, new EventArgs<NetworkProfilerState>(NetworkProfilerState.Stopped));
                                return;
                            }

                            Log.Error("Failure with network profiling test " + error, nameof(StartServerMode));
                        }
                        catch (Exception e)
                        {
                            Log.Error($"Failure with network profiling test {e}", nameof(StartServerMode));
                        }
                        Changed?.Invoke(this, new EventArgs<NetworkProfilerState>(NetworkProfilerState.Fail));
                    }

                })
                {
                    Name = "NetworkProfiling_ProcEvent",
                    IsBackground = true
                }.Start();

                return new Result(ResultValue.NoError, nameof(StartServerMode));  // Assume the process start correctly.
            }
        }

        public Result StartClientMode(string serverAddress, int maximumBandwidth)
        {
            lock (syncLock)
            {
                if (DeviceHelper.GetProcessIdFromName(ProfilerName) != null)
                {
                    Log.Debug("Profiling tool is already running.", nameof(StartClientMode));
                    return new Result(ResultValue.Failled, nameof(StartClientMode), "Process already running.");
                }

                // The address is validated before any thread starts, so a bad address fails
                // synchronously. The command line still uses the raw serverAddress string, not the
                // parsed value.
                var serverIpAddress = serverAddress.AsIPV4Address();
                if (serverIpAddress == null)
                {
                    var message = $"{serverAddress} is not a valid address";
                    Log.Error(message, nameof(StartClientMode));
                    return new Result(ResultValue.ParameterValueIsOutOfMinMaxRange, nameof(StartClientMode), message);
                }

                new Thread(() =>
                {
                    Changed?.Invoke(this, new EventArgs<NetworkProfilerState>(NetworkProfilerState.InProgress));

                    NetworkProfilerResults results = null;
                    try
                    {
                        // With maximumBandwidth 100, the arguments read "-s -c bandwidth 100 from
                        // <serverAddress> to <latestIpAddress> robot".
                        var executionResult = DeviceHelper.ExecuteProcess(System.IO.Path.Combine(ProfilerPath, ProfilerName), $"-s -c bandwidth {maximumBandwidth} from {serverAddress} to {latestIpAddress} robot", ProcessStartType.WaitForExit, out var output, true, out var error);
                        if (executionResult == 0)
                        {
                            // Only output that parses is saved and reported as Completed. Parse
                            // failure, a nonzero exit or an exception all end in Fail.
                            if (BandwidthTest.TryParse(output, out results))
                            {
                                FileManager.Instance.Save(results); // Save the results
                                Changed?.Invoke(this, new EventArgs<NetworkProfilerState>(NetworkProfilerState.Completed));
                                return;
                            }

                            Log.Error("Failed to parse output " + output, nameof(StartClientMode));
                        }
                        else
                        {
                            Log.Error("Failure with network profiling test " + error, nameof(StartClientMode));
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Error($"Failure with network profiling test {e}", nameof(StartClientMode));
                    }
                    Changed?.Invoke(this, new EventArgs<NetworkProfilerState>(NetworkProfilerState.Fail));

                })
                {
                    Name = "NetworkProfiling_ProcEvent",
                    IsBackground = true
                }.Start();

                return new Result(ResultValue.NoError, nameof(StartClientMode));  // Assume the process start correctly.
            }
        }

        public Result Stop()
        {
            lock (syncLock)
            {
                // Stopped is raised synchronously on the caller's thread, right after the kill.
                if (DeviceHelper.GetProcessIdFromName(ProfilerName) != null)
                {
                    DeviceHelper.KillProcessByName(ProfilerName);
                    Changed?.Invoke(this, new EventArgs<NetworkProfilerState>(NetworkProfilerState.Stopped));

                    return new Result(ResultValue.NoError, nameof(Stop));
                }

                // No event is raised when nothing is running.
                return new Result(ResultValue.Failled, nameof(Stop), "Process not running.");
            }
        }

        public void NetworkChangedHandler(object sender, EventArgs e)
        {
            // This direct cast throws if e is not EventArgs<CompleteEthernetInterface>.
            var info = ((EventArgs<CompleteEthernetInterface>)e).Value;

            // Null when there is no current interface.
            latestIpAddress = info.CurrentEthernetInterface?.GetIPAddressToUse();
            // Stop takes syncLock and kills the process. Queuing it keeps the event raiser from
            // blocking on either step.
            ThreadPool.QueueUserWorkItem(_ => Stop());  // Queue a stop to not block the event
        }


        #endregion
    }
}
