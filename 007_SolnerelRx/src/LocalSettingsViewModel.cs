/*
 * Holds the editable local audio and monitor settings for a device session and exposes them to
 * bindings through property-change notifications. The constructor reads port indices, allowed gain
 * and volume ranges, and default values from the session's low-level front-end data. Initialize
 * then fills the properties from the settings file, puts defaults in place of out-of-range or
 * missing audio values, and writes a corrected file when it had to. UpdateViewModelWithSettings
 * copies a settings object into the properties, and SetSettingsWithViewModel copies them back out.
 * Every tracked property setter runs the same sequence: store the value, recompute validity, mark
 * the model dirty, then raise its own change event.
 */
using AppAndDevice;
using Solnerel.Device.Interfaces;
using Solnerel.Types;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Utilities.Device;

namespace Solnerel.Rx
{
    /// <summary>
    /// Gain and volume are held on a human scale whose bounds come from the per-port range tables.
    /// The *ForHardware properties shift those values so that the lower bound maps to zero.
    /// </summary>
    public class LocalSettingsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets a value indicating whether the view model is currently in edition (dirty = changes not applied).
        /// </summary>
        /// <value>The data is dirty.</value>
        public bool IsDirty
        {
            get => _isDirty;
            set
            {
                // The event is raised only on an actual change, so repeated calls from
                // UpdateDirtiness that set true notify listeners once.
                if (value != _isDirty)
                {
                    _isDirty = value;
                    SignalPropertyChanged(nameof(IsDirty));
                }
            }
        }

        #region Audio settings

        /// <summary>
        /// Tracked setter pattern shared by every audio and monitor property. Setting the same
        /// value again does nothing: no event fires and the model is not marked dirty. Validity and
        /// dirtiness are updated before this property's own event, so a listener already sees
        /// current HasInvalidSettings and IsDirty values when the event arrives.
        /// </summary>
        public int LineInGain
        {
            get => lineInGain;
            set
            {
                if (lineInGain != value)
                {
                    lineInGain = value;
                    UpdateHasInvalidSettings();
                    UpdateDirtiness();
                    SignalPropertyChanged(nameof(LineInGain));
                }
            }
        }

        public bool LineInMute
        {
            get => lineInMute;
            set
            {
                if (lineInMute != value)
                {
                    lineInMute = value;
                    UpdateHasInvalidSettings();
                    UpdateDirtiness();
                    SignalPropertyChanged(nameof(LineInMute));
                }
            }
        }

        public int MicrophoneGain
        {
            get => microphoneGain;
            set
            {
                if (microphoneGain != value)
                {
                    microphoneGain = value;
                    UpdateHasInvalidSettings();
                    UpdateDirtiness();
                    SignalPropertyChanged(nameof(MicrophoneGain));
                }
            }
        }

        public bool MicrophoneMute
        {
            get => microphoneMute;
            set
            {
                if (microphoneMute != value)
                {
                    microphoneMute = value;
                    UpdateHasInvalidSettings();
                    UpdateDirtiness();
                    SignalPropertyChanged(nameof(MicrophoneMute));
                }
            }
        }

        public int LineOutVolume
        {
            get => lineOutVolume;
            set
            {
                if (lineOutVolume != value)
                {
                    lineOutVolume = value;
                    UpdateHasInvalidSettings();
                    UpdateDirtiness();
                    SignalPropertyChanged(nameof(LineOutVolume));
                }
            }
        }

        public bool LineOutMute
        {
            get => lineOutMute;
            set
            {
                if (lineOutMute != value)
                {
                    lineOutMute = value;
                    UpdateHasInvalidSettings();
                    UpdateDirtiness();
                    SignalPropertyChanged(nameof(LineOutMute));
                }
            }
        }

        public int HeadphoneVolume
        {
            get => headphoneVolume;
            set
            {
                if (headphoneVolume != value)
                {
                    headphoneVolume = value;
                    UpdateHasInvalidSettings();
                    UpdateDirtiness();
                    SignalPropertyChanged(nameof(HeadphoneVolume));
                }
            }
        }

