namespace Solnerel.Device
{
    using Solnerel.Device.XDirect;
    using Utilities.Device;

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Collections.Concurrent;
    using System.Net;

    using static Solnerel.Device.NativeMethods;
    using Solnerel.Types;


    public class LowLevelFrontEnd : ILowLevelFrontEndSessionData
                                  , IDisposable
    {
        private static readonly AppAndDevice.LoggerExt Log = new AppAndDevice.LoggerExt(NLog.LogManager.GetCurrentClassLogger());

        private static readonly double TicksPerMicrosecond = 10; 

        private const string RepairFilePath = "/rw/Extio3FailCount.txt";
        private const string RepairFileBackupPath = "/rw/Extio3FailCount.txt.bkp";

        // Cached device I/O port information.
        private bool hasAnalogAudioInputs, hasAnalogAudioOutputs;
        private bool hasMicrophoneInput, hasHeadphoneOutput, hasLineInInput, hasLineOutOutput;
        private bool isHdcpCapable, isHdcpEnabled;

        private Dictionary<int, (int minGainIndex, int maxGainIndex, double minGainDb, double maxGainDb)> gainRangesByInputPortIndex = new(6);
        private Dictionary<int, (int gainIndex, double gainDb, bool isMuted)> defaultGainByInputPortIndex = new(6);
        private Dictionary<int, (int minVolumeIndex, int maxVolumeIndex, double minGainDb, double maxGainDb)> volumeRangesByOutputPortIndex = new(6);
        private Dictionary<int, (int volumeIndex, double gainDb, bool isMuted)> defaultVolumeByOutputPortIndex = new(6);
        private Dictionary<int, Xmsl_VoutId> videoOutIdByPortIndex = new(4);

        private int[] analogAudioInputPortIndices = new int[0], analogAudioOutputPortIndices = new int[0];
        private Xmsl_AudioFormat[] supportedAnalogInputCaptureFormats = new Xmsl_AudioFormat[0];
        private int microphoneInputPortIndex = -1, headphoneOutputPortIndex = -1, lineInInputPortIndex = -1, lineOutOutputPortIndex = -1;
        private Xmsl_AudioFormat[] supportedMicrophoneCaptureFormats = new Xmsl_AudioFormat[0];

        private int txDisplayPortOutputPortIndex = -1;

        private readonly int deviceCount = -1;
        private readonly int deviceIndex = -1;
        private readonly IntPtr deviceHandle = IntPtr.Zero;
        private readonly object lowLevelDataSyncLock = new();

        private LowLevelFrontEndQueue<EventArgs> lowLevelEventCollection = new();

        private BlockingCollection<EventArgs> lowLevelContentKeyEventCollection = new();

        // Callback that streams received low-level events. Must remain persistent and cannot be a member variable of a member function!
        private Xmsl_EventNotifyCb lowLevelCallbackDelegate;

        IntPtr sessionHandle = IntPtr.Zero;

        bool disposed = false;
        bool areEventsThreadsStarted;

        #region Board & Session

        /// <summary>
        /// Initializes a new instance of the <see cref="Solnerel.Device.LowLevelFrontEnd"></see> class.
        /// </summary>
        /// <param name="deviceIndex">Hardware device index.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">deviceIndex is outside <c>[0, DeviceCount[</c>. Refer to documentation of <see cref="Solnerel.Device.NativeMethods.Xmsl_GetDeviceCount()"/>.</exception>
        /// <exception cref="Solnerel.Device.LowLevelException">Low-level library returned an error when retrieving the device's information.</exception>
        public LowLevelFrontEnd(int deviceIndex)
        {
            if (deviceIndex < 0)
            {
                ArgumentOutOfRangeException ex = new(nameof(deviceIndex), deviceIndex, "deviceIndex < 0");
                Log.Error(ex.Message, ex, ".ctor");
                throw ex;
            }

            deviceCount = (int)Xmsl_GetDeviceCount();
            if (deviceIndex >= deviceCount)
            {
                ArgumentOutOfRangeException ex = new(nameof(deviceIndex), deviceIndex,
                                                          $"{ nameof(deviceIndex) } out of range - { deviceCount } devices detected");
                Log.Error(ex.Message, ex, ".ctor");
                throw ex;
            }

            this.deviceIndex = deviceIndex;

            Liberatus_Load();
            XtoEdid_Load();

            if (Liberatus_GetDeviceCount() != 0 && File.Exists(RepairFilePath))
            {
                Log.Info("XMSL init succeeded - deleting repair count file");
                if (File.Exists(RepairFileBackupPath))
                {
                    File.Delete(RepairFileBackupPath);
                }
                File.Move(RepairFilePath, RepairFileBackupPath);
            }

            deviceHandle = Liberatus_GetDevice((uint)deviceIndex);
            if (deviceHandle == IntPtr.Zero)
            {
                var msg = $"{nameof(Liberatus_GetDevice)} for device {deviceIndex} returned {deviceHandle}";
                Log.Error(msg);
                throw new LowLevelException(msg, Types.LowLevelReturnCode.XMSL_GENERAL_ERROR);
            }

            Console.WriteLine("XMSL Log Level = " + SimpleSettings.XmslLogLevel);
            Console.WriteLine("XMSL Log sent to file = " + SimpleSettings.IsXmslLogSentToFile.ToString());
            Xmsl_SetMsgLogOptions(SimpleSettings.XmslLogLevel, SimpleSettings.IsXmslLogSentToFile);

            Xmsl_DeviceInfo deviceInformation = new();
            LowLevelReturnCode llrc;
            if ((llrc = Xmsl_GetDeviceInfo((uint)deviceIndex, ref deviceInformation)) == LowLevelReturnCode.Success)
            {
                CPUConfiguration = CPUConfigurationFromDeviceInfo(ref deviceInformation);
                DeviceInformation = deviceInformation;
            }
            else
            {
                var msg = $"{nameof(Xmsl_GetDeviceInfo)} for device {deviceIndex} returned {llrc}";
                Log.Error(msg);
                throw new LowLevelException(msg, llrc);
            }
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="LowLevelFrontEnd"/> class.
        /// </summary>
        ~LowLevelFrontEnd()
        {
            Dispose(false);
            Liberatus_UnLoad();
            XtoEdid_Unload();
        }
        #endregion

        public event EventHandler<XMSLModuleReturnCodeEventArgs> StoppedOnFailure;
        public event EventHandler<XMSLNetServerEventArgs> NetServerIsReady;
        public event EventHandler<XMSLFirstFrameReadyEventArgs> FirstFrameIsReady;
        public event EventHandler<XMSLFileOpenClosedEventArgs> FileWriteOpenClosed;
        public event EventHandler<InputSignalChangedEventArgs> InputSignalChanged;
        public event EventHandler<XMSLMonitorHotPlugDetectedEventArgs> MonitorHotPlugDetected;
        public event EventHandler<XMSLNewContentKeyEventArgs> NewContentKey;
        public event EventHandler<XMSLInvalidateContentKeyEventArgs> ContentKeyInvalidated;
        public event EventHandler<XMSLLatencyStatEventArg> LatencyStatisticsUpdated;
        public event EventHandler<XMSLAudioGlitchedEventArgs> AudioGlitchDetected;
        public event EventHandler<XMSLSkipFrameEventArgs> FrameSkipped;
        public event EventHandler<XMSLVinCableDetectedEventArgs> VinCableDetected;
        public event EventHandler<XMSLAnalogAoutCableDetectedEventArgs> AnalogAoutCableDetected;
        public event EventHandler<XMSLReceiveUsbHotkeyEventArgs> HotKeyPressed;
        public event EventHandler<XMSLSelectUsbFocusEventArgs> UsbFocusChanged;
        public event EventHandler<XMSLUsbHostConnectedEventArgs> HostConnectivityChanged;
        public event EventHandler<XMSLTooManyUsbDevicesEventArgs> TooManyUsbDevicesConnected;
        public event EventHandler<XMSLUsbDigitizerTouchedEventArgs> UsbDigitizerTouched;

        #region Miscellaneous

        public static TimeSpan GetMonotonicTime()
        {
            ulong timeMicroseconds = NativeMethods.Xmsl_GetMonotonicTimeUsec();
            return TimeSpan.FromTicks((long)(timeMicroseconds * TicksPerMicrosecond));
        }

        /// <summary>
        /// Creates one copy of the given output information per digital output, with a distinct EDID for each other output.
        /// </summary>
        internal Dictionary<int, OutputInformation> ReplicateEdid(IDictionary<int, OutputInformation> digitalOutputsByPortIndex, OutputInformation outputInformation)
        {
            if (digitalOutputsByPortIndex == null || (outputInformation?.Video?.Edid?.Length ?? 0) < 127)
            {
                return null;
            }

            int serialNumberOffset = 12;
            int checksumOffset = 127;
            Dictionary<int, OutputInformation> replicatedOutputs = new();
            foreach (var kvp in digitalOutputsByPortIndex)
            {
                OutputInformation replicatedOutput = outputInformation.DeepClone() as OutputInformation;
                if (kvp.Value != outputInformation)
                {
                    replicatedOutput.PortIndex = kvp.Key;
                    replicatedOutput.Video.Edid[serialNumberOffset + kvp.Key] = 0;
                    replicatedOutput.Video.Edid[checksumOffset] = Compute8BitsChecksum(checksumOffset, replicatedOutput.Video.Edid.Take(checksumOffset).ToArray());
                }

                replicatedOutputs[kvp.Key] = replicatedOutput;
            }

            return replicatedOutputs;
        }

        private byte Compute8BitsChecksum(int dataSize, byte[] paui8Data)
        {
            byte checksum = 0;
            if (paui8Data != null)
            {
                byte sum = 0;
                for (uint i = 0; i < dataSize; i++)
                {
                    sum += paui8Data[i];
                }
                checksum = (byte)(~sum + 1);
            }
            return checksum;
        }

        public static Result ValidateOutputMode(int outputIndex, VideoParameters videoParametersToValidate, out VideoParameters recommendedVideoParameters)
        {
            if (videoParametersToValidate == null)
            {
                recommendedVideoParameters = null;
                return new Result(Solnerel.Types.ResultValue.InvalidParameters, nameof(ValidateOutputMode), nameof(videoParametersToValidate));
            }

            LVideo_VidParam videoParameters = NativeConverters.XmslToLiberatusNative(videoParametersToValidate.ToNative());
            bool isSupported = XtoEdid_ValidateVidParam((uint)outputIndex, ref videoParameters, out LVideo_VidParam validOutput);
            recommendedVideoParameters = NativeConverters.ToManaged(NativeConverters.LiberatusToXmslNative(validOutput));

            return (isSupported ? new Result(Solnerel.Types.ResultValue.Success) : new LowLevelResult(Solnerel.Types.LowLevelReturnCode.XMSL_PORT_INVALID_MODE));
        }
        #endregion

        #region Session Management

        private void InitSessionData()
        {
            // HDCP
            IsHdcpCapable = Xmsl_IsHdcpCapable(sessionHandle);
            IsHdcpEnabled = Xmsl_IsHdcpEnabled(sessionHandle);

            // Audio
            int nbAudioFormats = Enum.GetValues(typeof(Xmsl_AudioFormat)).Length;
            bool hasAnalog = (DeviceInformation.m_uiVoutCount == 0);
            bool hasLineInput = (DeviceInformation.m_uiVinCount == 0);

            AnalogAudioInputPortIndices = new int[Math.Max(
                (int)DeviceInformation.m_uiAinCount - (int)DeviceInformation.m_uiVinCount, 0)];
            AnalogAudioOutputPortIndices = new int[Math.Max(
                (int)DeviceInformation.m_uiAoutCount - (int)DeviceInformation.m_uiVoutCount, 0)];

            HasAnalogAudioInputs = HasLineInInput = (AnalogAudioInputPortIndices.Length > 0);
            HasAnalogAudioOutputs = HasLineOutOutput = (AnalogAudioOutputPortIndices.Length > 0);

            if (HasAnalogAudioInputs)
            {
                HasMicrophoneInput = hasLineInput;

                for (int i = 0; i < AnalogAudioInputPortIndices.Length; i++)
                {
                    int inputPortIndex = i + (int)DeviceInformation.m_uiVinCount;
                    AnalogAudioInputPortIndices[i] = inputPortIndex;

                    if (Xmsl_GetAudioVolume(sessionHandle, true, (uint)inputPortIndex, out Xmsl_AudioVolumeInfo volumeInfo) == LowLevelReturnCode.Success)
                    {
                        gainRangesByInputPortIndex.Add(inputPortIndex,
                            (minGainIndex: (int)volumeInfo.m_uiMinVolume,
                             maxGainIndex: (int)volumeInfo.m_uiMaxVolume,
                             minGainDb: (volumeInfo.m_iMinVolumeGainDb != 0) ? volumeInfo.m_iMinVolumeGainDb / 100.0 : 0,
                             maxGainDb: (volumeInfo.m_iMaxVolumeGainDb != 0) ? volumeInfo.m_iMaxVolumeGainDb / 100.0 : 0));
                        defaultGainByInputPortIndex.Add(inputPortIndex,
                            (gainIndex: (int)volumeInfo.m_uiCurVolume,
                             gainDb: (volumeInfo.m_iCurVolumeGainDb != 0) ? volumeInfo.m_iCurVolumeGainDb / 100.0 : 0,
                             isMuted:volumeInfo.m_bMuted));
                    }
                    else
                    {
                        gainRangesByInputPortIndex.Add(inputPortIndex, (0, 0, 0, 0));
                        defaultGainByInputPortIndex.Add(inputPortIndex, (0, 0, false));
                    }
                }

                Xmsl_IoInfo ioInfo = new()
                {
                    m_eType = Xmsl_IoInfoType.XmslIoInfoType_AudioIn,
                };

                if (HasMicrophoneInput)
                {
                    MicrophoneInputPortIndex = (int)DeviceInformation.m_uiVinCount;

                    if (Xmsl_GetIoInfo(sessionHandle, (uint)MicrophoneInputPortIndex, ref ioInfo) == LowLevelReturnCode.Success)
                    {
                        List<Xmsl_AudioFormat> capabilities = new();
                        for (int i = 0; i < nbAudioFormats; ++i)
                        {
                            Xmsl_AudioFormat fmt = (Xmsl_AudioFormat)(1 << i);
                            if (ioInfo.m_oAudio.m_flSupportedFormats.HasFlag(fmt) == true &&
                                fmt != Xmsl_AudioFormat.XmslAudioFormat_16BitStereo96000Hz)
                            {
                                capabilities.Add(fmt);
                            }
                        }
                        SupportedMicrophoneCaptureFormats = capabilities.ToArray();
                    }
                }

                if (HasLineInInput)
                {
                    LineInInputPortIndex = (int)DeviceInformation.m_uiVinCount;
                    if (hasLineInput)
                    {
                        LineInInputPortIndex++;
                    }

                    if (Xmsl_GetIoInfo(sessionHandle, (uint)LineInInputPortIndex, ref ioInfo) == LowLevelReturnCode.Success)
                    {
                        List<Xmsl_AudioFormat> capabilities = new();
                        for (int i = 0; i < nbAudioFormats; ++i)
                        {
                            Xmsl_AudioFormat fmt = (Xmsl_AudioFormat)(1 << i);
                            if (ioInfo.m_oAudio.m_flSupportedFormats.HasFlag(fmt) == true)
                            {
                                capabilities.Add(fmt);
                            }
                        }
                        SupportedAnalogInputCaptureFormats = capabilities.ToArray();
                    }
                }
            }
            if (HasAnalogAudioOutputs)
            {
                HasHeadphoneOutput = hasLineInput;

                List<int> analogAudioOutputPortIndices = new();
                Xmsl_IoInfo ioInfo = new()
                {
                    m_eType = Xmsl_IoInfoType.XmslIoInfoType_AudioOut,
                };
                for (uint i = 0; i < DeviceInformation.m_uiAoutCount; ++i)
                {
                    uint effectiveAudioOutPortIndex = i + DeviceInformation.m_uiVoutCount;

                    if (Xmsl_GetIoInfo(sessionHandle, effectiveAudioOutPortIndex, ref ioInfo) ==
                        LowLevelReturnCode.Success)
                    {
                        if (ioInfo.m_oAudio.m_eType == Xmsl_AudioIoType.XmslAudioIoType_Analog)
                        {
                            analogAudioOutputPortIndices.Add((int)effectiveAudioOutPortIndex);
                        }
                        else
                        {
                            txDisplayPortOutputPortIndex = (int)i;
                            continue;   // so that volumeside does not consider the SPDIF output when it does up port index
                        }
                    }

                    if (Xmsl_GetAudioVolume(sessionHandle, false, effectiveAudioOutPortIndex, out Xmsl_AudioVolumeInfo volumeInfo) == LowLevelReturnCode.Success)
                    {
                        volumeRangesByOutputPortIndex.Add((int)effectiveAudioOutPortIndex,
                            (minVolumeIndex: (int)volumeInfo.m_uiMinVolume,
                             maxVolumeIndex: (int)volumeInfo.m_uiMaxVolume,
                             minGainDb: (volumeInfo.m_iMinVolumeGainDb != 0) ? volumeInfo.m_iMinVolumeGainDb / 100.0 : 0,
                             maxGainDb: (volumeInfo.m_iMaxVolumeGainDb != 0) ? volumeInfo.m_iMaxVolumeGainDb / 100.0 : 0));
                        defaultVolumeByOutputPortIndex.Add((int)effectiveAudioOutPortIndex,
                            (volumeIndex: (int)volumeInfo.m_uiCurVolume,
                             gainDb: (volumeInfo.m_iCurVolumeGainDb != 0) ? volumeInfo.m_iCurVolumeGainDb / 100.0 : 0,
                             isMuted: volumeInfo.m_bMuted));
                    }
                    else
                    {
                        volumeRangesByOutputPortIndex.Add((int)effectiveAudioOutPortIndex, (0, 0, 0, 0));
                        defaultVolumeByOutputPortIndex.Add((int)effectiveAudioOutPortIndex, (0, 0, false));
                    }
                }

                if (HasHeadphoneOutput)
                {
                    HeadphoneOutputPortIndex = (int)DeviceInformation.m_uiVoutCount;
                }

                if (HasLineOutOutput)
                {
                    if (hasLineInput)
                    {
                        LineOutOutputPortIndex = (int)DeviceInformation.m_uiVoutCount + 1;
                    }
                    else if (hasAnalog)
                    {
                        LineOutOutputPortIndex = (analogAudioOutputPortIndices.Count - 1);
                    }
                }

                if (analogAudioOutputPortIndices.Count > 0)
                {
                    AnalogAudioOutputPortIndices = analogAudioOutputPortIndices.ToArray();
                }
            }
        }
        #endregion


        public void StartSession()
        {
            LowLevelReturnCode llrc = LowLevelReturnCode.Fail;
            IntPtr tmpHandle = IntPtr.Zero;

            if (sessionHandle == IntPtr.Zero)
            {
                lowLevelCallbackDelegate = new Xmsl_EventNotifyCb(LowLevelEventCallback);

                bool suppressFailures = false;
                for (int i = 0; i < 3 && (llrc == LowLevelReturnCode.DeviceDoesntExit || suppressFailures == false); i++)
                {
                    suppressFailures = true;

                    llrc = Xmsl_CreateSession(out tmpHandle, (uint)deviceIndex, lowLevelCallbackDelegate, IntPtr.Zero);

                    if (llrc == LowLevelReturnCode.DeviceDoesntExit)
                    {
                        Log.Warn($"{nameof(Xmsl_CreateSession)} on device {deviceIndex} returned {llrc}. Low-level library is unusable! Retrying...");
                        Thread.Sleep(TimeSpan.FromSeconds(1));
                    }
                    else
                    {
                        break;
                    }
                }
            }
            else
            {
                llrc = LowLevelReturnCode.Success;
                gainRangesByInputPortIndex.Clear();
                defaultGainByInputPortIndex.Clear();
                volumeRangesByOutputPortIndex.Clear();
                defaultVolumeByOutputPortIndex.Clear();
            }

            if (llrc == LowLevelReturnCode.Success)
            {
                if (sessionHandle == IntPtr.Zero)
                {
                    sessionHandle = tmpHandle;
                }

                Session = new XSession(sessionHandle);

                InitSessionData();
            }
            else
            {
                var msg = $"{ nameof(Xmsl_CreateSession) } on device { deviceIndex } returned { llrc }. Low-level library is unusable!";
                Log.Fatal(msg);
                throw new LowLevelException(msg, llrc);
            }
        }

        public void StartLowLevelEventProcessingThreads()
        {
            if (sessionHandle == IntPtr.Zero)
            {
                return;
            }

            if (!areEventsThreadsStarted)
            {
                StartProcessLowLevelEventsThreads();
                areEventsThreadsStarted = true;
            }
        }

        public Tuple<Solnerel.Types.Result, List<Thermometer>> RetrieveThermometers()
        {
            Stack<Solnerel.Types.Result> results = new();
            List<Thermometer> thermometers = new();

            for (int i = 0; i < DeviceInformation.m_uiThermometerCount; i++)
            {
                var info = DeviceInformation.m_aoThermoInfo[i];
                var llrc = Xmsl_GetDeviceTemperature((uint)deviceIndex, info.m_uiThermometerId, out uint step10DegreeC);
                if (llrc == LowLevelReturnCode.Success)
                {
                    var thermometer = new Thermometer
                    {
                        Id = (int)info.m_uiThermometerId,
                        Name = info.m_szName,
                        Type = NativeConverters.ToManaged(info.m_eSubDeviceType),
                        Temperature = step10DegreeC / 10.0
                    };

                    thermometers.Add(thermometer);
                }

                results.Push(new LowLevelResult(llrc));
            }

            return new Tuple<Solnerel.Types.Result, List<Thermometer>>(new AggregateResult(results), thermometers);
        }



        public Xmsl_VoutId GetVideoOutId(int inputPortIndex)
        {
            lock (lowLevelDataSyncLock)
            {
                videoOutIdByPortIndex.TryGetValue(inputPortIndex, out Xmsl_VoutId voutId);
                return voutId;
            }
        }

        public void GetVideoOutputInformation(Xmsl_VoutId videoOutId,
                                              out string modelName, out string manufacturerName, out string serialNumber,
                                              out VideoMode preferredMode,
                                              out bool isAudioPresent,
                                              out uint edidSize, out byte[] edidArray)
        {
            modelName = string.Empty;
            manufacturerName = string.Empty;
            serialNumber = string.Empty;
            edidSize = 0;
            edidArray = null;
            preferredMode = new VideoMode { FrameRate = new FrameRate(), FrameSize = new Size(), IsInterlaced = false };
            isAudioPresent = false;

            bool borked = false;
            int attempts = 0;
            int maxAttempts = 3;
            do
            {
                borked = true;

                LowLevelReturnCode llrc = Xmsl_GetMonitorInfo(sessionHandle, ref videoOutId, out Xmsl_MonitorInfo monitorInfo);
                if (llrc == LowLevelReturnCode.Success)
                {
                    if (monitorInfo.m_bIsConnected)
                    {
                        bool usingEdidOverride = ((monitorInfo.m_bEdidOverrideSupported == true)
                                                  && (monitorInfo.m_uiEdidOverrideSize != 0));

                        uint desiredEdidSize = usingEdidOverride ? monitorInfo.m_uiEdidOverrideSize : monitorInfo.m_uiEdidSize;
                        if (desiredEdidSize > 0)
                        {
                            byte[] desiredEdidArray = new byte[desiredEdidSize];
                            LowLevelReturnCode llrcEdid = Xmsl_GetMonitorEdid(sessionHandle, ref videoOutId, usingEdidOverride, desiredEdidSize, desiredEdidArray);
                            if (llrcEdid == LowLevelReturnCode.Success)
                            {
                                bool  borkedEdid = ExtractInfoFromEdidBuffer(desiredEdidArray, out modelName, out manufacturerName, out serialNumber, out preferredMode, out isAudioPresent);

                                if (!borkedEdid)
                                {
                                    edidSize = monitorInfo.m_uiEdidSize;
                                    edidArray = desiredEdidArray;
                                    borked = false;
                                }
                                else
                                {
                                    string monInfoStr = string.Join("-", desiredEdidArray);
                                    Log.Warn($"EdidParser for output port {videoOutId.m_uiVoutIndex} : Invalid monitor EDID (monitorInfo=[{monitorInfo}], EDID buffer = [{monInfoStr}]).");
                                }
                            }
                            else
                            {
                                Log.Warn($"{nameof(Xmsl_GetMonitorEdid)} for output port {videoOutId.m_uiVoutIndex} : Failed and returned code {llrcEdid} (monitorInfo=[{monitorInfo}])");
                            }
                        }
                        else
                        {
                            Log.Warn($"{nameof(Xmsl_GetMonitorInfo)} for output port {videoOutId.m_uiVoutIndex} : No EDID usable (monitorInfo=[{monitorInfo}]).");
                        }
                    }
                    else
                    {
                        Log.Warn($"{nameof(Xmsl_GetMonitorInfo)} for output port {videoOutId.m_uiVoutIndex} : Monitor is not connected (monitorInfo=[{monitorInfo}]).");
                    }
                }
                else
                {
                    Log.Warn($"{nameof(Xmsl_GetMonitorInfo)} for output port {videoOutId.m_uiVoutIndex} : Failed and returned code {llrc}");
                }

                if (!borked)
                {
                    break;
                }
            } while (++attempts < maxAttempts);

        }




        #region IDisposable Support

        public virtual void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                if (lowLevelEventCollection != null)
                {
                    lowLevelEventCollection.CompleteAdding = true;
                    lowLevelEventCollection = null;
                }

                if (lowLevelContentKeyEventCollection != null)
                {
                    lowLevelContentKeyEventCollection.CompleteAdding();
                }
            }

            if (sessionHandle != IntPtr.Zero)
            {
                Xmsl_DestroySession(sessionHandle);
                sessionHandle = IntPtr.Zero;
            }

            disposed = true;
        }
        #endregion

