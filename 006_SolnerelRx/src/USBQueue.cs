/*
 * Specializes the priority-keyed reactive queue for USB requests by setting up one list for each
 * USBPriority value.
 */
using System;
using Solnerel.Device;
using log4net;

namespace Solnerel.Rx
{
	sealed class USBQueue<TEntry> : ReactiveQueueBase<USBPriority, TEntry>
		where TEntry : class
	{
		static readonly Utilities.Device.Log4NetExt Log = new Utilities.Device.Log4NetExt (LogManager.GetLogger (typeof(USBQueue<TEntry>)));

		public USBQueue()
		{
		}
	
		protected override void InitializationOfValueTypes ()
		{
			// Every enum value is visited, so a new USBPriority member must get its own case here.
			foreach (USBPriority priority in Enum.GetValues (typeof(USBPriority))) {

				switch (priority)
				{
					// The second argument is 16 for these two priorities, 1 for OSD and SwitchHK,
					// and 0 for NoInterest.
					case USBPriority.AddRemove:
					case USBPriority.ShareUnshare:
						InitializePriorityList(priority, 16);
						break;

					case USBPriority.OSD:
					case USBPriority.SwitchHK:
						InitializePriorityList(priority, 1);
						break;

					case USBPriority.NoInterest:
						// Discard the requests
						InitializePriorityList(priority, 0);
						break;

					// An unhandled priority throws with its name as soon as this initialization
					// runs.
					default:
						throw new NotImplementedException (string.Format( "The {0} enum value is unknown to the initialization code.", priority));
				}
			}
		}
	}
}
