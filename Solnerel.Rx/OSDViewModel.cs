/*
 * Top-level settings model for the receiver's on-screen display. It builds and exposes a
 * LocalSettingsViewModel from the same session data, and keeps its own dirty state, validity flags
 * and change events with the same change-only notification pattern. SetSettings and
 * SetSettingsWithViewModel have empty bodies. The dirty state here changes only through the
 * IsDirty setter and UpdateDirtiness.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Utilities.Device;

namespace Solnerel.Rx {
    public class OSDViewModel:INotifyPropertyChanged
    {
        [Flags]
        public enum InvalidProperty
        {
            None = 0,
        };

        public OSDViewModel(Device.ILowLevelFrontEndSessionData lowLevelFrontEndSessionData)
        {
            // The nested model gets its port indexes, ranges and defaults from the same session
            // data object.
            this.LocalSettingsViewModel = new LocalSettingsViewModel(lowLevelFrontEndSessionData);
        }

        public event EventHandler<System.EventArgs> SettingsChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public LocalSettingsViewModel LocalSettingsViewModel { get; }

        public bool IsDirty
        {
            get { return this.isDirty; }
            set
            {
                if (value != this.isDirty)
                {
                    this.isDirty = value;
                    this.SignalPropertyChanged();
                }
            }
        }

        private bool isDirty;
        /// <summary>
        /// When true, UpdateDirtiness and SignalSettingsChanged return without doing anything.
        /// </summary>
        private bool internalUpdate;

        private InvalidProperty invalidProperties;
        public InvalidProperty InvalidProperties
        {
            get
            {
                return this.invalidProperties;
            }
            private set
            {
                if (this.invalidProperties != value)
                {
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
                if (this.hasInvalidSettings != value)
                {
                    this.hasInvalidSettings = value;
                    this.SignalPropertyChanged();
                }
            }
        }

        public void SetSettingsWithViewModel()
        {
        }

        public void SetSettings(LocalSettings localSettings)
        {
        }

        /// <summary>
        /// Unlike LocalSettingsViewModel.UpdateDirtiness, this sets IsDirty to false. Calling it
        /// outside an internal update therefore clears the dirty state.
        /// </summary>
        public void UpdateDirtiness()
        {
            if (this.internalUpdate)
            {
                // if we are actually doing an update, we have to be clean
                return;
            }
            this.IsDirty = false;
        }

        private void SignalSettingsChanged()
        {
            if (this.internalUpdate)
            {
                // if we are actually doing an update, we have to be clean
                return;
            }
            this.SettingsChanged?.Invoke(this, new System.EventArgs());
        }

        /// <summary>
        /// InvalidProperty has only None, so this sets HasInvalidSettings to false.
        /// </summary>
        private void UpdateHasInvalidSettings()
        {
            var newProperties = InvalidProperty.None;
            this.InvalidProperties = newProperties;
            this.HasInvalidSettings = (uint)this.InvalidProperties != 0;
        }

        /// <summary>
        /// CallerMemberName fills in the name of the calling property, for example "IsDirty".
        /// </summary>
        private void SignalPropertyChanged([CallerMemberName] string propertyName = "")
        {
            this.PropertyChanged?.Invoke(this,
                new PropertyChangedEventArgs(propertyName));
        }
    }
}
