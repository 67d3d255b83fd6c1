/*
 * Keeps a thread-safe registry of network clients keyed by their native handle, each paired with
 * the port index it was created for. Create configures and creates an RTP net-channel client and
 * records it only when creation succeeds, and Destroy removes that record and disposes the stored
 * client. GetModuleHandleByPort and GetUrlOfModuleHandle read the same registry, so they see only
 * clients created through Create and not yet destroyed here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using Solnerel.Types;
using Solnerel.Device.XDirect;
using NLog;
using Utilities.Device;
using System.Text.RegularExpressions;

namespace Solnerel.Device
{
    /// <summary>
    /// Don't use AVPG instance here to avoid asking the overall control logic to hold for XMSL object over their life
    ///  as Net Client are understood as a compound readonly object (albeit they must still be valid as long as no
    ///  creation or deletion operation is conduced). Thus would not have been possible, in a kind of "equivalent" object
    ///  model.
    /// </summary>
    public class NetClientStore : INetClientStoreConsumer, INetClientStoreProducer
    {
        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());
        private static Regex ipRegex = new Regex(@"\b\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}\b");

        /// <summary>
        /// Pairs a client with the port index passed to Create; the dictionary key is the client's
        /// native handle.
        /// </summary>
        private class NetClientStoreItem
        {
            public int  PortIndex { get; set; }
            public XNetClient NetClient { get; set; }
        }

        private ConcurrentDictionary<ulong, NetClientStoreItem> moduleInformationByHandle = new ConcurrentDictionary<ulong, NetClientStoreItem>();

        /// <summary>
        /// Builds a port-to-handle map from a snapshot of the store and skips clients that no
        /// longer exist; if two live clients share a port index, the one enumerated last overwrites
        /// the other.
        /// </summary>
        public Dictionary<int, ulong> GetModuleHandleByPort()
        {
            var result = new Dictionary<int, ulong>(4);
            foreach (var module in moduleInformationByHandle.ToArray())
            {
                var item = module.Value;
                if (item.NetClient?.Exists ?? false)
                {
                    result[item.PortIndex] = item.NetClient.Handle;
                }
            }
           
            return result;

        }

        public bool GetUrlOfModuleHandle(ulong moduleHandle, bool ipAddressOnly, out string url)
        {
            url = null;
            NetClientStoreItem item = null;
            if (moduleInformationByHandle.TryGetValue(moduleHandle, out item))
            {
                if (ipAddressOnly)
                {
                    if (!string.IsNullOrWhiteSpace(item.NetClient.Parameters.m_szUrl))
                    {
                        var match = ipRegex.Match(item.NetClient.Parameters.m_szUrl);
                        url = match.Value;
                    }
                }
                else
                {
                    url = item.NetClient?.Parameters.m_szUrl;
                }
                return true;
            }
            return false;
        } 

        public LowLevelReturnCode Create(int portIndex, XSession session, ushort basePort, ushort channelPort, string url, 
                                         RoutingScheme routingScheme, string streamAddress, string networkInterfaceId, out XNetClient netClient)
        {
            // The client is named after the port index, e.g. port 2 gives Group2.NetClient.
            netClient = new XNetClient(session) { Name = $"Group{portIndex}.NetClient" };

            netClient.Parameters.m_eProtocol = NativeMethods.Xmsl_NetProtocol.XmslProtocol_RtpNetChannel;

            netClient.Parameters.m_szUrl = url;

            netClient.Parameters.m_uiBasePort = basePort;

            netClient.Parameters.m_uiMaxBitRate = 0;

            // The multicast address stays four zero bytes unless a stream address is supplied
            // below.
            netClient.Parameters.m_auiMcastAddr = new byte[4];

            netClient.Parameters.m_bUseIPv6 = false;

            netClient.Parameters.m_uiNetChannelPort = channelPort;

            netClient.Parameters.m_szNetInterface = networkInterfaceId;

            if (!String.IsNullOrEmpty(streamAddress))
            {
                //we need to convert ip to byte[4].
                NativeConverters.ParseAddressString(streamAddress, ref netClient.Parameters.m_auiMcastAddr);
            }

            Log.Info("Parameters to create Net client for stream " + streamAddress + " with url = " + netClient.Parameters.m_szUrl + ", " +
                $"base port = {netClient.Parameters.m_uiBasePort} " + $"and net channel port = {netClient.Parameters.m_uiNetChannelPort} on interface " + netClient.Parameters.m_szNetInterface);

            // The MaQoS channel option is set only when the device-wide switch does not disable
            // it; otherwise the options field keeps its constructed value.
            if (!Extio3Device.DisableMaQoS) 
            {
                netClient.Parameters.m_uiNetChannelOptions = NativeMethods.NetChannelClientOptions.m_bEnableMaQoS;
            }

            Log.Debug($"disableMaQoS {Extio3Device.DisableMaQoS}");

            var result = netClient.Create();

            // Only successful creations are recorded, and TryAdd keeps any existing entry for the
            // same handle. The client is returned to the caller either way.
            if (result == LowLevelReturnCode.Success)
            {
                moduleInformationByHandle.TryAdd(
                    netClient.Handle,
                    new NetClientStoreItem
                    {
                        NetClient = netClient,
                        PortIndex = portIndex
                    }
                );
            }

            return result;
        }

        /// <summary>
        /// Returns NotExist for a null or non-existing client and Success when the handle is not in
        /// the store, in which case nothing is disposed. It returns Error when the stored client no
        /// longer exists, and Success after disposing the stored client.
        /// </summary>
        public LowLevelReturnCode Destroy(XNetClient netClient)
        {
            // do not destroy if we dont have.
            if (!(netClient?.Exists == true))
            {
                return LowLevelReturnCode.NotExist;
            }

            var result = LowLevelReturnCode.Success;

            NetClientStoreItem item =  null;
            if (moduleInformationByHandle.TryRemove(netClient.Handle, out item))
            {
                if (item.NetClient?.Exists ?? false)
                {
                    item.NetClient.Dispose();

                    item.NetClient = null;

                    result = LowLevelReturnCode.Success;
                }
                else
                {
                    result = LowLevelReturnCode.Error;
                }
                item = null;
            }

            return result;
        }


    }
}
