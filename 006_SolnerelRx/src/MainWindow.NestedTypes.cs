/*
 * Holds the main window's nested helper types and the static images and strings they share.
 * TransmitterInfo keeps one transmitter's state from unit snapshots: UpdateInformations copies the
 * snapshot fields, fetches preview PNGs over HTTP and starts a background HTTPS query for fixed
 * EDID settings. That query ends by reporting the transmitter's Uuid through
 * EdidSettingsUpdatedProgress, so a listener can then pass the refreshed TransmitterInfo to each
 * port's OSDFixedEdidSettingsControlHolder to show or hide its EDID controls. KeyComparator orders
 * dead keys, and the last two classes pair values for events and hotkey lists.
 */
using Solnerel.Device;
using Solnerel.Rx;
using Solnerel.Types;
using Solnerel.WebServiceModel;
using Gdk;
using GLib;
using Gtk;
using KVMClient;
using log4net;
using Mono.Unix;
using Nito.AsyncEx;
using ServiceStack;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

public partial class MainWindow : Gtk.Window
{
	/// <summary>
	/// Shared source images; previews always take a Copy of these, so disposing a preview never
	/// disposes a shared image.
	/// </summary>
	private static Gdk.Pixbuf whitePreview = Program.GetImageResource("Images.WhitePreview.png");
	private static Gdk.Pixbuf partialEncryptionPreview = Program.GetImageResource("Images.UserShield.NoEncryption.png");
	private static Gdk.Pixbuf contactAdminPreview = Program.GetImageFile("ContactAdmin.png");

	/// <summary>
	/// Localized text; NoneTxUuid is also the default Uuid of a placeholder TransmitterInfo and is
	/// compared against at the EDID panel to hide its controls.
	/// </summary>
	private static string NoneTxUuid = Catalog.GetString("None");
	private static string NoneTxName = Catalog.GetString("None (disabled)");
	private static readonly ILog Log = log4net.LogManager.GetLogger(typeof (MainWindow));

	private static Dictionary<int, PowerRecoveryPolicy> powerRecoveryPoliciesByIndex = new Dictionary<int, PowerRecoveryPolicy>();
	private static Dictionary<int, AudioOutputSource> audioOutputSourcesByIndex = new Dictionary<int, AudioOutputSource>();
	private static Dictionary<int, RxBackChannelAudioSource> backChannelAudioSourcesByIndex = new Dictionary<int, RxBackChannelAudioSource>();

	/// <summary>
	/// A receiver has one or two outputs but the user can merge them into one or leave as they are. OSD fix edid panel
	/// should reflect this. This class records the current merge/split settings, and then updates the OSD fix edid
	/// UI accordingly.
	/// </summary>
	private class OSDAllFixedEdidSettingsControlsHolder	
	{
		/// <summary>
		/// One holder per receiver output port. Callers look up the holder for a port and pass it
		/// the transmitter shown on that port.
		/// </summary>
		public Dictionary<int, OSDFixedEdidSettingsControlHolder> FixedEdidSettingsControlByPortIndex { get; set; } = new Dictionary<int, OSDFixedEdidSettingsControlHolder>();

		/// <summary>
		/// Registering a port that already has a holder replaces the old holder, so each port keeps
		/// only its latest controls.
		/// </summary>
		public void AddFixedEdidSettingsControl(int portIndex, Gtk.Label monitorNameLabel, CheckButton fixEdidCheckButton, Button updateEdidButton, Button clearEdidButton)
		{
			var holder = new OSDFixedEdidSettingsControlHolder()
			{
				MonitorNameLabel = monitorNameLabel,
				FixEdidCheckButton = fixEdidCheckButton,
				UpdateEdidButton = updateEdidButton,
				ClearEdidButton = clearEdidButton
			};

			if (FixedEdidSettingsControlByPortIndex.ContainsKey(portIndex))
			{
				FixedEdidSettingsControlByPortIndex.Remove(portIndex);
			}

			FixedEdidSettingsControlByPortIndex.Add(portIndex, holder);
		}

		public class OSDFixedEdidSettingsControlHolder
		{
			public Label MonitorNameLabel { get; set; }
			public CheckButton FixEdidCheckButton { get; set; }
			public Button UpdateEdidButton { get; set; }
			public Button ClearEdidButton { get; set; }

