/*
 * Wraps a drawing source module that renders picture files, solid rectangles and text into its
 * frame. The constructor sets the module type, a 1x1 frame and 60 frames per second, and Create
 * builds the native module. The drawing calls pass the module handle to the native library and
 * return its code unchanged; Flush is a separate call. GetPictureFileDimension is static and needs
 * no module. Each call is wrapped in an IntervalWatch tied to the session's timing switch.
 */
namespace Solnerel.Device.XDirect
{
	using System;
	using System.IO;

	using Solnerel.Types;

	using NLog;

	using Utilities.Device;

	/// <inheritdoc cref="IXStartable" />
	/// <inheritdoc cref="IXModule" />
	public class XDrawing : XModuleBase<NativeMethods.Xmsl_DrawingParam>, IXStartable
	{
		private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

		public XDrawing(XSession session)
			: base(session)
		{
			this.Parameters.m_oParamHdr.m_eType = NativeMethods.Xmsl_ModuleType.Src_Drawing;
			// The default geometry is a 1x1 frame at 60 frames per second (60 over 1).
			this.Parameters.m_oFrameSize = new NativeMethods.Xmsl_Size(1, 1);
			this.Parameters.m_oFrameRate = new NativeMethods.Xmsl_FrameRate() { m_uiNumerator = 60, m_uiDenominator = 1 };
		}

		/// <summary>
		/// Gets the size of the picture stored in the file指定したファイルのサイズを取得する
		/// </summary>
		/// <param name="filePath">パス</param>
		/// <returns>サイズ</returns>
		public static Size GetPictureFileDimension(string filePath)
		{
			using (new IntervalWatch("filePath=" + filePath, XSession.EnableTimingLogging))
			{
				// File.Exists is checked first, so the native size query runs only for an existing
				// path; a missing file or a non-success code both yield a default Size instead of
				// an error.
				if (File.Exists(filePath) && NativeMethods.Xmsl_GetPictureFileSize(filePath, out var nativeSize) == LowLevelReturnCode.Success)
				{
					return nativeSize.ToManaged();
				}
				else
				{
					return new Size();
				}
			}
		}

		public override LowLevelReturnCode Create()
		{
			using (new IntervalWatch(this.ExtendedName, XSession.EnableTimingLogging))
			{
				var result = NativeMethods.Xmsl_CreateModule(this.Session.Handle, ref this.Parameters, out this.handle);
				this.LogOutcomeOfCreateModule(result);
				return result;
			}
		}

		/// <summary>
		/// Overload for managed rectangles: any of the three bounds may be null, and a null one is
		/// sent as IntPtr.Zero so the native call gets no rectangle for that argument.
		/// </summary>
		public LowLevelReturnCode DrawImageFromFile(
			string filePath,
			Rectangle sourceBounds,
			Rectangle destBounds,
			Rectangle clipBounds,
			NativeMethods.Xmsl_ScaleType scaling,
			bool useSourceTransparency)
		{
			using (new IntervalWatch(
				$"{this.ExtendedName}" +
				$",{" "}{nameof(filePath)}={filePath}, {nameof(sourceBounds)}={sourceBounds}, {nameof(destBounds)}={destBounds}," +
				$"{" "}{nameof(clipBounds)}={clipBounds}, {nameof(scaling)}={scaling}, {nameof(useSourceTransparency)}={useSourceTransparency}",
				XSession.EnableTimingLogging))
			{
				LowLevelReturnCode result;
				// The nested branches cover all eight null and non-null combinations, because a
				// ref argument cannot be null. For example, source and clip set but dest null
				// takes the inner else branch and calls with ref source, IntPtr.Zero and ref clip.
				if (sourceBounds != null)
				{
					var nativeInRect = sourceBounds.ToNative();
					if (destBounds != null)
					{
						var nativeOutRect = destBounds.ToNative();
						if (clipBounds != null)
						{
							var nativeClipRect = clipBounds.ToNative();
							result = NativeMethods.Xmsl_DrawPictureFile(this.handle, filePath, ref nativeInRect, ref nativeOutRect, ref nativeClipRect, scaling, useSourceTransparency);
						}
						else
						{
							result = NativeMethods.Xmsl_DrawPictureFile(this.handle, filePath, ref nativeInRect, ref nativeOutRect, IntPtr.Zero, scaling, useSourceTransparency);
						}
					}
					else
					{
						if (clipBounds != null)
						{
							var nativeClipRect = clipBounds.ToNative();
							result = NativeMethods.Xmsl_DrawPictureFile(this.handle, filePath, ref nativeInRect, IntPtr.Zero, ref nativeClipRect, scaling, useSourceTransparency);
						}
						else
						{
							result = NativeMethods.Xmsl_DrawPictureFile(this.handle, filePath, ref nativeInRect, IntPtr.Zero, IntPtr.Zero, scaling, useSourceTransparency);
						}
					}
				}
				else
				{
					if (destBounds != null)
					{
						var nativeOutRect = destBounds.ToNative();
						if (clipBounds != null)
						{
							var nativeClipRect = clipBounds.ToNative();
							result = NativeMethods.Xmsl_DrawPictureFile(this.handle, filePath, IntPtr.Zero, ref nativeOutRect, ref nativeClipRect, scaling, useSourceTransparency);
						}
						else
						{
							result = NativeMethods.Xmsl_DrawPictureFile(this.handle, filePath, IntPtr.Zero, ref nativeOutRect, IntPtr.Zero, scaling, useSourceTransparency);
						}
					}
					else
					{
						if (clipBounds != null)
						{
							var nativeClipRect = clipBounds.ToNative();
							result = NativeMethods.Xmsl_DrawPictureFile(this.handle, filePath, IntPtr.Zero, IntPtr.Zero, ref nativeClipRect, scaling, useSourceTransparency);
						}
						else
						{
							result = NativeMethods.Xmsl_DrawPictureFile(this.handle, filePath, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, scaling, useSourceTransparency);
						}
					}
				}

				return result;
			}
		}

