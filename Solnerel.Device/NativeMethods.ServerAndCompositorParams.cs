/*
 * Defines value semantics for the interop parameter structures of the network server, audio
 * capture and playback, network client, file writing, external video and audio input, and the
 * compositor. Each structure has a field-wise Equals, a matching GetHashCode and a ToString for
 * logging, and all but the network server structure add == and != operators that forward to
 * Equals. Several structures compare a field only when a selector makes it relevant: the protocol,
 * the IPv6 flag, the SRT switch or a bit in m_uiActiveParams. Inactive fields therefore never
 * affect equality or the hash. Each hash is built with one mixing step per visited field, and
 * password and passphrase strings are masked in text output.
 */
using AppAndDevice;
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;

namespace Solnerel.Device
{
  public partial class NativeMethods
  {
    /// <summary>Parameter structure for the network server.</summary>
    public partial struct Xmsl_NetServerParam
    {
      /// <inheritdoc cref="Object.Equals(Object)" />
      public override bool Equals(object obj)
      {
        // A null argument can never equal a struct value, so it is rejected before the type test.
        if (obj == null)
        {
          return false;
        }
        // The GetType comparison is exact. Only a boxed Xmsl_NetServerParam reaches the unboxing
        // cast below, which would otherwise throw InvalidCastException.
        if (GetType() != obj.GetType())
        {
          return false;
        }
        Xmsl_NetServerParam other = (Xmsl_NetServerParam)obj;

        // These fields are always compared. The header, frame size and pixel format rely on their
        // own types' == operators, while strings compare by value. User name and password take no
        // part in equality, and the hash leaves them out too, so the two stay consistent.
        bool isEqual = (m_oParamHdr == other.m_oParamHdr) &&
                       (m_uiBasePort == other.m_uiBasePort) &&
                       (m_uiRtspPort == other.m_uiRtspPort) &&
                       (m_uiMcastTTL == other.m_uiMcastTTL) &&
                       (m_eProtocol == other.m_eProtocol) &&
                       (m_oFrameSize == other.m_oFrameSize) &&
                       (m_oPixFmt == other.m_oPixFmt) &&
                       (m_szPath == other.m_szPath) &&
                       (m_szNetInterface == other.m_szNetInterface) &&
                       (m_bEnableAudio == other.m_bEnableAudio) &&
                       (m_bEnableVideo == other.m_bEnableVideo) &&
                       (m_bUseIPv6 == other.m_bUseIPv6);

        // The long path counts only when the short path is null, empty or whitespace. Because
        // m_szPath has already compared equal, both sides take the same branch. For example, with
        // m_szPath empty on both sides, long paths 'a' and 'b' make the values unequal; with
        // m_szPath 'x' on both sides, the long paths are ignored.
        if (isEqual && (string.IsNullOrWhiteSpace(m_szPath)))
        {
          isEqual = m_szLongPath == other.m_szLongPath;
        }

        // Verify multicast address as array depending on the IPv6 flag.
        if (isEqual)
        {
          // Only the address array chosen by m_bUseIPv6 is compared, and the flag itself has
          // already matched above. Each test requires equal nullness, then equal length, then
          // equal elements. Two null arrays pass through the ?? true fallback, while a null array
          // against an empty one fails the first test.
          if (m_bUseIPv6)
          {
            isEqual = (m_auiMcastAddrIPv6 == null) ==
                      (other.m_auiMcastAddrIPv6 == null) &&
                      (m_auiMcastAddrIPv6?.Length ?? 0) ==
                      (other.m_auiMcastAddrIPv6?.Length ?? 0) &&
                      (m_auiMcastAddrIPv6?.SequenceEqual(
                          other.m_auiMcastAddrIPv6) ?? true);
          }
          else
          {
            isEqual = (m_auiMcastAddr == null) ==
                      (other.m_auiMcastAddr == null) &&
                      (m_auiMcastAddr?.Length ?? 0) ==
                      (other.m_auiMcastAddr?.Length ?? 0) &&
                      (m_auiMcastAddr?.SequenceEqual(
                          other.m_auiMcastAddr) ?? true);
          }
        }

        // RTMP settings are checked only for the RTMP protocol. Under any other protocol,
        // differing push locations or authentication flags leave the values equal.
        if (isEqual && (m_eProtocol == Xmsl_NetProtocol.XmslProtocol_Rtmp))
        {
          isEqual = (m_szRtmpPushLocation == other.m_szRtmpPushLocation) &&
                    (m_bEnableAuthentication == other.m_bEnableAuthentication);
        }

        // For the Ts protocol the SRT switch must match. Latency, key length and mode matter only
        // when SRT is on, and the passphrase only when a key length is set. With SRT off, any
        // differences in SRT settings are ignored.
        if (isEqual && (m_eProtocol == Xmsl_NetProtocol.XmslProtocol_Ts))
        {
          isEqual = (m_bEnableSrt == other.m_bEnableSrt);
          if (isEqual && m_bEnableSrt)
          {
            isEqual = (m_uiSrtLatencyMsec == other.m_uiSrtLatencyMsec) &&
                      (m_uiSrtKeyLength == other.m_uiSrtKeyLength) &&
                      (m_eSrtMode == other.m_eSrtMode);
            if (isEqual && (m_uiSrtKeyLength != 0))
            {
              isEqual = m_szSrtPassphrase == other.m_szSrtPassphrase;
            }
          }
        }

        return isEqual;
      }