			/// <summary>
			/// Each control may be null, so only the controls that exist are greyed out; their
			/// visibility is left unchanged.
			/// </summary>
			public void DesensitiveButtonsAndCheckBox()
			{
				if (FixEdidCheckButton != null)
				{
					FixEdidCheckButton.Sensitive = false;
				}
				if (UpdateEdidButton != null)
				{
					UpdateEdidButton.Sensitive = false;
				}
				if (ClearEdidButton != null)
				{
					ClearEdidButton.Sensitive = false;
				}
			}

			/// <summary>
			/// Returns true only when the controls were shown, which needs a real transmitter and
			/// EDID settings for this port. With a null transmitter, responsiveness counts as
			/// Offline and no settings are found, so every control stays hidden and the method
			/// returns false.
			/// </summary>
			public bool UpdateDisplayFromTransmitterInformation(int portIndex, TransmitterInfo transmitterInfo)
			{
				var uuid = transmitterInfo?.Uuid;
				EdidSettings edidSettings = null;
				KVMClient.UnitResponsiveness responsiveness = transmitterInfo?.Responsiveness ?? KVMClient.UnitResponsiveness.Offline;
				transmitterInfo?.EdidSettingsByDisplayPortIndex?.TryGetValue(portIndex, out edidSettings);

				bool displayValueIsInBound = false;

				// we update the overall UI based on the information we were provided
				if (MonitorNameLabel != null || FixEdidCheckButton != null || UpdateEdidButton != null || ClearEdidButton != null)
				{
					// Everything is hidden first so that a port without settings, or the None
					// entry, ends up with no EDID controls at all.
					MonitorNameLabel?.Hide();
					FixEdidCheckButton?.Hide();
					UpdateEdidButton?.Hide();
					ClearEdidButton?.Hide();

					if (uuid != NoneTxUuid &&
						edidSettings != null)
					{
						displayValueIsInBound = true;
						MonitorNameLabel?.Show();
						FixEdidCheckButton?.Show();
						UpdateEdidButton?.Show();
						ClearEdidButton?.Show();

						if (FixEdidCheckButton != null)
						{
							FixEdidCheckButton.Active = edidSettings.IsFixed;
							FixEdidCheckButton.Sensitive = true;
						}

						if (UpdateEdidButton != null)
						{
							UpdateEdidButton.Sensitive = FixEdidCheckButton?.Active ?? false && FixEdidCheckButton?.Sensitive == true;
						}

						if (ClearEdidButton != null)
						{
							ClearEdidButton.Sensitive = FixEdidCheckButton?.Active ?? false && FixEdidCheckButton?.Sensitive == true;
						}

						// Settings from a transmitter that is not Active are still displayed, but
						// greyed out so they cannot be edited.
						if (responsiveness != KVMClient.UnitResponsiveness.Active)
						{
							DesensitiveButtonsAndCheckBox();
						}
					}
				}
				return displayValueIsInBound;
			}
		}
	}
		
	/// <summary>
	/// We can get a snapshot of a TX new information - this class holds those pieces of information.
	/// </summary>
	private class TransmitterInfo : IDisposable
	{
		public class Preview : IDisposable
		{
			private bool isDisposed = false;
			/// <summary>
			/// Each preview starts with its own deep copy of the white image, because the setter
			/// and Dispose dispose whatever image the preview holds.
			/// </summary>
			private Pixbuf image = MainWindow.whitePreview?.Copy(); // a new deep image clone
			public Pixbuf Image
			{
				get
				{
					if (isDisposed)
					{
						throw new ObjectDisposedException("Preview");
					}
					return image;
				}
				set
				{
					if (isDisposed)
					{
						throw new ObjectDisposedException("Preview");
					}

					// The previous image is disposed before it is replaced, so a caller must not
					// keep using an image it got from here after assigning a new one.
					image?.Dispose();
					image = value;
				}
			}

			public PreviewType PreviewType { get; set; } = PreviewType.Empty;

			public void Dispose()
			{
				if (!isDisposed)
				{
					Image?.Dispose();
					Image = null;
					isDisposed = true;
				}
			}
		}