		/// <summary>
		/// Overload for native rectangles: all three are required and passed by reference as given,
		/// with no conversion or null handling.
		/// </summary>
		public LowLevelReturnCode DrawImageFromFile(
			string filePath,
			ref NativeMethods.Xmsl_Rect sourceBounds,
			ref NativeMethods.Xmsl_Rect destBounds,
			ref NativeMethods.Xmsl_Rect clipBounds,
			NativeMethods.Xmsl_ScaleType scaling,
			bool useSourceTransparency)
		{
			using (new IntervalWatch(
				$"{this.ExtendedName}" +
				$",{" "}{nameof(filePath)}={filePath}, {nameof(sourceBounds)}={sourceBounds}, {nameof(destBounds)}={destBounds}," +
				$"{" "}{nameof(clipBounds)}={clipBounds}, {nameof(scaling)}={scaling}, {nameof(useSourceTransparency)}={useSourceTransparency}",
				XSession.EnableTimingLogging))
			{
				return NativeMethods.Xmsl_DrawPictureFile(this.handle, filePath, ref sourceBounds, ref destBounds, ref clipBounds, scaling, useSourceTransparency);
			}
		}

		#region drawing stuff

		/// <summary>
		/// Rectangle and colour go to the native call by reference, and its code is returned
		/// without logging.
		/// </summary>
		public LowLevelReturnCode DrawSolidRectangle(ref NativeMethods.Xmsl_Rect rect, ref NativeMethods.Xmsl_ArgbPixel color)
		{
			using (new IntervalWatch(
				$"{this.ExtendedName}" +
				$",{" "}{nameof(rect)}={rect}, {nameof(color)}={color}",
				XSession.EnableTimingLogging))
			{
				return NativeMethods.Xmsl_DrawSolidRectangle(this.handle, ref rect, ref color);
			}
		}

		/// <summary>
		/// The clip rectangle is required here, unlike the managed-rectangle picture overload.
		/// </summary>
		public LowLevelReturnCode DrawText(string text, uint fontHeightPixels, ref NativeMethods.Xmsl_Pos position, ref NativeMethods.Xmsl_ArgbPixel color, ref NativeMethods.Xmsl_Rect clipRect, bool doTransparency)
		{
			using (new IntervalWatch(
				$"{this.ExtendedName}" +
				$",{" "}{nameof(text)}={text}, {nameof(fontHeightPixels)}={fontHeightPixels}, {nameof(position)}={position}," +
				$"{" "}{nameof(color)}={color}, {nameof(clipRect)}={clipRect}, {nameof(doTransparency)}={doTransparency}",
				XSession.EnableTimingLogging))
			{
				// Besides the timing entry, each call is logged at debug level with every
				// argument, including the full text.
				Log.Debug($"Xmsl_DrawText(handle={this.handle}, text={text}, fontHeightPixels={fontHeightPixels}, " +
					$"ref position={position}, ref color={color}, ref clipRect={clipRect}, doTransparency={doTransparency})");
				return NativeMethods.Xmsl_DrawText(this.handle, text, fontHeightPixels, ref position, ref color, ref clipRect, doTransparency);
			}
		}

		#endregion

		#region video frame drawing

		/// <summary>
		/// Passes the module handle to the native flush call; none of the drawing methods here
		/// calls it themselves.
		/// </summary>
		public LowLevelReturnCode Flush()
		{
			using (new IntervalWatch(this.ExtendedName, XSession.EnableTimingLogging))
			{
				return NativeMethods.Xmsl_FlushDrawing(this.Handle);
			}
		}

		/// <summary>
		/// Measures text without drawing it: size, origin and advance for the given font height
		/// come back as out values from the native call.
		/// </summary>
		public LowLevelReturnCode GetTextSize(string text, uint fontHeightPixels, out NativeMethods.Xmsl_Size size, out NativeMethods.Xmsl_Pos origin, out NativeMethods.Xmsl_Pos advance)
		{
			using (new IntervalWatch(
				$"{this.ExtendedName}" +
				$",{" "}{nameof(text)}={text}, {nameof(fontHeightPixels)}={fontHeightPixels}",
				XSession.EnableTimingLogging))
			{
				return NativeMethods.Xmsl_GetTextSize(this.Handle, text, fontHeightPixels, out size, out origin, out advance);
			}
		}

		#endregion
	}
}
