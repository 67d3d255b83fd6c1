namespace Utilities.Device
{
    using System.Collections.Generic;
    using System.IO;
    
    using Utilities.Internal.Shared;

    /// <summary>
    /// Class DevicePersistentInfo.
    /// Singleton class DevicePersistentInfo.
    /// </summary>
    public sealed class DevicePersistentInfo
    {
        /// <summary>
        /// This is only the starting size of each dictionary; more keys are still accepted.
        /// </summary>
        private const int PersistentInfoDictionaryCapacity = 40;
        private static readonly string Info1 = "/etc/device/info1.gg";
        private static readonly string Info1Alt = "/rw/firmware/info1.gg";
        private static readonly string Info2 = "/etc/device/info2.gg";
        private static readonly string Info2Alt = "/rw/firmware/info2.gg";
        private static readonly string Info3 = "/rw/firmware/info3.gg";
        /// <summary>
        /// Entries written at runtime go here, and because info4 is merged last they override the
        /// factory files.
        /// </summary>
        private static readonly string Info4 = "/rw/firmware/info4.gg"; //Manually created application info
        private static DevicePersistentInfo instance = null;

        private Dictionary<string, string> combinedPersistentInfo;

        /// <summary>
        /// Private Constructor We need the initilize to be done before constructor is done
        /// as we need that combined dictionary to initilize everything
        /// </summary>
        private DevicePersistentInfo() { }

        /// <summary>
        /// Gets or sets the instance.
        /// </summary>
        /// <value>The instance.</value>
        public static DevicePersistentInfo Instance
        {
            get
            {
                // The instance is built lazily on first access. Initialize runs before the
                // instance is returned, so callers never see unset properties.
                if (instance == null)
                {
                    instance = new DevicePersistentInfo();

                    //Now we have done the constuction and should do the inialitze 
                    instance.Initialize();
                }
                return instance;
            }
        }

        /// <summary>
        /// Gets or sets the name of the domain.
        /// </summary>
        /// <value>The name of the domain.</value>
        public string DomainName { get; private set; } //To be used when generating UPnP SMPS device tree

        /// <summary>
        /// Gets or sets the upn p device prefix.
        /// </summary>
        /// <value>The upn p device prefix.</value>
        public string UPnPDevicePrefix { get; private set; } //To be used when generating UPnP SMPS device tree

        /// <summary>
        /// Gets or sets the upn p rx device.
        /// </summary>
        /// <value>The upn p rx device.</value>
        public string UPnPRxDevice { get; private set; } //To be used when generating UPnP SMPS device tree

        /// <summary>
        /// Gets or sets the upn p tx device.
        /// </summary>
        /// <value>The upn p tx device.</value>
        public string UPnPTxDevice { get; private set; } //To be used when generating UPnP SMPS device tree

        /// <summary>
        /// Gets or sets the rx urn.
        /// </summary>
        /// <value>The rx urn.</value>
        public string RxUrn { get; private set;} //To be used when generating UPnP SMPS device tree
      
        /// <summary>
        /// Gets or sets the tx urn.
        /// </summary>
        /// <value>The tx urn.</value>
        public string TxUrn { get; private set;} //To be used when generating UPnP SMPS device tree

        /// <summary>
        /// Gets or sets the serial number.
        /// </summary>
        /// <value>The serial number.</value>
        public string SerialNumber { get; private set; } //To be used when generating UPnP SMPS device tree
                                                         /// <summary>
                                                         /// Gets or sets the manufacturer.
                                                         /// </summary>
                                                         /// <value>The manufacturer.</value>
        public string Manufacturer { get; private set; }//To be used when generating UPnP SMPS device tree
                                                        /// <summary>
                                                        /// Gets or sets the manufacturer URL.
                                                        /// </summary>
                                                        /// <value>The manufacturer URL.</value>
        public string ManufacturerUrl { get; private set; } //To be used when generating UPnP SMPS device tree
                                                            /// <summary>
                                                            /// Gets or sets the model description.
                                                            /// </summary>
                                                            /// <value>The model description.</value>
        public string ModelDescription { get; private set; } //To be used when generating UPnP SMPS device tree
                                                             /// <summary>
                                                             /// Gets or sets the name of the model.
                                                             /// </summary>
                                                             /// <value>The name of the model.</value>
        public string ModelName { get; private set; }// To be used when generating UPnP SMPS device tree
                                                     /// <summary>
                                                     /// Gets or sets the name of the receiver.
                                                     /// </summary>
                                                     /// <value>The name of the receiver.</value>
        public string ReceiverName { get; private set; }//To be used when generating UPnP SMPS device tree
                                                        /// <summary>
                                                        /// Gets or sets the name of the transmitter.
                                                        /// </summary>
                                                        /// <value>The name of the transmitter.</value>
        public string TransmitterName { get; private set; }//To be used when generating UPnP SMPS device tree
                                                           /// <summary>
                                                           /// Gets or sets the PCB number.
                                                           /// </summary>
                                                           /// <value>The PCB number.</value>
        public string PcbNumber { get; private set; }//To be used when generating UPnP SMPS device tree
                                                     /// <summary>
                                                     /// Gets or sets the model URL.
                                                     /// </summary>
                                                     /// <value>The model URL.</value>
        public string ModelUrl { get; private set; } //To be used when generating UPnP SMPS device tree
                                                     /// <summary>
                                                     /// Gets or sets the udn.
                                                     /// </summary>
                                                     /// <value>The udn.</value>
        public string Udn { get; private set; } //To be used when generating UPnP SMPS device tree
                                                /// <summary>
                                                /// Gets or sets the UPC.
                                                /// </summary>
                                                /// <value>The UPC.</value>
        public string Upc { get; private set; } //To be used when generating UPnP SMPS device tree
                                                /// <summary>
                                                /// Gets or sets the liberatus drivers.
                                                /// </summary>
                                                /// <value>The liberatus drivers.</value>
        public string LiberatusDrivers { get; private set; }
        /// <summary>
        /// Gets or sets the tx version.
        /// </summary>
        /// <value>The tx version.</value>
        public string Extio3TxFirmwareVersion { get; private set; }
        /// <summary>
        /// Gets or sets the rx version.
        /// </summary>
        /// <value>The rx version.</value>
        public string Extio3RxFirmwareVersion { get; private set; }
        
        /// <summary>
        /// This defaults to empty, but Initialize overwrites it with the lookup result.
        /// </summary>
        public string Extio3FirmwareVersionOemSuffix { get; private set; } = string.Empty;
        /// <summary>
        /// Gets or sets the ethernet port priority.
        /// </summary>
        /// <value>The ethernet port priority.</value>
        public EthernetPortPriority EthernetPortPriority { get; private set; }
        /// <summary>
        /// Gets or sets the file system version.
        /// </summary>
        /// <value>The file system version.</value>
        public string FileSystemVersion { get; private set; }
        /// <summary>
        /// Gets or sets the usb tx version.
        /// </summary>
        /// <value>The usb tx version.</value>
        public string UsbTxVersion { get; private set; }
        /// <summary>
        /// Gets or sets the usb rx version.
        /// </summary>
        /// <value>The usb rx version.</value>
        public string UsbRxVersion { get; private set; }
        /// <summary>
        /// Gets or sets the background color rgb.
        /// </summary>
        /// <value>The background color rgb hex.</value>
        public string BackgroundColorRGBHex { get; private set; }
        /// <summary>
        /// Gets or sets the foreground color rgb.
        /// </summary>
        /// <value>The foreground color rgb hex.</value>
        public string ForegroundColorRGBHex { get; private set; }//To be used when generating UPnP SMPS device tree
        /// <summary>
        /// Gets or sets the ipv6 upn p support.
        /// </summary>
        /// <value>The ipv6 upn p support.</value>
        public bool IPv6UPnPSupport { get; private set; } = true;
        
        public string ProvidedSelfSignedCertificateValidation { get; private set; }
        public string HardwareVersion { get; private set; }
        public string SubsysId { get; private set; }
        
        /// <summary>
        /// The key is upper-cased here to match the upper-cased keys stored by
        /// GetPersistentInfoFromFile. The default is returned only when the key is absent; a key
        /// that is present but blank returns null.
        /// </summary>
        public string GetDictionaryValueOrDefault(Dictionary<string, string> dict, string key, string defaultValue = null)
        {
            return dict.TryGetValue(key.ToUpperInvariant(), out var value) ? value : defaultValue;
        }

        /// <summary>
        /// Gets the value from combined persistent info.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>System.String.</returns>
        public string GetValueFromCombinedPersistentInfo(string key, string defaultValue = null)
        {
            return GetDictionaryValueOrDefault(combinedPersistentInfo, key, defaultValue);
        }

        /// <summary>
        /// Writes the ethernet port priority.
        /// </summary>
        /// <param name="ethernetPortPriority">The ethernet port priority.</param>
        public void WriteEthernetPortPriority(EthernetPortPriority ethernetPortPriority)
        {
            // This appends to info4, the file with the highest precedence. On the next load, the
            // last EthernetPortPriority line wins. The value already loaded into this instance is
            // not changed.
            using (StreamWriter sw = new StreamWriter(Info4, true))
            {
                // The enum name is written, so Enum.TryParse in Initialize can read it back.
                sw.WriteLine(string.Format("EthernetPortPriority={0}", ethernetPortPriority.ToString()));
            }
        }

        /// <summary>
        /// Replaces the last occurrence.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="find">The find.</param>
        /// <param name="replace">The replace.</param>
        /// <returns>System.String.</returns>
        public string ReplaceLastOccurrence(string source, string find, string replace)
        {
            // Only the last match is replaced. For example, "a-rx-b-rx" with "-rx" replaced by
            // "-tx" gives "a-rx-b-tx". When there is no match, the source is returned unchanged.
            int place = source.LastIndexOf(find);
            return place == -1
                ? source
                : source.Remove(place, find.Length).Insert(place, replace);
        }


        /// <summary>
        /// Initializes this instance.
        /// </summary>
        private void Initialize()
        {
            // Each factory file is read from its /etc location first and the /rw copy only when
            // that yields nothing. An absent file and a file with no usable key=value lines both
            // count as nothing.
            var info1 = GetPersistentInfoFromFile(Info1) ?? GetPersistentInfoFromFile(Info1Alt);
            var info2 = GetPersistentInfoFromFile(Info2) ?? GetPersistentInfoFromFile(Info2Alt);
            var info3 = GetPersistentInfoFromFile(Info3);
            var info4 = GetPersistentInfoFromFile(Info4);
            
            // List order sets precedence, because the merge lets later dictionaries overwrite
            // earlier ones: info4 beats info3, which beats info2, which beats info1. Files that
            // yielded nothing are left out.
            var list = new List<Dictionary<string, string>>();
            if (info1 != null) list.Add(info1);
            if (info2 != null) list.Add(info2);
            if (info3 != null) list.Add(info3);
            if (info4 != null) list.Add(info4);
            // Every property below is read from this merged dictionary, so it has to be built
            // first.
            this.combinedPersistentInfo = MergeDictionaries(list);
            
            DomainName = "schemas-upnp-org"; //We use standardized UPnP protocol here
            // A key that is present but blank is stored as null. Its lookup then returns null
            // instead of the default, which is why most reads below end with "?? string.Empty".
            UPnPDevicePrefix = GetValueFromCombinedPersistentInfo("UPnPDevicePrefix", "mono-upnp-solnerel") ?? "mono-upnp-solnerel";
            // A prefix without an rx or tx suffix, such as the default, gets both suffixes appended,
            // giving "mono-upnp-solnerel-rx-device" and "mono-upnp-solnerel-tx-device".
            if (!UPnPDevicePrefix.EndsWith("-rx") && !UPnPDevicePrefix.EndsWith("-tx"))
            {
                UPnPRxDevice = UPnPDevicePrefix + "-rx-device";
                UPnPTxDevice = UPnPDevicePrefix + "-tx-device";
            }
            else if (UPnPDevicePrefix.EndsWith("-rx"))
            {
                // For example, a prefix "abc-rx" gives Rx "abc-rx-device", and Tx is derived from
                // it as "abc-tx-device".
                UPnPRxDevice = UPnPDevicePrefix + "-device";
                // Only the last "-rx" is swapped, so an earlier "-rx" inside the prefix is kept.
                UPnPTxDevice = ReplaceLastOccurrence(UPnPRxDevice, "-rx", "-tx");
            }
            else if (UPnPDevicePrefix.EndsWith("-tx"))
            {
                // This mirrors the "-rx" case: "abc-tx" gives Tx "abc-tx-device" and Rx
                // "abc-rx-device".
                UPnPTxDevice = UPnPDevicePrefix + "-device";
                UPnPRxDevice = ReplaceLastOccurrence(UPnPTxDevice, "-tx", "-rx");
            }

            // The mere presence of this file switches both URNs to "-device-debug" names, so debug
            // and normal devices advertise different types.
            if (File.Exists("/rw/config/submarinemode"))
            {
                // For example, "mono-upnp-solnerel-rx-device" becomes
                // "urn:schemas-upnp-org:device:mono-upnp-solnerel-rx-device-debug:1.1".
                RxUrn = string.Format("urn:{0}:device:{1}:1.1", DomainName, UPnPRxDevice.Replace("-device", "-device-debug"));
                TxUrn = string.Format("urn:{0}:device:{1}:1.1", DomainName, UPnPTxDevice.Replace("-device", "-device-debug"));
            }
            else
            {
            // For example, "urn:schemas-upnp-org:device:mono-upnp-solnerel-rx-device:1.1".
            RxUrn = string.Format("urn:{0}:device:{1}:1.1", DomainName, UPnPRxDevice);
            TxUrn = string.Format("urn:{0}:device:{1}:1.1", DomainName, UPnPTxDevice);
            }

            // A real serial number always wins over a stored fallback. A new fallback is
            // generated, and written, only when neither key has a non-blank value, so later starts
            // reuse the stored one.
            SerialNumber = GetValueFromCombinedPersistentInfo("SerialNumber")
                           ?? GetValueFromCombinedPersistentInfo("FallbackSerialNumber")
                           ?? GenerateFallbackSerialNumber();
            
            Manufacturer = GetValueFromCombinedPersistentInfo("Manufacturer", "Unknown manufacturer") ?? string.Empty;
            ManufacturerUrl = GetValueFromCombinedPersistentInfo("ManufacturerUrl", "Unknown manufacturer URL") ?? string.Empty;
            ModelDescription = GetValueFromCombinedPersistentInfo("ModelDescription", "Unknown model description") ?? string.Empty;
            ModelName = GetValueFromCombinedPersistentInfo("ProductName", "Unknown model name") ?? string.Empty;
            ReceiverName = GetValueFromCombinedPersistentInfo("ReceiverName", "Receiver") ?? string.Empty;
            TransmitterName = GetValueFromCombinedPersistentInfo("TransmitterName", "Transmitter") ?? string.Empty;
            
            PcbNumber = GetValueFromCombinedPersistentInfo("PcbNumber", "Unknown model number") ?? string.Empty;
            ModelUrl = GetValueFromCombinedPersistentInfo("ModelUrl", string.Empty) ?? string.Empty;

            // This has to come after SerialNumber is settled, because the UDN is "uuid:" followed
            // by the serial number.
            Udn = "uuid:" + SerialNumber;
            
            Upc = GetValueFromCombinedPersistentInfo("Upc", "UPC values") ?? string.Empty;
            LiberatusDrivers = GetValueFromCombinedPersistentInfo("QUALETRO_Drivers", "Unknown") ?? string.Empty;
            
            Extio3FirmwareVersionOemSuffix = GetValueFromCombinedPersistentInfo("OEM_VERSION_SUFFIX", string.Empty);
            Extio3TxFirmwareVersion = GetValueFromCombinedPersistentInfo("EXTIO3TXPACK", "Unknown") ?? string.Empty;
            Extio3RxFirmwareVersion = GetValueFromCombinedPersistentInfo("EXTIO3RXPACK", "Unknown") ?? string.Empty;
            FileSystemVersion = GetValueFromCombinedPersistentInfo("STANDARD_FILE_SYSTEM", "Unknown") ?? string.Empty;
            UsbTxVersion = GetValueFromCombinedPersistentInfo("USBIP-TX", "Unknown") ?? string.Empty;
            UsbRxVersion = GetValueFromCombinedPersistentInfo("USBIP-RX", "Unknown") ?? string.Empty;
            
            HardwareVersion = GetValueFromCombinedPersistentInfo("HARDWAREVERSION", "Unknown") ?? string.Empty;
            SubsysId = GetValueFromCombinedPersistentInfo("SUBSYSID", "Unknown") ?? string.Empty;
            
            // If the value is blank or not parseable, TryParse fails and the initializer's true is
            // kept. Only a value such as "false" turns support off.
            if (bool.TryParse(
                GetValueFromCombinedPersistentInfo("IPv6UPnPSupport", bool.TrueString),
                out var result))
            {
                IPv6UPnPSupport = result;
            }
            
            // An unknown or blank value falls back to First instead of throwing.
            EthernetPortPriority = System.Enum.TryParse<EthernetPortPriority>(GetValueFromCombinedPersistentInfo("EthernetPortPriority", "First") ?? string.Empty, out var ethernetPortPriority)
                ? ethernetPortPriority
                : EthernetPortPriority.First;
            
            BackgroundColorRGBHex = GetValueFromCombinedPersistentInfo("BackgroundColorRGBHex") ?? string.Empty;
            ForegroundColorRGBHex = GetValueFromCombinedPersistentInfo("ForegroundColorRGBHex") ?? string.Empty;
            ProvidedSelfSignedCertificateValidation = GetValueFromCombinedPersistentInfo("ProvidedSelfSignedCertificateValidation") ?? string.Empty;
        }

        /// <summary>
        /// Reads one key=value file into a dictionary with upper-cased keys. Returns null when the
        /// file is missing or yields no entries, so callers can use ?? to try an alternate path.
        /// </summary>
        private Dictionary<string, string> GetPersistentInfoFromFile(string filePath)
        {
            var dict = new Dictionary<string, string>(PersistentInfoDictionaryCapacity);
            if (File.Exists(filePath))
            {
                using (StreamReader sr = new StreamReader(filePath))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        // Lines without '=' are skipped, such as blank lines and the empty line
                        // left before an appended fallback serial.
                        if (line.IndexOf('=') == -1)
                            continue;
                        // The split is limited to two parts, so "A=b=c" gives key "A" and value
                        // "b=c".
                        var split = line.Split(new[] { '=' }, 2);
                        if (string.IsNullOrWhiteSpace(split[0]))
                            continue;
                        // A key repeated in the same file keeps its last value. Because keys are
                        // upper-cased here and on lookup, matching is case-insensitive, while
                        // values keep their case.
                        dict[split[0].ToUpperInvariant()] = string.IsNullOrWhiteSpace(split[1]) ? null : split[1];
                    }
                }
            }

            // An empty dictionary is turned into null so that "file exists but has nothing"
            // behaves like "file missing".
            return dict.Count > 0 ? dict : null;
        }

        private string GenerateFallbackSerialNumber()
        {
            // The GUID text, for example "3f2b…-…", is used directly as the serial number and
            // therefore as the UDN suffix.
            var fallback = System.Guid.NewGuid().ToString();
            // This appends to info3 instead of overwriting it, which keeps existing entries. The
            // file is created if it is missing.
            using (var stream = new System.IO.StreamWriter(Info3, true))
            {
                // The leading newline makes sure the entry starts on its own line even if the file
                // does not end with one.
                stream.WriteLine(System.Environment.NewLine + "FallbackSerialNumber=" + fallback);
            }

            return fallback;
        }

        /// <summary>
        /// Copies every entry in list order, so for a key found in several files the value from the
        /// last dictionary wins.
        /// </summary>
        private Dictionary<string, string> MergeDictionaries(List<Dictionary<string, string>> list)
        {
            var merge = new Dictionary<string, string>(PersistentInfoDictionaryCapacity);
            list.ForEach(i => i.Keys.ForEach(k => merge[k] = i[k]));
            return merge;
        }
    }
}