		/// <summary>
		/// Tracks what a slot currently shows, so the update code can skip reloading an image that
		/// is already in place.
		/// </summary>
		public enum PreviewType
		{
			Empty,
			ContactAdmin,
			FromTx
		}

		public readonly string Uuid = MainWindow.NoneTxUuid;
		public string Name { get; private set; } = string.Empty;
		public bool IsPresent { get; private set;} = true;
		public EncryptionMode EncryptionMode { get; private set; } = EncryptionMode.None;
		public KVMClient.UnitResponsiveness Responsiveness { get; private set; } = KVMClient.UnitResponsiveness.Active;
		public FunctionKey FunctionKey { get; set; } = FunctionKey.Unknown;
		public string PhysicalAddress { get; private set; } = string.Empty;
		/// <summary>
		/// Four preview slots. They are filled in order by the transmitter's video-capable inputs,
		/// not by input index.
		/// </summary>
		public Preview[] CurrentPreviews { get; private set; } = new Preview[4] { new Preview(), new Preview(), new Preview(), new Preview() };
		/// <summary>
		/// Revision of the previews last applied. A new fetch happens only when the transmitter
		/// reports a different revision.
		/// </summary>
		public ulong LocalPreviewsRefreshVersion { get; private set; } 
		public InputInformation[] InputInfos { get; private set; }
		public bool IsPreConnectable { get; set; }
		public bool IsWhiteListMismatched { get; set; }
		public Dictionary<int, EdidSettings> EdidSettingsByDisplayPortIndex { get; set; }
		public Uri Uri { get; private set; }
		public GuestConnectionConstraint ConnectedReceiverGuestConstraint { get; private set; }
		public bool IsConnectedToThisReceiver { get; private set; }

		/// <summary>
		/// Filled with the transmitter host, its Uuid and the preview slot number.
		/// </summary>
		const string previewPathPattern = "http://{0}/files/previews/{1}_{2}.png";
		public IProgress<AppAndDevice.EventArgs<string>> EdidSettingsUpdatedProgress;

		/// <summary>
		/// Builds a placeholder entry that has only a display name. Its Uuid stays NoneTxUuid.
		/// </summary>
		public TransmitterInfo(string name)
		{
			Name = name;
			ResetPreviews();
		}

		public TransmitterInfo(string uuid, string physicalAddress, bool isPreConnectable, bool isWhiteListMismatched, IProgress<AppAndDevice.EventArgs<string>> edidSettingsUpdatedProgress)
		{
			Uuid = uuid;
			PhysicalAddress = physicalAddress;
			IsPreConnectable = isPreConnectable;
			IsWhiteListMismatched = isWhiteListMismatched;
			EdidSettingsUpdatedProgress = edidSettingsUpdatedProgress;
			ResetPreviews();
		}

		/// <summary>
		/// Disposes the images of all four previews. The shared static images are untouched because
		/// previews hold copies.
		/// </summary>
		public void Dispose()
		{
			for (int ii = 0; ii < CurrentPreviews.Length; ii++)
			{
				CurrentPreviews[ii].Dispose();
			}
		}
	
		/// <summary>
		/// Must be called with a snapshot of this transmitter. Basic fields are always copied,
		/// while inputs, encryption, connection state, EDID and previews refresh only when the
		/// snapshot carries a Context.
		/// </summary>
		public void UpdateInformations(string receiverUuid, UnitSnapshot unitSnapshot, bool isWhiteListMismatched)
		{
			// Falls back to the Uuid when no friendly name is known.
			Name = string.IsNullOrEmpty(unitSnapshot.LastKnownFriendlyName) ? unitSnapshot.Uuid : unitSnapshot.LastKnownFriendlyName;
			IsPresent = unitSnapshot.IsPresent;
			Uri = unitSnapshot.Uri;
			// A whitelist mismatch forces Unresponsive whatever the snapshot says, which also
			// greys out the EDID controls.
			Responsiveness = isWhiteListMismatched ? KVMClient.UnitResponsiveness.Unresponsive : unitSnapshot.Responsiveness;
			IsWhiteListMismatched = isWhiteListMismatched;

			if (unitSnapshot.Context != null)
			{
				Context context = unitSnapshot.Context;
				InputInfos = context.CommonInformation?.InputsInformation;
				EncryptionMode = context.TxInformation?.EncryptionMode ?? EncryptionMode.None;
				ConnectedReceiverGuestConstraint = context.TxInformation?.ConnectedReceiverGuestConstraint ?? GuestConnectionConstraint.None;
				// True when this receiver is the main connection or one of the guest receivers.
				IsConnectedToThisReceiver = context.TxInformation?.ConnectedReceiverUuid == receiverUuid ||
											context.TxInformation?.ConnectedGuestReceiverUuids?.Contains(receiverUuid) == true;

				GetEdidSettingsByDisplayPortIndex();
				// When no revision is reported, the locally recorded revision is passed, so the
				// previews are not fetched again.
				UpdatePreviews(context.TxInformation?.PreviewsRevision ?? LocalPreviewsRefreshVersion);
			}
		}

