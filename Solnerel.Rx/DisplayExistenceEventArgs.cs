/*
 * Immutable event data for a display on a port: its handle, whether it is enabled and its video
 * parameters, stamped with an InstanceID that increases across the whole process.
 */
using System;
using System.Threading;
using Solnerel.Types;
using Utilities;

namespace Solnerel.Rx
{
	public class DisplayExistenceEventArgs : EventArgs
	{
		/// <summary>
		/// Starting at -1 makes the first instance get ID 0, the next 1, and so on.
		/// </summary>
		static long lastKnownIndex = -1;

		public DisplayExistenceEventArgs(int portIndex, ulong displayHandle, bool isDisplayEnabled, VideoParameters displayParameters)
		{
			InstanceID = Interlocked.Increment(ref lastKnownIndex); // To ensure last known instance due to race condition.
			PortIndex = portIndex;
			DisplayHandle = displayHandle;
			IsDisplayEnabled = isDisplayEnabled;
			DisplayVideoParameters = displayParameters;
		}

		public long InstanceID { get; }
		public int PortIndex { get; }
		public ulong DisplayHandle { get; }
		public bool IsDisplayEnabled { get; }
		public VideoParameters DisplayVideoParameters { get; }
	}
}