      /// <inheritdoc cref="Object.GetHashCode()" />
      public override int GetHashCode()
      {
        // Use the "Bernstein Hashing" approach.
        int hash = 0;
        // Each later field is mixed in by shifting the running hash left two bits, OR-ing in the
        // hash shifted right 30 bits, and adding the field's hash. Unless the build enables
        // checked arithmetic, the int sum wraps on overflow. Example: after a header hash of 1, a
        // base port hash of 5 gives (4 | 0) + 5 = 9.
        hash += m_oParamHdr.GetHashCode();
        hash = (hash << 2 | hash >> 30) + m_uiBasePort.GetHashCode();
        hash = (hash << 2 | hash >> 30) + m_uiRtspPort.GetHashCode();
        hash = (hash << 2 | hash >> 30) + m_uiMcastTTL.GetHashCode();
        hash = (hash << 2 | hash >> 30) + m_eProtocol.GetHashCode();
        hash = (hash << 2 | hash >> 30) + m_oFrameSize.GetHashCode();
        hash = (hash << 2 | hash >> 30) + m_oPixFmt.GetHashCode();
        // A null short path contributes 0 instead of calling GetHashCode on it.
        hash = (hash << 2 | hash >> 30) + (m_szPath?.GetHashCode() ?? 0);
        hash = (hash << 2 | hash >> 30) +
               m_szNetInterface.GetHashCode();
        hash = (hash << 2 | hash >> 30) + m_bUseIPv6.GetHashCode();

        // This mirrors Equals: the long path is hashed only when the short path is blank.
        // Otherwise a bare shift takes its place, so the fields after it are mixed at the same
        // step count in both branches.
        if (string.IsNullOrWhiteSpace(m_szPath))
        {
          hash = (hash << 2 | hash >> 30) + (m_szLongPath?.GetHashCode() ?? 0);
        }
        else
        {
          hash = hash << 2 | hash >> 30;
        }

        // As in Equals, only the address array matching m_bUseIPv6 is folded in, one step per
        // hextet or octet, so a longer address adds more steps.
        if (m_bUseIPv6)
        {
          foreach (ushort usCurrByte in m_auiMcastAddrIPv6)
          {
            hash = (hash << 2 | hash >> 30) + usCurrByte.GetHashCode();
          }
        }
        else
        {
          foreach (byte btCurrByte in m_auiMcastAddr)
          {
            hash = (hash << 2 | hash >> 30) + btCurrByte.GetHashCode();
          }
        }
        hash = (hash << 2 | hash >> 30) + m_bEnableAudio.GetHashCode();
        hash = (hash << 2 | hash >> 30) + m_bEnableVideo.GetHashCode();

        // RTMP fields are mixed only for the RTMP protocol, matching Equals. Otherwise a single
        // four-bit shift stands in for their two mixing steps.
        if (m_eProtocol == Xmsl_NetProtocol.XmslProtocol_Rtmp)
        {
          hash = (hash << 2 | hash >> 30) +
                 m_szRtmpPushLocation?.GetHashCode() ?? 0;
          hash = (hash << 2 | hash >> 30) +
                 m_bEnableAuthentication.GetHashCode();
        }
        else
        {
          hash = hash << 4 | hash >> 28;
        }

        // This follows the SRT rules of Equals: the switch is hashed for Ts, the SRT settings only
        // when it is on, and the passphrase only with a nonzero key length. Shifts without an
        // addition stand in for skipped fields. Equal values take the same branches, so fields
        // that Equals ignores never reach the result.
        if (m_eProtocol == Xmsl_NetProtocol.XmslProtocol_Ts)
        {
          hash = (hash << 2 | hash >> 30) + m_bEnableSrt.GetHashCode();
          if (m_bEnableSrt)
          {
            hash = (hash << 2 | hash >> 30) +
                   m_uiSrtLatencyMsec.GetHashCode();
            hash = (hash << 2 | hash >> 30) + m_uiSrtKeyLength.GetHashCode();
            hash = (hash << 2 | hash >> 30) + m_eSrtMode.GetHashCode();
            if (m_uiSrtKeyLength != 0)
            {
              hash = (hash << 2 | hash >> 30) +
                     m_szSrtPassphrase?.GetHashCode() ?? 0;
            }
            else
            {
              hash = hash << 2 | hash >> 30;
            }
          }
          else
          {
            hash = hash << 6 | hash >> 26;
          }
        }
        else
        {
          hash = hash << 2 | hash >> 30;
        }
        return hash;
      }

