/*
 * Saves a frame from a native video source module to an image file at a set time period and
 * notifies the caller after each save. Start checks its arguments and reads the source frame size
 * and rate. It then creates an external destination module whose next-buffer callback is a managed
 * delegate, requests a first frame write and links the source to it with a frame divisor derived
 * from the period. Each delivered buffer queues thread-pool work that, once no frame write is
 * waiting, reports the finished image and requests the next write. isGrabbing, guarded by
 * isGrabbingLock, is shared between Start and that work; Stop and Dispose destroy the module.
 */
using System;
using System.Threading;
using Solnerel.ServiceInterface;
using Solnerel.Types;
using Utilities.Device;

namespace Solnerel.Device
{
    /// <summary>
    /// Periodic snapshot
    /// </summary>
    public class PeriodicSnapshot : IDisposable
    {
        /// <summary>
        /// New image callback
        /// </summary>
        public delegate void NewImageCallBack();

        #region NLog
        private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());
        #endregion

        /// <summary>
        /// Start
        /// </summary>
        public Result Start(IntPtr sessionHandle, UInt64 sourceModuleHandle, string imageFilePath, NativeMethods.Xmsl_ImageFileFormat imageFileFormat, NativeMethods.Xmsl_Size snapshotSize, TimeSpan timePeriod, NewImageCallBack newImageCallback)
        {
            // Zero handles, a null callback and any image format other than PNG or JPEG are
            // rejected before any native call.
            if (sessionHandle == IntPtr.Zero || sourceModuleHandle == 0 || (imageFileFormat != NativeMethods.Xmsl_ImageFileFormat.XmslImgFmt_PNG && imageFileFormat != NativeMethods.Xmsl_ImageFileFormat.XmslImgFmt_JPEG) || timePeriod.Milliseconds < 0 || newImageCallback == null)
                return new Result(ResultValue.ERR_ARGUMENT_ERROR, "Start");

            // These are kept in fields because the buffer callback re-requests a file write with
            // the same path and format.
            filePath = imageFilePath;
            fileFormat = imageFileFormat;
            this.newImageCallback = newImageCallback;

            NativeMethods.Xmsl_Size sourceFrameSize;
            NativeMethods.Xmsl_FrameRate frameRate;
            NativeMethods.Xmsl_PixelFormat nativePixelFormat;
            NativeMethods.Xmsl_ScaleType scaleType = NativeMethods.Xmsl_ScaleType.XmslScType_LetterBox;
            NativeMethods.Xmsl_Size outputFrameSize = snapshotSize;
            // The source size feeds the output-size derivation below, and the frame rate feeds the
            // frame divisor.
            LowLevelReturnCode llrc = NativeMethods.Xmsl_GetVideoFrameInfo(sourceModuleHandle, out sourceFrameSize, out frameRate, out nativePixelFormat);
            if (llrc == LowLevelReturnCode.MSG_SUCCESS)
            {
                // The delegate is held in a field so the garbage collector cannot collect it while
                // native code still holds it as a callback.
                lowLevelCallbackDelegate = LowLevelNextBufferCallback;

                // With both sizes zero the source size is used and the scale type stays letterbox.
                if (outputFrameSize.m_uiWidth == 0 && outputFrameSize.m_uiHeight == 0)
                {
                    outputFrameSize = sourceFrameSize;
                }
                else if (outputFrameSize.m_uiWidth == 0)
                {
                    // Width is rounded up to keep the source aspect ratio, e.g. source 1920x1080
                    // at height 100 gives (192000 + 1079) / 1080 = 178, and is at least 1.
                    uint w = (outputFrameSize.m_uiHeight * sourceFrameSize.m_uiWidth + sourceFrameSize.m_uiHeight - 1) / sourceFrameSize.m_uiHeight;
                    outputFrameSize.m_uiWidth = Math.Max(w, 1);
                    scaleType = NativeMethods.Xmsl_ScaleType.XmslScType_Fit;
                }
                else if (outputFrameSize.m_uiHeight == 0)
                {
                    // Height is rounded up the same way, e.g. source 1920x1080 at width 100 gives
                    // (108000 + 1919) / 1920 = 57.
                    uint h = (outputFrameSize.m_uiWidth * sourceFrameSize.m_uiHeight + sourceFrameSize.m_uiWidth - 1) / sourceFrameSize.m_uiWidth;
                    outputFrameSize.m_uiHeight = Math.Max(h, 1);
                    scaleType = NativeMethods.Xmsl_ScaleType.XmslScType_Fit;
                }

                # region Param
                // The destination takes ARGB 8-bit, Bt709 frames at the source frame rate and the
                // chosen output size.
                NativeMethods.Xmsl_ExternalParam dstParam = new NativeMethods.Xmsl_ExternalParam
                {
                    m_oParamHdr = { m_eType = NativeMethods.Xmsl_ModuleType.Dst_External, m_pvPrivateData = IntPtr.Zero },
                    m_oFrameRate = frameRate,
                    m_oFrameSize = outputFrameSize,
                    m_oPixelFormatAndColorSpace = NativeMethods.CombinePixelFormatAndColorSpace(NativeMethods.Xmsl_PixelFormat.XmslPixFmt_ARGB_8, NativeMethods.Xmsl_ColorSpace.XmslColSpace_Bt709),
                    m_pfnNextBufferCb = lowLevelCallbackDelegate
                };
                llrc = NativeMethods.Xmsl_CreateModule(sessionHandle, ref dstParam, out externalModuleHandle);
                #endregion
            }

            if (llrc == LowLevelReturnCode.MSG_SUCCESS)
            {
                // isGrabbing becomes true only if the native side accepted the write request; on
                // failure the link is never made.
                llrc = NativeMethods.Xmsl_WriteNextFrameToImageFile(externalModuleHandle, filePath, fileFormat, false);
                lock (isGrabbingLock)
                {
                    isGrabbing = llrc == LowLevelReturnCode.MSG_SUCCESS;
                }
            }

            if (llrc == LowLevelReturnCode.MSG_SUCCESS)
            {
                // time period [msec] to frame count
                UInt64 modlinkFpsDivisor = (UInt64)timePeriod.TotalMilliseconds * frameRate.m_uiNumerator / (frameRate.m_uiDenominator * 1000);

                # region Pin-Pin link settings
                // The period is turned into a frame count, e.g. 2000 ms at 30000/1001 fps gives
                // 60000000 / 1001000 = 59, so one frame in 59 is passed; a period shorter than one
                // frame gives 0, raised to 1.
                NativeMethods.Xmsl_ModLinkVideoParam videoModLinkParam = new NativeMethods.Xmsl_ModLinkVideoParam
                {
                    m_oHdr = { m_eType = NativeMethods.Xmsl_MediaType.XmslMediaType_Video },
                    m_uiActiveParams = NativeMethods.ModLinkVideoActiveParams.m_bScaleType | NativeMethods.ModLinkVideoActiveParams.m_bFpsDivisor,
                    m_eScaleType = scaleType,
                    m_uiFpsDivisor = Math.Max(1, (uint)modlinkFpsDivisor)
                };
                llrc = NativeMethods.Xmsl_ConnectModule(sourceModuleHandle, externalModuleHandle, 0, ref videoModLinkParam, IntPtr.Zero);
                #endregion
            }

            // The result is OK only when every native step succeeded; a module created before a
            // later failure stays until Stop.
            Log.Info(string.Format("PeriodicSnapshot: Start({0}, {1}, {2}, {3}, {4}) returned {5}.", sourceModuleHandle, imageFilePath, imageFileFormat, outputFrameSize, timePeriod, llrc));
            return new Result(llrc == LowLevelReturnCode.MSG_SUCCESS ? ResultValue.OK : ResultValue.NG, "Start");
        }

