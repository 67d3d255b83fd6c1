/*
 * Manages two drawing surfaces that paint the border edges: a horizontal strip 8192 wide by
 * Thickness high and a vertical strip Thickness wide by 8192 high, both at a 15/1 frame rate.
 * Create builds the horizontal surface first and then the vertical one, clearing both fields if
 * the second fails. Start follows the same order and stops the horizontal surface again if the
 * vertical one will not start. Stop and Destroy act on each surface. SetColor fills each surface
 * entirely with one solid colour and flushes it, and it needs both surfaces to exist.
 */
using AppAndDevice;
using Solnerel.Device.XDirect;
using Solnerel.Types;
using static Solnerel.Device.NativeMethods;

namespace Solnerel.Rx
{
    /// <summary>
    /// An object to manage the border surfaces behind the video
    /// </summary>
    public class QuadrantBorderSurfaces : IQuadrantBorderSurfaces
    {
        private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());
        /// <summary>
        /// Fixed at 3 and used as the short side of both strips.
        /// </summary>
        public int Thickness { get; } = 3;
        private XDrawing verticalSurface;
        private XDrawing horizontalSurface;

        public IXModule VerticalSurface => verticalSurface;

        public IXModule HorizontalSurface => horizontalSurface;

        /// <summary>
        /// False whenever either surface is null, so it is true only when both exist and both are
        /// started.
        /// </summary>
        public bool IsStarted => (horizontalSurface?.IsStarted ?? false) && (verticalSurface?.IsStarted ?? false);

        internal LowLevelReturnCode Create(XSession session)
        {
            // Both surfaces must already exist to skip creation. The failure paths below clear the
            // fields, so a later call builds the pair again.
            if (horizontalSurface is not null && verticalSurface is not null)
            {
                return LowLevelReturnCode.SUCCESS;
            }
            horizontalSurface = new XDrawing(session)
            {
                Name = "BorderHorizontalEdge"
            };
            // With Thickness 3 this gives an 8192 by 3 strip, set before Create so the creation
            // uses it.
            horizontalSurface.Parameters.m_oFrameSize = new Xmsl_Size(8192u, (uint)Thickness);
            horizontalSurface.Parameters.m_oFrameRate = new Xmsl_FrameRate(15, 1);
            var ret = horizontalSurface.Create();
            if (ret != LowLevelReturnCode.SUCCESS)
            {
                // Clearing the field means IsStarted reports false and the next Create starts over
                // with the horizontal surface.
                horizontalSurface = null;
                Log.Error($"Creation of horizontal surface returned {ret}");
                return ret;
            }

            verticalSurface = new XDrawing(session)
            {
                Name = "BorderVerticalEdge"
            };
            verticalSurface.Parameters.m_oFrameSize = new Xmsl_Size((uint)Thickness, 8192u);
            verticalSurface.Parameters.m_oFrameRate = new Xmsl_FrameRate(15, 1);
            ret = verticalSurface.Create();
            if (ret != LowLevelReturnCode.SUCCESS)
            {
                horizontalSurface.Destroy(); // If it happens, there will me a mismatch when connecting the entry, if it does not happen, some entries are wasted
                horizontalSurface = null;
                verticalSurface = null;
                Log.Error($"Creation of vertical surface returned {ret}");
            }
            return ret;
        }

        internal void Destroy()
        {
            horizontalSurface?.Dispose();
            horizontalSurface = null;
            verticalSurface?.Dispose();
            verticalSurface = null;
        }