      /// <inheritdoc cref="Object.ToString()" />
      public override string ToString()
      {
        string multicastIp = string.Empty;
        if (m_bUseIPv6)
        {
          foreach (ushort currHextet in m_auiMcastAddrIPv6 ?? new ushort[0])
          {
            // The still-empty string marks the first element, so a separator goes before every
            // element except that one.
            if (multicastIp.Length > 0)
            {
              multicastIp += ":";
            }
            multicastIp += currHextet.ToString("x");
          }
        }
        else
        {
          foreach (byte currOctet in m_auiMcastAddr ?? new byte[0])
          {
            if (multicastIp.Length > 0)
            {
              multicastIp += ".";
            }
            multicastIp += currOctet.ToString("D");
          }
        }

        // The path shown follows the Equals rule: the long path when the short one is blank. A
        // null net interface, push location or user name prints as 'none'. The password is never
        // printed, only '****' when it is set.
        string returnValue = string.Format(CultureInfo.InvariantCulture,
          "Header = [{0}], Frame size = {1}, Pixel format = {2}, " +
          "Protocol = {3}, Base port = {4}, RTSP Port = '{5}', Path = '{6}', " +
          "Multicast address = {7}, Multicast TTL = {8}, Net interface = {9}, " +
          "Enable audio = {10}, Enable video = {11}, RTMP push location = {12}, " +
          "Enable authentication = {13}, Username = {14}, Password = {15}",
          m_oParamHdr, m_oFrameSize, m_oPixFmt, m_eProtocol, m_uiBasePort,
          m_uiRtspPort, 
          string.IsNullOrWhiteSpace(m_szPath) ? m_szLongPath : m_szPath,
          multicastIp, m_uiMcastTTL, m_szNetInterface ?? "none", m_bEnableAudio,
          m_bEnableVideo, m_szRtmpPushLocation ?? "none",
          m_bEnableAuthentication, m_szUserName ?? "none",
          m_szPassword == null ? "none" : "****");

        // SRT details appear only for the Ts protocol, and the settings only when SRT is on. A
        // zero key length is reported as encryption off; otherwise the key length is shown and the
        // passphrase is masked like the password.
        if (m_eProtocol == Xmsl_NetProtocol.XmslProtocol_Ts)
        {
          returnValue += ", Enable SRT = " + m_bEnableSrt.ToString();
          if (m_bEnableSrt)
          {
            returnValue += string.Format(" [SRT latency max = {0}",
                                            m_uiSrtLatencyMsec);
            // The conditional turns a nonzero key length into a bool, which prints as True or
            // False.
            returnValue += ", SRT Encryption enabled = " +
                           (m_uiSrtKeyLength != 0 ? true : false).ToString();
            returnValue += ", SRT Mode = " + m_eSrtMode;
            if (m_uiSrtKeyLength == 0)
            {
              returnValue += ", encryption OFF]";
            }
            else
            {
              returnValue += string.Format(
                ", key length = {0}, pass phrase = '{1}']",
                m_uiSrtKeyLength, m_szSrtPassphrase == null ? "none" : "****");
            }
          }
        }

        return returnValue;
      }
    }


    /// <summary>Extended parameter structure for the Start API of the AudioCaptureModule.</summary>
    public struct Xmsl_AudioCaptureParamEx
    {
      /// <summary>Specifies which items of the module parameter structure are active.</summary>
      public AudioCaptureExActiveParams m_uiActiveParams;

      /// <summary>Equals operator.</summary>
      public static bool operator ==(NativeMethods.Xmsl_AudioCaptureParamEx value1,
                                     NativeMethods.Xmsl_AudioCaptureParamEx value2)
      {
        // The operator calls the Equals(object) override, so the right operand is boxed on every
        // comparison.
        return value1.Equals(value2);
      }

      /// <summary>Not equal operator.</summary>
      public static bool operator !=(NativeMethods.Xmsl_AudioCaptureParamEx value1,
                                     NativeMethods.Xmsl_AudioCaptureParamEx value2)
      {
        // != is defined as the exact negation of ==, so the two can never disagree.
        return !(value1 == value2);
      }

      /// <inheritdoc cref="Object.Equals(Object)" />
      public override bool Equals(object obj)
      {
        if (obj == null)
        {
          return false;
        }
        if (GetType() != obj.GetType())
        {
          return false;
        }
        NativeMethods.Xmsl_AudioCaptureParamEx other =
          (NativeMethods.Xmsl_AudioCaptureParamEx)obj;

        // The active-params selector alone decides equality, since this structure carries no other
        // field.
        return m_uiActiveParams == other.m_uiActiveParams;
      }

      /// <inheritdoc cref="Object.GetHashCode()" />
      public override int GetHashCode()
      {
        // Use the "Bernstein Hashing" approach.
        int hash = 0;
        // With a single field, the hash is just that field's hash, so equal selectors always hash
        // alike.
        hash += m_uiActiveParams.GetHashCode();

        return hash;
      }

      /// <inheritdoc cref="Object.ToString()" />
      public override string ToString()
      {
        // The output shows only the selector value, formatted with the invariant culture.
        string returnValue = string.Format(CultureInfo.InvariantCulture,
          "Active Params = {0}", m_uiActiveParams);

        return returnValue;
      }
    }


    /// <summary>Extended parameter structure for the Start API of the AudioPlaybackModule.
    /// </summary>
    public struct Xmsl_AudioPlaybackParamEx
    {
      /// <summary>Specifies which items of the module parameter structure are active.</summary>
      public AudioPlaybackExActiveParams m_uiActiveParams;

      /// <summary>Equals operator.</summary>
      public static bool operator ==(NativeMethods.Xmsl_AudioPlaybackParamEx value1,
                                     NativeMethods.Xmsl_AudioPlaybackParamEx value2)
      {
        // This forwards to Equals in the same way as the audio capture structure, boxing the right
        // operand.
        return value1.Equals(value2);
      }

      /// <summary>Not equal operator.</summary>
      public static bool operator !=(NativeMethods.Xmsl_AudioPlaybackParamEx value1,
                                     NativeMethods.Xmsl_AudioPlaybackParamEx value2)
      {
        return !(value1 == value2);
      }

      /// <inheritdoc cref="Object.Equals(Object)" />
      public override bool Equals(object obj)
      {
        if (obj == null)
        {
          return false;
        }
        if (GetType() != obj.GetType())
        {
          return false;
        }
        NativeMethods.Xmsl_AudioPlaybackParamEx other =
          (NativeMethods.Xmsl_AudioPlaybackParamEx)obj;

        // As with audio capture, the active-params selector is the only field compared.
        return m_uiActiveParams == other.m_uiActiveParams;
      }

      /// <inheritdoc cref="Object.GetHashCode()" />
      public override int GetHashCode()
      {
        // Use the "Bernstein Hashing" approach.
        int hash = 0;
        // The hash is the selector's own hash, with no mixing steps because there is only one
        // field.
        hash += m_uiActiveParams.GetHashCode();

        return hash;
      }