		/// <summary>
		/// When the unit is present, each video input's slot is updated. When it is absent, all
		/// slots go back to white.
		/// </summary>
		private void UpdatePreviews(ulong revisionNumber)
		{
			if (IsPresent)
			{
				int previewsCounter = 0;
				InputInfos?.Where(i => i.AVSupport.HasFlag(AVCombination.Video)).Count();
					
				bool isWhiteListMismatched = this.IsWhiteListMismatched;

				// A present unit that reports no inputs has no previews to update.
				for (int ii = 0; ii < (this.InputInfos?.Length ?? 0); ii++)
				{
					if (InputInfos[ii].AVSupport.HasFlag(AVCombination.Video))
					{
						// For example, with inputs [audio-only, video, video], input 1 fills slot
						// 0 and input 2 fills slot 1.
						var preview = CurrentPreviews[previewsCounter];
						// A lost signal clears only an image that came from the transmitter; a
						// contact-admin image stays.
						if (!InputInfos[ii].Video.IsVideoSignalPresent &&
							preview.PreviewType == TransmitterInfo.PreviewType.FromTx)
						{
							preview.Image = whitePreview.Copy();
							preview.PreviewType = TransmitterInfo.PreviewType.Empty;
						}
						else if (!isWhiteListMismatched && revisionNumber != this.LocalPreviewsRefreshVersion)
						{
							// Fetched only when the whitelist matches and the revision changed. On
							// failure a non-empty slot goes back to white rather than keeping a
							// stale image.
							Pixbuf imgBuffer = GetScreenshotFromTX(string.Format(previewPathPattern, this.Uri?.Host, this.Uuid, previewsCounter));
							if (imgBuffer != null)
							{
								Pixbuf image;
								CreatePreviewFromScreenshotImage(imgBuffer, out image);
								imgBuffer.Dispose();
								preview.Image = image;
								preview.PreviewType = TransmitterInfo.PreviewType.FromTx;
							}
							else if (preview.PreviewType != TransmitterInfo.PreviewType.Empty)
							{
								preview.Image = whitePreview.Copy();
								preview.PreviewType = TransmitterInfo.PreviewType.Empty;
							}
						}
						else if (isWhiteListMismatched && preview.PreviewType != TransmitterInfo.PreviewType.ContactAdmin)
						{
							preview.Image = contactAdminPreview?.Copy();
							preview.PreviewType = TransmitterInfo.PreviewType.ContactAdmin;
						}
						previewsCounter++;
					}
				}
				// Recorded even if some fetches failed, so the same revision is not fetched again.
				this.LocalPreviewsRefreshVersion = revisionNumber;
			}
			else if (CurrentPreviews.Any(p => p.PreviewType != TransmitterInfo.PreviewType.Empty))
			{
				this.ResetPreviews();
			}
		}

		/// <summary>
		/// Scales the screenshot to 48 pixels high while keeping its aspect ratio. For example,
		/// 1920x1080 gives a ratio of 48/1080 ≈ 0.0444 and a 85x48 preview.
		/// </summary>
		private void CreatePreviewFromScreenshotImage(Pixbuf screenShotImage, out Pixbuf preview)
		{
			double ratio = 48.0 / screenShotImage.Height;
			preview = screenShotImage.ScaleSimple((int)(screenShotImage.Width * ratio), (int)(screenShotImage.Height * ratio), Gdk.InterpType.Bilinear);
		}

