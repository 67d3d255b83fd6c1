/*
 * Tracks the Ethernet interfaces that a transmitter snapshot reports and reports whether they
 * changed. Update keeps the current array unless the snapshot's list differs when both are
 * ordered, and DeepClone copies each element.
 */
using System.Linq;

using Solnerel.Types;

namespace Solnerel.Rx
{
	internal class ListStoreItemNetworkInformationTransmitter : ListStoreItemNetworkInformation
	{
		public EthernetInterfaceInformation[] EthernetInterfaces
		{
			get;
			private set;
		} = new EthernetInterfaceInformation[0];

		public bool Update(TxUnitSnapshot transmitterSnapshot)
		{
			var isAnyComponentUpdated = false;
			
			var ethernetInterfaces = transmitterSnapshot.Context?.CommonInformation?.EthernetInterfaces;
			if (ethernetInterfaces != null)
			{
				if (EthernetInterfaces != null)
				{
					// Both lists are ordered by PhysicalAddress before SequenceEqual, so a
					// reordered but otherwise equal list is not treated as a change. A snapshot
					// without interface data leaves the current array in place.
					var unsortedInterfaces = EthernetInterfaces.OrderBy(e => e.PhysicalAddress);
					var unsortedNewInterfaces = ethernetInterfaces.OrderBy(e => e.PhysicalAddress);
					if (!unsortedInterfaces.SequenceEqual(unsortedNewInterfaces))
					{
						// The snapshot's array itself is stored, not a copy.
						EthernetInterfaces = ethernetInterfaces;
						isAnyComponentUpdated = true;
					}
				}
				else
				{
					EthernetInterfaces = ethernetInterfaces;
					isAnyComponentUpdated = true;
				}
			}

			return isAnyComponentUpdated;
		}

		#region Deep-Cloning
		public override object DeepClone()
		{
			return DeepClone(new ListStoreItemNetworkInformationTransmitter());
		}

        protected ListStoreItemNetworkInformationTransmitter DeepClone(ListStoreItemNetworkInformationTransmitter obj)
        {
            if (obj == null)
            {
                return null;
            }

			// A null array stays null in the clone; otherwise each interface is deep-cloned into a
			// new array of the same length.
			if (EthernetInterfaces != null)
			{
				obj.EthernetInterfaces = new EthernetInterfaceInformation[EthernetInterfaces.Length];
				for (var i = 0; i < EthernetInterfaces.Length; i++)
				{
					obj.EthernetInterfaces[i] = EthernetInterfaces[i].DeepClone() as EthernetInterfaceInformation;
				}
			}
			else
			{
				obj.EthernetInterfaces = null;
			}
            
            return obj;
        }
		#endregion
	}
}
