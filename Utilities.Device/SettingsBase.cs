namespace Utilities.Device
{
    using System;
    using System.Xml.Serialization;
    using Utilities.Internal.Shared;

    /// <summary>
    /// A class for settings that should be saved on disk.
    /// Behavior can also be tuned to auto-save to disk whenever
    /// specific changes are made to the object.
    /// </summary>
    [Serializable()]
    public class SettingsBase
    {
        /// <summary>
        /// Marked NonSerialized, and XmlIgnore on the properties, so the path and auto-save flag
        /// are not written into the settings file.
        /// </summary>
        [NonSerialized]
        private string fileName = "/rw/config/Settings.xml";

        [NonSerialized]
        private bool autoSave = true; // This is true by default to save everything on disk when appropriate.

        /// <summary>
        /// Gets or sets a value indicating whether settings should automatically be saved
        /// whenever there is a settings change.
        /// </summary>
        [XmlIgnore]
        public bool AutoSave
        {
            get { return this.autoSave; }
            set { this.autoSave = value; }
        }

        /// <summary>
        /// Gets or sets the name of the file to save settings to or retrieve them from
        /// </summary>
        [XmlIgnore]
        protected string FileName
        {
            get { return this.fileName; }
            set { this.fileName = value; }
        }

        /// <summary>
        /// Perform a save of the instance
        /// </summary>
        public void Save()
        {
            SettingsBase.Save(this, this.fileName);
        }

        /// <summary>
        /// Loads settings from disk into a SettingsBase
        /// </summary>
        /// <param name="file">Filename to load settings from</param>
        /// <param name="expectedType">Is the one that is expected</param>
        /// <returns>SettingsBase containing settings loaded from disk</returns>
        protected static SettingsBase Load(string file, Type expectedType)
        {
            return (SettingsBase)SimpleXmlSerializer.Load(file, expectedType);
        }

        /// <summary>
        /// Saves settings to a disk file
        /// </summary>
        /// <param name="obj">Object containing settings to save</param>
        /// <param name="file">Filename to save settings to</param>
        protected static void Save(SettingsBase obj, string file)
        {
            SimpleXmlSerializer.Save(obj, file);
        }

        /// <summary>
        /// Performs a save to disk immediately if AutoSave is true.
        /// </summary>
        protected void AutoSaveNow()
        {
            if (this.autoSave)
            {
                this.Save();
            }
        }
    }
}
