/*
 * Pushes the latest common settings into the window's controls, including the device name label,
 * power and audio options, MTU entries, HDCP and link redundancy. The internalUpdate flag is set
 * while controls are written from settings. A separate helper rebuilds the physical layout
 * iconview and hides its title in point-to-point mode or when only remote transmitter selection is
 * allowed.
 */
using System.Linq;
using Solnerel.Rx.Properties;
using Solnerel.Types;
using KVMClient.Client;
using KVMClient.Device;
using KVMClient.Gui.StockItems;
using KVMClient.Settings;

namespace Solnerel.Rx
{
	public partial class MainWindow
	{
		private void UpdatePhysicalLayoutControlsVisibility()
		{
			CreateAndPopulateIconviewPhysicalLayout();

			if ((LatestCommonInformation?.OperationalMode == OperationalMode.PointToPoint) || (LatestRxSettings?.RemoteTransmitterSelectionOnly == true))
			{
				MainWindow_Label_PhysicalLayoutTitle_MU.Hide();
			}
			else
			{
				MainWindow_Label_PhysicalLayoutTitle_MU.Show();
			}
		}

		private void UpdateUIFromSettings()
		{
			internalUpdate = true;

			UpdateUIFromCommonSettings();
			UpdateUIFromRxSettings();

			internalUpdate = false;

			UpdateSelectionDetailsVisibility();
		}

		private void UpdateUIFromCommonSettings()
		{
			if (LatestCommonSettings == null)
			{
				return;
			}

			internalUpdate = true;

			string friendlyName = LatestCommonSettings.FriendlyName;

			// A blank friendly name falls back to the serial number.
			if (string.IsNullOrWhiteSpace(friendlyName))
			{
				friendlyName = LatestCommonInformation.SerialNumber;
			}

			// The name is escaped because it is inserted into Pango markup.
			MainWindow_Label_BoxName_MU.Markup = "<span size=\"x-large\">" + System.Security.SecurityElement.Escape(friendlyName) + "</span>";

			MainWindow_Checkbutton_DisablePowerButton.Active = LatestCommonSettings.DisablePowerButton;

			// Selects the combobox index whose policy matches the setting; with no match,
			// FirstOrDefault yields the default key.
			MainWindow_Combobox_PowerRecoveryPolicy.Active = PowerRecoveryPoliciesByIndex.Where(p => LatestCommonSettings.PowerRecoveryPolicy == p.Value).FirstOrDefault().Key;

			MainWindow_Checkbutton_EnableAudio.Active = !LatestCommonSettings.DisableAudio;

			UpdateLinkRedundancyLabel();

			// The MTU entries are written only when an MTU is set, so otherwise they keep their
			// current text.
			if (LatestCommonSettings?.EthernetInterface?.MTU?.ToString() is string mtu && !string.IsNullOrEmpty(mtu))
			{
				MainWindow_Entry_MTU.Text = mtu;
				MainWindow_Entry_MTU_VPN.Text = mtu;
			}

			UpdateHDCPSensitiveness();
			UpdatePointToPointControls();

			internalUpdate = false;
		}

		private void UpdateHDCPSensitiveness()
		{
			// Missing output information counts as capable. A connected output with no video data
			// counts as not capable, and disconnected outputs are ignored, so one disconnected
			// output plus one capable connected output still allows HDCP.
			bool allHdcpCapable = LatestCommonInformation?.OutputsInformation == null || LatestCommonInformation.OutputsInformation.All(o => (!o.IsConnected) || (o.Video?.IsHdcpCapable ?? false));

			MainWindow_Checkbutton_EnableHDCP.Active = (LatestCommonSettings?.EnableHdcp ?? false) && allHdcpCapable;
		}

		private void UpdateLinkRedundancyLabel()
		{
			MainWindow_Label_LinkRedundancyState.LabelProp = StringHelper.LoadString(LatestCommonSettings.EnableNetworkBonding ? nameof(Resource.MainWindow_Label_LinkRedundancyState_Enabled) : nameof(Resource.MainWindow_Label_LinkRedundancyState_Disabled));
		}
	}
}
