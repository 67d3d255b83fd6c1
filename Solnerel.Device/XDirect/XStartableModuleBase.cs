using Solnerel.Types;
using log4net;
using System;
using System.Diagnostics;
using System.Threading;

namespace Solnerel.Device.XDirect
{
    /// <summary>
    /// Base class for XDirect Modules that can be started and stopped
    /// </summary>
    public abstract class XStartableModuleBase<T> : XModuleBase<T>, IXStartable where T : struct
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(XStartableModuleBase<T>));

        private bool isDisposed;


        /// <summary>
        /// Initializes a new instance of the <see cref="XStartableModuleBase{T}" /> class.
        /// </summary>
        public XStartableModuleBase(XSession session) : base(session)
        {
        }


        /// <summary>
        /// Finalizes an instance of the <see cref="XStartableModuleBase{T}" /> class.
        /// </summary>
        ~XStartableModuleBase()
        {
            // The finalizer passes false, so it never calls Stop and leaves all cleanup to the
            // base class.
            Dispose(false);
        }


        /// <summary>
        /// Gets a value indicating whether this <see cref="XStartableModuleBase{T}"/> is started.
        /// </summary>
        /// <value><c>true</c> if started; otherwise, <c>false</c>.</value>
        public bool IsStarted { get; private set; }


        /// <summary>
        /// Gets a value indicating whether is module paused.
        /// </summary>
        /// <value><c>true</c> if paused; otherwise, <c>false</c>.</value>
        public bool IsPaused { get; private set; }


        /// <summary>
        /// Gets a value indicating whether this <see cref="XStartableModuleBase{T}"/> is started and not paused.
        /// </summary>
        /// <value><c>true</c> if started and not paused; otherwise, <c>false</c>.</value>
        public bool IsStartedNotPaused { get { return IsStarted && !IsPaused; } }

        
        /// <summary>
        /// Starts this instance.
        /// </summary>
        /// <remarks>LowLevel function</remarks>
        public LowLevelReturnCode Start(bool waitForData = false, CancellationToken cancelToken = default(CancellationToken))
        {
            Stopwatch callTimer = null;
            // Timing is decided once per call. The Stopwatch is created only when logging is on,
            // and the finally block checks it for null so that timing stays off when logging is
            // disabled.
            if (Extio3Device.EnableTimingLogging)
            {
                callTimer = new Stopwatch();
                Log.DebugFormat("[Timing] {0}.{1}({2}) | Begins...", "XStartableModuleBase", "Start", typeof(T).Name);
                callTimer.Start();
            }

            try
            {
                // Start fails fast before any native call when no module exists, unlike Stop and
                // Pause, which treat a zero handle as success.
                ThrowIfModuleNotCreated("Start");
                LowLevelReturnCode retCode = NativeMethods.Xmsl_StartSource(handle);

                if (retCode == LowLevelReturnCode.XI3_OK)
                {
                    Log.InfoFormat("[XDirect] {0} {1} #{2}: Xmsl_StartSource(h{3}) succeeded", GetType().Name, Name ?? XSession.DefaultModuleName, ID, handle);
                    // IsStarted is set only after the native start returns XI3_OK. A failed start
                    // leaves it false, so WaitForData is skipped and the error code is returned to
                    // the caller.
                    IsStarted = true;
                    if (waitForData)
                    {
                        // This wait runs inside the try, so its time is included in Start's timing
                        // log. Cancellation surfaces from Start as OperationCanceledException,
                        // with IsStarted already true.
                        WaitForData(cancelToken);
                    }
                }
                else
                {
                    Log.ErrorFormat("[XDirect] {0} {1} #{2}: Xmsl_StartSource(h{3}) failed with return code {4}", GetType().Name, Name ?? XSession.DefaultModuleName, ID, handle, retCode);
                }

                return retCode;
            }
            finally
            {
                if (callTimer != null)
                {
                    callTimer.Stop();
                    // ElapsedTicks / 10000 converts to milliseconds only if the Stopwatch
                    // frequency is 10,000,000 ticks per second. For example, 25,000 ticks is
                    // logged as 2.500ms; on hardware with another frequency the figure is scaled
                    // wrongly.
                    Log.DebugFormat("[Timing] {0}.{1}({2}) | Ends in {3:N3}ms", "XStartableModuleBase", "Start", typeof(T).Name, callTimer.ElapsedTicks / 10000d);
                }
            }
        }


        /// <summary>
        /// Wait for data.
        /// </summary>
        public void WaitForData(CancellationToken cancelToken)
        {
            Stopwatch callTimer = null;
            if (Extio3Device.EnableTimingLogging)
            {
                callTimer = new Stopwatch();
                Log.DebugFormat("[Timing] {0}.{1}({2}) | Begins...", "XStartableModuleBase", "WaitForData", typeof(T).Name);
                callTimer.Start();
            }

            try
            {
                if (!IsStarted)
                {
                    string message = string.Format("[XDirect] Module {0} {1} #{2} h{3} is not started - waiting is not allowed", GetType().Name, Name ?? XSession.DefaultModuleName, ID, handle);
                    Log.Error(message);
                    throw new InvalidOperationException(message);
                }

                // Waiting while paused is allowed but may never complete, because a paused module
                // only sees idle reports and its buffer count may not rise.
                if (IsPaused)
                {
                    Log.Warn(string.Format("[XDirect] Module {0} {1} #{2} h{3} is paused - waiting might take a long time", GetType().Name, Name ?? XSession.DefaultModuleName, ID, handle));
                }

                NativeMethods.Xmsl_ModuleStats ModuleStats = new NativeMethods.Xmsl_ModuleStats();
                // Polls the module's buffer count until it is non-zero. If Xmsl_GetModuleStats
                // returns anything other than XI3_OK, the loop ends and the method returns
                // normally, so a stats failure looks the same to the caller as data having
                // arrived.
                while (NativeMethods.Xmsl_GetModuleStats(handle, out ModuleStats) == LowLevelReturnCode.XI3_OK && ModuleStats.m_uiBufferCount == 0)
                {
                    // WaitOne(2) sleeps about 2 ms between polls, and it returns early only when
                    // the token is cancelled. A default token never signals, so the wait then
                    // lasts until data arrives or the stats call fails.
                    if (cancelToken.WaitHandle.WaitOne(2))
                    {
                        cancelToken.ThrowIfCancellationRequested();
                    }
                }
            }
            finally
            {
                if (callTimer != null)
                {
                    callTimer.Stop();
                    Log.DebugFormat("[Timing] {0}.{1}({2}) | Ends in {3:N3}ms", "XStartableModuleBase", "WaitForData", typeof(T).Name, callTimer.ElapsedTicks / 10000d);
                }
            }
        }


        /// <summary>
        /// Checks if data is available, returns immediately
        /// </summary>
        public bool CheckForData()
        {
            Stopwatch callTimer = null;
            if (Extio3Device.EnableTimingLogging)
            {
                callTimer = new Stopwatch();
                Log.DebugFormat("[Timing] {0}.{1}({2}) | Begins...", "XStartableModuleBase", "CheckForData", typeof(T).Name);
                callTimer.Start();
            }

            try
            {
                // Unlike WaitForData, this check does not throw. A module that is not started
                // simply reports no data.
                if (!IsStarted)
                {
                    string message = string.Format("[XDirect] Module {0} {1} #{2} h{3} is not started - no data can come out", GetType().Name, Name ?? XSession.DefaultModuleName, ID, handle);
                    Log.Warn(message);
                    return false;
                }

                if (IsPaused)
                {
                    Log.Warn(string.Format("[XDirect] Module {0} {1} #{2} h{3} is paused - no data can come out", GetType().Name, Name ?? XSession.DefaultModuleName, ID, handle));
                }

                NativeMethods.Xmsl_ModuleStats ModuleStats = new NativeMethods.Xmsl_ModuleStats();
                // A failed stats call reads as "no data" rather than as an error.
                return (NativeMethods.Xmsl_GetModuleStats(handle, out ModuleStats) == LowLevelReturnCode.XI3_OK && ModuleStats.m_uiBufferCount > 0);
            }
            finally
            {
                if (callTimer != null)
                {
                    callTimer.Stop();
                    Log.DebugFormat("[Timing] {0}.{1}({2}) | Ends in {3:N3}ms", "XStartableModuleBase", "CheckForData", typeof(T).Name, callTimer.ElapsedTicks / 10000d);
                }
            }
        }


        /// <summary>
        /// Wait for audio data.
        /// </summary>
        public void WaitForAudioData(CancellationToken cancelToken)
        {
            Stopwatch callTimer = null;
            if (Extio3Device.EnableTimingLogging)
            {
                callTimer = new Stopwatch();
                Log.DebugFormat("[Timing] {0}.{1}({2}) | Begins...", "XStartableModuleBase", "WaitForAudioData", typeof(T).Name);
                callTimer.Start();
            }

            try
            {
                if (!IsStarted)
                {
                    string message = string.Format("[XDirect] Module {0} {1} #{2} h{3} is not started - waiting is not allowed", GetType().Name, Name ?? XSession.DefaultModuleName, ID, handle);
                    Log.Error(message);
                    throw new InvalidOperationException(message);
                }

                if (IsPaused)
                {
                    Log.Warn(string.Format("[XDirect] Module {0} {1} #{2} h{3} is paused - waiting might take a long time", GetType().Name, Name ?? XSession.DefaultModuleName, ID, handle));
                }

                NativeMethods.Xmsl_ModuleStatsEx ModuleStats = new NativeMethods.Xmsl_ModuleStatsEx();
                NativeMethods.Xmsl_ModuleStatsEx TypeSpecificStats = new NativeMethods.Xmsl_ModuleStatsEx();
                // The audio variant reads the buffer count from the type-specific stats (the
                // second ref argument), not from the general module stats. A stats failure ends
                // the loop the same way as in WaitForData.
                while (NativeMethods.Xmsl_GetModuleStatsEx(handle, out ModuleStats, out TypeSpecificStats) == LowLevelReturnCode.XI3_OK && TypeSpecificStats.m_uiBufferCount == 0)
                {
                    if (cancelToken.WaitHandle.WaitOne(2))
                    {
                        cancelToken.ThrowIfCancellationRequested();
                    }
                }
            }
            finally
            {
                if (callTimer != null)
                {
                    callTimer.Stop();
                    Log.DebugFormat("[Timing] {0}.{1}({2}) | Ends in {3:N3}ms", "XStartableModuleBase", "WaitForAudioData", typeof(T).Name, callTimer.ElapsedTicks / 10000d);
                }
            }
        }
        
        
        /// <summary>
        /// Checks if data is available, returns immediately
        /// </summary>
        public bool CheckForAudioData()
        {
            Stopwatch callTimer = null;
            if (Extio3Device.EnableTimingLogging)
            {
                callTimer = new Stopwatch();
                Log.DebugFormat("[Timing] {0}.{1}({2}) | Begins...", "XStartableModuleBase", "CheckForAudioData", typeof(T).Name);
                callTimer.Start();
            }

            try
            {
                if (!IsStarted)
                {
                    string message = string.Format("[XDirect] Module {0} {1} #{2} h{3} is not started - no data can come out", GetType().Name, Name ?? XSession.DefaultModuleName, ID, handle);
                    Log.Warn(message);
                    return false;
                }

                if (IsPaused)
                {
                    Log.Warn(string.Format("[XDirect] Module {0} {1} #{2} h{3} is paused - no data can come out", GetType().Name, Name ?? XSession.DefaultModuleName, ID, handle));
                }

                NativeMethods.Xmsl_ModuleStatsEx ModuleStats = new NativeMethods.Xmsl_ModuleStatsEx();
                NativeMethods.Xmsl_ModuleStatsEx TypeSpecificStats = new NativeMethods.Xmsl_ModuleStatsEx();
                return (NativeMethods.Xmsl_GetModuleStatsEx(handle, out ModuleStats, out TypeSpecificStats) == LowLevelReturnCode.XI3_OK && TypeSpecificStats.m_uiBufferCount > 0);
            }
            finally
            {
                if (callTimer != null)
                {
                    callTimer.Stop();
                    Log.DebugFormat("[Timing] {0}.{1}({2}) | Ends in {3:N3}ms", "XStartableModuleBase", "CheckForAudioData", typeof(T).Name, callTimer.ElapsedTicks / 10000d);
                }
            }
        }


        /// <summary>
        /// Stops this instance.
        /// </summary>
        /// <remarks>LowLevel function</remarks>
        public LowLevelReturnCode Stop()
        {
            Stopwatch callTimer = null;
            if (Extio3Device.EnableTimingLogging)
            {
                callTimer = new Stopwatch();
                Log.DebugFormat("[Timing] {0}.{1}({2}) | Begins...", "XStartableModuleBase", "Stop", typeof(T).Name);
                callTimer.Start();
            }

            try
            {
                // A zero handle means no native module exists, so there is nothing to stop and the
                // call counts as success. Dispose and Stop can therefore run on a module that was
                // never created, or whose handle is already zero.
                if (handle == 0)
                {
                    return LowLevelReturnCode.XI3_OK;
                }

                LowLevelReturnCode retCode = NativeMethods.Xmsl_StopSource(handle);
                if (retCode == LowLevelReturnCode.XI3_OK)
                {
                    Log.InfoFormat("[XDirect] {0} {1} #{2}: Xmsl_StopSource(h{3}) succeeded", GetType().Name, Name ?? XSession.DefaultModuleName, ID, handle);
                    IsStarted = false;

                    if (IsPaused)
                    {
                        // The pause is cleared on the native side after a successful stop, so a
                        // later Start begins unpaused. The return code of this call is not kept,
                        // so Stop returns the result of the stop itself.
                        NativeMethods.Xmsl_PauseModule(handle, false);
                        // Don't check result, it's OK to ignore error_not_active, error_busy, pause is cleared anyway

                        IsPaused = false;
                    }
                }
                else
                {
                    Log.ErrorFormat("[XDirect] {0} {1} #{2}: Xmsl_StopSource(h{3}) failed with return code {4}", GetType().Name, Name ?? XSession.DefaultModuleName, ID, handle, retCode);
                }

                return retCode;
            }
            finally
            {
                if (callTimer != null)
                {
                    callTimer.Stop();
                    Log.DebugFormat("[Timing] {0}.{1}({2}) | Ends in {3:N3}ms", "XStartableModuleBase", "Stop", typeof(T).Name, callTimer.ElapsedTicks / 10000d);
                }
            }
        }


        /// <summary>
        /// Pauses the source.
        /// </summary>
        /// <param name="enable">Enable or Disable pause</param>
        /// <remarks>Put a module in the pause state. When enabled this state causes the processing flow to pause data handling between the module
        /// and the module processing input and output. Instead of transitions of handled elements, the module only sees idle reports. Calling this
        /// function while the module is not active (stopped), not locked or when busy has no effect on the behavior of the module and the result
        /// code will be XI3_ERROR_NOT_ACTIVE or XI3_ERROR_BUSY. Calling this function while the module is active, not locked or busy will
        /// yield result code XI3_OK.</remarks>
        public LowLevelReturnCode Pause(bool enable)
        {
            Stopwatch callTimer = null;
            if (Extio3Device.EnableTimingLogging)
            {
                callTimer = new Stopwatch();
                Log.DebugFormat("[Timing] {0}.{1}({2}) | Begins...", "XStartableModuleBase", "Pause", typeof(T).Name);
                callTimer.Start();
            }

            try
            {
                // A zero handle makes Pause a silent no-op that returns XI3_OK, and it skips the
                // not-started check below. The check therefore throws only when a native module
                // exists.
                if (handle == 0)
                {
                    return LowLevelReturnCode.XI3_OK;
                }

                // The native call would only report XI3_ERROR_NOT_ACTIVE here, so pausing a module
                // this object considers stopped is rejected as a caller error instead.
                if (!IsStarted)
                {
                    string message = string.Format("[XDirect] Module {0} {1} #{2} h{3} is not started - pausing is not allowed", GetType().Name, Name ?? XSession.DefaultModuleName, ID, handle);
                    Log.Error(message);
                    throw new InvalidOperationException(message);
                }

                LowLevelReturnCode retCode = NativeMethods.Xmsl_PauseModule(handle, enable);
                if (retCode == LowLevelReturnCode.XI3_OK)
                {
                    Log.InfoFormat("[XDirect] {0} {1} #{2}: Xmsl_PauseModule(h{3}) succeeded", GetType().Name, Name ?? XSession.DefaultModuleName, ID, handle);
                    // IsPaused changes only on XI3_OK. On XI3_ERROR_NOT_ACTIVE or XI3_ERROR_BUSY
                    // the module's state is unchanged, so the flag keeps its previous value.
                    IsPaused = enable;
                }
                else
                {
                    Log.ErrorFormat("[XDirect] {0} {1} #{2}: Xmsl_PauseModule(h{3}) failed with return code {4}", GetType().Name, Name ?? XSession.DefaultModuleName, ID, handle, retCode);
                }

                return retCode;
            }
            finally
            {
                if (callTimer != null)
                {
                    callTimer.Stop();
                    Log.DebugFormat("[Timing] {0}.{1}({2}) | Ends in {3:N3}ms", "XStartableModuleBase", "Pause", typeof(T).Name, callTimer.ElapsedTicks / 10000d);
                }
            }
        }


        /// <summary>
        /// Stops without notifying the module
        /// </summary>
        /// <remarks>For removing a module from the session, self stop, inter-module streams removed and module is already destroyed</remarks>
        public void MarkAsStopped()
        {
            // Only the managed flags are cleared and no native call is made. This is meant for
            // cases where the native module is already stopped or destroyed.
            IsStarted = false;
            IsPaused = false;
        }


        /// <summary>
        /// Destroys the specified Xdirect module
        /// </summary>
        public override LowLevelReturnCode Destroy()
        {
            LowLevelReturnCode result = base.Destroy();
            // The flags are cleared only when the native destroy succeeds. A failed destroy leaves
            // the started and paused state as it was.
            if (result == LowLevelReturnCode.XI3_OK)
            {
                MarkAsStopped();
            }

            return result;
        }


        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public override void Dispose()
        {
            Dispose(true);
        }


        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        /// <param name="disposing">True when explicitly disposing</param>
        protected override void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                // Stop is called only on explicit disposal. From the finalizer, the native module
                // is left to the base class's own cleanup.
                if (disposing)
                {
                    // Stop logs and returns its error code, which is ignored here. Disposal
                    // continues to the base class even if the stop failed.
                    if (IsStarted)
                    {
                        Stop();
                    }
                }

                base.Dispose(disposing);
                // The flag is set after base disposal, so an exception thrown by the base class
                // lets a later Dispose try again.
                isDisposed = true;
            }
        }
    }
}
