/*
 * Mirrors a transmitter's configurable settings for the list store. Update reads the common
 * settings and the transmitter settings from a snapshot. Each group is read only when its
 * ItemUpdateType flag is set and the snapshot carries it, and the call returns true when any
 * stored value changed. DeepClone copies every setting onto a new instance.
 */
using Solnerel.Device;
using Solnerel.Types;

using Utilities.Device;

namespace Solnerel.Rx
{
	internal class ListStoreItemSettingsTransmitter : ListStoreItemSettings
	{
		public bool DisableAudio
		{
			get;
			private set;
		}
		public PowerRecoveryPolicy PowerRecoveryPolicy
		{
			get;
			private set;
		}
		public bool DisablePowerButton
		{
			get;
			private set;
		}
		public bool IsBondingEnabled
		{
			get;
			private set;
		}
		public bool IsAdvancedDisplayModesEnabled
		{
			get;
			private set;
		}
		public bool IsHdcpEnabled
		{
			get;
			private set;
		}
		public bool IsStreamEncrypted
		{
			get;
			private set;
		}
		public NetworkCongestionControlLevel NetworkCongestionControl
		{
			get;
			private set;
		}
		public bool AllowLocalConsole
		{
			get;
			private set;
		}
		
		/// <summary>
		/// A group whose flag is unset or whose settings are null is skipped and keeps its previous
		/// values. If both groups are skipped, the method returns false.
		/// </summary>
		public bool Update( SecureUnitSnapshot transmitterSnapshot, ItemUpdateType snapshotUpdateType, OperationalMode operationalMode )
		{
			var hasInfoBeenUpdated = false;
			
			var commonSettings = transmitterSnapshot.Context?.CommonSettings;
			var txSettings = transmitterSnapshot.Context?.TxSettings;

			if( snapshotUpdateType.HasFlag( ItemUpdateType.CommonSettings ) && commonSettings != null )
			{
				if(DisableAudio != commonSettings.DisableAudio)
				{
					DisableAudio = commonSettings.DisableAudio;
					hasInfoBeenUpdated = true;
				}

				if(PowerRecoveryPolicy != commonSettings.PowerRecoveryPolicy)
				{
					PowerRecoveryPolicy = commonSettings.PowerRecoveryPolicy;
					hasInfoBeenUpdated = true;
				}
					
				if(DisablePowerButton != commonSettings.DisablePowerButton)
				{
					DisablePowerButton = commonSettings.DisablePowerButton;
					hasInfoBeenUpdated = true;
				}

				// Snapshot and property names differ here: EnableNetworkBonding and EnableHdcp
				// feed IsBondingEnabled and IsHdcpEnabled.
				if(IsBondingEnabled != commonSettings.EnableNetworkBonding)
				{
					IsBondingEnabled = commonSettings.EnableNetworkBonding;
					hasInfoBeenUpdated = true;
				}
				
				if(IsHdcpEnabled != commonSettings.EnableHdcp)
				{
					IsHdcpEnabled = commonSettings.EnableHdcp;
					hasInfoBeenUpdated = true;
				}
			}

			if( snapshotUpdateType.HasFlag( ItemUpdateType.TransmitterSettings ) && txSettings != null )
			{
				// Over-the-internet mode reports the forced WAN encryption value instead of the
				// transmitter's setting. Switching mode can therefore change IsStreamEncrypted
				// even when the transmitter's own setting is unchanged.
				var streamEncrypted = operationalMode.IsOverInternetMode()
					? TxSettingsForcedForWanConnection.Settings.StreamEncrypted
					: txSettings.IsStreamEncrypted;

				if( IsAdvancedDisplayModesEnabled != txSettings.IsAdvancedDisplayModesEnabled )
				{
					IsAdvancedDisplayModesEnabled = txSettings.IsAdvancedDisplayModesEnabled;
					hasInfoBeenUpdated = true;
				}
					
				if( NetworkCongestionControl != txSettings.NetworkCongestionControl )
				{
					NetworkCongestionControl = txSettings.NetworkCongestionControl;
					hasInfoBeenUpdated = true;
				}
					
				if( IsStreamEncrypted != streamEncrypted )
				{
					IsStreamEncrypted = streamEncrypted;
					hasInfoBeenUpdated = true;
				}
					
				if( AllowLocalConsole  != txSettings.AllowLocalConsole )
				{
					AllowLocalConsole = txSettings.AllowLocalConsole;
					hasInfoBeenUpdated = true;
				}
			}
			
			return hasInfoBeenUpdated;
		}

		public override object DeepClone()
		{
			return DeepClone( new ListStoreItemSettingsTransmitter() );
		}
		
		/// <summary>
		/// Copies all nine settings. An obj of another type is returned unchanged.
		/// </summary>
		protected virtual object DeepClone(object obj)
		{
			if( obj == null )
			{
				return null;
			}
			
			var settings = obj as ListStoreItemSettingsTransmitter;
			
			if(settings != null)
			{
				settings.DisableAudio = DisableAudio;
				settings.PowerRecoveryPolicy = PowerRecoveryPolicy;
				settings.DisablePowerButton = DisablePowerButton;
				settings.IsBondingEnabled = IsBondingEnabled;
				settings.IsAdvancedDisplayModesEnabled = IsAdvancedDisplayModesEnabled;
				settings.IsHdcpEnabled = IsHdcpEnabled;
				settings.IsStreamEncrypted = IsStreamEncrypted;
				settings.NetworkCongestionControl = NetworkCongestionControl;
				settings.AllowLocalConsole = AllowLocalConsole;
			}

			return obj;
		}
	}
}
