/*
 * Wraps a compositor module. The constructor fills the create parameters with fixed defaults, and
 * Create builds the native module from them. SetExtendedParametersBeforeStart then sends
 * ExtendedParameters to the created module, so it must come after a successful Create.
 */
namespace Solnerel.Device.XDirect
{
	using System;

	using Solnerel.Types;

	using NLog;

	using Utilities.Device;

	/// <inheritdoc cref="IXPausable"/>
	/// <inheritdoc cref="IXModule"/>
	public class XCompositor : XModuleBase<NativeMethods.Xmsl_CompositorParam>, IXPausable
	{
		private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

		/// <summary>
		/// Kept apart from the create parameters and sent only by SetExtendedParametersBeforeStart;
		/// its type tag matches the header's module type.
		/// </summary>
		public NativeMethods.Xmsl_CompositorParamExTyped ExtendedParameters = new NativeMethods.Xmsl_CompositorParamExTyped
		{
			m_eType = NativeMethods.Xmsl_ModuleType.Compositor,
		};

		public XCompositor(XSession session)
			: base(session)
		{
			Parameters.m_oParamHdr.m_eType = NativeMethods.Xmsl_ModuleType.Compositor;
			// Alpha 255 with every colour channel at 0 gives an opaque black background.
			Parameters.m_oBkColor = new NativeMethods.Xmsl_ArgbPixel
			{
				Alpha = 255,
				Red = 0,
				Green = 0,
				Blue = 0,
			}; // argb + no alpha, ensure it's not left "dirty"
			Parameters.m_oPixFmt = NativeMethods.Xmsl_PixelFormat.XmslPixFmt_YUV444_8;
			// A numerator of 60 over a denominator of 1 is 60 frames per second, paired with a
			// 1920x1080 frame.
			Parameters.m_oFrameRate = new NativeMethods.Xmsl_FrameRate() { m_uiNumerator = 60, m_uiDenominator = 1 }; // ensure representable value
			Parameters.m_oFrameSize = new NativeMethods.Xmsl_Size(1920, 1080); // ensure valid size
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
		public LowLevelReturnCode SetExtendedParametersBeforeStart()
		{
			using (new IntervalWatch(this.ExtendedName, XSession.EnableTimingLogging))
			{
				// A missing module is logged and raised as InvalidOperationException here, whereas
				// the display module returns a code in the same case.
				if (!this.Exists)
				{
					var errorMessage = $"{LoggerPrefix} {ExtendedName}: Handle is 0 - module not created yet - unable to set extended parameters";
					Log.Error(errorMessage);
					throw new InvalidOperationException(errorMessage);
				}

				var result = NativeMethods.Xmsl_SetModuleParamEx(this.Handle, ref this.ExtendedParameters);
				// A failed native call is only logged as a warning, and its code is returned, so
				// callers must check the result.
				if (result == LowLevelReturnCode.Success)
				{
					Log.Info($"{LoggerPrefix} {this.ExtendedName} h{this.handle}: " +
						$"applying dynamic parameters [{this.ExtendedParameters}] succeeded");
				}
				else
				{
					Log.Warn($"{LoggerPrefix} {this.ExtendedName} h{this.handle}: " +
						$"applying dynamic parameters [{this.ExtendedParameters}] failed with return code {result}");
				}

				return result;
			}
		}
	}
}