		/// <summary>
		/// Only slots that are not already empty get a fresh white copy. The setter disposes the
		/// image each slot held before.
		/// </summary>
		private void ResetPreviews()
		{
			for (int ii = 0; ii < CurrentPreviews.Length; ii++)
			{
				if (CurrentPreviews[ii].PreviewType != TransmitterInfo.PreviewType.Empty)
				{
					CurrentPreviews[ii].Image = MainWindow.whitePreview.Copy();
					CurrentPreviews[ii].PreviewType = TransmitterInfo.PreviewType.Empty;
				}
			}			
		}

		/// <summary>
		/// Returns null on any failure, such as a network error or an image that cannot be decoded.
		/// Callers treat null as no screenshot.
		/// </summary>
		private Pixbuf GetScreenshotFromTX(string url)
		{
			try
			{
				using (HttpWebResponse response = (HttpWebResponse)WebRequest.Create(url).GetResponse())
				{
					return new Pixbuf(response.GetResponseStream());
				}
			}
			catch (Exception)
			{
				// ignored
			}

			return null;
		}

		/// <summary>
		/// Runs on a thread pool thread with a 2 second timeout, so callers return at once and the
		/// dictionary is replaced later from that thread. A failed or empty response keeps the
		/// previous settings.
		/// </summary>
		private void GetEdidSettingsByDisplayPortIndex()
		{
			if (!IsPresent)
			{
				return;
			}

			ThreadPool.QueueUserWorkItem(async callback =>
			{
				RetrieveFixedEdidSettingsResponse response;
				using (var client = new JsonServiceClient($"https://{this.Uri.Host}"))
				{
					IDisposable retainLocalCert = null, retainLocalChain = null, retainLocalRequestServicePointCertificate = null; // we only need to ensure that we retain a reference to the correct cert so we dont crash.
					client.Timeout = TimeSpan.FromSeconds(2);
					// The filter adds a validation callback to each request, and that callback
					// keeps the presented certificate, chain and service point certificate until
					// the finally block.
					client.RequestFilter = c =>
					{
						// Setting this delegate will allow us to peer inside the cert and find out why the call is failing if it is failing.
						c.ServerCertificateValidationCallback += new RemoteCertificateValidationCallback((sender, cert, chain, policyErrors) =>
						{
							retainLocalRequestServicePointCertificate = ((sender as HttpWebRequest)?.ServicePoint?.Certificate) as IDisposable;
							retainLocalCert = cert as IDisposable;
							retainLocalChain = chain as IDisposable;
							return UnitAccess.ValidateRemoteCertificateDelegate(sender, cert, chain, policyErrors);
						});
					};

					try
					{
						// Need to query the device for its fixed EDID settings.
						response = await client.GetAsync(new RetrieveFixedEdidSettingsRequest()).ConfigureAwait(continueOnCapturedContext: false);
						if (response.EdidsByDisplayPortIndex != null)
						{
							this.EdidSettingsByDisplayPortIndex = response.EdidsByDisplayPortIndex;
						}
					}
					catch (Exception ex)
					{
						MainWindow.Log.Info("GetEdidSettingsByDisplayPortIndex failed", ex);
					}
					finally
					{
						// The certificates captured by the callback are disposed only after the
						// request has finished.
						retainLocalCert?.Dispose();
						retainLocalChain?.Dispose();
						retainLocalRequestServicePointCertificate?.Dispose();
					}
				}

				// if we have anyone interested in the update , tell them.
				EdidSettingsUpdatedProgress?.Report(new AppAndDevice.EventArgs<string>(this.Uuid));
				return;
			});
		}