      /// <inheritdoc cref="Object.ToString()" />
      public override string ToString()
      {
        string returnValue = string.Format(CultureInfo.InvariantCulture,
          "Active Params = {0}", m_uiActiveParams);

        return returnValue;
      }
    }

    /// <summary>Extended parameter structure for the Start API of the NetClientModule.</summary>
    public struct Xmsl_NetClientParamEx
    {
      /// <summary>Specifies which items of the module parameter structure are
      /// active.</summary>
      public NetClientParamExActiveParams m_uiActiveParams;

      /// <summary>Equals operator.</summary>
      public static bool operator ==(NativeMethods.Xmsl_NetClientParamEx value1,
                                     NativeMethods.Xmsl_NetClientParamEx value2)
      {
        // The network client extension uses the same operator-to-Equals forwarding.
        return value1.Equals(value2);
      }

      /// <summary>Not equal operator.</summary>
      public static bool operator !=(NativeMethods.Xmsl_NetClientParamEx value1,
                                     NativeMethods.Xmsl_NetClientParamEx value2)
      {
        return !(value1 == value2);
      }

      /// <inheritdoc cref="Object.Equals(Object)" />
      public override bool Equals(object obj)
      {
        if (obj == null)
        {
          return false;
        }

        if (GetType() != obj.GetType())
        {
          return false;
        }
        NativeMethods.Xmsl_NetClientParamEx other =
          (NativeMethods.Xmsl_NetClientParamEx)obj;

        // Equality rests on the selector alone. Any extended fields would have to be added here
        // and in GetHashCode together.
        return m_uiActiveParams == other.m_uiActiveParams;
      }

      /// <inheritdoc cref="Object.GetHashCode()" />
      public override int GetHashCode()
      {
        // Use the "Bernstein Hashing" approach.
        int hash = 0;
        // This hash matches Equals by using only the selector.
        hash += m_uiActiveParams.GetHashCode();

        return hash;
      }

      /// <inheritdoc cref="Object.ToString()" />
      public override string ToString()
      {
        string returnValue = string.Format(CultureInfo.InvariantCulture,
          "Active Params = {0}", m_uiActiveParams);

        return returnValue;
      }
    }

    /// <summary>Extended parameter structure for the Start API of the NetServerModule.
    /// </summary>
    public struct Xmsl_NetServerParamEx
    {
      /// <summary>Specifies which items of the module parameter structure are
      /// active.</summary>
      public NetServerExActiveParams m_uiActiveParams;

      /// <summary>RTMP read/write process timeout in milliseconds.</summary>
      public uint m_uiRtmpTimeout;

      /// <summary> Absolute or relative to the working directory destination directory where
      /// the HLS files will be generated.</summary>
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 120)]
      public string m_szHlsFolder;

      /// <summary>Duration of the HLS segment in milliseconds.</summary>
      public uint m_uiHlsDuration;

      /// <summary>Sets the maximum number of stored segments in the HLS playlist.</summary>
      public uint m_uiHlsCount;

