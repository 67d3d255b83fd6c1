/*
 * Drives one output port's audio playback module and the link that feeds it from a network client
 * module. Create builds the playback module if it is missing, and Connect requires it. Connect
 * then either reuses the current link or drops and rebuilds it when the source or sync settings
 * differ, and it re-applies the cached mute state each time. Destroy disconnects before destroying
 * the module. CreateStatistics reads counters from the link's source module.
 */
using Solnerel.Device.XDirect;
using Solnerel.Types;
using NLog;
using Utilities.Device;
using AppAndDevice;
using static Solnerel.Device.NativeMethods;

namespace Solnerel.Rx
{
    public class AudioPlayback
    {
        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());
        private XAudioPlayback audioPlayback;
        private XAudioLink netClientToAudioPlaybackLink;
        private XSession session;
        private AVCombination outputCombination;
        /// <summary>
        /// This caches the last requested mute state, so Connect can re-apply it to the playback
        /// module after a link is built.
        /// </summary>
        private bool muteState;
        /// <summary>
        /// This value is used as the playback port, in module names, and as the low-latency video
        /// output index on links.
        /// </summary>
        private uint portIndex = uint.MaxValue;

        public AudioPlayback(XSession session, int portIndex, AVCombination outputCombination)
        {
            this.session = session;
            this.portIndex = (uint)portIndex;
            this.outputCombination = outputCombination;
        }

        /// <summary>
        /// This reads 0 when the module is null or no longer exists at the low level.
        /// </summary>
        public ulong AudioPlaybackHandle { get => audioPlayback?.Exists ?? false ? audioPlayback.Handle : 0; }

        /// <summary>
        /// An existing module is left alone and Ok is returned. On a failed create the field is
        /// reset to null, so the next call builds a fresh module.
        /// </summary>
        public LowLevelReturnCode Create()
        {
            var result = LowLevelReturnCode.Ok;
            if (audioPlayback == null || !audioPlayback.Exists)
            {
                audioPlayback = new XAudioPlayback(session);
                audioPlayback.Name = $"Output{portIndex}.AudioPlayback";
                audioPlayback.Parameters.m_uiPortIndex = portIndex;
                result = audioPlayback.Create();
                if (result != LowLevelReturnCode.Ok)
                {
                    audioPlayback = null;
                }
            }

            return result;
        }

        /// <summary>
        /// The link is dropped first. The field is cleared only on Ok, so a failed destroy can be
        /// retried. A module that no longer exists is simply forgotten.
        /// </summary>
        public LowLevelReturnCode Destroy()
        {
            if (audioPlayback == null)
            {
                return LowLevelReturnCode.Ok;
            }

            Disconnect();

            var result = LowLevelReturnCode.Ok;
            if (audioPlayback.Exists)
            {
                result = audioPlayback.Destroy();
            }

            if (result == LowLevelReturnCode.Ok)
            {
                audioPlayback = null;
            }

            return result;
        }

        /// <summary>
        /// The current link is reused only when it is connected, its source exists, its source
        /// handle matches netClient, and for the analog-video combination its sync settings match.
        /// In every other case it is replaced by a new link built from the arguments.
        /// </summary>
        public LowLevelReturnCode Connect(XNetClient netClient, bool synchronizeAudioWithVideo, uint syncGroupId)
        {
            if (audioPlayback == null || !audioPlayback.Exists)
            {
                return LowLevelReturnCode.ModuleDoesNotExist;
            }

            var recreateAudioLink = false;

            if (netClientToAudioPlaybackLink != null)
            {
                if (netClientToAudioPlaybackLink.IsConnected)
                {
                    if (netClientToAudioPlaybackLink.Source?.Exists ?? false)
                    {
                        // A different client handle means the link points at an old source, so it
                        // is disconnected and rebuilt.
                        if (netClientToAudioPlaybackLink.Source.Handle != netClient.Handle) // Source has changed.
                        {
                            _ = netClientToAudioPlaybackLink.Disconnect();
                            netClientToAudioPlaybackLink = null;
                            recreateAudioLink = true;
                        }
                        else if (outputCombination == AVCombination.NetClientAudioOutputVideoOutputAnalog
                                    && ((synchronizeAudioWithVideo && !netClientToAudioPlaybackLink.Parameters.m_uiActiveParams.HasFlag(ModLinkAudioActiveParams.Xmsl_MLAAP_SyncGroup)) // Audio needs synchronization.
                                    || (!synchronizeAudioWithVideo && netClientToAudioPlaybackLink.Parameters.m_uiActiveParams.HasFlag(ModLinkAudioActiveParams.Xmsl_MLAAP_SyncGroup)) // Audio doesn't need synchronization.
                                    || (synchronizeAudioWithVideo && netClientToAudioPlaybackLink.Parameters.m_uiSyncGroupId != syncGroupId))) // Sync group id has changed.
                        {
                            // Sync matters only for the analog-video combination. For example, a
                            // link with the SyncGroup flag and group 3 is rebuilt when Connect is
                            // called with sync on and group 4, or with sync off.
                            _ = netClientToAudioPlaybackLink.Disconnect();
                            netClientToAudioPlaybackLink = null;
                            recreateAudioLink = true;
                        }
                    }
                    else
                    {
                        // Source doesn't exists so link doesn't exists in low level side
                        // Let's throw away our link object and recreate one.
                        netClientToAudioPlaybackLink.MarkAsDisconnected();
                        netClientToAudioPlaybackLink = null;
                        recreateAudioLink = true;
                    }
                }
                else
                {
                    // A link object that is not connected is discarded without a Disconnect call
                    // and is then recreated.
                    netClientToAudioPlaybackLink = null;
                    recreateAudioLink = true;
                }
            }
            else
            {
                recreateAudioLink = true;
            }

            if (recreateAudioLink)
            {
                netClientToAudioPlaybackLink = new XAudioLink();
                netClientToAudioPlaybackLink.Name = $"Output{portIndex}.netClientToAudioPlaybackLink";
                // For this combination, the link gets the low-latency output set to the port
                // index, and the sync group only when requested. Other combinations set no link
                // parameters here.
                if (outputCombination == AVCombination.NetClientAudioOutputVideoOutputAnalog)
                {
                    netClientToAudioPlaybackLink.Parameters.m_uiActiveParams = ModLinkAudioActiveParams.Xmsl_MLAAP_LowLatencyVout;
                    netClientToAudioPlaybackLink.Parameters.m_uiLowLatencyVout = portIndex;

                    if (synchronizeAudioWithVideo)
                    {
                        netClientToAudioPlaybackLink.Parameters.m_uiActiveParams |= ModLinkAudioActiveParams.Xmsl_MLAAP_SyncGroup;
                        netClientToAudioPlaybackLink.Parameters.m_uiSyncGroupId = syncGroupId;
                    }
                }
                netClientToAudioPlaybackLink.Source = netClient;
                netClientToAudioPlaybackLink.Destination = audioPlayback;
                netClientToAudioPlaybackLink.DestinationPortIndex = 0;
            }

            var result = LowLevelReturnCode.Ok;
            // A reused link is already connected, so it skips Connect and the result stays Ok.
            if (!netClientToAudioPlaybackLink.IsConnected)
            {
                result = netClientToAudioPlaybackLink.Connect();
            }

            // Re-apply the current mute state (audio playback and link will be recreated if a source change was detected).
            audioPlayback.Mute(muteState);

            return result;
        }

