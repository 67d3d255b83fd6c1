/*
 * Tracks a transmitter's Ethernet interfaces. The array is replaced when a snapshot's
 * CommonInformation reports a different set, and DeepClone copies the interfaces element by
 * element.
 */
using System;
using System.Linq;

using Solnerel.Device;
using Solnerel.Types;

namespace Solnerel.Rx
{
	internal class ListStoreItemNetworkInformationTransmitter : ListStoreItemNetworkInformation
	{
		/// <summary>
		/// Starts as an empty array, not null, so the first Update compares against no interfaces.
		/// </summary>
		public EthernetInterfaceInformation[] EthernetInterfaces
		{
			get;
			private set;
		} = new EthernetInterfaceInformation[0];
		
		public bool Update( SecureUnitSnapshot transmitterSnapshot, ItemUpdateType snapshotUpdateType )
		{
			var hasInfoBeenUpdated = false;
			
			if( snapshotUpdateType.HasFlag( ItemUpdateType.CommonInformation ) )
			{
				var ethernetInterfaces = transmitterSnapshot.Context?.CommonInformation?.EthernetInterfaces;
				
				if( ethernetInterfaces != null)
				{
					if( EthernetInterfaces != null )
					{
						// Both arrays are sorted by PhysicalAddress before SequenceEqual, so a
						// reordering alone is not a change. Elements are compared with
						// EthernetInterfaceInformation's Equals.
						var oldOrderedEthernet = EthernetInterfaces.OrderBy( e => e.PhysicalAddress );
						var newOrderedEthernet = ethernetInterfaces.OrderBy( e => e.PhysicalAddress );
						
						if( ! oldOrderedEthernet.SequenceEqual( newOrderedEthernet ) )
						{
							// Stores the snapshot's own array reference.
							EthernetInterfaces = ethernetInterfaces;
							hasInfoBeenUpdated = true;
						}
					}
					else
					{
						EthernetInterfaces = ethernetInterfaces;
						hasInfoBeenUpdated = true;
					}
				}
			}
				
			return hasInfoBeenUpdated;
		}

		public override object DeepClone()
		{
			return DeepClone( new ListStoreItemNetworkInformationTransmitter() );
		}
		
		protected virtual object DeepClone(object obj)
		{
			if( obj == null )
			{
				return null;
			}
			
			var networkInfo = obj as ListStoreItemNetworkInformationTransmitter;
			if( networkInfo != null)
			{
				// A null array stays null in the clone. Otherwise each element is cloned into a
				// new array of the same length.
				if(EthernetInterfaces != null)
				{
					networkInfo.EthernetInterfaces = new EthernetInterfaceInformation[ EthernetInterfaces.Length ];
					
					for( int i = 0; i < EthernetInterfaces.Length; i++ )
					{
						networkInfo.EthernetInterfaces[i] = EthernetInterfaces[i].DeepClone() as EthernetInterfaceInformation;
					}
				}
				else
				{
					networkInfo.EthernetInterfaces = null;
				}
			}

			return obj;
		}
	}
}