      /// <summary>The master playlist name; if no name is provided, <i>hls.m3u8</i> name
      /// will be used.</summary>
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 92)]
      public string m_szHlsMaster;

      /// <summary>Equals operator.</summary>
      public static bool operator ==(NativeMethods.Xmsl_NetServerParamEx value1,
                                     NativeMethods.Xmsl_NetServerParamEx value2)
      {
        // The operator delegates to the flag-aware Equals below, so inactive fields never affect
        // ==.
        return value1.Equals(value2);
      }

      /// <summary>Not equal operator.</summary>
      public static bool operator !=(NativeMethods.Xmsl_NetServerParamEx value1,
                                     NativeMethods.Xmsl_NetServerParamEx value2)
      {
        return !(value1 == value2);
      }

      /// <inheritdoc cref="Object.Equals(Object)" />
      public override bool Equals(object obj)
      {
        if (obj == null)
        {
          return false;
        }

        if (GetType() != obj.GetType())
        {
          return false;
        }
        NativeMethods.Xmsl_NetServerParamEx other =
          (NativeMethods.Xmsl_NetServerParamEx)obj;

        // The selectors must match first, and each optional field is then compared only if its bit
        // is set. Since both sides share the same bits at that point, fields outside the active
        // set are ignored. Example: with only m_bHlsCount active, values that differ in
        // m_szHlsFolder but share m_uiHlsCount are equal.
        bool equal = (m_uiActiveParams == other.m_uiActiveParams);
        if (equal && m_uiActiveParams.HasFlag(
          NetServerExActiveParams.m_bRtmpTimeout))
        {
          equal = m_uiRtmpTimeout == other.m_uiRtmpTimeout;
        }
        if (equal && m_uiActiveParams.HasFlag(
          NetServerExActiveParams.m_bHlsFolder))
        {
          equal = m_szHlsFolder == other.m_szHlsFolder;
        }
        if (equal && m_uiActiveParams.HasFlag(
          NetServerExActiveParams.m_bHlsDuration))
        {
          equal = m_uiHlsDuration == other.m_uiHlsDuration;
        }
        if (equal && m_uiActiveParams.HasFlag(
          NetServerExActiveParams.m_bHlsCount))
        {
          equal = m_uiHlsCount == other.m_uiHlsCount;
        }
        if (equal && m_uiActiveParams.HasFlag(
          NetServerExActiveParams.m_bHlsMaster))
        {
          equal = m_szHlsMaster == other.m_szHlsMaster;
        }

        return equal;
      }

      /// <inheritdoc cref="Object.GetHashCode()" />
      public override int GetHashCode()
      {
        // Use the "Bernstein Hashing" approach.
        int hash = 0;
        // The hash walks the same flag bits as Equals, in the same order, and mixes in only active
        // fields. Inactive fields therefore cannot change it, and equal values always hash alike.
        hash += m_uiActiveParams.GetHashCode();

        if (m_uiActiveParams.HasFlag(NetServerExActiveParams.m_bRtmpTimeout))
        {
          hash = (hash << 2 | hash >> 30) + m_uiRtmpTimeout.GetHashCode();
        }

        if (m_uiActiveParams.HasFlag(NetServerExActiveParams.m_bHlsFolder))
        {
          hash = (hash << 2 | hash >> 30) +
                 m_szHlsFolder?.GetHashCode() ?? 0;
        }

        if (m_uiActiveParams.HasFlag(NetServerExActiveParams.m_bHlsDuration))
        {
          hash = (hash << 2 | hash >> 30) + m_uiHlsDuration.GetHashCode();
        }

        if (m_uiActiveParams.HasFlag(NetServerExActiveParams.m_bHlsCount))
        {
          hash = (hash << 2 | hash >> 30) + m_uiHlsCount.GetHashCode();
        }

        if (m_uiActiveParams.HasFlag(NetServerExActiveParams.m_bHlsMaster))
        {
          hash = (hash << 2 | hash >> 30) +
                 m_szHlsMaster?.GetHashCode() ?? 0;
        }

        return hash;
      }

      /// <inheritdoc cref="Object.ToString()" />
      public override string ToString()
      {
        // Only active fields are appended after the selector, in the same order as Equals and
        // GetHashCode. This method uses the current culture rather than the invariant one.
        string returnValue = string.Format(
          "Active Params = {0}", m_uiActiveParams);

        if (m_uiActiveParams.HasFlag(NetServerExActiveParams.m_bRtmpTimeout))
        {
          returnValue += string.Format(", RTMP timeout = {0}",
                                       m_uiRtmpTimeout);
        }

        if (m_uiActiveParams.HasFlag(NetServerExActiveParams.m_bHlsFolder))
        {
          returnValue += ", HLS folder = " + m_szHlsFolder;
        }

        if (m_uiActiveParams.HasFlag(NetServerExActiveParams.m_bHlsDuration))
        {
          returnValue += string.Format(", HLS duration = {0}",
                                          m_uiHlsDuration);
        }

        if (m_uiActiveParams.HasFlag(NetServerExActiveParams.m_bHlsCount))
        {
          returnValue += string.Format(", HLS count = {0}", m_uiHlsCount);
        }

        if (m_uiActiveParams.HasFlag(NetServerExActiveParams.m_bHlsMaster))
        {
          returnValue += ", HLS master playlist name = " + m_szHlsMaster;
        }

        return returnValue;
      }
    }

    /// <summary>Parameters for WriteTo File module operation.</summary>
    public struct Xmsl_WriteFileParam
    {
      /// <summary>Module specific parameter header.</summary>
      public Xmsl_ModuleParamHdr m_oParamHdr;

      /// <summary>ize of the image to be saved (in pixels).</summary>
      public Xmsl_Size m_oFrameSize;

      /// <summary>  Pixel format of the input data (Argb, Rgb, Yuv, etc.).</summary>
      public Xmsl_PixelFormat m_oPixFmt;

      /// <summary>  Directory where the frames will be saved.</summary>
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 120)]
      public string m_szDir;

      /// <summary>Base name of the frame file.</summary>
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
      public string m_szBaseName;

      /// <summary>Date / time format used in the file names of frames saved.</summary>
      public Xmsl_DateFormat m_eDateFormat;

      /// <summary>File format (BMP or AVI).</summary>
      public Xmsl_VideoFileFormat m_eFileFormat;

      /// <summary>Maximum duration of video to be captured into one file (in
      /// seconds).</summary>
      public uint m_uiMaxTimeSecs;

      /// <summary>Currently, supports only <i>Xmsl_WriteFileFlags_Overwrite</i>
      /// flag.</summary>
      public WriteFileParamFlags m_oFlags;

      /// <summary>Equals operator.</summary>
      public static bool operator ==(NativeMethods.Xmsl_WriteFileParam value1,
                                     NativeMethods.Xmsl_WriteFileParam value2)
      {
        // The operator forwards to Equals, which compares every field of the file-writing
        // parameters.
        return value1.Equals(value2);
      }

      /// <summary>Not equal operator.</summary>
      public static bool operator !=(NativeMethods.Xmsl_WriteFileParam value1,
                                     NativeMethods.Xmsl_WriteFileParam value2)
      {
        return !(value1 == value2);
      }

      /// <inheritdoc cref="Object.Equals(Object)" />
      public override bool Equals(object obj)
      {
        // Null is rejected before the exact type test, which guards the unboxing cast below.
        if (obj == null)
        {
          return false;
        }

        if (GetType() != obj.GetType())
        {
          return false;
        }
        NativeMethods.Xmsl_WriteFileParam other =
          (NativeMethods.Xmsl_WriteFileParam)obj;

        // All nine fields take part in equality, and none is optional. Directory and base name
        // compare by string value.
        return (m_oParamHdr == other.m_oParamHdr) &&
               (m_oFrameSize == other.m_oFrameSize) &&
               (m_oPixFmt == other.m_oPixFmt) && (m_szDir == other.m_szDir) &&
               (m_szBaseName == other.m_szBaseName) &&
               (m_eDateFormat == other.m_eDateFormat) &&
               (m_eFileFormat == other.m_eFileFormat) &&
               (m_uiMaxTimeSecs == other.m_uiMaxTimeSecs) &&
               (m_oFlags == other.m_oFlags);
      }


      /// <inheritdoc cref="Object.GetHashCode()" />
      public override int GetHashCode()
      {
        // Use the "Bernstein Hashing" approach.
        int hash = 0;
        // Every field compared by Equals is hashed once, in a fixed order, one mixing step each.
        hash += m_oParamHdr.GetHashCode();
        hash = (hash << 2 | hash >> 30) + m_oFrameSize.GetHashCode();
        hash = (hash << 2 | hash >> 30) + m_oPixFmt.GetHashCode();
        hash = (hash << 2 | hash >> 30) + m_szDir.GetHashCode();
        hash = (hash << 2 | hash >> 30) + m_szBaseName.GetHashCode();
        hash = (hash << 2 | hash >> 30) + m_eDateFormat.GetHashCode();
        hash = (hash << 2 | hash >> 30) + m_eFileFormat.GetHashCode();
        hash = (hash << 2 | hash >> 30) + m_uiMaxTimeSecs.GetHashCode();
        hash = (hash << 2 | hash >> 30) + m_oFlags.GetHashCode();

        return hash;

      }

      /// <inheritdoc cref="Object.ToString()" />
      public override string ToString()
      {
        // Directory and base name are quoted in the text, which makes empty or space-padded names
        // visible. The maximum time prints with an 's' suffix.
        string returnValue = string.Format(CultureInfo.InvariantCulture,
          "Header = [{0}], Frame size = {1}, Pixel format = {2}, " +
          "File directory = '{3}', Base name = '{4}', Date format = {5}, " +
          "File format = {6}, Max time = {7}s, Flags= {8}",
          m_oParamHdr, m_oFrameSize, m_oPixFmt, m_szDir, m_szBaseName,
          m_eDateFormat, m_eFileFormat, m_uiMaxTimeSecs, m_oFlags);

        return returnValue;
      }
    }

    /// <summary>Parameters for NextBufferCb-based module operation.</summary>
    public struct Xmsl_ExternalParam
    {
      /// <summary>Module specific parameter header.</summary>
      public Xmsl_ModuleParamHdr m_oParamHdr;
      /// <summary>Size of the image to be captured (in pixels).</summary>
      public Xmsl_Size m_oFrameSize;

			/// <summary>Pixel format of the input data (Argb, Rgb, Yuv, etc.) and color space,
			/// combined into one value.</summary>
			public int m_oPixelFormatAndColorSpace;

      /// <summary>Frame rate of the input video.</summary>
      public Xmsl_FrameRate m_oFrameRate;

      /// <summary> Callback for providing input data.</summary>
      // ReSharper disable once InconsistentNaming
      public Xmsl_NextBufferCb m_pfnNextBufferCb;

      /// <summary>Callback user data.</summary>
      public IntPtr m_pvUserDataCb;

      /// <summary>Equals operator.</summary>
      public static bool operator ==(NativeMethods.Xmsl_ExternalParam value1,
                                     NativeMethods.Xmsl_ExternalParam value2)
      {
        // The operator forwards to Equals, which compares the external video parameters.
        return value1.Equals(value2);
      }

      /// <summary>Not equal operator.</summary>
      public static bool operator !=(NativeMethods.Xmsl_ExternalParam value1,
                                     NativeMethods.Xmsl_ExternalParam value2)
      {
        return !(value1 == value2);
      }

      /// <inheritdoc cref="Object.Equals(Object)" />
      public override bool Equals(object obj)
      {
        if (obj == null)
        {
          return false;
        }
        if (GetType() != obj.GetType())
        {
          return false;
        }

        NativeMethods.Xmsl_ExternalParam other =
          (NativeMethods.Xmsl_ExternalParam)obj;

        // Equality covers the header, the combined pixel format and color space, frame size, frame
        // rate and the user data pointer. The callback delegate is not compared.
        return (m_oParamHdr == other.m_oParamHdr) &&
               (m_oPixelFormatAndColorSpace == other.m_oPixelFormatAndColorSpace) && 
               (m_oFrameSize == other.m_oFrameSize) &&
               (m_oFrameRate == other.m_oFrameRate) &&
               (m_pvUserDataCb == other.m_pvUserDataCb);
      }

      /// <inheritdoc cref="Object.GetHashCode()" />
      public override int GetHashCode()
      {
        // Use the "Bernstein Hashing" approach.
        int hash = 0;
        // The hash uses a subset of the compared fields and leaves out the user data pointer.
        // Equal values still produce equal hashes.
        hash += m_oParamHdr.GetHashCode();
        hash = (hash << 2 | hash >> 30) + m_oFrameSize.GetHashCode();
        hash = (hash << 2 | hash >> 30) + m_oPixelFormatAndColorSpace.GetHashCode();
        hash = (hash << 2 | hash >> 30) + m_oFrameRate.GetHashCode();

        return hash;
      }

      /// <inheritdoc cref="Object.ToString()" />
      public override string ToString()
      {
				// A NativeMethods helper splits the combined value back into pixel format and
				// color space, so each prints on its own.
				NativeMethods.ExtractPixelFormatAndColorSpaceFromCombined(
					m_oPixelFormatAndColorSpace, out var pixelFormat, out var colorSpace);

				string returnValue = string.Format(CultureInfo.InvariantCulture,
							"Header = [{0}], Frame size = {1}, Pixel format = {2}, Color Space = {3}, Frame rate = {4}",
							m_oParamHdr,
							m_oFrameSize,
              pixelFormat,
							colorSpace,
							m_oFrameRate);

        return returnValue;
      }
    }

    /// <summary>Parameters for NextAudioBufferCb-based module operation.</summary>
    public struct Xmsl_ExternalAudioParam
    {
      /// <summary>Module specific parameter header.</summary>
      public Xmsl_ModuleParamHdr m_oParamHdr;

      /// <summary>Audio format of the input data (75F32LE_Interleaved, 75S16LE_Planar, etc.).
      /// </summary>
      public Xmsl_AudioFormat m_eAudioFormat;

      /// <summary>The number of audio samples per buffer</summary>
      public uint m_uiSamplesPerBuffer;

      /// <summary>Callback for providing input data.</summary>
      // ReSharper disable once InconsistentNaming
      public Xmsl_NextBufferCb m_pfnNextBufferCb;

      /// <summary>Callback user data.</summary>
      public IntPtr m_pvUserDataCb;

      /// <summary>Equals operator.</summary>
      public static bool operator ==(NativeMethods.Xmsl_ExternalAudioParam value1,
                                     NativeMethods.Xmsl_ExternalAudioParam value2)
      {
        // The operator forwards to Equals, which for audio also compares the callback.
        return value1.Equals(value2);
      }

      /// <summary>Not equal operator.</summary>
      public static bool operator !=(NativeMethods.Xmsl_ExternalAudioParam value1,
                                     NativeMethods.Xmsl_ExternalAudioParam value2)
      {
        return !(value1 == value2);
      }

      /// <inheritdoc cref="Object.Equals(Object)" />
      public override bool Equals(object obj)
      {
        if (obj == null)
        {
          return false;
        }
        if (GetType() != obj.GetType())
        {
          return false;
        }

        NativeMethods.Xmsl_ExternalAudioParam other =
          (NativeMethods.Xmsl_ExternalAudioParam)obj;

        // Unlike the video structure, equality includes the callback. Delegate == compares target
        // and method, so two distinct delegate instances wrapping the same method on the same
        // object count as equal.
        return (m_oParamHdr == other.m_oParamHdr) &&
               (m_eAudioFormat == other.m_eAudioFormat) &&
               (m_uiSamplesPerBuffer == other.m_uiSamplesPerBuffer) &&
               (m_pfnNextBufferCb == other.m_pfnNextBufferCb) &&
               (m_pvUserDataCb == other.m_pvUserDataCb);
      }

      /// <inheritdoc cref="Object.GetHashCode()" />
      public override int GetHashCode()
      {
        // Use the "Bernstein Hashing" approach.
        int hash = 0;
        // Every compared field is hashed, including the callback delegate and the user data
        // pointer.
        hash += m_oParamHdr.GetHashCode();
        hash = (hash << 2 | hash >> 30) + m_eAudioFormat.GetHashCode();
        hash = (hash << 2 | hash >> 30) + m_uiSamplesPerBuffer.GetHashCode();
        hash = (hash << 2 | hash >> 30) + m_pfnNextBufferCb.GetHashCode();
        hash = (hash << 2 | hash >> 30) + m_pvUserDataCb.GetHashCode();

        return hash;
      }

      /// <inheritdoc cref="Object.ToString()" />
      public override string ToString()
      {
        // The callback and user data are left out of the text; only the header, audio format and
        // samples per buffer are shown.
        string returnValue = string.Format(CultureInfo.InvariantCulture,
            "Header = [{0}], Audio Format = {1}, Sample Per Buffer = {2}",
            m_oParamHdr,
            m_eAudioFormat,
            m_uiSamplesPerBuffer);

        return returnValue;
      }
    }

    /// <summary>Parameter structure for the Compositor module</summary>
    public struct Xmsl_CompositorParam
    {
      /// <summary>Module specific parameter header.</summary>
      public Xmsl_ModuleParamHdr m_oParamHdr;

      /// <summary>Size of the composite frame to be generated (in pixels).</summary>
      public Xmsl_Size m_oFrameSize;

      /// <summary>Pixel format of the compositor output.</summary>
      public Xmsl_PixelFormat m_oPixFmt;

      /// <summary>Frame rate of the output video.</summary>
      public Xmsl_FrameRate m_oFrameRate;

      /// <summary>Color used for composition background.</summary>
      public Xmsl_ArgbPixel m_oBkColor;

      /// <summary>Equals operator.</summary>
      public static bool operator ==(NativeMethods.Xmsl_CompositorParam value1,
                                     NativeMethods.Xmsl_CompositorParam value2)
      {
        // The operator forwards to Equals, which compares all compositor fields.
        return value1.Equals(value2);
      }

      /// <summary>Not equal operator.</summary>
      public static bool operator !=(NativeMethods.Xmsl_CompositorParam value1,
                                     NativeMethods.Xmsl_CompositorParam value2)
      {
        return !(value1 == value2);
      }

      /// <inheritdoc cref="Object.Equals(Object)" />
      public override bool Equals(object obj)
      {
        if (obj == null)
        {
          return false;
        }
        if (GetType() != obj.GetType())
        {
          return false;
        }

        NativeMethods.Xmsl_CompositorParam other =
          (NativeMethods.Xmsl_CompositorParam)obj;

        // All five fields are compared, each through its own type's == operator.
        return (m_oParamHdr == other.m_oParamHdr) &&
               (m_oBkColor == other.m_oBkColor) &&
               (m_oPixFmt == other.m_oPixFmt) &&
               (m_oFrameRate == other.m_oFrameRate) &&
               (m_oFrameSize == other.m_oFrameSize);
      }

      /// <inheritdoc cref="Object.GetHashCode()" />
      public override int GetHashCode()
      {
        // Use the "Bernstein Hashing" approach.
        int hash = 0;
        // The hash visits fields in the same order as Equals, which differs from the ToString
        // order. Only the order within this method matters for a stable value.
        hash += m_oParamHdr.GetHashCode();
        hash = (hash << 2 | hash >> 30) + m_oBkColor.GetHashCode();
        hash = (hash << 2 | hash >> 30) + m_oPixFmt.GetHashCode();
        hash = (hash << 2 | hash >> 30) + m_oFrameRate.GetHashCode();
        hash = (hash << 2 | hash >> 30) + m_oFrameSize.GetHashCode();

        return hash;
      }

      /// <inheritdoc cref="Object.ToString()" />
      public override string ToString()
      {
        // Background color is printed last, after frame size, pixel format and frame rate.
        string returnValue = string.Format(CultureInfo.InvariantCulture,
            "Header = [{0}], Frame size = {1}, Pixel format = {2}, " +
            "Frame rate = {3}, Background color = {4}",
            m_oParamHdr, m_oFrameSize, m_oPixFmt, m_oFrameRate, m_oBkColor);

        return returnValue;
      }
    }

    /// <summary>Low latency parameters.</summary>
    public struct Xmsl_CompositorExLowLatency
    {
      /// <summary>The slice split count.</summary>
      public uint m_uiSliceCount;

      /// <summary>Equals operator.</summary>
      public static bool operator ==(
        NativeMethods.Xmsl_CompositorExLowLatency value1,
        NativeMethods.Xmsl_CompositorExLowLatency value2)
      {
        // The operator forwards to Equals, which compares the slice count only.
        return value1.Equals(value2);
      }

      /// <summary>Not equal operator.</summary>
      public static bool operator !=(
        NativeMethods.Xmsl_CompositorExLowLatency value1,
        NativeMethods.Xmsl_CompositorExLowLatency value2)
      {
        return !(value1 == value2);
      }

      /// <inheritdoc cref="Object.Equals(Object)" />
      public override bool Equals(object obj)
      {
        if (obj == null)
        {
          return false;
        }
        if (GetType() != obj.GetType())
        {
          return false;
        }

        NativeMethods.Xmsl_CompositorExLowLatency other =
          (NativeMethods.Xmsl_CompositorExLowLatency)obj;

        // The slice count is the only field, so equal counts mean equal values.
        return (m_uiSliceCount == other.m_uiSliceCount);
      }

      /// <inheritdoc cref="Object.GetHashCode()" />
      public override int GetHashCode()
      {
        // Use the "Bernstein Hashing" approach.
        int hash = 0;
        // The hash is the slice count's own hash, which for a uint is its bit pattern as an int.
        hash += m_uiSliceCount.GetHashCode();
        return hash;
      }

      /// <inheritdoc cref="Object.ToString()" />
      public override string ToString()
      {
        string returnValue = string.Format(CultureInfo.InvariantCulture,
          "Slice count = {0}", m_uiSliceCount);

        return returnValue;
      }
    }


    /// <summary>Parameter structure for the <i>CompositorModule</i>.</summary>
    public struct Xmsl_CompositorParamEx
    {
      /// <summary>Specifies which items of the module parameter structure are active.
      /// </summary>
      public CompositorExActiveParams m_uiActiveParams;

      /// <summary>The low latency compositor slice count parameter.</summary>
      public Xmsl_CompositorExLowLatency m_oLowLatency;

      /// <summary>Equals operator.</summary>
      public static bool operator ==(
        NativeMethods.Xmsl_CompositorParamEx value1,
        NativeMethods.Xmsl_CompositorParamEx value2)
      {
        // The operator forwards to the flag-aware Equals below.
        return value1.Equals(value2);
      }

      /// <summary>Not equal operator.</summary>
      public static bool operator !=(
        NativeMethods.Xmsl_CompositorParamEx value1,
        NativeMethods.Xmsl_CompositorParamEx value2)
      {
        return !(value1 == value2);
      }

      /// <inheritdoc cref="Object.Equals(Object)" />
      public override bool Equals(object obj)
      {
        if (obj == null)
        {
          return false;
        }
        if (GetType() != obj.GetType())
        {
          return false;
        }

        NativeMethods.Xmsl_CompositorParamEx other =
          (NativeMethods.Xmsl_CompositorParamEx)obj;

        // The selectors are compared first. The low-latency block counts only when its bit is set,
        // so an unused slice count is ignored.
        bool equal = (m_uiActiveParams == other.m_uiActiveParams);

        if (equal && (m_uiActiveParams.HasFlag(
          CompositorExActiveParams.m_bLowLatency)))
        {
          // If low latency, compare it.
          equal = m_oLowLatency == other.m_oLowLatency;
        }

        return equal;
      }

      /// <inheritdoc cref="Object.GetHashCode()" />
      public override int GetHashCode()
      {
        // Use the "Bernstein Hashing" approach.
        int hash = 0;
        // The low-latency block is mixed in only under its flag, matching Equals, so an inactive
        // slice count never changes the hash.
        hash += m_uiActiveParams.GetHashCode();
        if (m_uiActiveParams.HasFlag(
          CompositorExActiveParams.m_bLowLatency))
        {
          // If low latency, include it.
          hash = (hash << 2 | hash >> 30) + m_oLowLatency.GetHashCode();
        }

        return hash;
      }

      /// <inheritdoc cref="Object.ToString()" />
      public override string ToString()
      {
        // The text reflects only the low-latency block. Without its bit a fixed message is
        // returned, and the selector value itself is not printed.
        if (m_uiActiveParams.HasFlag(
          CompositorExActiveParams.m_bLowLatency))
        {
          string returnValue = string.Format(CultureInfo.InvariantCulture,
            "Low Latency = [{0}]", m_oLowLatency);
          return returnValue;
        }
        else
        {
          return "No extended compositor parameters specified";
        }
      }
    }
  }
}
