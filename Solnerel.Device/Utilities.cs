using System;

namespace Solnerel.Device
{
	/// <summary>
	/// Event args for <see cref="IXUsbHost.UsbHostStatusChangedWithEventArgs"/>.
	/// </summary>
	public class XMSLUsbHostConnectedEventArgs : EventArgs
	{
		public XMSLUsbHostConnectedEventArgs(bool isHostConnected) { IsHostConnected = isHostConnected; }
		public bool IsHostConnected { get; }
	}

	/// <summary>
	/// Event args for <see cref="ExtioDeviceEventHandler.VinPlugStatusChanged"/>
	/// </summary>
	public class XMSLVinCableDetectedEventArgs : EventArgs, IMatchProperty, IEnqueueOnTimer
	{
		/// <summary>
		/// The unsigned port index is cast to int, so an index above int.MaxValue wraps to a
		/// negative value.
		/// </summary>
		public XMSLVinCableDetectedEventArgs(bool isPlugged, uint inputPortIndex)
		{
			IsPlugged = isPlugged;
			VideoInPortIndex = (int)inputPortIndex;
		}

		/// <summary>
		/// Whether the cable is plugged in
		/// </summary>
		public bool IsPlugged { get; private set; }

		/// <summary>
		/// Port on the switcher the cable is plugged in to
		/// </summary>
		public int VideoInPortIndex { get; private set; }

		/// <summary>
		/// Only IntValue carries data for matching; reading StringValue or SpecificReference
		/// throws.
		/// </summary>
		public string StringValue { get { throw new NotImplementedException(); } }
		public int IntValue { get { return VideoInPortIndex; } }
		/// <summary>
		/// KeepSpecificReferenceAfterMatch always reads false, and setting it throws.
		/// </summary>
		public bool KeepSpecificReferenceAfterMatch { get { return false; } set { throw new NotImplementedException(); } }
		public object SpecificReference { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }

		/// <summary>
		/// The trailing separator after VideoInPortIndex is part of the produced text.
		/// </summary>
		public override string ToString()
		{
			return nameof(IsPlugged) + " = " + IsPlugged + ", " +
				   nameof(VideoInPortIndex) + " = " + VideoInPortIndex + ", ";
		}
	}

	/// <summary>
	/// Event args for <see cref="IXUsbDigitizer.UsbDigitizerTouchedEvent"/>.
	/// </summary>
	public class XMSLUsbDigitizerTouchedEventArgs : EventArgs
	{
		public XMSLUsbDigitizerTouchedEventArgs(string busId) { BusID = busId; }
		public string BusID { get; }
	}
}
