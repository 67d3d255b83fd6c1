using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace Solnerel.Device
{
  public partial class NativeMethods
  {
    #region Display Param Ex-related structures
    /// <summary>
    /// Extended display params structure used to pass extended control settings
    /// a X-MediaSuite Display.
    /// </summary>
    public partial struct Xmsl_DisplayParamEx
    {
      /// <summary>
      /// Each active field is mixed in by shifting the running hash left by two, OR-ing in its top
      /// bits, then adding the field's hash. For example, 1 becomes (1 &lt;&lt; 2) | (1 &gt;&gt;
      /// 30) = 4, and adding a field hash of 5 gives 9. An inactive field still gets the shift with
      /// nothing added, so each field keeps the same mixing step whatever the flags are.
      /// </summary>
      public override int GetHashCode()
      {
        // The flag word goes into the hash first, so records that differ only in which fields are
        // active still hash differently.
        int iHash = m_uiActiveParams.GetHashCode();
        // Only flagged fields contribute to the hash. This matches the rule that unflagged fields
        // are ignored, so stale data in an inactive field never changes the result.
        if (m_uiActiveParams.HasFlag(DisplayExActiveParams.m_bResyncDisplay))
          iHash = unchecked((iHash << 2) | (iHash >> 30)) + m_oResyncDisplay.GetHashCode();
        else
          iHash = unchecked((iHash << 2) | (iHash >> 30));
        if (m_uiActiveParams.HasFlag(DisplayExActiveParams.m_bFixedLatency))
          iHash = unchecked((iHash << 2) | (iHash >> 30)) + m_uiFixedLatencyUsec.GetHashCode();
        else
          iHash = unchecked((iHash << 2) | (iHash >> 30));
        if (m_uiActiveParams.HasFlag(DisplayExActiveParams.m_bVideoSyncGroupId))
          iHash = unchecked((iHash << 2) | (iHash >> 30)) + m_uiVideoSyncGroupId.GetHashCode();
        else
          iHash = unchecked((iHash << 2) | (iHash >> 30));
        // The address is a string and may be null, so the null-conditional call is used before
        // hashing it.
        if (m_uiActiveParams.HasFlag(DisplayExActiveParams.m_bSyncGroupIpAddr))
          iHash = unchecked((iHash << 2) | (iHash >> 30)) + (m_szSyncGroupIpAddr?.GetHashCode() ?? 0);
        else
          iHash = unchecked((iHash << 2) | (iHash >> 30));
        return iHash;
      }

      /// <summary>
      /// Lists only the active fields, joined by ", ". With no flags set, the result is an empty
      /// string.
      /// </summary>
      public override string ToString()
      {
        string szDescription = string.Empty;
        if (m_uiActiveParams.HasFlag(DisplayExActiveParams.m_bResyncDisplay))
          szDescription += string.Format("Resync display = [{0}]", m_oResyncDisplay);
        if (m_uiActiveParams.HasFlag(DisplayExActiveParams.m_bFixedLatency))
        {
          // A separator is added only once earlier text exists, so the description never starts
          // with a comma.
          if (!string.IsNullOrWhiteSpace(szDescription))
            szDescription += ", ";
          szDescription += string.Format("Fixed latency = [{0}us]", m_uiFixedLatencyUsec);
        }
        if (m_uiActiveParams.HasFlag(DisplayExActiveParams.m_bVideoSyncGroupId))
        {
          if (!string.IsNullOrWhiteSpace(szDescription))
            szDescription += ", ";
          szDescription += string.Format("Video synchronization ID = [{0}]", m_uiVideoSyncGroupId);
        }
        if (m_uiActiveParams.HasFlag(DisplayExActiveParams.m_bSyncGroupIpAddr))
        {
          if (!string.IsNullOrWhiteSpace(szDescription))
            szDescription += ", ";
          szDescription += "Synchronization group IP address = [" + m_szSyncGroupIpAddr + "]";
        }
        return szDescription;
      }
    }

    /// <summary>
    /// Extended control structure used to force display re-synchronization in active state.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct Xmsl_DisplayParamEx_ResyncDisplay
    {
      /// <summary>
      /// Can be used if m_bResyncDisplay is set.
      /// </summary>
      public uint m_uiTargetLatencyUsec;
      /// <summary>
      /// Hint inserted into information that is passed from a Controller agent to a Display A.\n
      /// This makes it possible to display for example a reason why resynchronization was issued.
      /// </summary>
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
      public string m_szMessage;

      /// <summary>
      /// The operators delegate to Equals so that == and Equals always agree for this struct.
      /// </summary>
      public static bool operator ==(Xmsl_DisplayParamEx_ResyncDisplay value1, Xmsl_DisplayParamEx_ResyncDisplay value2)
      {
        return value1.Equals(value2);
      }

      public static bool operator !=(Xmsl_DisplayParamEx_ResyncDisplay value1, Xmsl_DisplayParamEx_ResyncDisplay value2)
      {
        return !(value1 == value2);
      }

      /// <summary>
      /// Equals takes object, so a boxed struct of any other type, or null, compares unequal
      /// instead of throwing on the cast.
      /// </summary>
      public override bool Equals(object obj)
      {
        if (obj == null)
          return false;

        if (GetType() != obj.GetType())
          return false;

        Xmsl_DisplayParamEx_ResyncDisplay oOtherValue = (Xmsl_DisplayParamEx_ResyncDisplay)obj;
        // Both fields always take part here, because this record has no flag word of its own. The
        // owning display record decides whether the whole value counts.
        return m_uiTargetLatencyUsec == oOtherValue.m_uiTargetLatencyUsec &&
               m_szMessage == oOtherValue.m_szMessage;
      }

      /// <summary>
      /// Uses the same shift-and-add mixing as the other records, so that equal values from Equals
      /// produce equal hashes.
      /// </summary>
      public override int GetHashCode()
      {
        int iHash = m_uiTargetLatencyUsec.GetHashCode();
        iHash = unchecked((iHash << 2) | (iHash >> 30)) + (m_szMessage?.GetHashCode() ?? 0);
        return iHash;
      }

      /// <summary>
      /// A null message is shown as "(no message)" so that the log line never prints a blank value.
      /// </summary>
      public override string ToString()
      {
        return string.Format("Target latency = {0}us, Message = {1}",
                             m_uiTargetLatencyUsec,
                             m_szMessage ?? "(no message)");
      }
    }
    #endregion

    #region X Window Param structures
    /// <summary>
    /// Structure used to supply Display parameters that define how and where the
    /// decoded video frames are displayed.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct Xmsl_XWindowParam
    {
      /// <summary>
      /// The header comes first in this sequential layout, and the native side reads fields in
      /// declaration order. Reordering fields breaks the native layout.
      /// </summary>
      public Xmsl_ModuleParamHdr m_oParamHdr;

      /// <summary>
      /// Index of display.
      /// </summary>
      public uint m_uiDisplayIndex;
      /// <summary>
      /// Logical index of the screen - of the display - to use.
      /// Use -1 if it should be use the screen where the window was last time.
      /// </summary>
      public uint m_uiScreenIndex;
      /// <summary>
      /// Z order of window. Higher values are on top.
      /// </summary>
      public uint m_uiZOrder;
      /// <summary>
      /// see <see cref="XWindowActiveParam"/> enumerated type.
      /// </summary>
      public XWindowActiveParam m_uiActiveParams;
      /// <summary>
      /// Window rectangle on screen. Only used if indicated by m_uiActiveParams.
      /// </summary>
      public Xmsl_Rect m_oWindowRect;

      public static bool operator ==(Xmsl_XWindowParam value1, Xmsl_XWindowParam value2)
      {
        return value1.Equals(value2);
      }

      public static bool operator !=(Xmsl_XWindowParam value1, Xmsl_XWindowParam value2)
      {
        return !(value1 == value2);
      }

      /// <summary>
      /// The header, indexes, z order and flag word are always compared. The rectangle counts only
      /// when its flag is set in this record.
      /// </summary>
      public override bool Equals(object obj)
      {
        if (obj == null)
          return false;

        if (GetType() != obj.GetType())
          return false;

        Xmsl_XWindowParam oOtherParam = (Xmsl_XWindowParam)obj;
        bool bIdentical = m_oParamHdr == oOtherParam.m_oParamHdr &&
                      m_uiDisplayIndex == oOtherParam.m_uiDisplayIndex &&
                      m_uiScreenIndex == oOtherParam.m_uiScreenIndex &&
                      m_uiZOrder == oOtherParam.m_uiZOrder &&
                      m_uiActiveParams == oOtherParam.m_uiActiveParams;
        // The flag words are already known to be equal here, so checking only this record's flag
        // is enough to cover both sides.
        if (bIdentical && m_uiActiveParams.HasFlag(XWindowActiveParam.m_bWindowRect))
          bIdentical &= m_oWindowRect == oOtherParam.m_oWindowRect;
        return bIdentical;
      }

      /// <summary>
      /// This mirrors Equals: the rectangle hash is added only under the same flag, which keeps
      /// equal records at equal hashes.
      /// </summary>
      public override int GetHashCode()
      {
        int iHash = m_oParamHdr.GetHashCode();
        iHash = unchecked((iHash << 2) | (iHash >> 30)) + m_uiDisplayIndex.GetHashCode();
        iHash = unchecked((iHash << 2) | (iHash >> 30)) + m_uiScreenIndex.GetHashCode();
        iHash = unchecked((iHash << 2) | (iHash >> 30)) + m_uiZOrder.GetHashCode();
        iHash = unchecked((iHash << 2) | (iHash >> 30)) + m_uiActiveParams.GetHashCode();
        if (m_uiActiveParams.HasFlag(XWindowActiveParam.m_bWindowRect))
          iHash = unchecked((iHash << 2) | (iHash >> 30)) + m_oWindowRect.GetHashCode();
        return iHash;
      }

      /// <summary>
      /// The rectangle appears in the text only when it is active, the same rule that Equals uses.
      /// </summary>
      public override string ToString()
      {
        string description = string.Format("Header = [{0}], Display Index = {1}, ", m_oParamHdr, m_uiDisplayIndex) +
                             string.Format("Screen Index = {0}, Z Order = {1}", m_uiScreenIndex, m_uiZOrder);
        if (m_uiActiveParams.HasFlag(XWindowActiveParam.m_bWindowRect))
          description += ", Window rect = [" + m_oWindowRect.ToString() + "]";
        return description;
      }
    }
    #endregion

    #region X Display Param structures
    /// <summary>
    /// Structure used to supply Display parameters that define how and where the
    /// decoded video frames are displayed.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct Xmsl_XDisplayParam
    {
      public Xmsl_ModuleParamHdr m_oParamHdr;

      /// <summary>
      /// Frame rate of display. Used to display black screen when no active
      /// window is present and to update display time.
      /// </summary>
      public Xmsl_FrameRate m_oFrameRate;

      public static bool operator ==(Xmsl_XDisplayParam value1, Xmsl_XDisplayParam value2)
      {
        return value1.Equals(value2);
      }

      public static bool operator !=(Xmsl_XDisplayParam value1, Xmsl_XDisplayParam value2)
      {
        return !(value1 == value2);
      }

      /// <summary>
      /// Both fields are always compared, because this record has no optional parts.
      /// </summary>
      public override bool Equals(object obj)
      {
        if (obj == null)
          return false;

        if (GetType() != obj.GetType())
          return false;

        Xmsl_XDisplayParam oOtherParam = (Xmsl_XDisplayParam)obj;
        return m_oParamHdr == oOtherParam.m_oParamHdr && m_oFrameRate == oOtherParam.m_oFrameRate;
      }

      /// <summary>
      /// The header hash is shifted before the frame rate is added, so swapping values between the
      /// two fields changes the hash.
      /// </summary>
      public override int GetHashCode()
      {
        int iHash = m_oParamHdr.GetHashCode();
        iHash = unchecked((iHash << 2) | (iHash >> 30)) + m_oFrameRate.GetHashCode();
        return iHash;
      }

      public override string ToString()
      {
        return string.Format("Header = [{0}], Frame rate = {1}",
                             m_oParamHdr,
                             m_oFrameRate);
      }
    }
    #endregion

    #region Net Server messages
    /// <summary>
    /// Structure holding data used when configuring a network server.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct Xmsl_NetServerParam
    {
      public Xmsl_ModuleParamHdr m_oParamHdr;

      /// <summary>
      /// Server's default frame size. The server will try to set this frame
      /// size when encoding frames sent by the client.
      /// </summary>
      public Xmsl_Size m_oFrameSize;
      /// <summary>
      /// Server's default pixel format. The server will try to use this
      /// format when encoding frames sent by the client.
      /// </summary>
      public Xmsl_PixelFormat m_oPixFmt;
      /// <summary>
      /// Server's default streaming protocol.
      /// </summary>
      public Xmsl_NetProtocol m_eProtocol;
      /// <summary>
      /// Base port to use for RTP over UDP or DDS where the RTP/RTCP
      /// ports will be calculated starting from this port.
      /// Use 0 for RTSP, or if MPEG-TS, WebM or RTMP protocols are used instead.
      /// </summary>
      public ushort m_uiBasePort;
      /// <summary>
      /// RTSP (TCP) port to use. Use 0 for default, or if RTP over UDP is used instead.
      /// </summary>
      public ushort m_uiRtspPort;
      /// <summary>
      /// Path at the RTSP server to the stream.
      /// This path string can not be longer than 92 chars, if longer then use only
      /// variable length string <see cref="m_szLongPath"/> must be used.
      /// </summary>
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 92)]
      public string m_szPath;
      /// <summary>
      /// Multicast IPv4 address to use (if any),
      /// if null then IPv6 address is used.
      /// </summary>
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
      public byte [] m_auiMcastAddr;
      /// <summary>
      /// Multicast IPv4 TTL in the range 1 to 255.
      /// </summary>
      public byte m_uiMcastTTL;
      /// <summary>
      /// Can be used to specify a name or IP if the wanted
      /// network interface. For default interface use "default".
      /// </summary>
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
      public string m_szNetInterface;
      /// <summary>
      /// Enables or disables audio video streaming.
      /// </summary>
      [MarshalAs(UnmanagedType.Bool)]
      public bool m_bEnableVideo;
      /// <summary>
      /// Enables or disables audio streaming.
      /// </summary>
      [MarshalAs(UnmanagedType.Bool)]
      public bool m_bEnableAudio;
      /// <summary>
      /// Enables or disables RTMP push (must be supported by streaming protocol).
      /// </summary>
      [MarshalAs(UnmanagedType.Bool)]
      public bool m_bEnableRtmpPush;
      /// <summary>
      /// RTMP url to stream to.
      /// </summary>
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
      public string m_szRtmpPushLocation;
      /// <summary>
      /// Enables or disables authentication
      /// </summary>
      [MarshalAs(UnmanagedType.Bool)]
      public bool m_bEnableAuthentication;
      /// <summary>
      /// login username for authentication
      /// </summary>
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
      public string m_szUserName;
      /// <summary>
      /// login password for authentication
      /// </summary>
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
      public string m_szPassword;

      /// <summary>
      /// Client's preferred net channel TCP port, set it to 0 to let X-InSight SW
      /// automatically select the best port,
      /// if X-InSight SW instead select the port value in <see cref="m_uiNetChannelPort"/>
      /// is the actual value used
      /// </summary>
      public ushort m_uiNetChannelPort;
      /// <summary>
      /// Is and OR selection of which options to use when using net channel
      /// </summary>
      public NetChannelServerOptions m_uiNetChannelOptions;
      /// <summary>
      /// Enables or disables SRT (TS)
      /// </summary>
      [MarshalAs(UnmanagedType.Bool)]
      public bool m_bEnableSrt;
      /// <summary>
      /// The max latency in milliseconds to use for end-to-end latency
      /// with SRT
      /// </summary>
      public uint m_uiSrtLatencyMsec;
      /// <summary>
      /// Active key length of SRT, 0 if not encrypted, otherwise 16, 24 or 32
      /// </summary>
      public uint m_uiSrtKeyLength;
      /// <summary>
      /// SRT passphrase when using encryption,
      /// unused if m_uiSrtKeyLength == 0
      /// </summary>
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
      public string m_szSrtPassphrase;
      /// <summary>
      /// Flag to tell if IPv6 addresses will be used here,
      /// as well as in any other places.
      /// If 1 any IPv6 values should be setup instead of IPv4.
      /// If 0 then normal IPv4 should be setup instead of IPv6(not set as altered otherwise)..
      /// </summary>
      [MarshalAs(UnmanagedType.Bool)]
      public bool m_bUseIPv6;
      /// <summary>
      /// Multicast IPv6 address to use (if any) instead of IPv4,
      /// if null then IPv4 address is used.
      /// </summary>
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8, ArraySubType = UnmanagedType.U2)]
      public ushort [] m_auiMcastAddrIPv6;
      /// <summary>
      /// Path at the RTSP server to the stream.
      /// This path string is used for when bigger then the predefined
      /// length in <see cref="m_szPath"/>, then it shall be used instead and
      /// <see cref="m_szPath"/> set to null.
      /// If this variable-length variable is used to be smaller then
      /// <see cref="m_szPath"/> normal behavior is used.
      /// </summary>
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 304)]
      public string m_szLongPath;
      /// <summary>
      /// Mode used for SRT
      /// </summary>
      public Xmsl_SrtMode m_eSrtMode;
      /// <summary>
      /// Network library to use, if value is not supported by current machine or if
      /// that network protocol is not supported by the library chosen, then,
      /// depending on protocol chosen, either it will fail or it will use some default
      /// value.
      /// </summary>
      public Xmsl_NetLibrary m_eNetLibrary;
      /// <summary>
      /// The TOS (Type of Service) byte in the IPv4 header (RFC 791, RFC 2474).
      /// Can be used to insert QoS priority on UDP packets used by RTP.\n
      /// Note: Is not used for TCP.
      /// </summary>
      public byte m_uiIpTos;
      /// <summary>
      /// Flag to tell if metadata should be sent or not, for the following protocols:
      /// SRT, RTMP, RTSP, DDP.
      /// If 1 metadata will be supplied, if 0 metadata will not be supplied.
      /// The value will depending on protocol used, be used either as option/flag in the protocol
      /// stack or via an InSight only extended metadata protocol extensions in the network stream.
      /// </summary>
      [MarshalAs(UnmanagedType.Bool)]
      public bool m_bEnableMetadata;
      /// <summary>
      /// See m_uiActiveParams, if the macro is telling to use this value it should
      /// be used, otherwise it should be ignored.
      /// Max 512 bytes. Encoding in UTF-8 format.
      /// Should be set to ASCII text string if possible, as the URL in which this
      /// string will be inserted into may not support UTF-8.
      /// Example of SRT URL with Stream ID (SI) added
      /// "srt://192.168.0.10:50010?transtype=live&streamid=my_stream_name".
      /// </summary>
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
      public string m_szSRTStreamID;

      #pragma warning disable 612, 618
      /// <summary>
      /// This record compares and hashes only the fields that matter for the chosen protocol and
      /// options. Username, password and net channel port never take part, so records that differ
      /// only there are equal.
      /// </summary>
      public static bool operator ==(Xmsl_NetServerParam value1, Xmsl_NetServerParam value2)
      {
        return value1.Equals(value2);
      }

      public static bool operator !=(Xmsl_NetServerParam value1, Xmsl_NetServerParam value2)
      {
        return !(value1 == value2);
      }

      /// <summary>
      /// Fields are checked in groups. Each group runs only while the record is still identical, so
      /// that the first mismatch ends the useful work.
      /// </summary>
      public override bool Equals(object obj)
      {
        if (obj == null)
          return false;

        if (GetType() != obj.GetType())
          return false;

        Xmsl_NetServerParam oParam = (Xmsl_NetServerParam)obj;
        bool bIdentical = m_oParamHdr == oParam.m_oParamHdr &&
                          m_uiBasePort == oParam.m_uiBasePort &&
                          m_uiRtspPort == oParam.m_uiRtspPort &&
                          m_uiMcastTTL == oParam.m_uiMcastTTL &&
                          m_eProtocol == oParam.m_eProtocol &&
                          m_oFrameSize == oParam.m_oFrameSize &&
                          m_oPixFmt == oParam.m_oPixFmt &&
                          m_szPath == oParam.m_szPath &&
                          m_szNetInterface == oParam.m_szNetInterface &&
                          m_bEnableAudio == oParam.m_bEnableAudio &&
                          m_bEnableVideo == oParam.m_bEnableVideo &&
                          m_bUseIPv6 == oParam.m_bUseIPv6 &&
                          m_uiIpTos == oParam.m_uiIpTos &&
                          m_bEnableMetadata == oParam.m_bEnableMetadata;
        // The long path counts only when the short path is null, empty or whitespace. In that case
        // the long path is the one in effect.
        if (bIdentical && string.IsNullOrWhiteSpace(m_szPath))
          bIdentical &= m_szLongPath == oParam.m_szLongPath;
        if (bIdentical)
        {
          // Only the address family selected by m_bUseIPv6 is compared, so the unused array may
          // hold anything. A null array and a non-null array compare unequal, while two nulls
          // compare equal.
          if (m_bUseIPv6)
            bIdentical &= (m_auiMcastAddrIPv6 == null) == (oParam.m_auiMcastAddrIPv6 == null) &&
                          (m_auiMcastAddrIPv6?.Length ?? 0) == (oParam.m_auiMcastAddrIPv6?.Length ?? 0) &&
                          (m_auiMcastAddrIPv6?.SequenceEqual(oParam.m_auiMcastAddrIPv6) ?? true);
          else
            bIdentical &= (m_auiMcastAddr == null) == (oParam.m_auiMcastAddr == null) &&
                          (m_auiMcastAddr?.Length ?? 0) == (oParam.m_auiMcastAddr?.Length ?? 0) &&
                          (m_auiMcastAddr?.SequenceEqual(oParam.m_auiMcastAddr) ?? true);
        }
        // The push location and the authentication switch count only for the RTMP protocol.
        if (bIdentical && m_eProtocol == Xmsl_NetProtocol.XmslProtocol_Rtmp)
          bIdentical &= m_szRtmpPushLocation == oParam.m_szRtmpPushLocation && 
                        m_bEnableAuthentication == oParam.m_bEnableAuthentication;
        // SRT settings count only for the TS protocol, and only once SRT is enabled there.
        if (bIdentical && m_eProtocol == Xmsl_NetProtocol.XmslProtocol_Ts)
        {
          bIdentical &= m_bEnableSrt == oParam.m_bEnableSrt;
          if (bIdentical && m_bEnableSrt)
          {
            bIdentical &= m_uiSrtLatencyMsec == oParam.m_uiSrtLatencyMsec &&
                          m_uiSrtKeyLength == oParam.m_uiSrtKeyLength &&
                          m_eSrtMode == oParam.m_eSrtMode;
            // The passphrase counts only when a key length is set. With a key length of zero,
            // encryption is off, so any passphrase text is ignored.
            if (bIdentical && m_uiSrtKeyLength != 0)
              bIdentical &= m_szSrtPassphrase == oParam.m_szSrtPassphrase;
            // The server option word is read through the client option type to test the stream ID
            // flag. The stream ID counts only when that flag is set.
            if (bIdentical && ((NetChannelClientOptions)m_uiNetChannelOptions).HasFlag(NetChannelClientOptions.m_bSrtStreamID))
              bIdentical &= m_szSRTStreamID == oParam.m_szSRTStreamID;
          }
        }
        return bIdentical;
      }

      /// <summary>
      /// The order and the conditions here must track Equals exactly. A field that Equals skips
      /// must not be added here, or equal records would hash differently.
      /// </summary>
      public override int GetHashCode()
      {
        int iHash = m_oParamHdr.GetHashCode();
        iHash = unchecked((iHash << 2) | (iHash >> 30)) + m_uiBasePort.GetHashCode();
        iHash = unchecked((iHash << 2) | (iHash >> 30)) + m_uiRtspPort.GetHashCode();
        iHash = unchecked((iHash << 2) | (iHash >> 30)) + m_uiMcastTTL.GetHashCode();
        iHash = unchecked((iHash << 2) | (iHash >> 30)) + m_eProtocol.GetHashCode();
        iHash = unchecked((iHash << 2) | (iHash >> 30)) + m_oFrameSize.GetHashCode();
        iHash = unchecked((iHash << 2) | (iHash >> 30)) + m_oPixFmt.GetHashCode();
        iHash = unchecked((iHash << 2) | (iHash >> 30)) + (m_szPath?.GetHashCode() ?? 0);
        iHash = unchecked((iHash << 2) | (iHash >> 30)) + (m_szNetInterface?.GetHashCode() ?? 0);
        iHash = unchecked((iHash << 2) | (iHash >> 30)) + m_bUseIPv6.GetHashCode();
        iHash = unchecked((iHash << 2) | (iHash >> 30)) + m_uiIpTos.GetHashCode();
        iHash = unchecked((iHash << 2) | (iHash >> 30)) + m_bEnableMetadata.GetHashCode();
        // The long path is hashed under the same blank-short-path rule as in Equals. Otherwise
        // only the shift step is applied.
        if (string.IsNullOrWhiteSpace(m_szPath))
          iHash = unchecked((iHash << 2) | (iHash >> 30)) + (m_szLongPath?.GetHashCode() ?? 0);
        else
          iHash = unchecked((iHash << 2) | (iHash >> 30));
        // Only the array for the active address family is hashed, one element per step. A null
        // array adds no steps.
        if (m_bUseIPv6)
        {
          for (int iMcastAddrIdx = 0; iMcastAddrIdx < m_auiMcastAddrIPv6?.Length; iMcastAddrIdx++)
            iHash = unchecked((iHash << 2) | (iHash >> 30)) + m_auiMcastAddrIPv6[iMcastAddrIdx].GetHashCode();
        }
        else
        {
          for (int iMcastAddrIdx = 0; iMcastAddrIdx < m_auiMcastAddr?.Length; iMcastAddrIdx++)
            iHash = unchecked((iHash << 2) | (iHash >> 30)) + m_auiMcastAddr[iMcastAddrIdx].GetHashCode();
        }
        iHash = unchecked((iHash << 2) | (iHash >> 30)) + m_bEnableAudio.GetHashCode();
        iHash = unchecked((iHash << 2) | (iHash >> 30)) + m_bEnableVideo.GetHashCode();
        // When RTMP is not used, a single shift by four takes the place of the two skipped two-bit
        // steps.
        if (m_eProtocol == Xmsl_NetProtocol.XmslProtocol_Rtmp)
        {
          iHash = unchecked((iHash << 2) | (iHash >> 30)) + (m_szRtmpPushLocation?.GetHashCode() ?? 0);
          iHash = unchecked((iHash << 2) | (iHash >> 30)) + m_bEnableAuthentication.GetHashCode();
        }
        else
          iHash = unchecked((iHash << 4) | (iHash >> 28));
        // These lines are wrapped to silence the obsolete-member warnings CS0612 and CS0618 for
        // the SRT members they reference.
        if (m_eProtocol == Xmsl_NetProtocol.XmslProtocol_Ts)
        {
          #pragma warning disable 612, 618
          iHash = unchecked((iHash << 2) | (iHash >> 30)) + m_bEnableSrt.GetHashCode();
          if (m_bEnableSrt)
          {
            iHash = unchecked((iHash << 2) | (iHash >> 30)) + m_uiSrtLatencyMsec.GetHashCode();
            iHash = unchecked((iHash << 2) | (iHash >> 30)) + m_uiSrtKeyLength.GetHashCode();
            iHash = unchecked((iHash << 2) | (iHash >> 30)) + m_eSrtMode.GetHashCode();
            if (m_uiSrtKeyLength != 0)
              iHash = unchecked((iHash << 2) | (iHash >> 30)) + (m_szSrtPassphrase?.GetHashCode() ?? 0);
            else
              iHash = unchecked((iHash << 2) | (iHash >> 30));
            if (((NetChannelClientOptions)m_uiNetChannelOptions).HasFlag(NetChannelClientOptions.m_bSrtStreamID))
              iHash = unchecked((iHash << 2) | (iHash >> 30)) + (m_szSRTStreamID?.GetHashCode() ?? 0);
            else
              iHash = unchecked((iHash << 2) | (iHash >> 30));
          }
          else
            iHash = unchecked((iHash << 6) | (iHash >> 26));
          #pragma warning restore 612, 618
        }        
        else
          iHash = unchecked((iHash << 2) | (iHash >> 30));
        return iHash;
      }

      /// <summary>
      /// The multicast address is formatted for the active family only: IPv6 as hexadecimal groups
      /// joined by ':', and IPv4 as decimal bytes joined by '.'.
      /// </summary>
      public override string ToString()
      {
        string szMcastAddr = string.Empty;
        if (m_bUseIPv6)
        {
          foreach (UInt16 uiAddrValue in m_auiMcastAddrIPv6 ?? new ushort[0])
          {
            if (szMcastAddr.Length > 0)
              szMcastAddr += ":";
            szMcastAddr += uiAddrValue.ToString("x");
          }
        }
        else
        {
          foreach (byte uiAddrValue in m_auiMcastAddr ?? new byte[0])
          {
            if (szMcastAddr.Length > 0)
              szMcastAddr += ".";
            szMcastAddr += uiAddrValue.ToString("D");
          }
        }
        // The path shown is the one in effect. That is the long path when the short path is blank,
        // which is the same rule Equals uses.
        string description = string.Format("Header = [{0}], Frame size = {1}, Pixel format = {2}, ", m_oParamHdr, m_oFrameSize, m_oPixFmt) +
                             string.Format("Protocol = {0}, Base port = {1}, RTSP Port = '{2}', ", m_eProtocol, m_uiBasePort, m_uiRtspPort) +
                             "Path = '" + (string.IsNullOrWhiteSpace(m_szPath) ? m_szLongPath : m_szPath) + "', " +
                             string.Format("Multicast address = {0}, Multicast TTL = {1}, ", szMcastAddr, m_uiMcastTTL) +
                             string.Format("Net interface = {0}, Enable audio = {1}, ", m_szNetInterface ?? "none", m_bEnableAudio) +
                             string.Format("Enable video = {0}, RTMP push location = {1}, ", m_bEnableVideo, m_szRtmpPushLocation ?? "none") +
                             string.Format("Enable authentication = {0}, ", m_bEnableAuthentication) +
                             "Username = " + (m_szUserName ?? "none") + ", Password = " + (m_szPassword == null ? "none" : "****") + ", " + 
                             string.Format("IP TOS = {0}, ", m_uiIpTos) +
                             string.Format("Enable metadata = {0}", m_bEnableMetadata);
        // SRT details are added only for TS, and the inner parts only when SRT is enabled,
        // following the same conditions as Equals.
        if (m_eProtocol == Xmsl_NetProtocol.XmslProtocol_Ts)
        {
          description += ", Enable SRT = " + m_bEnableSrt.ToString();
          if (m_bEnableSrt)
          {
            description += string.Format(" [SRT latency max = {0}", m_uiSrtLatencyMsec);
            description += ", SRT Encryption enabled = " + (m_uiSrtKeyLength != 0).ToString();
            description += ", SRT Mode = " + m_eSrtMode.ToString();
            if (m_uiSrtKeyLength == 0)
              description += "encryption OFF]";
            else
              description += string.Format("key length = {0}, pass phrase = '****']", m_uiSrtKeyLength);
            // The stream ID is shown under the same option flag that decides whether it counts in
            // Equals.
            if (((NetChannelClientOptions)m_uiNetChannelOptions).HasFlag(NetChannelClientOptions.m_bSrtStreamID))
              description += ", SRT ID = " + m_szSRTStreamID;
          }
        }
        
        return description;
      }
      #pragma warning restore 612, 618
    }
    #endregion

    #region Audio Capture Param Ex-related structures
    /// <summary>
    /// Structure defining extended audio capture params (included).
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct Xmsl_AudioCaptureParamEx
    {
      /// <summary>
      /// see <see cref="AudioCaptureExActiveParams"/> enumerated type.
      /// </summary>
      public AudioCaptureExActiveParams m_uiActiveParams;

      public static bool operator ==(Xmsl_AudioCaptureParamEx value1, Xmsl_AudioCaptureParamEx value2)
      {
        return value1.Equals(value2);
      }

      public static bool operator !=(Xmsl_AudioCaptureParamEx value1, Xmsl_AudioCaptureParamEx value2)
      {
        return !(value1 == value2);
      }

      /// <summary>
      /// This record holds only its flag word, so equality and hashing reduce to comparing and
      /// hashing that word.
      /// </summary>
      public override bool Equals(object obj)
      {
        if (obj == null)
          return false;

        if (GetType() != obj.GetType())
          return false;

        Xmsl_AudioCaptureParamEx oOtherValue = (Xmsl_AudioCaptureParamEx)obj;
        return m_uiActiveParams == oOtherValue.m_uiActiveParams;
      }

      public override int GetHashCode()
      {
        return m_uiActiveParams.GetHashCode();
      }

      public override string ToString()
      {
        return string.Format("Active Params = {0}",
                             m_uiActiveParams);
      }
    }
    #endregion

    #region Audio Playback Param Ex-related structures
    /// <summary>
    /// Structure defining extended audio playback params (included).
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct Xmsl_AudioPlaybackParamEx
    {
      /// <summary>
      /// see <see cref="AudioPlaybackExActiveParams"/> enumerated type.
      /// </summary>
      public AudioPlaybackExActiveParams m_uiActiveParams;

      public static bool operator ==(Xmsl_AudioPlaybackParamEx value1, Xmsl_AudioPlaybackParamEx value2)
      {
        return value1.Equals(value2);
      }

      public static bool operator !=(Xmsl_AudioPlaybackParamEx value1, Xmsl_AudioPlaybackParamEx value2)
      {
        return !(value1 == value2);
      }

      public override bool Equals(object obj)
      {
        if (obj == null)
          return false;

        if (GetType() != obj.GetType())
          return false;

        Xmsl_AudioPlaybackParamEx oOtherValue = (Xmsl_AudioPlaybackParamEx)obj;
        return m_uiActiveParams == oOtherValue.m_uiActiveParams;
      }

      public override int GetHashCode()
      {
        return m_uiActiveParams.GetHashCode();
      }

      public override string ToString()
      {
        return string.Format("Active Params = {0}",
                             m_uiActiveParams);
      }
    }
    #endregion

    #region Net Client Param Ex-related structures
    /// <summary>
    /// Network Client Params Ex
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct Xmsl_NetClientParamEx
    {
      /// <summary>
      /// This record holds only the flag word. Pack = 8 sets the native alignment, so adding fields
      /// changes both the layout and the size.
      /// </summary>
      public NetClientParamExActiveParams m_uiActiveParams;

      public static bool operator ==(Xmsl_NetClientParamEx value1, Xmsl_NetClientParamEx value2)
      {
        return value1.Equals(value2);
      }

      public static bool operator !=(Xmsl_NetClientParamEx value1, Xmsl_NetClientParamEx value2)
      {
        return !(value1 == value2);
      }

      public override bool Equals(object obj)
      {
        if (obj == null)
          return false;

        if (GetType() != obj.GetType())
          return false;

        Xmsl_NetClientParamEx oOtherValue = (Xmsl_NetClientParamEx)obj;
        return m_uiActiveParams == oOtherValue.m_uiActiveParams;
      }

      public override int GetHashCode()
      {
        return m_uiActiveParams.GetHashCode();
      }

      public override string ToString()
      {
        return string.Format("Active Params = {0}",
                             m_uiActiveParams);
      }
    }
    #endregion

    #region Net Server Param Ex-related structures
    /// <summary>
    /// Network Server Params Ex
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public partial struct Xmsl_NetServerParamEx
    {
      /// <summary>
      /// The flag word goes first, and each later field counts only when its matching flag is set.
      /// </summary>
      public NetServerExActiveParams m_uiActiveParams;
      public uint m_uiRtmpTimeout;
      /// <summary>
      /// If these values are telling that they are supplying valid values
      /// (see m_uiActiveParams), then HLS is enabled and the folder
      /// where the HLS streaming files shall be written
      /// and the full path with filename (ending with .m3u8) for
      /// the master playlist.
      /// </summary>
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 120)]
      public string m_szHlsFolder;
      /// <summary>
      /// The HLS duration and count are plain numbers. They take part in equality only under their
      /// own flags.
      /// </summary>
      public uint m_uiHlsDuration;
      public uint m_uiHlsCount;
      /// <summary>
      /// ByValTStr stores the string inline in a fixed buffer of 92 characters. The marshaller
      /// truncates longer text so that the terminator still fits.
      /// </summary>
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 92)]
      public string m_szHlsMaster;

      public static bool operator ==(Xmsl_NetServerParamEx value1, Xmsl_NetServerParamEx value2)
      {
        return value1.Equals(value2);
      }

      public static bool operator !=(Xmsl_NetServerParamEx value1, Xmsl_NetServerParamEx value2)
      {
        return !(value1 == value2);
      }

      /// <summary>
      /// The flag words must match first. After that, each field is compared only if its flag is
      /// set, so values in inactive fields never affect the result.
      /// </summary>
      public override bool Equals(object obj)
      {
        if (obj == null)
          return false;

        if (GetType() != obj.GetType())
          return false;

        Xmsl_NetServerParamEx oOtherValue = (Xmsl_NetServerParamEx)obj;
        bool bIdentical = m_uiActiveParams == oOtherValue.m_uiActiveParams;
        if (bIdentical && m_uiActiveParams.HasFlag(NetServerExActiveParams.m_bRtmpTimeout))
          bIdentical &= m_uiRtmpTimeout == oOtherValue.m_uiRtmpTimeout;
        if (bIdentical && m_uiActiveParams.HasFlag(NetServerExActiveParams.m_bHlsFolder))
          bIdentical &= m_szHlsFolder == oOtherValue.m_szHlsFolder;
        if (bIdentical && m_uiActiveParams.HasFlag(NetServerExActiveParams.m_bHlsDuration))
          bIdentical &= m_uiHlsDuration == oOtherValue.m_uiHlsDuration;
        if (bIdentical && m_uiActiveParams.HasFlag(NetServerExActiveParams.m_bHlsCount))
          bIdentical &= m_uiHlsCount == oOtherValue.m_uiHlsCount;
        if (bIdentical && m_uiActiveParams.HasFlag(NetServerExActiveParams.m_bHlsMaster))
          bIdentical &= m_szHlsMaster == oOtherValue.m_szHlsMaster;
        return bIdentical;
      }
    }
    #endregion
  }
}