		/// <summary>
		/// Sends the cached EDID settings to the transmitter and blocks the caller until the reply
		/// or the 10 second timeout. Any failure is logged and returned as RemoteOtherError.
		/// </summary>
		public AggregateResult SetEdidSettingsByDisplayPortIndex()
		{
			if (!IsPresent)
			{
				return new AggregateResult(ResultValue.UnexpectedError, "SetEdidSettingsByDisplayPortIndex", this.Uuid + " is not present.");
			}

			AggregateResult result;
			using (var client = new JsonServiceClient($"https://{this.Uri.Host}"))
			{
				IDisposable retainLocalCert = null, retainLocalChain = null, retainLocalRequestServicePointCertificate = null; // we only need to ensure that we retain a reference to the correct cert so we dont crash.
				client.Timeout = TimeSpan.FromSeconds(10);
				client.RequestFilter = c =>
				{
					// Setting this delegate will allow us to peer inside the cert and find out why the call is failing if it is failing.
					c.ServerCertificateValidationCallback += new RemoteCertificateValidationCallback((sender, cert, chain, policyErrors) =>
					{
						retainLocalRequestServicePointCertificate = ((sender as HttpWebRequest)?.ServicePoint?.Certificate) as IDisposable;
						retainLocalCert = cert as IDisposable;
						retainLocalChain = chain as IDisposable;
						return UnitAccess.ValidateRemoteCertificateDelegate(sender, cert, chain, policyErrors);
					});
				};

				try
				{
					// Each entry is deep cloned into the request, so later edits to the cache do
					// not change what is sent. A null cache sends an empty map.
					var request = new UpdateFixedEdidSettingsRequest();
					request.EdidByDisplayPortIndex = new Dictionary<int, EdidSettings>();
					if (EdidSettingsByDisplayPortIndex != null)
					{
						
						foreach (var edidForDisplay in EdidSettingsByDisplayPortIndex)
						{
							request.EdidByDisplayPortIndex.Add(edidForDisplay.Key, edidForDisplay.Value.DeepClone() as EdidSettings);
						}
					}

					result = client.Put(request).Result;
				}
				catch (Exception ex)
				{
					MainWindow.Log.Info("SetEdidSettingsByDisplayPortIndex failed", ex);
					result = new AggregateResult(ResultValue.RemoteOtherError, "SetEdidSettingsByDisplayPortIndex", ex.ToString());
				}
				finally
				{
					retainLocalCert?.Dispose();
					retainLocalChain?.Dispose();
					retainLocalRequestServicePointCertificate?.Dispose();
				}
			}

			// refresh our edid cache
			GetEdidSettingsByDisplayPortIndex();
			return result;
		}
	}

	/// <summary>
	/// Sorts keys by their place in the dead-key list, for example agrave (0) before ccedilla (7).
	/// Keys missing from the list get index -1, so they come before all listed keys and compare
	/// equal to each other.
	/// </summary>
	private class KeyComparator : IComparer<Solnerel.Types.Key>
	{
		private List<Solnerel.Types.Key> orderedDeadKeys =
			new List<Solnerel.Types.Key>()
			{
				Solnerel.Types.Key.agrave, Solnerel.Types.Key.adiaeresis, Solnerel.Types.Key.acircumflex, Solnerel.Types.Key.ae, Solnerel.Types.Key.aacute, Solnerel.Types.Key.aring, Solnerel.Types.Key.atilde, Solnerel.Types.Key.ccedilla
			};

		public int Compare(Solnerel.Types.Key x, Solnerel.Types.Key y)
		{
			return orderedDeadKeys.IndexOf(x).CompareTo(orderedDeadKeys.IndexOf(y));
		}
	}

	/// <summary>
	/// Carries a unit snapshot together with the kind of progress it reports, so both arrive in one
	/// event argument.
	/// </summary>
	private class UnitSnapshotWithProgressTypeEventArg : EventArgs
	{
		public readonly UnitSnapshot UnitSnapshot;
		public readonly UnitSnapshotProgressType ProgressType;
	
		public UnitSnapshotWithProgressTypeEventArg(UnitSnapshot unitSnapshot, UnitSnapshotProgressType progressType)
		{
			this.UnitSnapshot = unitSnapshot;
			this.ProgressType = progressType;
		}
	}
		
	/// <summary>
	/// Pairs a function key with its display name.
	/// </summary>
	private class HotkeyDefinition
	{
		public readonly FunctionKey Key;
		public readonly string Name;
		public HotkeyDefinition(FunctionKey key, string name)
		{
			this.Key = key;
			this.Name = name;
		}
	}
}
