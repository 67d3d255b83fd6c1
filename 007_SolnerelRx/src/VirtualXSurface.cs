/*
 * Keeps one windowed X surface for on-screen drawing and takes it through its lifecycle. Create
 * builds the surface once at a 60/1 frame rate and reads back its frame size. Start and Stop
 * change its state only when it differs from the one requested. CaptureScreen writes the next
 * frame to a PNG with alpha, and Destroy disposes the surface. The surface field is shared by
 * every method, and until a Create succeeds the others only log and return an error code.
 */
using AppAndDevice;
using Solnerel.Device.XDirect;
using Solnerel.Types;
using static Solnerel.Device.NativeMethods;

namespace Solnerel.Rx
{
    /// <summary>
    /// OSD rendering inside a virtual X Surface.
    /// </summary>
    internal class VirtualXSurface : IVirtualXSurfaceConsumer
    {
        private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());
        private readonly string filenamePrefix;
        private XWindowSurface surface;
        private Xmsl_Size surfaceSize;

        /// <summary>
        /// Create an object managing an OSD virtual X surface
        /// </summary>
        public VirtualXSurface() : this("osd-screenshot") { }

        /// <summary>
        /// Create an object managing an OSD virtual X surface
        /// </summary>
        /// <param name="fileNamePrefix">Used to prefix the file names constructed for full screen capture</param>
        public VirtualXSurface(string fileNamePrefix)
        {
            this.filenamePrefix = fileNamePrefix;
        }

        /// <summary>
        /// Filled only by the frame info query after a successful Create; before that it holds the
        /// default size.
        /// </summary>
        public Xmsl_Size Size => surfaceSize;

        public IXModule Module => surface;

        /// <summary>
        /// Reflects only the DoShow flag, not whether the surface is started.
        /// </summary>
        public bool IsShown => DoShow;

        public bool IsStarted => surface.IsStarted;

        public bool DoShow { get; set; }

        public bool IsBorderVisible { get; set; }
        public bool IsBorderFullscreen { get; set; }

        internal LowLevelReturnCode Start()
        {
            if (surface is null)
            {
                Log.Error("Start requested on a null virtual surface");
                return LowLevelReturnCode.PARAMETER_ERROR;
            }
            // The using declaration disposes the watch when the method returns, so it spans the
            // remaining checks and the start call.
            using var interval = new Utilities.Device.IntervalWatch();
            if (!surface.Exists)
            {
                Log.Error("X surface not created");
                return LowLevelReturnCode.NOT_CREATED;
            }
            if (!surface.IsStarted)
            {
                return surface.Start(); // synch code: will also wait graph complete start
            }
            return LowLevelReturnCode.SUCCESS; // already started
        }

        internal LowLevelReturnCode Stop()
        {
            if (surface is null)
            {
                Log.Error("Stop requested on a null virtual surface");
                return LowLevelReturnCode.PARAMETER_ERROR;
            }
            using var interval = new Utilities.Device.IntervalWatch();
            if (!surface.Exists)
            {
                Log.Error("X surface not created");
                return LowLevelReturnCode.NOT_CREATED;
            }
            if (surface.IsStarted)
            {
                return surface.Stop();
            }
            return LowLevelReturnCode.SUCCESS; // already stopped
        }

        internal Result CaptureScreen(string captureFolder)
        {
            if (surface is null)
            {
                Log.Error("Capture requested on a null virtual surface");
                return new Result(ResultValue.ErrorResource, "CaptureScreen", "X surface is null.");
            }
            if (!surface.Exists)
            {
                Log.Error("X surface not created");
                return new LowLevelResult(LowLevelReturnCode.NOT_CREATED, "CaptureScreen", "Capture requested on surface not created.");
            }
            // Stays PARAMETER_ERROR when the surface is stopped, so a capture on a stopped surface
            // reports that code along with the message.
            LowLevelReturnCode ret = LowLevelReturnCode.PARAMETER_ERROR;
            string msg = string.Empty;
            if (surface.IsStarted)
            {
                // The folder is concatenated with no separator, so it must end with one. The
                // post-increment uses the old count: with folder "caps/" and count 12, the file is
                // "caps/osd-screenshot-2.png". Names cycle over ten suffixes, overwriting older
                // captures.
                var fileName = $"{captureFolder}{filenamePrefix}-{(captureCount++) % 10}.png";
                ret = Xmsl_WriteNextFrameToImageFile(surface.Handle, fileName, Xmsl_ImageFileFormat.Xmsl_IFF_Png_Avec_Alpha, false);
                msg = $"{surface.Name}: Capture done to {fileName}.";
            }
            else
            {
                msg = $"{surface.Name}: X Surface is stopped.";
            }
            return new LowLevelResult(ret, "CaptureScreen", msg);
        }

        /// <summary>
        /// Shared by all captures for the life of the object and never reset.
        /// </summary>
        uint captureCount = 0;

        internal LowLevelReturnCode Create(XSession session)
        {
            // Returns at once when a surface already exists, so repeated calls keep the first
            // surface.
            if (surface is not null)
            {
                return LowLevelReturnCode.SUCCESS;
            }
            surface = new XWindowSurface(session)
            {
                Name = "VirtualXSurface"
            };
            // Set before Create is called so the creation uses this frame rate.
            surface.Parameters.m_oFrameRate = new Xmsl_FrameRate(60, 1);

            // A failed Create releases the object and clears the field, so a retry creates anew.
            var ret = surface.Create();
            if (ret == LowLevelReturnCode.SUCCESS)
            {
                // The query's own return code is only logged. surfaceSize is written through the
                // out parameter and feeds Size.
                var infoRet = Xmsl_GetVideoFrameInfo(surface.Handle, out surfaceSize, out var frameRate, out var pixFormat);
                Log.Debug($"{nameof(Xmsl_GetVideoFrameInfo)} returned {infoRet}, frame size = {surfaceSize}, frame rate {frameRate} and pixel format {pixFormat}");
            }
            else
            {
                Destroy();
            }
            return ret;
        }

        internal void Destroy()
        {
            // After the first call the field is null, so further calls do nothing.
            if (surface is not null)
            {
                surface.Dispose();
                surface = null;
            }
        }
    }
}