        #region Input Management

        /// <summary>
        /// Enables / Disables power button.
        /// </summary>
        /// <param name="enable">true to enable, false to disable</param>
        /// <returns>Success</returns>
        public bool SetPowerButtonState(bool enable)
        {
            NativeMethods.LBoard_CustomCall_PowerDownButtonEnableState powerDownButtonEnableState;
            powerDownButtonEnableState.m_bPowerDownButtonEnable = enable;
            LStatus llrc = NativeMethods.LBoard_CustomCall_SetPowerDownButtonEnableState(
                deviceHandle,
                NativeMethods.LBoardCustomCallID.SetPowerDownButtonEnableState,
                ref powerDownButtonEnableState,
                (uint)Marshal.SizeOf(powerDownButtonEnableState),
                IntPtr.Zero,
                0);
            if (llrc >= 0)
            {
                return true;
            }

            Log.Error($"{nameof(LBoard_CustomCall_SetPowerDownButtonEnableState)} returned {llrc}.");
            return false;
        }

        /// <summary>
        /// Verify if the power button is enable or not.
        /// </summary>
        /// <returns>power button state</returns>
        public bool IsPowerButtonEnabled()
        {
            bool isEnabled = true;
            NativeMethods.LBoard_CustomCall_PowerDownButtonEnableState powerDownButtonEnableState;
            powerDownButtonEnableState.m_bPowerDownButtonEnable = false;
            LStatus llrc = NativeMethods.LBoard_CustomCall_GetPowerDownButtonEnableState(
                deviceHandle,
                NativeMethods.LBoardCustomCallID.GetPowerDownButtonEnableState,
                IntPtr.Zero, 0,
                ref powerDownButtonEnableState,
                (uint)Marshal.SizeOf(powerDownButtonEnableState));
            if (llrc >= 0)
            {
                isEnabled = powerDownButtonEnableState.m_bPowerDownButtonEnable;
            }
            else
            {
                Log.Error($"{nameof(LBoard_CustomCall_GetPowerDownButtonEnableState)} returned {llrc}.");
            }

            return isEnabled;
        }

