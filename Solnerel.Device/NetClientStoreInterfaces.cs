using System;
using System.Collections.Generic;
using System.Linq;

using Images.Core;
using Solnerel.Device.XDirect;

namespace Solnerel.Device
{
    /// <summary>Methods to access net clients (who are encapsulated in the SourceOrSink object ) returned by the store to the device </summary>
    public interface INetClientStoreConsumer
    {
        /// <summary>Returns a filtered list of crossreferences between module ports and modules in the Maintainer mode of the library</summary>
        Dictionary<int, ulong> GetModuleHandleByPort();

        /// <summary>Attempts to return the IP address of the device based on its handle value</summary>
        Boolean GetUrlOfModuleHandle(ulong moduleHandle, Boolean ipAddressOnly, out String url);
    }

    /// <summary>Methods offer to the session control by the store</summary>
    public interface INetClientStoreProducer
    {
        /// <summary>Create a new net client and add a record containing it, and all the information required for its removal, to the store</summary>
        Solnerel.Types.LowLevelReturnCode Create(Int32 portIndex, XSession session, UInt16 basePort, UInt16 channelPort, 
                                                String url, Solnerel.Types.RoutingScheme routingScheme, 
                                                String streamAddress, String networkInterfaceId, out XNetClient netClient);

        /// <summary>Destroy a net client and remove its record from the store</summary>
        Solnerel.Types.LowLevelReturnCode Destroy(XNetClient netClient);                                   
    }
}
