/*
 * Pairs a video port index with the skip-frame event arguments reported for that port.
 */
namespace Solnerel.Device
{
	public class FrameSkippedOccurence
	{
		public FrameSkippedOccurence(int portIndex, XMSLSkipFrameEventArgs e)
		{
			PortIndex = portIndex;
			SkipFrameEventArgs = e;
		}

		public int PortIndex { get; }

		public XMSLSkipFrameEventArgs SkipFrameEventArgs { get; }
	}
}
