/*
 * Queues requests to add or remove bonding ARP targets, coming from service calls and from a
 * bonding-down event, and applies them later in ProcessConsumption through native calls on the
 * session handle. A local set mirrors the targets the native layer accepted, so duplicate adds and
 * removals of unknown addresses are skipped. Queue length and per-target results are published
 * under WriterAccess keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solnerel.Device.Interfaces;
using Solnerel.Device.XDirect;
using Solnerel.Types;
using NLog;
using Utilities.Device;

namespace Solnerel.Device
{
	public class BondingController : ControllerBase<object, BondingPriority, (BondingController.BondingData bytes, BondingController.ActionCode code)>, IBondingController
	{
		private static readonly AppAndDevice.LoggerExt Log = new AppAndDevice.LoggerExt(LogManager.GetCurrentClassLogger());
		private readonly XSession session;
		/// <summary>
		/// Holds only addresses whose native add returned SUCCESS; it is read and changed only by
		/// the processing methods.
		/// </summary>
		private readonly HashSet<string> bondingTargets = new HashSet<string>();
		public BondingController(XSession session) : base(new BondingQueue())
		{
			this.session = session;
		}

		protected override string ControllerTag    => "[Bonding]";

		#region Event handling ends up in queue only

		public void BondingDownHandler(object sender, EventArgs arg)
		{
			// Performs the same removal as the service's remove-all request, but is queued under
			// the BondingDown priority.
			EnqueueItem((null, ActionCode.RemoveAll), BondingPriority.BondingDown);
		}

		#endregion

		#region Used by Service

		public void RequestAddBondingTarget(string ipAddress)
		{
			EnqueueItem((new BondingData(ipAddress), ActionCode.Add), BondingPriority.AddRemove);
		}

		public void RequestRemoveBondingTarget(string ipAddress)
		{
			EnqueueItem((new BondingData(ipAddress), ActionCode.Remove), BondingPriority.AddRemove);
		}

		public void RequestRemoveAllBondingTargets()
		{
			EnqueueItem((null, ActionCode.RemoveAll), BondingPriority.AddRemove);
		}

		#endregion

		protected override void ProcessConsumption(ReactiveQueueEntry<(BondingData bytes, ActionCode code)> entry)
		{
			// For RemoveAll, bytes is null and is never dereferenced; an Unknown code matches no
			// case and does nothing.
			var (bytes, code) = entry.Value;
			WriterAccess.Instance.AddOrUpdate("Controller.BondingController.QueueCount", Queue.Count);
			switch (code)
			{
				case ActionCode.Add:
					ProcessBondingTargetAdding(bytes.Address);
					break;
				case ActionCode.Remove:
					ProcessBondingTargetRemoving(bytes.Address);
					break;
				case ActionCode.RemoveAll:
					ProcessAllBondingTargetsRemoving();
					break;
			}
		}

		/*
		 * 
		 * Private methods
		 * 
		*/

		private void EnqueueItem((BondingData bytes, ActionCode code) o, BondingPriority priority)
		{
			Queue.EnqueueItem(o, priority);
			WriterAccess.Instance.AddOrUpdate("Controller.BondingController.QueueCount", Queue.Count);
		}

		private void ProcessAllBondingTargetsRemoving()
		{
			// ToList takes a snapshot first because each removal deletes from the set, and
			// changing a HashSet while enumerating it would throw.
			bondingTargets.ToList().ForEach(bt => ProcessBondingTargetRemoving(bt));
		}

		private void ProcessBondingTargetAdding(string ipAddress)
		{
			if(string.IsNullOrWhiteSpace(ipAddress))
			{
				return;
			}
			if (bondingTargets.Contains(ipAddress))
			{
				Log.Debug("ProcessBondingTargetAdding " + ipAddress + " already targeted.");
				return;
			}
			// Only a SUCCESS code records the target, so after a failed add the same address is
			// not treated as a duplicate and can be requested again.
			var rcode = (LowLevelReturnCode)NativeMethods.Xmsl_AddNetBondingArpTarget(session.Handle, ipAddress);
			if (rcode == LowLevelReturnCode.SUCCESS)
			{
				bondingTargets.Add(ipAddress);
			}
			var msg = $"{nameof(ProcessBondingTargetAdding)} {ipAddress} returned {rcode}.";
			Log.Info(msg);
			// The per-target key stores the latest add result, including failures; a successful
			// removal later deletes it.
			WriterAccess.Instance.AddOrUpdate("Controller.BondingController.Bonding." + ipAddress, msg);
		}

		private void ProcessBondingTargetRemoving(string ipAddress)
		{
			if (string.IsNullOrWhiteSpace(ipAddress))
			{
				return;
			}
			if (!bondingTargets.Contains(ipAddress))
			{
				Log.Debug("ProcessBondingTargetRemoving " + ipAddress + " unknown.");
				return;
			}
			var rcode = (LowLevelReturnCode)NativeMethods.Xmsl_RemoveNetBondingArpTarget(session.Handle, ipAddress);

			// Special handling: Remove target even on error.
			bondingTargets.Remove(ipAddress);

			Log.Info($"{nameof(ProcessBondingTargetRemoving)} {ipAddress} returned {rcode}.");
			// The status key is deleted whatever rcode is, matching the unconditional removal from
			// the set.
			WriterAccess.Instance.Remove("Controller.BondingController.Bonding." + ipAddress);
		}

		#region Types

		public enum ActionCode
		{
			Unknown,
			Add,
			Remove,
			RemoveAll
		}

		public class BondingData : IMatchStringProperty
		{
			public BondingData(string ipAddress)
			{
				Address = ipAddress;
			}

			public string Address { get; }

			public string StringValue => Address;
		}

		#endregion
	}
}