        /// <summary>
        /// Enables / Disables wake on lan
        /// </summary>
        /// <param name="enable">true to enable, false to disable</param>
        /// <returns>Success</returns>
        public bool SetWakeOnLanState(bool enable)
        {
            NativeMethods.LBoard_CustomCall_WakeOnLanEnableState wakeOnLanEnableState;
            wakeOnLanEnableState.bWakeOnLanEnable = enable;
            LStatus llrc = NativeMethods.LBoard_CustomCall_SetWakeOnLanEnableState(
                deviceHandle,
                NativeMethods.LBoardCustomCallID.SetWakeOnLanEnableState,
                ref wakeOnLanEnableState,
                (uint)Marshal.SizeOf(wakeOnLanEnableState),
                IntPtr.Zero,
                0);
            if (llrc >= 0)
            {
                return true;
            }

            Log.Error($"{nameof(LBoard_CustomCall_SetWakeOnLanEnableState)}({enable}) returned {llrc}.");
            return false;

        }

        /// <summary>
        /// Verify if the wake on lan is enable or not.
        /// </summary>
        /// <returns>Wake On Lan state</returns>
        public bool IsWakeOnLanEnabled()
        {
            bool isEnabled = false;
            NativeMethods.LBoard_CustomCall_WakeOnLanEnableState wakeOnLanEnableState;
            wakeOnLanEnableState.bWakeOnLanEnable = false;
            LStatus llrc = NativeMethods.LBoard_CustomCall_GetWakeOnLanEnableState(
                deviceHandle,
                NativeMethods.LBoardCustomCallID.GetWakeOnLanEnableState,
                IntPtr.Zero,
                0,
                ref wakeOnLanEnableState,
                (uint)Marshal.SizeOf(wakeOnLanEnableState));
            if (llrc >= 0)
            {
                isEnabled = wakeOnLanEnableState.bWakeOnLanEnable;
            }
            else
            {
                Log.Error($"{nameof(LBoard_CustomCall_GetWakeOnLanEnableState)} returned {llrc}.");
            }

            return isEnabled;
        }

