using System;
using Solnerel.Types;

namespace Solnerel.Device
{
	/// <summary>
	/// Raised for a display on a given video port, carrying the hardware handle and the video
	/// parameters that take effect for it.
	/// </summary>
	public class DisplayExistenceEventArgs : EventArgs
	{
		public DisplayExistenceEventArgs(int portIndex, ulong displayHandle, VideoParameters effectiveDisplayParameters)
		{
			PortIndex = portIndex;
			DisplayHandle = displayHandle;
			EffectiveDisplayVideoParameters = effectiveDisplayParameters;
		}

		/// <summary>
		/// Index of video port.
		/// </summary>
		public int PortIndex { get; }

		/// <summary>
		/// Unique handle of display device in the PC CI hardware.
		/// </summary>
		public ulong DisplayHandle { get; }

		/// <summary>
		/// Effective display parameters
		/// </summary>
		public VideoParameters EffectiveDisplayVideoParameters { get; }
	}
}