        public bool HeadphoneMute
        {
            get => headphoneMute;
            set
            {
                if (headphoneMute != value)
                {
                    headphoneMute = value;
                    UpdateHasInvalidSettings();
                    UpdateDirtiness();
                    SignalPropertyChanged(nameof(HeadphoneMute));
                }
            }
        }

        /// <summary>
        /// Gets the index of the Headphone port (ie. AnalogOutput3)
        /// </summary>
        public int HeadphoneIndex { get; }
        /// <summary>
        /// Gets the index of the Line Out port (ie. AnalogOutput2)
        /// </summary>
        public int LineOutIndex { get; }
        /// <summary>
        /// Gets the index of the Line In port (ie. AnalogInput1)
        /// </summary>
        public int LineInIndex { get; }
        /// <summary>
        /// Gets the index of the Microphone port (ie. AnalogInput2)
        /// </summary>
        public int MicrophoneIndex { get; }

        /// <summary>
        /// Human-scale bounds for each port are set once in the constructor. If the range table has
        /// no entry for the port, both bounds stay at 0.
        /// </summary>
        public double HeadphoneVolumeUpperHScaleLimit { get; }
        public double HeadphoneVolumeLowerHScaleLimit { get; }

        public double LineOutVolumeUpperHScaleLimit { get; }
        public double LineOutVolumeLowerHScaleLimit { get; }

        public double LineInGainUpperHScaleLimit { get; }
        public double LineInGainLowerHScaleLimit { get; }

        public double MicrophoneGainUpperHScaleLimit { get; }
        public double MicrophoneGainLowerHScaleLimit { get; }

        /// <summary>
        /// Flag set of the properties that fail validation. HasInvalidSettings mirrors whether this
        /// set is non-empty.
        /// </summary>
        public InvalidProperty InvalidProperties
        {
            get => invalidProperties;
            private set
            {
                if (invalidProperties != value)
                {
                    invalidProperties = value;
                    SignalPropertyChanged(nameof(InvalidProperties));
                }
            }
        }

        private InvalidProperty invalidProperties = InvalidProperty.None;

        /// <summary>
        /// Kept in step with InvalidProperties by UpdateHasInvalidSettings, which assigns this
        /// value right after the flag set.
        /// </summary>
        public bool HasInvalidSettings
        {
            get => hasInvalidSettings;
            set
            {
                if (hasInvalidSettings != value)
                {
                    hasInvalidSettings = value;
                    SignalPropertyChanged(nameof(HasInvalidSettings));
                }
            }
        }

        private bool hasInvalidSettings;

        /// <summary>
        /// Shifts the scale so its lower bound becomes 0. With a lower limit of -12 and a
        /// HeadphoneVolume of 3, the hardware value is 15. The cast truncates toward zero, so a
        /// limit of -12.5 is treated as -12.
        /// </summary>
        public int VolumeHeadphoneForHardware => HeadphoneVolume - (int)HeadphoneVolumeLowerHScaleLimit;
        public int VolumeLineOutForHardware => LineOutVolume - (int)LineOutVolumeLowerHScaleLimit;
        public int GainLineInForHardware => LineInGain - (int)LineInGainLowerHScaleLimit;
        public int GainMicrophoneForHardware => MicrophoneGain - (int)MicrophoneGainLowerHScaleLimit;
        #endregion

        /// <summary>
        /// Triggered when a device property changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #region Video settings

        /// <summary>
        /// Orientation of the first video output. Monitor2 to Monitor4 follow the same pattern and
        /// map to entries 1 to 3 of MonitorsSettings in every copy loop of this class.
        /// </summary>
        public MonitorOrientation Monitor1Orientation
        {
            get => monitor1Orientation;
            set
            {
                if (monitor1Orientation != value)
                {
                    monitor1Orientation = value;
                    UpdateHasInvalidSettings();
                    UpdateDirtiness();
                    SignalPropertyChanged(nameof(Monitor1Orientation));
                }
            }
        }