        /// <summary>
        /// Set the power recovery policy
        /// </summary>
        /// <param name="policy">policy</param>
        /// <returns>Success</returns>
        public bool SetPowerRecoveryPolicy(PowerRecoveryPolicy policy)
        {
            if (policy == PowerRecoveryPolicy.Unknown)
            {
                return false;
            }

            NativeMethods.LBoard_CustomCall_AutoRestartBehaviorState autoRestartBehaviorState;
            autoRestartBehaviorState.m_eAutoRestartBehavior = policy.ToNative();
            LStatus llrc = NativeMethods.LBoard_CustomCall_SetAutoRestartBehaviorState(
                deviceHandle,
                NativeMethods.LBoardCustomCallID.SetAutoRestartBehaviorState,
                ref autoRestartBehaviorState,
                (uint)Marshal.SizeOf(autoRestartBehaviorState),
                IntPtr.Zero,
                0);
            if (llrc >= 0)
            {
                return true;
            }

            Log.Error($"{nameof(LBoard_CustomCall_SetAutoRestartBehaviorState)} returned {llrc}.");
            return false;
        }

        /// <summary>
        ///  Applies (or removes) Edid Override(s) on the input(s).
        /// The Edid values are filtered, then applied.
        /// </summary>
        /// <param name="edidsToApply">EdidSettings for each input.</param>
        /// <returns>Success</returns>
        public Types.Result SetVideoInputEdidOverride(EdidSettings[] edidsToApply, bool[] isMonitorConnected, int decodeBudget)
        {
            if (edidsToApply == null)
            {
                return new LowLevelResult(Types.LowLevelReturnCode.XMSL_INVALID_DST);
            }

            Result result = new();
            NativeMethods.XtoEdid_EdidData buffers = NativeMethods.XtoEdid_EdidData.Populate();

            int bufferSize = 0;
            for (int i = 0; i < Math.Min(edidsToApply.Length, isMonitorConnected.Length); i++)
            {
                if (edidsToApply[i] != null)
                {
                    bool isConnected = (isMonitorConnected[i] || edidsToApply[i].IsFixed);
                    bool hasValidEdid = ((edidsToApply[i].Information?.Edid?.Length > 0) &&
                                         (edidsToApply[i].Information?.Edid?.SequenceEqual(EdidInformation.EmptyEDID)) == false);
                    byte[] edidDataConnector = null;
                    bufferSize = edidsToApply[i].Information?.Edid?.Length ?? 0;

                    switch (i)
                    {
                        case 0:
                            buffers.m_bIsMonitorConnected0 = isConnected;
                            buffers.m_bIsEdidPresentOnConnector0 = hasValidEdid;
                            edidDataConnector = buffers.m_auiEdidDataConnector0;
                            break;
                        case 1:
                            buffers.m_bIsMonitorConnected1 = isConnected;
                            buffers.m_bIsEdidPresentOnConnector1 = hasValidEdid;
                            edidDataConnector = buffers.m_auiEdidDataConnector1;
                            break;
                        case 2:
                            buffers.m_bIsMonitorConnected2 = isConnected;
                            buffers.m_bIsEdidPresentOnConnector2 = hasValidEdid;
                            edidDataConnector = buffers.m_auiEdidDataConnector2;
                            break;
                        case 3:
                            buffers.m_bIsMonitorConnected3 = isConnected;
                            buffers.m_bIsEdidPresentOnConnector3 = hasValidEdid;
                            edidDataConnector = buffers.m_auiEdidDataConnector3;
                            break;
                    }

                    if (isConnected && hasValidEdid)
                    {
                        System.Buffer.BlockCopy(edidsToApply[i].Information?.Edid, 0, edidDataConnector, 0, bufferSize);
                    }
                }
            }

            buffers.m_uiDecoderLimit = (uint)decodeBudget;

            

            Log.Info(string.Empty);
            Log.Info("Applying Edid:");
            Log.Info(buffers.ToString());
            Log.Info("XtoEdid_FilterAndApplyEdid starting...");
            
            if (XtoEdid_FilterAndApplyEdid(ref buffers, true) == true)
            {
                result = new Result(Types.ResultValue.Success);
                Log.Info("XtoEdid_FilterAndApplyEdid succeeded");
            }
            else
            {
                Log.Error("XtoEdid_FilterAndApplyEdid returned false.");
                result = new Result(Types.ResultValue.OperationFailed);
            }

            return result;
        }