        /// <summary>
        /// The field is always cleared. The low-level disconnect runs only when the link is
        /// connected and its source still exists. Otherwise the link is just marked disconnected.
        /// </summary>
        public LowLevelReturnCode Disconnect()
        {
            if (netClientToAudioPlaybackLink != null)
            {
                LowLevelReturnCode result = LowLevelReturnCode.Ok;
                if (netClientToAudioPlaybackLink.IsConnected)
                {
                    if (netClientToAudioPlaybackLink.Source?.Exists ?? false)
                    {
                        result = netClientToAudioPlaybackLink.Disconnect();
                    }
                    else
                    {
                        netClientToAudioPlaybackLink.MarkAsDisconnected();
                    }
                }
                netClientToAudioPlaybackLink = null;
                return result;
            }
            else
            {
                return LowLevelReturnCode.Ok;
            }
        }

        /// <summary>
        /// Only a connected link whose source handle equals moduleHandle is disconnected and
        /// cleared. A mismatch returns ModuleNotFound and keeps the link. An unconnected link
        /// returns Ok and stays assigned.
        /// </summary>
        public LowLevelReturnCode Disconnect(ulong moduleHandle)
        {
            if (netClientToAudioPlaybackLink != null)
            {
                LowLevelReturnCode result = LowLevelReturnCode.Ok;
                if (netClientToAudioPlaybackLink.IsConnected)
                {
                    if (netClientToAudioPlaybackLink.Source.Handle == moduleHandle)
                    {
                        result = netClientToAudioPlaybackLink.Disconnect();
                        netClientToAudioPlaybackLink = null;
                    }
                    else
                    {
                        result = LowLevelReturnCode.ModuleNotFound;
                    }
                }

                return result;
            }
            else
            {
                return LowLevelReturnCode.Ok;
            }
        }

        /// <summary>
        /// Volume is not cached, unlike mute, and the call returns CmdFailed when no playback
        /// module exists.
        /// </summary>
        public LowLevelReturnCode SetVolume(int volume)
        {
            return audioPlayback?.SetVolume(volume) ?? LowLevelReturnCode.CmdFailed;
        }

        /// <summary>
        /// A repeated state returns Ok without any call. With no module, the new state is still
        /// cached and CmdFailed is returned, and the next successful Connect applies it.
        /// </summary>
        public LowLevelReturnCode Mute(bool muteState)
        {
            var result = LowLevelReturnCode.Ok;
            if (this.muteState != muteState)
            {
                this.muteState = muteState;
                result = audioPlayback?.Mute(muteState) ?? LowLevelReturnCode.CmdFailed;
            }
            return result;
        }

        /// <summary>
        /// This returns null unless a connected link has an existing source and the stats call
        /// returns Ok. Only audio is filled, from the source module's counters (time in
        /// microseconds to Duration, buffer count to SamplesDecoded, byte count to BytesDecoded),
        /// and the video stats are ignored.
        /// </summary>
        public OutputStatistics CreateStatistics()
        {
            if (netClientToAudioPlaybackLink?.IsConnected ?? false)
            {
                if (netClientToAudioPlaybackLink.Source?.Exists ?? false)
                {
                    if (Xmsl_GetModuleStatsEx(netClientToAudioPlaybackLink.Source.Handle, out var videoStats, out var audioStats) == LowLevelReturnCode.Ok)
                    {
                        // Output statistics in DaVinci are converted from XAudioPlayback module level to XNetClient module level.
                        // However in Supervision V2 low level engine the audio statistics are fetched at the XANetClient module level and converted at the XAudioPlayback module level.
                        // See method: Xmsl_AMODEC_GetModuleStats
                        var outStats = new OutputStatistics
                        {
                            Audio = new AudioOutputStatistics
                            {
                                Duration = audioStats.m_uiTimeUsec,
                                SamplesDecoded = audioStats.m_uiBufferCount,
                                BytesDecoded = audioStats.m_uiByteCount
                            }
                        };
                        return outStats;
                    }
                }
            }

            return null;
        }
    }
}