        /// <summary>
        /// Start the border entries in the xsession
        /// </summary>
        /// <returns></returns>
        internal LowLevelReturnCode Start()
        {
            if (horizontalSurface == null)
            {
                Log.Error("Start requested on a null horizontal surface");
                return LowLevelReturnCode.PARAMETER_ERROR;
            }
            if (verticalSurface == null)
            {
                Log.Error("Start requested on a null vertical surface");
                return LowLevelReturnCode.PARAMETER_ERROR;
            }
            if (!horizontalSurface.Exists)
            {
                Log.Error("Horizontal surface not created");
                return LowLevelReturnCode.NOT_CREATED;
            }
            if (!verticalSurface.Exists)
            {
                Log.Error("Vertical surface not created");
                return LowLevelReturnCode.NOT_CREATED;
            }
            using var interval = new Utilities.Device.IntervalWatch();
            // The vertical surface is only handled when the horizontal one was stopped; an already
            // started horizontal surface returns success straight away.
            if (!horizontalSurface.IsStarted)
            {
                var ret = horizontalSurface.Start();
                if (ret == LowLevelReturnCode.SUCCESS)
                {
                    if (!verticalSurface.IsStarted)
                    {
                        ret = verticalSurface.Start();
                        if (ret != LowLevelReturnCode.SUCCESS)
                        {
                            // Stopping the horizontal surface again keeps both edges stopped
                            // together when the vertical one fails.
                            horizontalSurface.Stop();
                            Log.Error($"Fail to start the vertical surface {ret}");
                        }
                    }
                }
                else
                {
                    Log.Error($"Fail to start the horizontal surface {ret}");
                }
                return ret;
            }
            return LowLevelReturnCode.SUCCESS; // already started
        }

        /// <summary>
        /// Stop the border entries in the xsession
        /// </summary>
        /// <returns></returns>
        internal LowLevelReturnCode Stop()
        {
            if (horizontalSurface == null)
            {
                Log.Error("Stop requested on a null horizontal surface");
                return LowLevelReturnCode.PARAMETER_ERROR;
            }
            if (verticalSurface == null)
            {
                Log.Error("Stop requested on a null vertical surface");
                return LowLevelReturnCode.PARAMETER_ERROR;
            }
            if (!horizontalSurface.Exists)
            {
                Log.Error("Stop Horizontal surface not created");
                return LowLevelReturnCode.NOT_CREATED;
            }
            if (!verticalSurface.Exists)
            {
                Log.Error("Stop Vertical surface not created");
                return LowLevelReturnCode.NOT_CREATED;
            }
            using var interval = new Utilities.Device.IntervalWatch();
            // The return codes of the individual Stop calls are not checked. Once the existence
            // checks pass, the method returns SUCCESS.
            if (horizontalSurface.IsStarted)
            {
                horizontalSurface.Stop();
            }
            if (verticalSurface.IsStarted)
            {
                verticalSurface.Stop();
            }
            return LowLevelReturnCode.SUCCESS;
        }

        internal LowLevelReturnCode SetColor(ArgbPixel borderColor)
        {
            // A null surface and one that was never created both give NOT_CAPTURING.
            if (!(horizontalSurface?.Exists ?? false))
            {
                Log.Error("Horizontal surface don't exist.");
                return LowLevelReturnCode.NOT_CAPTURING;
            }
            if (!(verticalSurface?.Exists ?? false))
            {
                Log.Error("Vertical surface don't exist.");
                return LowLevelReturnCode.NOT_CAPTURING;
            }

            // Only red, green and blue are copied; the alpha member keeps its default value.
            Xmsl_ArgbPixel px = new() { Red = borderColor.Red, Green = borderColor.Green, Blue = borderColor.Blue };

            // Only the size is set, so the rectangle spans the surface's full frame size from the
            // default position. For the horizontal strip that is 8192 by 3.
            Xmsl_Rect rect = new() { m_oSize = this.horizontalSurface.Parameters.m_oFrameSize };
            var ret = this.horizontalSurface.DrawSolidRectangle(ref rect, ref px);
            // A flush follows only a successful draw. A failed draw is skipped silently, and the
            // vertical surface is still painted.
            if (ret == LowLevelReturnCode.SUCCESS)
            {
                horizontalSurface.Flush();
            }
            rect = new() { m_oSize = this.verticalSurface.Parameters.m_oFrameSize };
            ret = this.verticalSurface.DrawSolidRectangle(ref rect, ref px);
            if (ret == LowLevelReturnCode.SUCCESS)
            {
                verticalSurface.Flush();
            }
            // Returns SUCCESS whatever the two draws returned.
            return LowLevelReturnCode.SUCCESS;
        }
    }
}