        public bool FilterEdids(Dictionary<int, byte[]> edidByPortIndex, int decodeBudget, out Dictionary<int, byte[]> filteredEdidByPortIndex)
        {
            filteredEdidByPortIndex = null;
            if (edidByPortIndex == null)
            {
                return false;
            }

            NativeMethods.XtoEdid_EdidData buffers = NativeMethods.XtoEdid_EdidData.Populate();
            int bufferSize = 0;
            foreach (var kvp in edidByPortIndex)
            {
                byte[] edid = kvp.Value;
                if (edid != null)
                {
                    bool isConnected = (edid.SequenceEqual(EdidInformation.EmptyEDID) == false);
                    bufferSize = edid.Length;
                    byte[] edidDataConnector=null;

                    switch (kvp.Key)
                    {
                        case 0:
                            buffers.m_bIsMonitorConnected0 = isConnected;
                            buffers.m_bIsEdidPresentOnConnector0 = isConnected;
                            edidDataConnector = buffers.m_auiEdidDataConnector0;
                            break;
                        case 1:
                            buffers.m_bIsMonitorConnected1 = isConnected;
                            buffers.m_bIsEdidPresentOnConnector1 = isConnected;
                            edidDataConnector = buffers.m_auiEdidDataConnector1;
                            break;
                        case 2:
                            buffers.m_bIsMonitorConnected2 = isConnected;
                            buffers.m_bIsEdidPresentOnConnector2 = isConnected;
                            edidDataConnector = buffers.m_auiEdidDataConnector2;
                            break;
                        case 3:
                            buffers.m_bIsMonitorConnected3 = isConnected;
                            buffers.m_bIsEdidPresentOnConnector3 = isConnected;
                            edidDataConnector = buffers.m_auiEdidDataConnector3;
                            break;
                    }

                    if (isConnected)
                    {
                        System.Buffer.BlockCopy(edid, 0, edidDataConnector, 0, bufferSize);
                    }
                }
            }

            buffers.m_uiDecoderLimit = (uint)decodeBudget;
            if (XtoEdid_FilterAndApplyEdid(ref buffers, false) == true)
            {
                filteredEdidByPortIndex = new Dictionary<int, byte[]>();

                if (buffers.m_bIsEdidPresentOnConnector0)
                {
                    filteredEdidByPortIndex[0] = buffers.m_auiEdidDataConnector0;
                }

                if (buffers.m_bIsEdidPresentOnConnector1)
                {
                    filteredEdidByPortIndex[1] = buffers.m_auiEdidDataConnector1;
                }

                if (buffers.m_bIsEdidPresentOnConnector2)
                {
                    filteredEdidByPortIndex[2] = buffers.m_auiEdidDataConnector2;
                }

                if (buffers.m_bIsEdidPresentOnConnector3)
                {
                    filteredEdidByPortIndex[3] = buffers.m_auiEdidDataConnector3;
                }

                Log.Info("XtoEdid_FilterAndApplyEdid succeeded");
                return true;
            }
            else
            {
                Log.Info("XtoEdid_FilterAndApplyEdid failed");
            }

            return false;
        }

        /// <summary>
        /// Retrieves the current power recovery policy <br/>
        /// </summary>
        /// <returns>power recovery policy</returns>
        public PowerRecoveryPolicy GetPowerRecoveryPolicy()
        {
            PowerRecoveryPolicy state = PowerRecoveryPolicy.Unknown;
            NativeMethods.LBoard_CustomCall_AutoRestartBehaviorState autoRestartBehaviorState;
            autoRestartBehaviorState.m_eAutoRestartBehavior = AutoRestartBehavior.GoToLastRecordedState;
            LStatus llrc = NativeMethods.LBoard_CustomCall_GetAutoRestartBehaviorState(
                deviceHandle,
                NativeMethods.LBoardCustomCallID.GetAutoRestartBehaviorState,
                IntPtr.Zero,
                0,
                ref autoRestartBehaviorState,
                (uint)Marshal.SizeOf(autoRestartBehaviorState));
            if (llrc >= 0)
            {
                state = autoRestartBehaviorState.m_eAutoRestartBehavior.ToManaged();
            }
            else
            {
                Log.Error($"{nameof(LBoard_CustomCall_GetAutoRestartBehaviorState)} returned {llrc}.");
            }

            return state;
        }
        #endregion

        #region Session Control

        public void IgnoreFailSecureErrors(bool ignore)
        {
            if (ignore)
            {
                lowLevelEventCollection.ClearAndBlockPriority(LowLevelFrontEndPriority.Failure);
                lowLevelEventCollection.ClearAndBlockPriority(LowLevelFrontEndPriority.FailSecureLink);
                lowLevelEventCollection.ClearAndBlockPriority(LowLevelFrontEndPriority.FailSecureSession);
            }
            else
            {
                lowLevelEventCollection.UnblockPriority(LowLevelFrontEndPriority.Failure);
                lowLevelEventCollection.UnblockPriority(LowLevelFrontEndPriority.FailSecureLink);
                lowLevelEventCollection.UnblockPriority(LowLevelFrontEndPriority.FailSecureSession);
            }
        }

        public void ForceSecureLinkError()
        {
        }

        public void ForceSecureSessionError()
        {
        }
        #endregion


        #region Low-level

