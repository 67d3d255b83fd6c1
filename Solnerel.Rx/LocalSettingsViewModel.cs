/*
 * Holds the local audio and monitor settings that the receiver's settings screen edits: the gain
 * or volume and the mute for four analog ports, and the orientation of up to four monitors. The
 * constructor takes port indexes, scale limits and default values from the session data. After
 * that, values arrive through UpdateViewModelWithSettings, the Reset methods or a caller setting
 * them directly. Every setting setter follows the same chain: recompute validity, mark the model
 * dirty, raise PropertyChanged, then raise SettingsChanged. The internalUpdate flag stops the
 * dirty marking and SettingsChanged, but not PropertyChanged.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Utilities.Device;
using AppAndDevice;

namespace Solnerel.Rx
{
	public class LocalSettingsViewModel
	{
		private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

		/// <summary>
		/// Default tuples keyed by port index. The Reset methods read only the gain or volume and
		/// the mute flag from each tuple.
		/// </summary>
		private Dictionary<int, (int index, double gain, bool mute)> defaultGainRangesByInputPortIndex;
		private Dictionary<int, (int index, double volume, bool mute)> defaultVolumeRangesByOutputPortIndex;
		/// <summary>
		/// Range tuples keyed by port index. The constructor reads only lower and upper from them,
		/// to set the scale limits.
		/// </summary>
		private Dictionary<int, (int index, int channels, double lower, double upper)> gainRangesByInputPortIndex;
		private Dictionary<int, (int index, int channels, double lower, double upper)> volumeRangesByOutputPortIndex;

		/// <summary>
		/// A port index with no entry in the range dictionaries leaves both of its scale limits at
		/// 0.0, so its ForHardware value then equals the raw setting.
		/// </summary>
		public LocalSettingsViewModel(Device.ILowLevelFrontEndSessionData lowLevelFrontEndSessionData)
		{
			this.defaultGainRangesByInputPortIndex = lowLevelFrontEndSessionData.DefaultGainByInputPortIndex;
			this.defaultVolumeRangesByOutputPortIndex = lowLevelFrontEndSessionData.DefaultVolumeByOutputPortIndex;
			this.gainRangesByInputPortIndex = lowLevelFrontEndSessionData.GainRangesByInputPortIndex;
			this.volumeRangesByOutputPortIndex = lowLevelFrontEndSessionData.VolumeRangesByOutputPortIndex;
			this.HeadphoneIndex = lowLevelFrontEndSessionData.HeadphoneOutputPortIndex;
			this.LineOutIndex = lowLevelFrontEndSessionData.LineOutOutputPortIndex;
			this.LineInIndex = lowLevelFrontEndSessionData.LineInInputPortIndex;
			this.MicrophoneIndex = lowLevelFrontEndSessionData.MicrophoneInputPortIndex;
			// For example, a headphone range with lower -60 and upper 0 gives
			// HeadphoneVolumeLowerHScaleLimit = -60 and HeadphoneVolumeUpperHScaleLimit = 0.
			if (this.volumeRangesByOutputPortIndex.TryGetValue(this.HeadphoneIndex, out var headphoneVolumeRange)) {
				this.HeadphoneVolumeUpperHScaleLimit = headphoneVolumeRange.upper;
				this.HeadphoneVolumeLowerHScaleLimit = headphoneVolumeRange.lower;
			}
			if (this.volumeRangesByOutputPortIndex.TryGetValue(this.LineOutIndex, out var lineOutVolumeRange)) {
				this.LineOutVolumeUpperHScaleLimit = lineOutVolumeRange.upper;
				this.LineOutVolumeLowerHScaleLimit = lineOutVolumeRange.lower;
			}
			if (this.gainRangesByInputPortIndex.TryGetValue(this.LineInIndex, out var lineInGainRange)) {
				this.LineInGainUpperHScaleLimit = lineInGainRange.upper;
				this.LineInGainLowerHScaleLimit = lineInGainRange.lower;
			}
			if (this.gainRangesByInputPortIndex.TryGetValue(this.MicrophoneIndex, out var microphoneGainRange)) {
				this.MicrophoneGainUpperHScaleLimit = microphoneGainRange.upper;
				this.MicrophoneGainLowerHScaleLimit = microphoneGainRange.lower;
			}
		}

		/// <summary>
		/// Raised after PropertyChanged when a setting property takes a new value. It is skipped
		/// while internalUpdate is true.
		/// </summary>
		public event EventHandler<EventArgs> SettingsChanged;
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// None is the only member. As a result, UpdateHasInvalidSettings always leaves
		/// InvalidProperties at None and HasInvalidSettings at false.
		/// </summary>
		[Flags]
		public enum InvalidProperty
		{
			None = 0
		};

		/// <summary>
		/// The setter raises PropertyChanged only when the value actually changes. UpdateDirtiness
		/// only ever sets this to true, so clearing the dirty state is left to the caller through
		/// this setter.
		/// </summary>
		public bool IsDirty
		{
			get { return this.isDirty; }
			set
			{
				if (value != this.isDirty) {
					this.isDirty = value;
					this.SignalPropertyChanged();
				}
			}
		}

		private bool isDirty;
		/// <summary>
		/// When true, UpdateDirtiness and SignalSettingsChanged return early, so changed values
		/// still raise PropertyChanged but neither mark the model dirty nor raise SettingsChanged.
		/// </summary>
		private bool internalUpdate;

		/// <summary>
		/// int.MinValue marks a value that has not been loaded yet. Any real value set afterwards
		/// counts as a change, so the first load always raises the full event chain.
		/// </summary>
		private int lineInGain = int.MinValue;
		public int LineInGain
		{
			get { return this.lineInGain; }
			set
			{
				// Validity and dirtiness are updated before the events fire, so handlers of
				// PropertyChanged and SettingsChanged already see the new IsDirty and
				// HasInvalidSettings.
				if (this.lineInGain != value) {
					this.lineInGain = value;
					this.UpdateHasInvalidSettings();
					this.UpdateDirtiness();
					this.SignalPropertyChanged();
					this.SignalSettingsChanged();
				}
			}
		}

		private bool lineInMute;
		public bool LineInMute
		{
			get { return this.lineInMute; }
			set
			{
				if (this.lineInMute != value) {
					this.lineInMute = value;
					this.UpdateHasInvalidSettings();
					this.UpdateDirtiness();
					this.SignalPropertyChanged();
					this.SignalSettingsChanged();
				}
			}
		}

		private int microphoneGain = int.MinValue;
		public int MicrophoneGain
		{
			get { return this.microphoneGain; }
			set
			{
				if (this.microphoneGain != value) {
					this.microphoneGain = value;
					this.UpdateHasInvalidSettings();
					this.UpdateDirtiness();
					this.SignalPropertyChanged();
					this.SignalSettingsChanged();
				}
			}
		}


		private bool microphoneMute;
		public bool MicrophoneMute
		{
			get { return this.microphoneMute; }
			set
			{
				if (this.microphoneMute != value) {
					this.microphoneMute = value;
					this.UpdateHasInvalidSettings();
					this.UpdateDirtiness();
					this.SignalPropertyChanged();
					this.SignalSettingsChanged();
				}
			}
		}

		private int lineOutVolume = int.MinValue;
		public int LineOutVolume
		{
			get { return this.lineOutVolume; }
			set
			{
				if (this.lineOutVolume != value) {
					this.lineOutVolume = value;
					this.UpdateHasInvalidSettings();
					this.UpdateDirtiness();
					this.SignalPropertyChanged();
					this.SignalSettingsChanged();
				}
			}
		}

		private bool lineOutMute;
		public bool LineOutMute
		{
			get { return this.lineOutMute; }
			set
			{
				if (this.lineOutMute != value) {
					this.lineOutMute = value;
					this.UpdateHasInvalidSettings();
					this.UpdateDirtiness();
					this.SignalPropertyChanged();
					this.SignalSettingsChanged();
				}
			}
		}

		private int headphoneVolume = int.MinValue;
		public int HeadphoneVolume
		{
			get { return this.headphoneVolume; }
			set
			{
				if (this.headphoneVolume != value) {
					this.headphoneVolume = value;
					this.UpdateHasInvalidSettings();
					this.UpdateDirtiness();
					this.SignalPropertyChanged();
					this.SignalSettingsChanged();
				}
			}
		}

		private bool headphoneMute;
		public bool HeadphoneMute
		{
			get { return this.headphoneMute; }
			set
			{
				if (this.headphoneMute != value) {
					this.headphoneMute = value;
					this.UpdateHasInvalidSettings();
					this.UpdateDirtiness();
					this.SignalPropertyChanged();
					this.SignalSettingsChanged();
				}
			}
		}

		/// <summary>
		/// The four port indexes are set once in the constructor. They pick out the entries in the
		/// range and default dictionaries for each port.
		/// </summary>
		public int HeadphoneIndex { get; private set; }

		public int LineOutIndex { get; private set; }

		public int LineInIndex { get; private set; }

		public int MicrophoneIndex { get; private set; }

		/// <summary>
		/// These scale limits stay 0.0 unless the constructor found a range entry for the port. The
		/// lower limit is the offset that the ForHardware properties subtract.
		/// </summary>
		public double HeadphoneVolumeUpperHScaleLimit { get; private set; }

		public double HeadphoneVolumeLowerHScaleLimit { get; private set; }

		public double LineOutVolumeUpperHScaleLimit { get; private set; }

		public double LineOutVolumeLowerHScaleLimit { get; private set; }

		public double LineInGainUpperHScaleLimit { get; private set; }

		public double LineInGainLowerHScaleLimit { get; private set; }

		public double MicrophoneGainUpperHScaleLimit { get; private set; }

		public double MicrophoneGainLowerHScaleLimit { get; private set; }

		private Rx.LocalSettingsViewModel.InvalidProperty invalidProperties;
		public Rx.LocalSettingsViewModel.InvalidProperty InvalidProperties
		{
			get
			{
				return this.invalidProperties;
			}
			private set
			{
				if (this.invalidProperties != value) {
					this.invalidProperties = value;
					this.SignalPropertyChanged();
				}
			}
		}

		bool hasInvalidSettings;
		public bool HasInvalidSettings
		{
			get
			{
				return this.hasInvalidSettings;
			}
			set
			{
				if (this.hasInvalidSettings != value) {
					this.hasInvalidSettings = value;
					this.SignalPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Moves the scale value so that the lower limit maps to 0. With HeadphoneVolume -20 and a
		/// lower limit of -60, the result is -20 - (-60) = 40. The cast truncates toward zero, so a
		/// lower limit of -60.5 is treated as -60.
		/// </summary>
		public int VolumeHeadphoneForHardware
		{
			get { return this.HeadphoneVolume - (int)this.HeadphoneVolumeLowerHScaleLimit; }
		}

		public int VolumeLineOutForHardware
		{
			get { return this.LineOutVolume - (int)this.LineOutVolumeLowerHScaleLimit; }
		}

		public int GainLineInForHardware
		{
			get { return this.LineInGain - (int)this.LineInGainLowerHScaleLimit; }
		}

		public int GainMicrophoneForHardware
		{
			get { return this.MicrophoneGain - (int)this.MicrophoneGainLowerHScaleLimit; }
		}

		/// <summary>
		/// Does nothing when the microphone index has no default entry. Otherwise it goes through
		/// the public setters, so the full change chain runs for each value that differs.
		/// </summary>
		public void ResetMicrophoneGain()
		{
			if (this.defaultGainRangesByInputPortIndex.TryGetValue(this.MicrophoneIndex, out var gain)) {
				// The default is a double and is truncated toward zero: 12.9 becomes 12 and -3.7
				// becomes -3.
				this.MicrophoneGain = (int)gain.gain;
				this.MicrophoneMute = gain.mute;
			}
		}

		public void ResetLineInGain()
		{
			if (this.defaultGainRangesByInputPortIndex.TryGetValue(this.LineInIndex, out var lineInGain)) {
				this.LineInGain = (int)lineInGain.gain;
				this.LineInMute = lineInGain.mute;
			}
		}

		public void ResetHeadphoneVolume()
		{
			if (this.defaultVolumeRangesByOutputPortIndex.TryGetValue(this.HeadphoneIndex, out var headphoneVolume)) {
				this.HeadphoneVolume = (int)headphoneVolume.volume;
				this.HeadphoneMute = headphoneVolume.mute;
			}
		}

		public void ResetLineOutVolume()
		{
			if (this.defaultVolumeRangesByOutputPortIndex.TryGetValue(this.LineOutIndex, out var lineOutVolume)) {
				this.LineOutVolume = (int)lineOutVolume.volume;
				this.LineOutMute = lineOutVolume.mute;
			}
		}

		/// <summary>
		/// Returns without touching anything if the settings object or any of its three sections is
		/// null. Each property is assigned on its own, so one call can raise PropertyChanged and
		/// SettingsChanged once for every value that differs.
		/// </summary>
		public void UpdateViewModelWithSettings(LocalSettings localSettings)
		{
			if (localSettings == null || localSettings.AnalogAudioOutSettings == null || localSettings.AnalogAudioInSettings == null || localSettings.MonitorsSettings == null) {
				return;
			}
			this.HeadphoneVolume = localSettings.AnalogAudioOutSettings.HeadphoneVolume;
			this.HeadphoneMute = localSettings.AnalogAudioOutSettings.HeadphoneMute;
			this.LineOutVolume = localSettings.AnalogAudioOutSettings.LineOutVolume;
			this.LineOutMute = localSettings.AnalogAudioOutSettings.LineOutMute;
			this.MicrophoneGain = localSettings.AnalogAudioInSettings.MicrophoneGain;
			this.MicrophoneMute = localSettings.AnalogAudioInSettings.MicrophoneMute;
			this.LineInGain = localSettings.AnalogAudioInSettings.LineInGain;
			this.LineInMute = localSettings.AnalogAudioInSettings.LineInMute;
			// Only the first four monitor entries are used. With fewer entries, the remaining
			// orientations keep their current values. Entries past index 3 fall through the switch
			// and are ignored.
			for (int i = 0; i < localSettings.MonitorsSettings.Length; i++) {
				switch (i) {
					case 0:
						this.Monitor1Orientation = localSettings.MonitorsSettings[i].Orientation;
						break;
					case 1:
						this.Monitor2Orientation = localSettings.MonitorsSettings[i].Orientation;
						break;
					case 2:
						this.Monitor3Orientation = localSettings.MonitorsSettings[i].Orientation;
						break;
					case 3:
						this.Monitor4Orientation = localSettings.MonitorsSettings[i].Orientation;
						break;
				}
			}
		}

		/// <summary>
		/// The orientation properties follow the same change chain as the audio settings.
		/// </summary>
		private MonitorOrientation monitor1Orientation;
		public MonitorOrientation Monitor1Orientation
		{
			get { return this.monitor1Orientation; }
			set
			{
				if (this.monitor1Orientation != value) {
					this.monitor1Orientation = value;
					this.UpdateHasInvalidSettings();
					this.UpdateDirtiness();
					this.SignalPropertyChanged();
					this.SignalSettingsChanged();
				}
			}
		}

		private MonitorOrientation monitor2Orientation;
		public MonitorOrientation Monitor2Orientation
		{
			get { return this.monitor2Orientation; }
			set
			{
				if (this.monitor2Orientation != value) {
					this.monitor2Orientation = value;
					this.UpdateHasInvalidSettings();
					this.UpdateDirtiness();
					this.SignalPropertyChanged();
					this.SignalSettingsChanged();
				}
			}
		}

		private MonitorOrientation monitor3Orientation;
		public MonitorOrientation Monitor3Orientation
		{
			get { return this.monitor3Orientation; }
			set
			{
				if (this.monitor3Orientation != value) {
					this.monitor3Orientation = value;
					this.UpdateHasInvalidSettings();
					this.UpdateDirtiness();
					this.SignalPropertyChanged();
					this.SignalSettingsChanged();
				}
			}
		}

		private MonitorOrientation monitor4Orientation;
		public MonitorOrientation Monitor4Orientation
		{
			get { return this.monitor4Orientation; }
			set
			{
				if (this.monitor4Orientation != value) {
					this.monitor4Orientation = value;
					this.UpdateHasInvalidSettings();
					this.UpdateDirtiness();
					this.SignalPropertyChanged();
					this.SignalSettingsChanged();
				}
			}
		}

		/// <summary>
		/// Public so that callers can mark the model dirty without changing a value. Inside an
		/// internal update it leaves IsDirty as it is.
		/// </summary>
		public void UpdateDirtiness()
		{
			if (this.internalUpdate) {
				// if we are actually doing an update, we have to be clean
				return;
			}
			this.IsDirty = true;
		}

		private void SignalSettingsChanged()
		{
			if (this.internalUpdate) {
				// if we are actually doing an update, we have to be clean
				return;
			}
			this.SettingsChanged?.Invoke(this, new EventArgs());
		}

		/// <summary>
		/// Sets InvalidProperties first and then derives HasInvalidSettings from it, so each
		/// property raises its own PropertyChanged only if its value actually changed.
		/// </summary>
		private void UpdateHasInvalidSettings()
		{
			var newProperties = Rx.LocalSettingsViewModel.InvalidProperty.None;
			this.InvalidProperties = newProperties;
			// Any nonzero flag combination means invalid. With None, the result is false.
			this.HasInvalidSettings = (uint)this.InvalidProperties != 0;
		}

		/// <summary>
		/// When this is called from a property setter, CallerMemberName supplies that property's
		/// name, for example "LineInGain", which is what bindings listen for.
		/// </summary>
		private void SignalPropertyChanged([CallerMemberName] string propertyName = "")
		{
			this.PropertyChanged?.Invoke(this,
				new PropertyChangedEventArgs(propertyName));
		}
	}
}