        public void Stop()
        {
            // A zero handle means no module exists, and resetting it makes repeated calls to Stop
            // do nothing.
            if (externalModuleHandle != 0)
            {
                _ = NativeMethods.Xmsl_DestroyModule(externalModuleHandle); // If this module had connected, the connector links would destroyed here.
                externalModuleHandle = 0;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// isDisposed ensures Stop runs at most once through Dispose.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                if (disposing)
                {
                    Stop();
                }

                isDisposed = true;
            }
        }

        /// <summary>
        /// Called by native code for each buffer; a zero buffer or end of stream queues no work,
        /// and the buffer handle is always returned unchanged.
        /// </summary>
        private IntPtr LowLevelNextBufferCallback(IntPtr pvUserData, IntPtr hBuffer, IntPtr puiTsUsec, bool bEos)
        {
            if (hBuffer != IntPtr.Zero && bEos == false)
            {
                ThreadPool.QueueUserWorkItem(obj =>
                {
                    // A nonzero waiting count means the last requested write has not finished, so
                    // this buffer triggers nothing.
                    if (NativeMethods.Xmsl_GetWriteFrameWaitingCount(externalModuleHandle) == 0)
                    {
                        // 残りのキューが無ければ NewImageCallback 呼んで、次 (Periodic) のキューストック
                        lock (isGrabbingLock)
                        {
                            // The flag is set only after an accepted write request, so the
                            // callback fires once per requested image before the next write is
                            // requested under the same lock.
                            if (isGrabbing)
                            {
                                newImageCallback();
                                isGrabbing = false;
                            }

                            LowLevelReturnCode llrc = NativeMethods.Xmsl_WriteNextFrameToImageFile(externalModuleHandle, filePath, fileFormat, false);
                            isGrabbing = llrc == LowLevelReturnCode.MSG_SUCCESS;
                        }
                    }
                    else
                    {
                        Log.Info("PeriodicSnapshot: Previous snapshot not completed yet. Skip buffer...");
                    }
                });
            }

            return hBuffer;
        }

        /// <summary>
        /// Zero means no external module exists.
        /// </summary>
        private ulong externalModuleHandle = 0;
        private string filePath;
        private NativeMethods.Xmsl_ImageFileFormat fileFormat = NativeMethods.Xmsl_ImageFileFormat.XmslImgFmt_Unknown;
        private NativeMethods.Xmsl_NextBufferCb lowLevelCallbackDelegate;
        private NewImageCallBack newImageCallback;
        private readonly object isGrabbingLock = new object();
        /// <summary>
        /// True while an accepted write request has not yet been reported.
        /// </summary>
        private bool isGrabbing;
        private bool isDisposed;
    }
}