        /// <summary>
        /// Low-level event notification callback. Relies on queues for synchronization
        /// with the message consumer threads and *not* on C# events, which have the unfortunate quirk of
        /// firing their event handlers spontaneously from any thread!
        /// </summary>
        private void LowLevelEventCallback(IntPtr sessionHandle, Xmsl_Event eventId, IntPtr eventData, IntPtr userData)
        {
            if (Thread.CurrentThread.Name == null)
            {
                Thread.CurrentThread.Name = "LowLev/Callback";
                Thread.CurrentThread.IsBackground = true;
            }

            EventArgs eventArgs = null;
            LowLevelFrontEndPriority currentEventPriority = LowLevelFrontEndPriority.NoInterest;

            try
            {
                switch (eventId)
                {
                    case Xmsl_Event.XmslEvent_NetServerReady:
                        {
                            var NetServerReady = (Xmsl_NetServerReadyEvent)Marshal.PtrToStructure(eventData, typeof(Xmsl_NetServerReadyEvent));
                            eventArgs = new XMSLNetServerEventArgs(NetServerReady.m_hNetServerModule, NetServerReady.m_bIsReady,
                                                                    NetServerReady.m_szUrl, NetServerReady.m_szSdp);
                            currentEventPriority = LowLevelFrontEndPriority.NetServerReady;
                        }
                        break;

                    case Xmsl_Event.XmslEvent_FirstFrameReady:
                        {
                            var firstframeready = (Xmsl_FirstFrameReadyEvent)Marshal.PtrToStructure(eventData, typeof(Xmsl_FirstFrameReadyEvent));
                            eventArgs = new XMSLFirstFrameReadyEventArgs(firstframeready.m_hModule, firstframeready.m_uiInputIndex,
                                                                    firstframeready.m_uiTimestampUsec);
                            currentEventPriority = LowLevelFrontEndPriority.FirstFrameReady;
                        }
                        break;
                    case Xmsl_Event.XmslEvent_StoppedOnEos:
                        {
                            var stoppedOnEos = (Xmsl_StoppedOnEosEvent)Marshal.PtrToStructure(eventData, typeof(Xmsl_StoppedOnEosEvent));
                            eventArgs = new XMSLModuleEventArgs(stoppedOnEos.m_hModule);
                            currentEventPriority = LowLevelFrontEndPriority.NoInterest;
                        }
                        break;
                    case Xmsl_Event.XmslEvent_StoppedOnFailure:
                        {
                            var stoppedOnFailure = (Xmsl_StoppedOnFailureEvent)Marshal.PtrToStructure(eventData, typeof(Xmsl_StoppedOnFailureEvent));
                            currentEventPriority = LowLevelFrontEndPriority.Failure;
                            if (stoppedOnFailure.m_eErrorCode == LowLevelReturnCode.XMSL_SECURE_SESSION_EXPIRED)
                            {
                                currentEventPriority = LowLevelFrontEndPriority.FailSecureSession;
                            }
                            else if (stoppedOnFailure.m_eErrorCode == LowLevelReturnCode.XMSL_SECURE_CONNECTION_EXPIRED)
                            {
                                currentEventPriority = LowLevelFrontEndPriority.FailSecureLink;
                            }

                            eventArgs = new XMSLModuleReturnCodeEventArgs(stoppedOnFailure.m_hModule, stoppedOnFailure.m_eErrorCode);
                        }
                        break;

                    case Xmsl_Event.XmslEvent_WrFileClosed:
                    case Xmsl_Event.XmslEvent_WrFileOpened:
                        {
                            var fileOpen = (Xmsl_WrFileOpenCloseEvent)Marshal.PtrToStructure(eventData, typeof(Xmsl_WrFileOpenCloseEvent));
                            string filePath = fileOpen.m_szFilePath;
                            bool isOpen = (eventId == Xmsl_Event.XmslEvent_WrFileOpened);
                            TimeSpan fileDuration = (isOpen ? TimeSpan.Zero : TimeSpan.FromMilliseconds(fileOpen.m_uiFileDurationMsec));

                            eventArgs = new XMSLFileOpenClosedEventArgs(fileOpen.m_hWrFileModule, isOpen, filePath, fileDuration);
                            currentEventPriority = LowLevelFrontEndPriority.NoInterest;
                        }
                        break;

                    case Xmsl_Event.XmslEvent_VideoInModeChanged:
                        {
                            var videoInModeChanged = (Xmsl_VideoInModeChangedEvent)Marshal.PtrToStructure(eventData, typeof(Xmsl_VideoInModeChangedEvent));
                            eventArgs = new InputSignalChangedEventArgs((int)videoInModeChanged.m_uiPortIndex,
                                                                        videoInModeChanged.m_bValidSignal,
                                                                        videoInModeChanged.m_bValidSignal ? videoInModeChanged.m_oVideoParams.ToManaged() : null,
                                                                        videoInModeChanged.m_uiEventPairUid == 0);
                            currentEventPriority = LowLevelFrontEndPriority.SourceChanged;
                        }
                        break;

                    case Xmsl_Event.XmslEvent_AudioInModeChanged:
                        {
                            var audioInModeChanged = (Xmsl_AudioInModeChangedEvent)Marshal.PtrToStructure(eventData, typeof(Xmsl_AudioInModeChangedEvent));
                            eventArgs = new InputSignalChangedEventArgs((int)audioInModeChanged.m_uiPortIndex,
                                                                        audioInModeChanged.m_bValidSignal,
                                                                        audioInModeChanged.m_bValidSignal ? audioInModeChanged.m_oAudioParams.ToManaged() : null,
                                                                        audioInModeChanged.m_uiEventPairUid == 0);
                            currentEventPriority = LowLevelFrontEndPriority.SourceChanged;
                        }
                        break;

                    case Xmsl_Event.XmslEvent_NetClientSkipFrame:
                        // Noisy diagnostic event to use with caution - too noisy for logging inside
                        // the low-level callback thread as it fires with sub-frame accuracy (1kHz).
                        {
                            var skipFrame = (Xmsl_NetClientSkipFrameEvent)Marshal.PtrToStructure(eventData, typeof(Xmsl_NetClientSkipFrameEvent));
                            Log.Debug($"[XmslEventStats]: Event: {nameof(Xmsl_NetClientSkipFrameEvent)}: {skipFrame}");
                        }
                        break;

                    case Xmsl_Event.XmslEvent_MonitorHotPlugDetected:
                        {
                            var monitorHPD = (Xmsl_MonitorHotPlugDetectedEvent)Marshal.PtrToStructure(eventData, typeof(Xmsl_MonitorHotPlugDetectedEvent));
                            lock (lowLevelDataSyncLock)
                            {
                                videoOutIdByPortIndex[(int)monitorHPD.m_oVoutId.m_uiVoutIndex] = monitorHPD.m_oVoutId;
                            }

                            eventArgs = new XMSLMonitorHotPlugDetectedEventArgs(monitorHPD.m_bPlugged, monitorHPD.m_oVoutId.m_uiVoutIndex, monitorHPD.m_oVoutId);
                            currentEventPriority = LowLevelFrontEndPriority.MonitorHotPlug;
                        }
                        break;

                    case Xmsl_Event.XmslEvent_NewContentKey:
                        {
                            var newContentKey = (Xmsl_NewContentKeyEvent)Marshal.PtrToStructure(eventData, typeof(Xmsl_NewContentKeyEvent));
                            IPAddress addr = new IPAddress(newContentKey.m_uiIpAddress);
                            eventArgs = new XMSLNewContentKeyEventArgs(newContentKey.m_auiContentKey, addr);
                            currentEventPriority = LowLevelFrontEndPriority.ContentKey;
                        }
                        break;

                    case Xmsl_Event.XmslEvent_NewContentKeyIPv6:
                        {
                            var newContentKeyv6 = (Xmsl_NewContentKeyIPv6Event)Marshal.PtrToStructure(eventData, typeof(Xmsl_NewContentKeyIPv6Event));
                            IPAddress addrv6 = IPAddress.Parse(newContentKeyv6.m_szIPv6Addr);
                            eventArgs = new XMSLNewContentKeyEventArgs(newContentKeyv6.m_auiContentKey, addrv6);
                            currentEventPriority = LowLevelFrontEndPriority.ContentKey;
                        }
                        break;

                    case Xmsl_Event.XmslEvent_InvalidateContentKey:
                        {
                            var invalidateContentKey = (Xmsl_InvalidateContentKeyEvent)Marshal.PtrToStructure(eventData, typeof(Xmsl_InvalidateContentKeyEvent));
                            IPAddress addrv6 = IPAddress.Parse(invalidateContentKey.m_szIpAddress);
                            eventArgs = new XMSLInvalidateContentKeyEventArgs(addrv6);
                            currentEventPriority = LowLevelFrontEndPriority.ContentKey;
                        }
                        break;

                    case Xmsl_Event.XmslEvent_LatencyStat:
                        {
                            var latencyStat = (Xmsl_LatencyStatEvent)Marshal.PtrToStructure(eventData, typeof(Xmsl_LatencyStatEvent));
                            Log.Debug($"[XmslEventStats]: Event: {nameof(Xmsl_Event.XmslEvent_LatencyStat)}: " +
                                            $"Latency={latencyStat.m_uiLatencyUsec}us");
                            eventArgs = new XMSLLatencyStatEventArg(latencyStat.m_hModule, latencyStat.m_uiLatencyUsec);
                            currentEventPriority = LowLevelFrontEndPriority.LatencyStats;
                        }
                        break;

                    case Xmsl_Event.XmslEvent_AudioGlitch:
                        {
                            var audioGlitch = (Xmsl_AudioGlitchEvent)Marshal.PtrToStructure(eventData, typeof(Xmsl_AudioGlitchEvent));
                            Log.Debug($"[XmslEventStats]: Event: {nameof(Xmsl_AudioGlitchEvent)}: module eventArgs " +
                                            $"h{audioGlitch.m_hModule}, " +
                                            $"count = {audioGlitch.m_uiNbSamplesDropped}");
                            eventArgs = new XMSLAudioGlitchedEventArgs(audioGlitch);
                            currentEventPriority = LowLevelFrontEndPriority.LatencyStats;
                        }
                        break;

                    case Xmsl_Event.XmslEvent_FrameSkipped:
                        // Noisy diagnostic event to use with caution - too noisy for logging inside
                        // the low-level callback thread as it fires with sub-frame accuracy (1kHz).
                        {
                            var frameSkip = (Xmsl_FrameSkippedEvent)Marshal.PtrToStructure(eventData, typeof(Xmsl_FrameSkippedEvent));
                            Log.Debug($"[XmslEventStats]: Event: {nameof(Xmsl_Event.XmslEvent_FrameSkipped)}: module eventArgs " +
                                            $"h{frameSkip.m_hModule}, " +
                                            $"count = {frameSkip.m_uiSkipCount}");
                            eventArgs = new XMSLSkipFrameEventArgs(frameSkip.m_hModule);
                            currentEventPriority = LowLevelFrontEndPriority.LatencyStats;
                        }
                        break;

                    case Xmsl_Event.XmslEvent_SelectUsbFocus:
                        {
                            var usbFocusChanged = (Xmsl_SelectUsbFocusEvent)Marshal.PtrToStructure(eventData, typeof(Xmsl_SelectUsbFocusEvent));
                            eventArgs = new XMSLSelectUsbFocusEventArgs(usbFocusChanged.szServerIpAddr);
                            currentEventPriority = LowLevelFrontEndPriority.USB;
                        }
                        break;

                    case Xmsl_Event.XmslEvent_ReceiveUsbHotkey:
                        {
                            var hotKeyPressed = (Xmsl_ReceiveUsbHotkeyEvent)Marshal.PtrToStructure(eventData, typeof(Xmsl_ReceiveUsbHotkeyEvent));
                            eventArgs = new XMSLReceiveUsbHotkeyEventArgs(NativeConverters.ToManaged(hotKeyPressed.m_uiHotkey));
                            currentEventPriority = LowLevelFrontEndPriority.USB;
                        }
                        break;

                    case Xmsl_Event.XmslEvent_UsbHostConnected:
                        {
                            var hostConnected = (Xmsl_UsbHostConnectedEvent)Marshal.PtrToStructure(eventData, typeof(Xmsl_UsbHostConnectedEvent));
                            eventArgs = new XMSLUsbHostConnectedEventArgs(hostConnected.m_bConnected);
                            currentEventPriority = LowLevelFrontEndPriority.USB;
                        }
                        break;

                    case Xmsl_Event.XmslEvent_VinCableDetected:
                        {
                            var analogInCableDetected = (Xmsl_VinCableDetectedEvent)Marshal.PtrToStructure(eventData, typeof(Xmsl_VinCableDetectedEvent));
                            eventArgs = new XMSLVinCableDetectedEventArgs(analogInCableDetected.m_bPlugged, analogInCableDetected.m_uiPortIndex);
                            currentEventPriority = LowLevelFrontEndPriority.VinCableDetect;
                        }
                        break;

                    case Xmsl_Event.XmslEvent_UsbDigitizerTouched:
                        {
                            var UsbDigitizerTouched = (Xmsl_UsbDigitizerTouchedEvent)Marshal.PtrToStructure(eventData, typeof(Xmsl_UsbDigitizerTouchedEvent));
                            eventArgs = new XMSLUsbDigitizerTouchedEventArgs(UsbDigitizerTouched.m_szBusId);
                            currentEventPriority = LowLevelFrontEndPriority.USB;
                        }
                        break;

                    case Xmsl_Event.XmslEvent_AnalogAoutCableDetected:
                        {
                            var analogOutCableDetected = (Xmsl_AnalogAoutCableDetectedEvent)Marshal.PtrToStructure(eventData, typeof(Xmsl_AnalogAoutCableDetectedEvent));
                            eventArgs = new XMSLAnalogAoutCableDetectedEventArgs(analogOutCableDetected.m_bPlugged, analogOutCableDetected.m_uiPortIndex);
                            currentEventPriority = LowLevelFrontEndPriority.AudioOutCableDetect;
                        }
                        break;

                    case Xmsl_Event.XmslEvent_TooManyUsbDevices:
                        {
                            var tooManyUsbDevices = (Xmsl_TooManyUsbDevicesEvent)Marshal.PtrToStructure(eventData, typeof(Xmsl_TooManyUsbDevicesEvent));
                            eventArgs = new XMSLTooManyUsbDevicesEventArgs(tooManyUsbDevices.m_szRxIpAddress, tooManyUsbDevices.m_szBusId);
                            currentEventPriority = LowLevelFrontEndPriority.USB;
                        }
                        break;

                    case Xmsl_Event.XmslEvent_EndTransitIn:
                    case Xmsl_Event.XmslEvent_EndTransitOut:
                        // Silently ignored.
                        break;

                    default:
                        Log.Warn($"Low-level callback received un-handled event ID: {eventId}");
                        break;
                }

                if (eventArgs != null)
                {
                    if ((currentEventPriority == LowLevelFrontEndPriority.ContentKey) && (this.lowLevelContentKeyEventCollection != null))
                    {
                        try
                        {
                            this.lowLevelContentKeyEventCollection.Add(eventArgs);
                            Log.Debug($"[ContentKey]: Queuing {eventArgs.GetType().Name}: {eventArgs}");
                        }
                        catch (InvalidOperationException) // Queue is closed!
                        {
                            Log.Debug($"[ContentKey]: Unable to queue {eventArgs.GetType().Name}: {eventArgs} -  queue is closed!");
                        }
                    }
                    else if (this.lowLevelEventCollection != null)
                    {
                        this.lowLevelEventCollection.EnqueueItem(eventArgs, currentEventPriority);

                        if (eventId == Xmsl_Event.XmslEvent_NetClientSkipFrame ||
                            eventId == Xmsl_Event.XmslEvent_LatencyStat ||
                            eventId == Xmsl_Event.XmslEvent_AudioGlitch ||
                            eventId == Xmsl_Event.XmslEvent_FrameSkipped)
                        {
                            Log.Debug($"[XmslEventStats]: Queuing {eventArgs.GetType().Name}: {eventArgs}");
                        }
                        else
                        {
                            Log.Debug($"[XmslEvent]: Queuing {eventArgs.GetType().Name}: {eventArgs}");
                        }
                    }
                }
            }
            catch (InvalidOperationException)  // Queue closed.
            {
            }
            catch (Exception ex)
            {
                Log.Error($"LowLevelFrontEnd: low-level callback async handler crashed: propagating back to unmanaged code!", ex);
                throw;
            }
        }

