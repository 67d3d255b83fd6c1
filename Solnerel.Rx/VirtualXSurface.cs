/*
 * Wraps one XWindowSurface created against an XSession. Create builds the surface once at a 60/1
 * frame rate and reads back its frame size, disposing it again if creation fails. Start and Stop
 * act only when the surface's started state needs to change, and CaptureScreen writes the next
 * frame to a PNG file while the surface runs. Destroy disposes the surface, so a later Create
 * builds a fresh one.
 */
namespace Solnerel.Rx
{
    using System;

    using Solnerel.Device;
    using Solnerel.Device.XDirect;
    using Solnerel.Rx;
    using Solnerel.Types;

    using NLog;

    using Utilities.Device;
    using AppAndDevice;

    using Device = Solnerel.Device;

    /// <summary>
    /// Provides encapsulation of a single display video surface through xmsl.
    /// </summary>
    internal class VirtualXSurface : IVirtualXSurfaceConsumer
    {
        #region Fields

        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        private XWindowSurface surface = null;

        /// <summary>
        /// Filled by Create from Xmsl_GetVideoFrameInfo; it keeps its default value until Create
        /// succeeds.
        /// </summary>
        private NativeMethods.Xmsl_Size surfaceSize;

        private String filenamePrefix;

        /// <summary>
        /// Used modulo 10 in capture file names.
        /// </summary>
        private UInt32 captureCount = 0;
        #endregion

        public VirtualXSurface()
            : this("screenshot")
        {
        }

        public VirtualXSurface(String fileNamePrefix)
        {
            this.filenamePrefix = fileNamePrefix;
        }

        #region Properties

        /// <summary>
        /// This surface's frame size.
        /// </summary>
        public NativeMethods.Xmsl_Size Size
        {
            get
            {
                return surfaceSize;
            }
        }

        /// <summary>
        /// Access to the Xmsl surface's module wrapper.
        /// </summary>
        public IXModule Module
        {
            get
            {
                return surface;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the surface is or is not shown.
        /// </summary>
        public bool IsShown
        {
            get
            {
                return DoShow;
            }
        }

        /// <summary>
        /// Gets a value indicating whether or not the surface is started.
        /// </summary>
        public bool IsStarted
        {
            get
            {
                // Reads the surface with no null check, so it needs a surface from Create.
                return surface.IsStarted;
            }
        }


        public bool DoShow { get; set; }
        #endregion

        #region Internal methods

        internal LowLevelReturnCode Start()
        {
            // Without an earlier Create, or after Destroy, Start logs the problem and returns
            // Error instead of throwing; Stop does the same.
            if (surface == null)
            {
                Log.Error("Start requested on a null virtual surface");
                return LowLevelReturnCode.Error;
            }

            // A surface that is already started returns Success without surface.Start being called
            // again; Stop does the mirror image.
            using (new Utilities.Device.IntervalWatch())
            {
                // Only start if it isn't started.
                return surface.IsStarted ? LowLevelReturnCode.Success : surface.Start();
            }
        }

        internal LowLevelReturnCode Stop()
        {
            if (surface == null)
            {
                Log.Error("Stop requested on a null virtual surface");
                return LowLevelReturnCode.Error;
            }

            using (new Utilities.Device.IntervalWatch())
            {
                // Only stop if it is running.
                return surface.IsStarted ? surface.Stop() : LowLevelReturnCode.Success;
            }
        }


        internal Types.Result CaptureScreen(string captureFolder)
        {
            LowLevelReturnCode captureResult = LowLevelReturnCode.Error;

            // A missing or stopped surface skips the capture, and the result carries Error.
            if (this.surface?.IsStarted ?? false)
            {
                // captureFolder is joined with no separator, so it needs a trailing one. The
                // counter post-increments, so names cycle from -0 to -9 and older files are
                // overwritten: with prefix "screenshot" and captureCount 12 the file is
                // screenshot-2.png and the counter becomes 13.
                String filepath = $"{captureFolder}{this.filenamePrefix}-{this.captureCount++ % 10}.png";

                captureResult = NativeMethods.Xmsl_WriteNextFrameToImageFile(
                    this.surface.Handle,
                    filepath,
                    NativeMethods.Xmsl_ImageFileFormat.Png,
                    false);
            }

            return new Types.LowLevelResult(captureResult, nameof(this.CaptureScreen));
        }

        internal LowLevelReturnCode Create(XSession session)
        {
            // An existing surface is kept as it is; the frame size is not read again.
            if (this.surface != null)
            {
                return LowLevelReturnCode.Success;
            }
            this.surface = new XWindowSurface(session);
            this.surface.Name = $"VirtualXSurface";
            
            this.surface.Parameters.m_oFrameRate = new NativeMethods.Xmsl_FrameRate(60, 1);

            // Creates it.
            var result = this.surface.Create();

            if (result == LowLevelReturnCode.Success)
            {
                // This query's return code is only logged. Create's result depends only on the
                // surface Create call.
                LowLevelReturnCode surfaceSizeReturnCode = NativeMethods.Xmsl_GetVideoFrameInfo(
                    this.surface.Handle,
                    out this.surfaceSize,
                    out NativeMethods.Xmsl_FrameRate surfaceFrameRate,
                    out NativeMethods.Xmsl_PixelFormat surfaceInputPixelFormat);

                Log.Debug($"{nameof(NativeMethods.Xmsl_GetVideoFrameInfo)} returned {surfaceSizeReturnCode}, frame size = {this.surfaceSize}");
            }

            // A failed creation disposes the half-built surface and clears the field, so Create
            // can be called again.
            if (result != LowLevelReturnCode.Success)
            {
                this.Destroy();
            }

            return result;
        }

        internal void Destroy()
        {
            if (this.surface != null)
            {
                this.surface.Dispose();
                // Clearing the field makes a repeated Destroy do nothing, and Start, Stop and
                // CaptureScreen then treat the surface as missing.
                this.surface = null;
            }
        }
        #endregion
    }
}
