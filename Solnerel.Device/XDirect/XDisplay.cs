/*
 * Wraps a display output module on a given port. The constructor fills the create parameters, and
 * Create builds the native module and records the video parameters actually in effect. After
 * Create, SetExtendedParametersBeforeStart sends the extended parameters, which enable auto
 * resync. GetNearestVideoParam asks the native library which video parameters best match a
 * possibly incomplete mode: the static form needs only a session, and the instance form checks its
 * own module first and then delegates with its port.
 */
namespace Solnerel.Device.XDirect
{
	using System;

	using Solnerel.Types;

	using NLog;

	using Utilities.Device;

	/// <inheritdoc cref="IXDisplayInfo"/>
	/// <inheritdoc cref="IXModule"/>
	public class XDisplay : XModuleBase<NativeMethods.Xmsl_DisplayParam>, IXDisplayInfo
	{
		private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

		/// <summary>
		/// Set by Create, from m_oVideoParams when forcing is on, otherwise read back from the
		/// module; if that read fails, the property keeps its previous value.
		/// </summary>
		public NativeMethods.Xmsl_VideoParameters EffectiveVideoParameters { get; private set; }

		/// <summary>
		/// Only the auto resync flag is marked active in m_uiActiveParams.
		/// </summary>
		public NativeMethods.Xmsl_DisplayParamExTyped ExtendedParameters = new NativeMethods.Xmsl_DisplayParamExTyped()
		{
			m_eType = NativeMethods.Xmsl_ModuleType.Dst_Display,
			m_oDisplayParamEx = new NativeMethods.Xmsl_DisplayParamEx()
			{
				m_uiActiveParams = NativeMethods.DisplayExActiveParams.m_bAutoResync,
			},
		};

		public XDisplay(XSession session, int portIndex) 
			: base(session)
		{
			Parameters.m_oParamHdr.m_eType = NativeMethods.Xmsl_ModuleType.Dst_Display;
			Parameters.m_uiPortIndex = (uint)portIndex;
			// With this false, Create reads the effective mode back from the module instead of
			// copying m_oVideoParams.
			Parameters.m_bForceVideoParams = false;
			Parameters.m_bFullRgbYuvBt709 = true;
			Parameters.m_eInPixelFormat = NativeMethods.Xmsl_PixelFormat.XmslPixFmt_YUV422_8;
			Parameters.m_eOutPixelFormat = NativeMethods.Xmsl_PixelFormat.Unknown;
		}

		/// <summary>
		/// Static, so it can be called without a display module; a null session and a zero session
		/// handle both give ModuleNotCreatedError with default parameters instead of an exception.
		/// </summary>
		public static LowLevelReturnCode GetNearestVideoParam(XSession session, int portIndex, ref NativeMethods.Xmsl_VideoMode videoMode, out NativeMethods.Xmsl_VideoParameters videoParameters)
		{
			var sessionHandle = session?.Handle ?? IntPtr.Zero;
			if (sessionHandle == IntPtr.Zero)
			{
				var message = $"{LoggerPrefix} XDisplay: Session handle is 0 - unable to get the nearest video parameters";
				Log.Error(message);

				videoParameters = default(NativeMethods.Xmsl_VideoParameters);
				return LowLevelReturnCode.ModuleNotCreatedError;
			}

			// The output is identified by display type and port index; a negative portIndex wraps
			// when cast to uint, for example -1 becomes 4294967295.
			var oOut = new NativeMethods.Xmsl_VoutId
			{
				m_eVoutType = NativeMethods.Xmsl_VoutType.XmslVoutType_Display,
				m_uiVoutIndex = (uint)portIndex,
			};
			return NativeMethods.Xmsl_GetNearestVideoParam(sessionHandle, ref oOut, ref videoMode, out videoParameters);
		}

		public override LowLevelReturnCode Create()
		{
			using (new IntervalWatch(this.ExtendedName, XSession.EnableTimingLogging))
			{
				var result = NativeMethods.Xmsl_CreateModule(this.Session.Handle, ref this.Parameters, out this.handle);
				this.LogOutcomeOfCreateModule(result);
				// The effective parameters are resolved after the create call without checking its
				// result, and the create code is what gets returned.
				if (this.Parameters.m_bForceVideoParams)
				{
					this.EffectiveVideoParameters = this.Parameters.m_oVideoParams;
				}
				else
				{
					var tempRetCode = this.GetDisplayVideoParameters(out var videoParameters);
					if (tempRetCode == LowLevelReturnCode.Success)
					{
						this.EffectiveVideoParameters = videoParameters;
					}
					else
					{
						Log.Warn($"GetDisplayVideoParameters failed with a return code {tempRetCode}");
					}
				}

				return result;
			}
		}
		public LowLevelReturnCode SetExtendedParametersBeforeStart()
		{
			using (new IntervalWatch(this.ExtendedName, XSession.EnableTimingLogging))
			{
				// Returns ModuleNotCreatedError with a warning instead of throwing as the
				// compositor does.
				if (!this.Exists)
				{
					Log.Warn($"{LoggerPrefix} {this.ExtendedName}: Handle is 0 - module not created yet - unable to set extended parameters");
					return LowLevelReturnCode.ModuleNotCreatedError;
				}

				var result = NativeMethods.Xmsl_SetModuleParamEx(this.Handle, ref this.ExtendedParameters);
				if (result == LowLevelReturnCode.Success)
				{
					Log.Info($"{LoggerPrefix} {this.ExtendedName} h{this.handle}: " +
						$"applying dynamic parameters [{this.ExtendedParameters}] through {nameof(NativeMethods.Xmsl_SetModuleParamEx)} succeeded");
				}
				else
				{
					Log.Warn($"{LoggerPrefix} {this.ExtendedName} h{this.handle}: " +
						$"applying dynamic parameters [{this.ExtendedParameters}] through {nameof(NativeMethods.Xmsl_SetModuleParamEx)} " +
						$"failed with return code {result}");
				}

				return result;
			}
		}

		/// <summary>
		/// Computes the nearest video parameters for a given (possibly incomplete) video mode
		/// </summary>
		/// <remarks>Xmsl_GetNearestVideoParam in SVI API v1.x</remarks>
		public LowLevelReturnCode GetNearestVideoParam(ref NativeMethods.Xmsl_VideoMode videoMode, out NativeMethods.Xmsl_VideoParameters videoParameters)
		{
			using (new IntervalWatch($"{this.ExtendedName}, {nameof(videoMode)}={videoMode}", XSession.EnableTimingLogging))
			{
				// The instance form requires a created module, although the static form it calls
				// needs only the session; it passes its own port index cast back to int.
				if (this.handle == 0)
				{
					Log.Warn($"{LoggerPrefix} {this.ExtendedName}: Handle is 0 - module not created yet - unable to get the nearest video parameters");

					videoParameters = default(NativeMethods.Xmsl_VideoParameters);
					return LowLevelReturnCode.ModuleNotCreatedError;
				}

				return GetNearestVideoParam(this.Session, (int)this.Parameters.m_uiPortIndex, ref videoMode, out videoParameters);
			}
		}
	}
}
