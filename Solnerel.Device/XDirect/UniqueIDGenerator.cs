/*
 * Hands out sequential integer IDs, starting at 1 and advancing on each read.
 */
namespace Solnerel.Device.XDirect
{
	public static class UniqueIDGenerator
	{
		public static int NextID { get { return nextID++; } }

		private static int nextID = 1;
	}
}