        public MonitorOrientation Monitor2Orientation
        {
            get => monitor2Orientation;
            set
            {
                if (monitor2Orientation != value)
                {
                    monitor2Orientation = value;
                    UpdateHasInvalidSettings();
                    UpdateDirtiness();
                    SignalPropertyChanged(nameof(Monitor2Orientation));
                }
            }
        }

        public MonitorOrientation Monitor3Orientation
        {
            get => monitor3Orientation;
            set
            {
                if (monitor3Orientation != value)
                {
                    monitor3Orientation = value;
                    UpdateHasInvalidSettings();
                    UpdateDirtiness();
                    SignalPropertyChanged(nameof(Monitor3Orientation));
                }
            }
        }

        public MonitorOrientation Monitor4Orientation
        {
            get => monitor4Orientation;
            set
            {
                if (monitor4Orientation != value)
                {
                    monitor4Orientation = value;
                    UpdateHasInvalidSettings();
                    UpdateDirtiness();
                    SignalPropertyChanged(nameof(Monitor4Orientation));
                }
            }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalSettingsViewModel"/> class.
        /// </summary>
        /// <param name="sessionData">The session data.</param>
        public LocalSettingsViewModel(ISessionData sessionData)
        {
            // The four range and default dictionaries are stored as given and read again later by
            // Initialize and the Reset methods.
            ILowLevelFrontEndSessionData lowLevelFrontEndSessionData = sessionData.LowLevelFrontEndSessionData;
            // Default tables hold the port, a default value and a mute flag. Range tables hold the
            // port, a native upper limit, and the lower and upper human-scale limits.
            defaultGainRangesByInputPortIndex = lowLevelFrontEndSessionData.DefaultGainByInputPortIndex;
            defaultVolumeRangesByOutputPortIndex = lowLevelFrontEndSessionData.DefaultVolumeByOutputPortIndex;
            gainRangesByInputPortIndex = lowLevelFrontEndSessionData.GainRangesByInputPortIndex;
            volumeRangesByOutputPortIndex = lowLevelFrontEndSessionData.VolumeRangesByOutputPortIndex;
            HeadphoneIndex = lowLevelFrontEndSessionData.HeadphoneOutputPortIndex;
            LineOutIndex = lowLevelFrontEndSessionData.LineOutOutputPortIndex;
            LineInIndex = lowLevelFrontEndSessionData.LineInInputPortIndex;
            MicrophoneIndex = lowLevelFrontEndSessionData.MicrophoneInputPortIndex;
            // The video output count of the device type; it is used only to size a new
            // MonitorsSettings array in SetSettingsWithViewModel.
            videoCount = sessionData.CommonInformationSessionData.DetailedDeviceType.VideoIOCount();

            // Each limit pair is copied only when the port has a range entry. A missing entry
            // leaves both limits at 0, and then the matching *ForHardware value equals the raw
            // gain or volume.
            if (volumeRangesByOutputPortIndex.TryGetValue(HeadphoneIndex, out (int PortIndex, int NativeScaleUpperLimit, double LowerHScaleLimit, double UpperHScaleLimit) headphoneVolumeData))
            {
                HeadphoneVolumeUpperHScaleLimit = headphoneVolumeData.UpperHScaleLimit;
                HeadphoneVolumeLowerHScaleLimit = headphoneVolumeData.LowerHScaleLimit;
            }
            if (volumeRangesByOutputPortIndex.TryGetValue(LineOutIndex, out (int PortIndex, int NativeScaleUpperLimit, double LowerHScaleLimit, double UpperHScaleLimit) lineOutVolumeData))
            {

                LineOutVolumeUpperHScaleLimit = lineOutVolumeData.UpperHScaleLimit;
                LineOutVolumeLowerHScaleLimit = lineOutVolumeData.LowerHScaleLimit;
            }
            if (gainRangesByInputPortIndex.TryGetValue(LineInIndex, out (int PortIndex, int NativeScaleUpperLimit, double LowerHScaleLimit, double UpperHScaleLimit) lineInGainData))
            {
                LineInGainUpperHScaleLimit = lineInGainData.UpperHScaleLimit;
                LineInGainLowerHScaleLimit = lineInGainData.LowerHScaleLimit;
            }
            if (gainRangesByInputPortIndex.TryGetValue(MicrophoneIndex, out (int PortIndex, int NativeScaleUpperLimit, double LowerHScaleLimit, double UpperHScaleLimit) microphoneGainData))
            {
                MicrophoneGainUpperHScaleLimit = microphoneGainData.UpperHScaleLimit;
                MicrophoneGainLowerHScaleLimit = microphoneGainData.LowerHScaleLimit;
            }
        }

        /// <summary>
        /// Initializes the view model with the saved local settings.
        /// </summary>
        /// <param name="isAudioDisabled">Whether audio is disabled.</param>
        public void Initialize(bool isAudioDisabled)
        {
            LocalSettings localSettings = FileManager.Instance.Load<LocalSettings>();

            // Set whenever a value had to be replaced by a default, so that a corrected file is
            // written at the end.
            bool needSave = false;
            if (localSettings != null)
            {
                // Make sure values are in valid range
                bool isMicrophoneGainValid = false;
                bool isLineInGainValid = false;
                bool isHeadphoneVolumeValid = false;
                bool isLineOutVolumeValid = false;

                // All four range lookups must succeed before any saved audio value is used. If any
                // port lacks a range, the whole audio block is treated as unusable.
                if (gainRangesByInputPortIndex.TryGetValue(MicrophoneIndex, out (int PortIndex, int NativeScaleUpperLimit, double LowerHScaleLimit, double UpperHScaleLimit) microphoneGainRange) &&
                    gainRangesByInputPortIndex.TryGetValue(LineInIndex, out (int PortIndex, int NativeScaleUpperLimit, double LowerHScaleLimit, double UpperHScaleLimit) lineInGainRange) &&
                    volumeRangesByOutputPortIndex.TryGetValue(HeadphoneIndex, out (int PortIndex, int NativeScaleUpperLimit, double LowerHScaleLimit, double UpperHScaleLimit) headphoneVolumeRange) &&
                    volumeRangesByOutputPortIndex.TryGetValue(LineOutIndex, out (int PortIndex, int NativeScaleUpperLimit, double LowerHScaleLimit, double UpperHScaleLimit) lineOutVolumeRange))
                {
                    AnalogAudioInSettings analogAudioInSettings = localSettings.AnalogAudioInSettings;
                    // The bounds are inclusive. With a range of -12 to 12, a saved gain of 12 is
                    // kept and 13 is rejected.
                    isMicrophoneGainValid = analogAudioInSettings.MicrophoneGain <= microphoneGainRange.UpperHScaleLimit && analogAudioInSettings.MicrophoneGain >= microphoneGainRange.LowerHScaleLimit;
                    isLineInGainValid = analogAudioInSettings.LineInGain <= lineInGainRange.UpperHScaleLimit && analogAudioInSettings.LineInGain >= lineInGainRange.LowerHScaleLimit;

                    AnalogAudioOutSettings analogAudioOutSettings = localSettings.AnalogAudioOutSettings;
                    isHeadphoneVolumeValid = analogAudioOutSettings.HeadphoneVolume <= headphoneVolumeRange.UpperHScaleLimit && analogAudioOutSettings.HeadphoneVolume >= headphoneVolumeRange.LowerHScaleLimit;
                    isLineOutVolumeValid = analogAudioOutSettings.LineOutVolume <= lineOutVolumeRange.UpperHScaleLimit && analogAudioOutSettings.LineOutVolume >= lineOutVolumeRange.LowerHScaleLimit;

                    // An out-of-range gain also discards the saved mute, because the reset takes
                    // both values from the defaults.
                    if (!isMicrophoneGainValid)
                    {
                        ResetMicrophoneGain();
                        needSave = true;
                    }
                    else
                    {
                        // Mute from the file is applied only together with a valid gain from the
                        // same file.
                        MicrophoneGain = analogAudioInSettings.MicrophoneGain;
                        MicrophoneMute = analogAudioInSettings.MicrophoneMute;
                    }
                    if (!isLineInGainValid)
                    {
                        ResetLineInGain();
                        needSave = true;
                    }
                    else
                    {
                        LineInGain = analogAudioInSettings.LineInGain;
                        LineInMute = analogAudioInSettings.LineInMute;
                    }
                    if (!isHeadphoneVolumeValid)
                    {
                        ResetHeadphoneVolume();
                        needSave = true;
                    }
                    else
                    {
                        HeadphoneVolume = analogAudioOutSettings.HeadphoneVolume;
                        HeadphoneMute = analogAudioOutSettings.HeadphoneMute;
                    }
                    if (!isLineOutVolumeValid)
                    {
                        ResetLineOutVolume();
                        needSave = true;
                    }
                    else
                    {
                        LineOutVolume = analogAudioOutSettings.LineOutVolume;
                        LineOutMute = analogAudioOutSettings.LineOutMute;
                    }

                }
                else if (!isAudioDisabled)
                {
                    // Reached when a range lookup failed. With audio disabled, nothing is reset or
                    // saved here, and the audio properties keep their current values, which are
                    // int.MinValue if nothing has set them yet.
                    ResetHeadphoneVolume();
                    ResetLineOutVolume();
                    ResetLineInGain();
                    ResetMicrophoneGain();
                    needSave = true;
                }

                // Monitors orientation
                if (localSettings.MonitorsSettings != null)
                {
                    // Only the first four entries are applied and any further entries are ignored.
                    // A shorter array leaves the remaining orientations unchanged.
                    for (int i = 0; i < localSettings.MonitorsSettings.Length; i++)
                    {
                        switch (i)
                        {
                            case 0:
                                Monitor1Orientation = localSettings.MonitorsSettings[i].Orientation;
                                break;
                            case 1:
                                Monitor2Orientation = localSettings.MonitorsSettings[i].Orientation;
                                break;
                            case 2:
                                Monitor3Orientation = localSettings.MonitorsSettings[i].Orientation;
                                break;
                            case 3:
                                Monitor4Orientation = localSettings.MonitorsSettings[i].Orientation;
                                break;
                        }
                    }
                }
            }
            else if (!isAudioDisabled)
            {
                // No settings file was loaded. Audio values start from their defaults unless audio
                // is disabled, and monitor orientations keep their current values.
                ResetHeadphoneVolume();
                ResetLineOutVolume();
                ResetLineInGain();
                ResetMicrophoneGain();
                needSave = true;
            }

            // Something went wrong in previous file -> let's save a valid one!
            if (needSave)
            {
                // The corrected file is rebuilt from the current properties rather than patched
                // from the loaded object, so monitor orientations are written as they stand after
                // loading.
                LocalSettings validSettings = new LocalSettings();
                SetSettingsWithViewModel(validSettings);
                FileManager.Instance.Save(validSettings);
            }
        }

        /// <summary>
        /// Takes gain and mute from the port's default entry. The cast truncates DefaultValue
        /// toward zero, so 3.7 becomes 3 and -3.7 becomes -3. Without a default entry, nothing
        /// changes. Both values go through the setters, so they raise events and mark the model
        /// dirty.
        /// </summary>
        public void ResetMicrophoneGain()
        {
            if (defaultGainRangesByInputPortIndex.TryGetValue(MicrophoneIndex, out (int PortIndex, double DefaultValue, bool Mute) defaultRange))
            {
                MicrophoneGain = (int)defaultRange.DefaultValue;
                MicrophoneMute = defaultRange.Mute;
            }
        }

        /// <summary>
        /// Same scheme as ResetMicrophoneGain, applied to the line-in port's default entry.
        /// </summary>
        public void ResetLineInGain()
        {
            if (defaultGainRangesByInputPortIndex.TryGetValue(LineInIndex, out (int PortIndex, double DefaultValue, bool Mute) gainRange))
            {
                LineInGain = (int)gainRange.DefaultValue;
                LineInMute = gainRange.Mute;
            }
        }

        /// <summary>
        /// Same scheme as ResetMicrophoneGain, applied to the headphone port's default volume
        /// entry.
        /// </summary>
        public void ResetHeadphoneVolume()
        {
            if (defaultVolumeRangesByOutputPortIndex.TryGetValue(HeadphoneIndex, out (int PortIndex, double DefaultValue, bool Mute) volumeRange))
            {
                HeadphoneVolume = (int)volumeRange.DefaultValue;
                HeadphoneMute = volumeRange.Mute;
            }
        }

        /// <summary>
        /// Same scheme as ResetMicrophoneGain, applied to the line-out port's default volume entry.
        /// </summary>
        public void ResetLineOutVolume()
        {
            if (defaultVolumeRangesByOutputPortIndex.TryGetValue(LineOutIndex, out (int PortIndex, double DefaultValue, bool Mute) volumeRange))
            {
                LineOutVolume = (int)volumeRange.DefaultValue;
                LineOutMute = volumeRange.Mute;
            }
        }

        /// <summary>
        /// Updates the data with the specified settings.
        /// <para> Note that the <see cref="LocalSettings"/> should be null if the connected device does not support it.</para>
        /// </summary>
        /// <param name="localSettings">The settings.</param>
        public void UpdateViewModelWithSettings(LocalSettings localSettings)
        {
            // Any missing section aborts the whole update, so the properties are never left half
            // copied from this object.
            if (localSettings is null ||
                localSettings.AnalogAudioOutSettings == null || localSettings.AnalogAudioInSettings == null ||
                localSettings.MonitorsSettings == null)
            {
                return;
            }

            // It is important to update the variables and raise the events!
            HeadphoneVolume = localSettings.AnalogAudioOutSettings.HeadphoneVolume;
            HeadphoneMute = localSettings.AnalogAudioOutSettings.HeadphoneMute;
            LineOutVolume = localSettings.AnalogAudioOutSettings.LineOutVolume;
            LineOutMute = localSettings.AnalogAudioOutSettings.LineOutMute;
            // Values are taken as they are, without the range check that Initialize applies.
            MicrophoneGain = localSettings.AnalogAudioInSettings.MicrophoneGain;
            MicrophoneMute = localSettings.AnalogAudioInSettings.MicrophoneMute;
            LineInGain = localSettings.AnalogAudioInSettings.LineInGain;
            LineInMute = localSettings.AnalogAudioInSettings.LineInMute;
            // As in Initialize, entries past the fourth are ignored, and a shorter array leaves
            // the remaining orientations unchanged.
            for (int i = 0; i < localSettings.MonitorsSettings.Length; i++)
            {
                switch (i)
                {
                    case 0:
                        Monitor1Orientation = localSettings.MonitorsSettings[i].Orientation;
                        break;
                    case 1:
                        Monitor2Orientation = localSettings.MonitorsSettings[i].Orientation;
                        break;
                    case 2:
                        Monitor3Orientation = localSettings.MonitorsSettings[i].Orientation;
                        break;
                    case 3:
                        Monitor4Orientation = localSettings.MonitorsSettings[i].Orientation;
                        break;
                }
            }
        }

        public void SetSettingsWithViewModel(LocalSettings localSettings)
        {
            // A null target is ignored. Otherwise any missing section is created, so every field
            // can be written.
            if (localSettings is null)
                return;

            if (localSettings.AnalogAudioInSettings == null)
                localSettings.AnalogAudioInSettings = new AnalogAudioInSettings();
            localSettings.AnalogAudioInSettings.MicrophoneGain = MicrophoneGain;
            localSettings.AnalogAudioInSettings.MicrophoneMute = MicrophoneMute;
            localSettings.AnalogAudioInSettings.LineInGain = LineInGain;
            localSettings.AnalogAudioInSettings.LineInMute = LineInMute;

            if (localSettings.AnalogAudioOutSettings == null)
                localSettings.AnalogAudioOutSettings = new AnalogAudioOutSettings();
            localSettings.AnalogAudioOutSettings.HeadphoneVolume = HeadphoneVolume;
            localSettings.AnalogAudioOutSettings.HeadphoneMute = HeadphoneMute;
            localSettings.AnalogAudioOutSettings.LineOutVolume = LineOutVolume;
            localSettings.AnalogAudioOutSettings.LineOutMute = LineOutMute;

            if (localSettings.MonitorsSettings == null)
            {
                // A new array gets one entry per video output of the device type; for example, a
                // videoCount of 2 gives two entries.
                localSettings.MonitorsSettings = new MonitorSettings[videoCount];
                for (int i = 0; i < videoCount; i++)
                    localSettings.MonitorsSettings[i] = new MonitorSettings();
            }

            // An existing array keeps its length. Each entry is renumbered to its position, and
            // positions past 3 receive the default orientation because the model tracks only four
            // monitors.
            for (int i = 0; i < localSettings.MonitorsSettings.Length; i++)
            {
                localSettings.MonitorsSettings[i].PortIndex = i;
                localSettings.MonitorsSettings[i].Orientation = i switch
                {
                    0 => Monitor1Orientation,
                    1 => Monitor2Orientation,
                    2 => Monitor3Orientation,
                    3 => Monitor4Orientation,
                    _ => default,
                };
            }
        }

        /// <summary>
        /// Called by every tracked setter. It only ever sets IsDirty to true, and the call is
        /// skipped while internalUpdate is set. Nothing in this class clears IsDirty; clearing goes
        /// through its public setter.
        /// </summary>
        public void UpdateDirtiness()
        {
            if (internalUpdate)
                return;
            IsDirty = true;
        }

        /// <summary>
        /// Builds the flag set and assigns it first, then derives HasInvalidSettings from it. The
        /// two never disagree, and the InvalidProperties event fires before the HasInvalidSettings
        /// event.
        /// </summary>
        private void UpdateHasInvalidSettings()
        {
            InvalidProperty invalidProperty = InvalidProperty.None;

            InvalidProperties = invalidProperty;
            HasInvalidSettings = InvalidProperties != InvalidProperty.None;
        }

        /// <summary>
        /// Raises PropertyChanged with the given name; with no subscribers, the null-conditional
        /// call does nothing. Every caller here passes nameof(...) explicitly, so the
        /// CallerMemberName default is not relied on.
        /// </summary>
        private void SignalPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region attributes
        private readonly int videoCount;
        /// <summary>
        /// Default value and mute per input port, keyed by port index. Only the Reset methods read
        /// these entries.
        /// </summary>
        private readonly Dictionary<int, (int PortIndex, double DefaultValue, bool Mute)> defaultGainRangesByInputPortIndex;
        private readonly Dictionary<int, (int PortIndex, double DefaultValue, bool Mute)> defaultVolumeRangesByOutputPortIndex;
        /// <summary>
        /// Allowed human-scale range per port, keyed by port index. These entries feed the limit
        /// properties and the range check in Initialize.
        /// </summary>
        private readonly Dictionary<int, (int PortIndex, int NativeScaleUpperLimit, double LowerHScaleLimit, double UpperHScaleLimit)> gainRangesByInputPortIndex;
        private readonly Dictionary<int, (int PortIndex, int NativeScaleUpperLimit, double LowerHScaleLimit, double UpperHScaleLimit)> volumeRangesByOutputPortIndex;

        private bool _isDirty;
        private bool internalUpdate;
        private bool lineInMute;
        private bool microphoneMute;
        private bool lineOutMute;
        private bool headphoneMute;
        /// <summary>
        /// Starting at int.MinValue makes the first assignment of any real value differ from the
        /// field, so the setter runs its full update and raises its event.
        /// </summary>
        private int lineInGain = int.MinValue;
        private int microphoneGain = int.MinValue;
        private int lineOutVolume = int.MinValue;
        private int headphoneVolume = int.MinValue;
        private MonitorOrientation monitor1Orientation;
        private MonitorOrientation monitor2Orientation;
        private MonitorOrientation monitor3Orientation;
        private MonitorOrientation monitor4Orientation;

        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());
        #endregion

        #region InvalidProperty enum
        /// <summary>
        /// List of invalid properties
        /// </summary>
        [Flags]
        public enum InvalidProperty
        {
            /// <summary>
            /// Flags values combine bitwise. None must be 0 so that comparing against it in
            /// UpdateHasInvalidSettings means no flag is set.
            /// </summary>
            None = 0,
        }
        #endregion
    }
}
