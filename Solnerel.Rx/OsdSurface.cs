/*
 * Wraps an X window surface that renders the on-screen display. Create builds the surface,
 * requests 60/1 frames per second and reads back its frame size. Start and Stop toggle the surface
 * only when its state differs, and both return ErrCode_Fail while no surface exists. CaptureOSD
 * writes the next frame to a PNG under a rotating file name. Destroy disposes the surface so that
 * a later Create can build a fresh one.
 */
using System;
using Solnerel.Types;
using Solnerel.Device.XDirect;
using log4net;
using Solnerel.Device;
using System.IO;

namespace Solnerel.Rx
{
	internal class OsdSurface : IOsdSurfaceConsumer
	{
		static readonly Utilities.Device.Log4NetExt Log = new Utilities.Device.Log4NetExt (LogManager.GetLogger(typeof(OsdSurface)));
		const string CaptureFolder = "/tmp/previews/";

		XWindowSurface surface;
		Solnerel.Device.NativeMethods.Xmsl_Size surfaceSize;
		string filenamePrefix;

		/// <summary>
		/// Captures use this counter modulo 10, so file names cycle through ten slots. The twelfth
		/// capture, at count 11, writes suffix 1.
		/// </summary>
		uint captureCount;

		public OsdSurface() : this ("osd-screenshot")
		{
		}

		public OsdSurface (string fileNamePrefix)
		{
			// Directory.CreateDirectory throws if the folder cannot be made, which fails
			// construction.
			if (!Directory.Exists (CaptureFolder)) {
				Directory.CreateDirectory (CaptureFolder);
			}
			this.filenamePrefix = fileNamePrefix;
		}

		/// <summary>
		/// This stays at its default value until a successful Create fills it from
		/// Xmsl_GetVideoFrameInfo.
		/// </summary>
		public Solnerel.Device.NativeMethods.Xmsl_Size Size
		{
			get
			{
				return this.surfaceSize;
			}
		}

		public IXModule Module
		{
			get
			{
				return this.surface;
			}
		}

		/// <summary>
		/// This dereferences the surface, so it throws before Create or after Destroy.
		/// </summary>
		public bool IsStarted
		{
			get
			{
				return this.surface.IsStarted;
			}
		}

		public bool DoShow
		{
			get;
			set;
		}

		internal LowLevelReturnCode Start()
		{
			using (var watch = new Utilities.Device.IntervalWatch ())
			{
				if (null == this.surface)
				{
					Log.Error (String.Format ("{0} null OSD surface", "Start"));

					return LowLevelReturnCode.ErrCode_Fail;
				}

				// An already-started surface counts as success, so repeated Start calls are
				// harmless.
				if (false == this.surface.IsStarted)
				{
					return this.surface.Start();
				}

				return LowLevelReturnCode.ErrCode_Success;
			}
		}

		internal LowLevelReturnCode Stop()
		{
			using (var watch = new Utilities.Device.IntervalWatch ())
			{
				if (null == this.surface)
				{
					Log.Error ("null OSD surface");

					return LowLevelReturnCode.ErrCode_Fail;
				}

				if (true == this.surface.IsStarted)
				{
					return this.surface.Stop ();
				}

				return LowLevelReturnCode.ErrCode_Success;
			}
		}

		internal Result CaptureOSD()
		{
			LowLevelReturnCode result = LowLevelReturnCode.ErrCode_Fail;

			// With no surface, or a stopped one, the result stays ErrCode_Fail and the counter
			// does not advance.
			if (this.surface?.IsStarted ?? false)
			{
				string fileName = String.Format("{0}{1}-{2}.png", CaptureFolder, this.filenamePrefix, captureCount++ % 10);
				result = Solnerel.Device.NativeMethods.Xmsl_WriteNextFrameToImageFile (this.surface.Handle, fileName, Solnerel.Device.NativeMethods.Xmsl_ImageFileFormat.Xmsl_ImageFileFormat_PNG, false);
			}

			return new LowLevelResult (result, "CaptureOSD");
		}


		internal LowLevelReturnCode Create (XSession session)
		{
			// An existing surface counts as success even if it is stopped, and the frame rate is
			// not reapplied.
			if ( this.surface != null)
				return LowLevelReturnCode.ErrCode_Success;

			this.surface = new XWindowSurface (session) { Name = String.Format("OsdSurface")};
			// The frame rate is set on Parameters before surface.Create runs.
			this.surface.Parameters.m_oFrameRate = new Solnerel.Device.NativeMethods.Xmsl_FrameRate (60, 1);

			LowLevelReturnCode result = this.surface.Create ();

			if (LowLevelReturnCode.ErrCode_Success == result)
			{
				Solnerel.Device.NativeMethods.Xmsl_FrameRate frameRate;
				Solnerel.Device.NativeMethods.Xmsl_PixelFormat pixelForMat;

				// funcResult is only logged. If it fails, Create still returns the surface's
				// success code.
				LowLevelReturnCode funcResult = Solnerel.Device.NativeMethods.Xmsl_GetVideoFrameInfo (this.surface.Handle, out this.surfaceSize, out frameRate, out pixelForMat);
				Log.Debug (String.Format ("{0} returned {1}, frame size = {2}", "Xmsl_GetVideoFrameInfo", funcResult, this.surfaceSize));
			}
			else
			{
				// Clearing the field on failure lets a later Create call try again.
				this.surface.Dispose ();
				this.surface = null;
			}


			return result;
		}

		internal void Destroy ()
		{
			// A second call finds null and does nothing. surfaceSize keeps its last value.
			if (this.surface != null)
			{
				this.surface.Dispose ();
				this.surface = null;
			}
		}
	}
}