        private bool ExtractInfoFromEdidBuffer(byte[] edid, out string modelName, out string manufacturerName, out string serialNumber,
                                                      out VideoMode preferredMode, out bool isAudioPresent)
        {
            GetAudioPresence(edid, out isAudioPresent, out var edidBuffer);
            return ExtractInfoFromEdidBuffer(new EdidParser.EdidParser(edid), out modelName, out manufacturerName, out serialNumber,
                                             out preferredMode);
        }

        private bool ExtractInfoFromEdidBuffer(EdidParser.EdidParser edidInfo, out string modelName, out string manufacturerName, out string serialNumber,
                                               out VideoMode preferredMode)
        {
            modelName = string.Empty;
            manufacturerName = string.Empty;
            serialNumber = string.Empty;
            preferredMode = new VideoMode { FrameRate = new FrameRate(), FrameSize = new Size(), IsInterlaced = false };

            if (!edidInfo.InitializationFailed)
            {
                modelName = edidInfo.ModelName;
                manufacturerName = edidInfo.ManufacturerName;
                serialNumber = edidInfo.SerialNumber;

                if (edidInfo.PreferredMode != null)
                {
                    preferredMode.FrameRate.Numerator = (int)edidInfo.PreferredMode.GetVerticalRateInHz();
                    preferredMode.FrameSize.Height = (int)edidInfo.PreferredMode.GetVerticalActive();
                    preferredMode.FrameSize.Width = (int)edidInfo.PreferredMode.GetHorizontalActive();
                    preferredMode.IsInterlaced = edidInfo.PreferredMode.IsInterlaced();
                }
            }

            return edidInfo.InitializationFailed;
        }

        private bool GetAudioPresence(byte[] edid, out bool isAudioPresent, out XtoEdid_EdidBuffer edidBuffer)
        {
            edidBuffer = XtoEdid_EdidBuffer.Populate();
            isAudioPresent = false;
            System.Buffer.BlockCopy(edid, 0, edidBuffer.m_auiEdidData, 0, edid.Length);
            return XtoEdid_IsAudioSupported(ref edidBuffer, ref isAudioPresent);
        }

        private Types.CPUConfiguration CPUConfigurationFromDeviceInfo(ref Xmsl_DeviceInfo deviceInformation)
        {
            if (deviceInformation.m_bSysProcessorOnBoard)
            {
                if (deviceInformation.m_bExtProcessorAvailable == false)
                {
                    return CPUConfiguration.LocalCPUOnly;
                }
                else
                {
                    return CPUConfiguration.LocalCPUWithExternalCPU;
                }
            }
            else
            {
                return CPUConfiguration.ExternalCPUOnly;
            }
        }

        private void StartProcessLowLevelEventsThreads()
        {
            var normalPriorityEventsThread = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var eventCollection = this.lowLevelEventCollection;
                        if (eventCollection == null || !eventCollection.Consume(out ReactiveQueueEntry<EventArgs> llEvent))
                        {
                            break;
                        }

                        var eventArgs = llEvent.Value;
                        var classType = eventArgs.GetType();

#if !DEBUG
                        if (classType == typeof(XMSLSkipFrameEventArgs) ||
                            classType == typeof(XMSLLatencyStatEventArg) ||
                            classType == typeof(XMSLAudioGlitchedEventArgs))
                        {
                            Log.Debug($"[XmslEventStats]: Consuming {classType.Name}: {eventArgs.ToString()}");
                        }
                        else
#endif
                        {
                            Log.Debug($"[XmslEvent]: Consuming {classType.Name}: {eventArgs.ToString()}");
                        }

                        // Async consumer -- any heavy-duty synchronization happening in those event handlers should be
                        // a problem for the main Service thread, and not here!
                        try
                        {
                            switch (eventArgs)
                            {
                                case XMSLModuleReturnCodeEventArgs ev:
                                    StoppedOnFailure?.Invoke(this, ev);
                                    break;
                                case XMSLNetServerEventArgs ev:
                                    NetServerIsReady?.Invoke(this, ev);
                                    break;
                                case XMSLFileOpenClosedEventArgs ev:
                                    FileWriteOpenClosed?.Invoke(this, ev);
                                    break;
                                case InputSignalChangedEventArgs ev:
                                    InputSignalChanged?.Invoke(this, ev);
                                    break;
                                case XMSLMonitorHotPlugDetectedEventArgs ev:
                                    if (ev.VideoOutId.m_eVoutType == Xmsl_VoutType.XmslVoutType_Display)
                                    {
                                        MonitorHotPlugDetected?.Invoke(this, ev);
                                    }
                                    break;
                                case XMSLLatencyStatEventArg ev:
                                    this.LatencyStatisticsUpdated?.Invoke(this, ev);
                                    break;
                                case XMSLAudioGlitchedEventArgs ev:
                                    this.AudioGlitchDetected?.Invoke(this, ev);
                                    break;
                                case XMSLSkipFrameEventArgs ev:
                                    this.FrameSkipped?.Invoke(this, ev);
                                    break;
                                case XMSLVinCableDetectedEventArgs ev:
                                    this.VinCableDetected?.Invoke(this, ev);
                                    break;
                                case XMSLAnalogAoutCableDetectedEventArgs ev:
                                    this.AnalogAoutCableDetected?.Invoke(this, ev);
                                    break;
                                case XMSLReceiveUsbHotkeyEventArgs ev:
                                    this.HotKeyPressed?.Invoke(this, ev);
                                    break;
                                case XMSLUsbHostConnectedEventArgs ev:
                                    this.HostConnectivityChanged?.Invoke(this, ev);
                                    break;
                                case XMSLSelectUsbFocusEventArgs ev:
                                    this.UsbFocusChanged?.Invoke(this, ev);
                                    break;
                                case XMSLFirstFrameReadyEventArgs ev:
                                    this.FirstFrameIsReady?.Invoke(this, ev);
                                    break;
                                case XMSLTooManyUsbDevicesEventArgs ev:
                                    this.TooManyUsbDevicesConnected?.Invoke(this, ev);
                                    break;
                                case XMSLUsbDigitizerTouchedEventArgs ev:
                                    this.UsbDigitizerTouched?.Invoke(this, ev);
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error($"Exception occured while processing events", ex);
                        }
                    }
                }
                catch (InvalidOperationException) // Queue closed.
                {
                }
                catch (OperationCanceledException) // Queue marked completed.
                {
                }
            })
            {
                Name = "LowLev/ProcEvnt",
                IsBackground = true
            };

            var contentKeyEventsThread = new Thread(() =>
            {
                try
                {
                    foreach (EventArgs eventArgs in this.lowLevelContentKeyEventCollection.GetConsumingEnumerable())
                    {
                        Log.Debug($"[ContentKey] Consuming {eventArgs?.GetType().Name}: {eventArgs?.ToString()}");

                        try
                        {
                            if (eventArgs is XMSLNewContentKeyEventArgs)
                            {
                                NewContentKey?.Invoke(this, eventArgs as XMSLNewContentKeyEventArgs);
                            }

                            if (eventArgs is XMSLInvalidateContentKeyEventArgs)
                            {
                                ContentKeyInvalidated?.Invoke(this, eventArgs as XMSLInvalidateContentKeyEventArgs);
                            }
                        }
                        catch (Exception ex)
                        {
                            string msg = $"Exception occured while processing events.";
                            Log.Error($"[ContentKey] {msg}", ex);
                            Log.Error(msg, ex);
                        }
                    }
                }
                catch (InvalidOperationException) // Collection closed.
                {
                }
                catch (OperationCanceledException) // Collection marked completed.
                {
                }
                catch (Exception ex)
                {
                    string msg = $"Exception occured while processing events.";
                    Log.Error($"[ContentKey] {msg}", ex);
                    Log.Error(msg, ex);
                }
                finally
                {
                    this.lowLevelContentKeyEventCollection.Dispose();
                    this.lowLevelContentKeyEventCollection = null;
                }
            })
            {
                Name = "LowLev/ContKey",
                IsBackground = true
            };

            contentKeyEventsThread.Start();
            normalPriorityEventsThread.Start();
        }
        #endregion

        private void ThrowIfNoSessioninProgress([System.Runtime.CompilerServices.CallerMemberName] string callerName = "")
        {
            if (sessionHandle == IntPtr.Zero)
            {
                throw new InvalidOperationException($"{callerName} must not be called before CreateSession()");
            }
        }

        #region Cached member accessors

        public Types.CPUConfiguration CPUConfiguration { get; }

        public NativeMethods.Xmsl_DeviceInfo DeviceInformation { get; }

        public Solnerel.Device.XDirect.XSession Session { get; private set; }

        public int DeviceIndex { get { return deviceIndex; } }

        public bool HasAnalogAudioInputs
        {
            get { ThrowIfNoSessioninProgress(); return hasAnalogAudioInputs; }
            private set { hasAnalogAudioInputs = value; }
        }

        public bool HasAnalogAudioOutputs
        {
            get { ThrowIfNoSessioninProgress(); return hasAnalogAudioOutputs; }
            private set { hasAnalogAudioOutputs = value; }
        }

        public int[] AnalogAudioInputPortIndices
        {
            get { ThrowIfNoSessioninProgress(); return analogAudioInputPortIndices; }
            private set { analogAudioInputPortIndices = value; }
        }

        public int[] AnalogAudioOutputPortIndices
        {
            get { ThrowIfNoSessioninProgress(); return analogAudioOutputPortIndices; }
            private set { analogAudioOutputPortIndices = value; }
        }

         public int TxDisplayPortOutputPortIndex
        {
            get { ThrowIfNoSessioninProgress(); return txDisplayPortOutputPortIndex; }
            private set { txDisplayPortOutputPortIndex = value; }
        }

        public NativeMethods.Xmsl_AudioFormat[] SupportedAnalogInputCaptureFormats
        {
            get { ThrowIfNoSessioninProgress(); return supportedAnalogInputCaptureFormats; }
            private set { supportedAnalogInputCaptureFormats = value; }
        }

        public bool HasMicrophoneInput
        {
            get { ThrowIfNoSessioninProgress(); return hasMicrophoneInput; }
            private set { hasMicrophoneInput = value; }
        }

        public bool HasHeadphoneOutput
        {
            get { ThrowIfNoSessioninProgress(); return hasHeadphoneOutput; }
            private set { hasHeadphoneOutput = value; }
        }

        public int MicrophoneInputPortIndex
        {
            get { ThrowIfNoSessioninProgress(); return microphoneInputPortIndex; }
            private set { microphoneInputPortIndex = value; }
        }

        public int HeadphoneOutputPortIndex
        {
            get { ThrowIfNoSessioninProgress(); return headphoneOutputPortIndex; }
            private set { headphoneOutputPortIndex = value; }
        }

        public bool HasLineInInput
        {
            get { ThrowIfNoSessioninProgress(); return hasLineInInput; }
            private set { hasLineInInput = value; }
        }

        public bool HasLineOutOutput
        {
            get { ThrowIfNoSessioninProgress(); return hasLineOutOutput; }
            private set { hasLineOutOutput = value; }
        }

        public int LineInInputPortIndex
        {
            get { ThrowIfNoSessioninProgress(); return lineInInputPortIndex; }
            private set { lineInInputPortIndex = value; }
        }

        public int LineOutOutputPortIndex
        {
            get { ThrowIfNoSessioninProgress(); return lineOutOutputPortIndex; }
            private set { lineOutOutputPortIndex = value; }
        }

        public NativeMethods.Xmsl_AudioFormat[] SupportedMicrophoneCaptureFormats
        {
            get { ThrowIfNoSessioninProgress(); return supportedMicrophoneCaptureFormats; }
            private set { supportedMicrophoneCaptureFormats = value; }
        }

        public Dictionary<int, (int MinGain, int MaxGain, double MinGainInDb, double MaxGainInDb)> GainRangesByInputPortIndex
        {
            get { ThrowIfNoSessioninProgress(); return gainRangesByInputPortIndex; }
        }

        public Dictionary<int, (int Gain, double GainInDb, bool Muted)> DefaultGainByInputPortIndex
        {
            get { ThrowIfNoSessioninProgress(); return defaultGainByInputPortIndex; }
        }

        public Dictionary<int, (int MinVolume, int MaxVolume, double MinVolumeInDb, double MaxVolumeInDb)> VolumeRangesByOutputPortIndex
        {
            get { ThrowIfNoSessioninProgress(); return volumeRangesByOutputPortIndex; }
        }

        public Dictionary<int, (int Volume, double VolumeInDb, bool Muted)> DefaultVolumeByOutputPortIndex
        {
            get { ThrowIfNoSessioninProgress(); return defaultVolumeByOutputPortIndex; }
        }

        public bool IsHdcpCapable
        {
            get { ThrowIfNoSessioninProgress(); return false; }
            private set { isHdcpCapable = value; }
        }

        public bool IsHdcpEnabled
        {
            get { ThrowIfNoSessioninProgress(); return false; }
            private set { isHdcpEnabled = value; }
		}
		#endregion

    }
}
