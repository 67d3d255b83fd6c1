/*
 * Defines managed mirrors of native xmsl structures for content info, monitor state, video and
 * audio ports, external parameters, frame buffers and USB events, and gives them value semantics.
 * Each Equals(Object) returns false for null or another runtime type before casting, and each ==
 * and != pair declared here calls it, so the operators and Equals follow one rule. Hash codes fold
 * fields in a fixed order: shift the running value left by two, OR in its top bits, then add the
 * next field's hash. The two content-info structs compare, hash and print only the fields whose
 * bit is set in m_uiActiveParams. The other structs compare every field they hold, and no state is
 * shared between types.
 */
namespace Solnerel.Device {
  using System;
  using System.Linq;
  using System.Runtime.InteropServices;
  using System.Security;

  using Solnerel.Device.Interfaces;


  /// <summary>
  /// Provides private methods and constants for private use.
  /// <para>To add values from the underlying xmsl native library to this assembly the following should be added (excluding comments):
  /// <list type="number">
  ///   <item>
  ///     <description>
  ///       <para>Add a DLLIMPORT-prototype for the c-function to the NativeMethods class in the "public static extern"-UnsafeNativeMethod region
  ///       <para>The name of the DLLIMPORT should be the same as the value you pass to ProcAddress with LoadLibrary.
  ///       The name of the prototype in C# should be exactly the same as the names of the methods in the xmsl native library (with case-match) 
  ///       <para>Example: [DllImport(Constants.g_csXmslDll)]
  ///                      private static extern void Xmsl_Delete(IntPtr pvXmsl);
  ///     </description>
  ///   </item>
  ///   <item>
  ///     <description>
  ///       <para>Add a DllWrapper with the exact same signature in CDevice that calls this prototype</para>
  ///       <para>Example: public override Int32 Open(string szAddress, Int32 uiPort)
  ///                      { return Xmsl_Open(Native_ptr, szAddress, uiPort); }
  ///     </description>
  ///   </item>
  /// </list>
  /// </para>
  /// When these steps are taken, the function will be reachable from the entire assembly.
  /// </summary>
  public partial class NativeMethods
  {
    public partial struct Xmsl_AudioContentInfo {
      /// <summary>
      /// Checks six optional fields in a fixed order. For each one, the two flag bits must agree
      /// first, and the stored values are compared only when the flag is set, so data in an
      /// unflagged field never affects the result. Example: neither value has the encrypted flag,
      /// one holds m_bEncrypted true and the other false; that step passes and the two can still be
      /// equal.
      /// </summary>
      public override bool Equals(Object obj) {
        if (obj is null) return false;
        // Rejecting any other runtime type here is what lets the unboxing cast below succeed.
        if (GetType() != obj.GetType()) return false;

        Xmsl_AudioContentInfo other = (Xmsl_AudioContentInfo) obj;

        // A field flagged on one side only makes the values unequal, even when the stored data
        // happens to match.
        if (m_uiActiveParams.HasFlag(NativeMethods.AudioContentInfoActiveParams.m_bAudioPresent) !=
            other.m_uiActiveParams.HasFlag(NativeMethods.AudioContentInfoActiveParams.m_bAudioPresent)) {
          return false;
        }
        if (m_uiActiveParams.HasFlag(NativeMethods.AudioContentInfoActiveParams.m_bAudioPresent)) {
          if (m_bAudioPresent != other.m_bAudioPresent) return false;
        }

        if (m_uiActiveParams.HasFlag(NativeMethods.AudioContentInfoActiveParams.m_bParameters) !=
            other.m_uiActiveParams.HasFlag(NativeMethods.AudioContentInfoActiveParams.m_bParameters)) {
          return false;
        }
        if (m_uiActiveParams.HasFlag(NativeMethods.AudioContentInfoActiveParams.m_bParameters)) {
          // The comparison uses the inequality operator of m_oParameters' own type, so that type
          // decides what counts as a difference.
          if (m_oParameters != other.m_oParameters) return false;
        }

        if (m_uiActiveParams.HasFlag(NativeMethods.AudioContentInfoActiveParams.m_bAacProfile) !=
            other.m_uiActiveParams.HasFlag(NativeMethods.AudioContentInfoActiveParams.m_bAacProfile)) {
          return false;
        }
        if (m_uiActiveParams.HasFlag(NativeMethods.AudioContentInfoActiveParams.m_bAacProfile)) {
          if (m_eAacProfile != other.m_eAacProfile) return false;
        }

        if (m_uiActiveParams.HasFlag(NativeMethods.AudioContentInfoActiveParams.m_bEncrypted) !=
            other.m_uiActiveParams.HasFlag(NativeMethods.AudioContentInfoActiveParams.m_bEncrypted)) {
          return false;
        }
        if (m_uiActiveParams.HasFlag(NativeMethods.AudioContentInfoActiveParams.m_bEncrypted)) {
          if (m_bEncrypted != other.m_bEncrypted) return false;
        }

        if (m_uiActiveParams.HasFlag(NativeMethods.AudioContentInfoActiveParams.m_bNumberOfTracks) !=
            other.m_uiActiveParams.HasFlag(NativeMethods.AudioContentInfoActiveParams.m_bNumberOfTracks)) {
          return false;
        }
        if (m_uiActiveParams.HasFlag(NativeMethods.AudioContentInfoActiveParams.m_bNumberOfTracks)) {
          if (m_uiNumberOfTracks != other.m_uiNumberOfTracks) return false;
        }

        if (m_uiActiveParams.HasFlag(NativeMethods.AudioContentInfoActiveParams.m_bTrackPid) !=
            other.m_uiActiveParams.HasFlag(NativeMethods.AudioContentInfoActiveParams.m_bTrackPid)) {
          return false;
        }
        if (m_uiActiveParams.HasFlag(NativeMethods.AudioContentInfoActiveParams.m_bTrackPid)) {
          // Both arrays must be null or both non-null, and a flagged pair with two null arrays
          // counts as equal. When both exist, SequenceEqual needs equal lengths and equal elements
          // in order, including entries past m_uiNumberOfTracks, so arrays that differ only in
          // that tail are unequal.
          if (m_auiTrackPid is null != other.m_auiTrackPid is null ||
            (m_auiTrackPid != null && !m_auiTrackPid.SequenceEqual(other.m_auiTrackPid))) {
            return false;
          }
        }

        return true;
      }

      /// <summary>
      /// Starts from the whole m_uiActiveParams value. For each optional field, in the same order
      /// as Equals, it shifts the running hash and adds that field's hash, or 0 when its flag is
      /// clear, so unflagged data cannot change the result.
      /// </summary>
      public override int GetHashCode() {
        Int32 hash = m_uiActiveParams.GetHashCode();
        // For a non-negative hash this rotates the 32 bits left by two: 3 becomes 12, and
        // 0x40000000 becomes 0 from the left shift ORed with 1 from the right shift, giving 1. The
        // additions that follow wrap in an unchecked context.
        hash = (hash << 2) | (hash >> (32-2));
        hash += m_uiActiveParams.HasFlag(NativeMethods.AudioContentInfoActiveParams.m_bAudioPresent) ?
          m_bAudioPresent.GetHashCode() : 0;
        hash = (hash << 2) | (hash >> (32-2));
        hash += m_uiActiveParams.HasFlag(NativeMethods.AudioContentInfoActiveParams.m_bParameters) ?
          m_oParameters.GetHashCode() : 0;
        hash = (hash << 2) | (hash >> (32-2));
        hash += m_uiActiveParams.HasFlag(NativeMethods.AudioContentInfoActiveParams.m_bAacProfile) ?
          m_eAacProfile.GetHashCode() : 0;
        hash = (hash << 2) | (hash >> (32-2));
        hash += m_uiActiveParams.HasFlag(NativeMethods.AudioContentInfoActiveParams.m_bEncrypted) ?
          m_bEncrypted.GetHashCode() : 0;
        hash = (hash << 2) | (hash >> (32-2));
        hash += m_uiActiveParams.HasFlag(NativeMethods.AudioContentInfoActiveParams.m_bNumberOfTracks) ?
          m_uiNumberOfTracks.GetHashCode() : 0;
        // Every PID in the array feeds the hash, whatever m_uiNumberOfTracks says, because Equals
        // compares the whole array.
        if (m_uiActiveParams.HasFlag(NativeMethods.AudioContentInfoActiveParams.m_bTrackPid)) {
          // A null or empty array adds nothing, so the hash is then whatever the earlier fields
          // produced.
          if ((m_auiTrackPid?.Length ?? 0) > 0) {
            for (int i = 0; i < (m_auiTrackPid?.Length ?? 0); ++i) {
              hash = (hash << 2) | (hash >> (32-2));
              // Each element gets its own shift-and-add step, so its position in the array affects
              // how it is mixed in.
              hash += m_auiTrackPid[i].GetHashCode();
            }
          }
        }
        return hash;
      }

      /// <summary>
      /// Builds a comma-separated list of only the flagged fields, in the Equals order. The Length
      /// check puts ", " before every entry except the first, and the result is an empty string
      /// when no flag is set. Example: only audio-present (true) and encrypted (false) flagged
      /// gives "Audio Present = True, Encrypted = False".
      /// </summary>
      public override string ToString() {
        String strResult = String.Empty;
        if (m_uiActiveParams.HasFlag(NativeMethods.AudioContentInfoActiveParams.m_bAudioPresent)) {
          if (strResult.Length > 0) strResult += ", ";
          strResult += $"Audio Present = {m_bAudioPresent.ToString()}";
        }
        if (m_uiActiveParams.HasFlag(NativeMethods.AudioContentInfoActiveParams.m_bParameters)) {
          if (strResult.Length > 0) strResult += ", ";
          // The text comes from m_oParameters' own ToString, so its format is decided by that
          // type.
          strResult += $"Parameters = {m_oParameters.ToString()}";
        }
        if (m_uiActiveParams.HasFlag(NativeMethods.AudioContentInfoActiveParams.m_bAacProfile)) {
          if (strResult.Length > 0) strResult += ", ";
          strResult += $"AAC Profile = {m_eAacProfile.ToString()}";
        }
        if (m_uiActiveParams.HasFlag(NativeMethods.AudioContentInfoActiveParams.m_bEncrypted)) {
          if (strResult.Length > 0) strResult += ", ";
          strResult += $"Encrypted = {m_bEncrypted.ToString()}";
        }
        if (m_uiActiveParams.HasFlag(NativeMethods.AudioContentInfoActiveParams.m_bNumberOfTracks)) {
          if (strResult.Length > 0) strResult += ", ";
          strResult += $"Number of tracks = {m_uiNumberOfTracks.ToString()}";
        }
        if (m_uiActiveParams.HasFlag(NativeMethods.AudioContentInfoActiveParams.m_bTrackPid)) {
          if (strResult.Length > 0) strResult += ", ";
          // Prints the prefix clamped to m_uiNumberOfTracks. A null array prints as "[]", so a set
          // flag with no array still formats.
          strResult += $"Track PID = [{string.Join(" ", (m_auiTrackPid ?? new UInt32[0]).Take(Math.Min((int) m_uiNumberOfTracks, m_auiTrackPid?.Length ?? 0)))}]";
        }
        return strResult;
      }
    }  // Xmsl_AudioContentInfo


    /// <summary>
    /// Sequential layout keeps the fields in declaration order when marshaled. CharSet.Unicode
    /// matters only for string fields, and this struct has none.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct Xmsl_MetadataContentInfo {
      /// <summary>
      /// Bit flags saying which of the following fields hold valid data. HasFlag tests each bit on
      /// its own.
      /// </summary>
      public MetadataContentInfoActiveParams m_uiActiveParams;
      /// <summary>
      /// UnmanagedType.Bool marshals the value as a 4-byte Win32 BOOL, and any nonzero native value
      /// reads as true.
      /// </summary>
      [MarshalAs(UnmanagedType.Bool)]
      public bool m_bMetadataPresent;


      /// <summary>
      /// Same flag-aware rule as the audio struct, applied to one field. If neither side has the
      /// bit set, the values are equal whatever m_bMetadataPresent holds.
      /// </summary>
      public override bool Equals(Object obj) {
        if (obj is null) return false;
        if (GetType() != obj.GetType()) return false;

        Xmsl_MetadataContentInfo other = (Xmsl_MetadataContentInfo) obj;

        if (m_uiActiveParams.HasFlag(NativeMethods.MetadataContentInfoActiveParams.m_bMetadataPresent) !=
            other.m_uiActiveParams.HasFlag(NativeMethods.MetadataContentInfoActiveParams.m_bMetadataPresent)) {
          return false;
        }
        if (m_uiActiveParams.HasFlag(NativeMethods.MetadataContentInfoActiveParams.m_bMetadataPresent)) {
          if (m_bMetadataPresent != other.m_bMetadataPresent) return false;
        }

        return true;
      }

      /// <summary>
      /// Both operators box their operands and go through Equals(Object), so they apply the
      /// flag-aware rule instead of comparing raw fields.
      /// </summary>
      public static bool operator ==(Xmsl_MetadataContentInfo value1, Xmsl_MetadataContentInfo value2) {
        return value1.Equals(value2);
      }
      public static bool operator !=(Xmsl_MetadataContentInfo value1, Xmsl_MetadataContentInfo value2) {
        return !(value1 == value2);
      }

      /// <summary>
      /// Adds the bool's hash only when its flag is set, mirroring exactly what Equals inspects for
      /// that field.
      /// </summary>
      public override int GetHashCode() {
        Int32 hash = m_uiActiveParams.GetHashCode();
        hash = (hash << 2) | (hash >> (32-2));
        hash += m_uiActiveParams.HasFlag(NativeMethods.MetadataContentInfoActiveParams.m_bMetadataPresent) ?
          m_bMetadataPresent.GetHashCode() : 0;
        return hash;
      }

      /// <summary>
      /// Returns an empty string when the flag is clear; otherwise a single entry such as "Metadata
      /// present = True".
      /// </summary>
      public override string ToString() {
        String strResult = String.Empty;
        if (m_uiActiveParams.HasFlag(NativeMethods.MetadataContentInfoActiveParams.m_bMetadataPresent)) {
          if (strResult.Length > 0) strResult += ", ";
          strResult += $"Metadata present = {m_bMetadataPresent.ToString()}";
        }
        return strResult;
      }
    }  // Xmsl_MetadataContentInfo


    /// <summary>
    /// Field order has to match the native structure. Each bool marshals as a 4-byte BOOL and each
    /// size as an unsigned 32-bit value, giving four 4-byte fields in sequence.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct Xmsl_MonitorInfo
    {
      [MarshalAs(UnmanagedType.Bool)]
      public bool m_bIsConnected;
      public UInt32 m_uiEdidSize;
      [MarshalAs(UnmanagedType.Bool)]
      public bool m_bEdidOverrideSupported;
      public UInt32 m_uiEdidOverrideSize;


      /// <summary>
      /// Unlike the content-info structs there is no active-parameter mask, so every field always
      /// takes part in the comparison.
      /// </summary>
      public override bool Equals(Object obj) {
        if (obj is null) return false;
        if (GetType() != obj.GetType()) return false;

        Xmsl_MonitorInfo other = (Xmsl_MonitorInfo) obj;

        return m_bIsConnected == other.m_bIsConnected &&
          m_uiEdidSize == other.m_uiEdidSize &&
          m_bEdidOverrideSupported == other.m_bEdidOverrideSupported &&
          m_uiEdidOverrideSize == other.m_uiEdidOverrideSize;
      }

      public static bool operator ==(Xmsl_MonitorInfo value1, Xmsl_MonitorInfo value2) {
        return value1.Equals(value2);
      }
      public static bool operator !=(Xmsl_MonitorInfo value1, Xmsl_MonitorInfo value2) {
        return !(value1 == value2);
      }

      public override int GetHashCode() {
        // Folds the four fields in declaration order; Boolean.GetHashCode gives 1 for true and 0
        // for false. Example: connected, EDID size 256, the rest false or 0: 1 becomes 4 + 256 =
        // 260, then 1040, then 4160.
        Int32 hash = m_bIsConnected.GetHashCode();
        hash = ((hash << 2) | (hash >> (32-2))) + m_uiEdidSize.GetHashCode();
        hash = ((hash << 2) | (hash >> (32-2))) + m_bEdidOverrideSupported.GetHashCode();
        hash = ((hash << 2) | (hash >> (32-2))) + m_uiEdidOverrideSize.GetHashCode();
        return hash;
      }

      public override string ToString() {
        return $"Is connected = {m_bIsConnected}, EDID size = {m_uiEdidSize}, " +
          $"EDID override supported = {m_bEdidOverrideSupported}, EDID override size = {m_uiEdidOverrideSize}";
      }
    }  // Xmsl_MonitorInfo


    /// <summary>
    /// Holds the same four fields as Xmsl_MonitorInfo with a flags value appended last, so the
    /// first four keep their marshaled positions.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct Xmsl_MonitorInfoEx
    {
      [MarshalAs(UnmanagedType.Bool)]
      public bool m_bIsConnected;
      public UInt32 m_uiEdidSize;
      [MarshalAs(UnmanagedType.Bool)]
      public bool m_bEdidOverrideSupported;
      public UInt32 m_uiEdidOverrideSize;
      /// <summary>
      /// Compared and hashed as a whole enum value, so any differing bit makes two values unequal.
      /// </summary>
      public MonitorInfoExFlags m_uiFlags;


      public override bool Equals(Object obj) {
        if (obj is null) return false;
        if (GetType() != obj.GetType()) return false;

        Xmsl_MonitorInfoEx other = (Xmsl_MonitorInfoEx) obj;

        return m_bIsConnected == other.m_bIsConnected &&
          m_uiEdidSize == other.m_uiEdidSize &&
          m_bEdidOverrideSupported == other.m_bEdidOverrideSupported &&
          m_uiEdidOverrideSize == other.m_uiEdidOverrideSize &&
          m_uiFlags == other.m_uiFlags;
      }

      public static bool operator ==(Xmsl_MonitorInfoEx value1, Xmsl_MonitorInfoEx value2) {
        return value1.Equals(value2);
      }
      public static bool operator !=(Xmsl_MonitorInfoEx value1, Xmsl_MonitorInfoEx value2) {
        return !(value1 == value2);
      }

      public override int GetHashCode() {
        Int32 hash = m_bIsConnected.GetHashCode();
        hash = ((hash << 2) | (hash >> (32-2))) + m_uiEdidSize.GetHashCode();
        hash = ((hash << 2) | (hash >> (32-2))) + m_bEdidOverrideSupported.GetHashCode();
        hash = ((hash << 2) | (hash >> (32-2))) + m_uiEdidOverrideSize.GetHashCode();
        hash = ((hash << 2) | (hash >> (32-2))) + m_uiFlags.GetHashCode();
        return hash;
      }

      /// <summary>
      /// m_uiFlags prints through the enum's default ToString, so whether names or a number appear
      /// depends on how MonitorInfoExFlags is declared.
      /// </summary>
      public override string ToString() {
        return $"Is connected = {m_bIsConnected}, " +
          $"EDID size = {m_uiEdidSize}, " +
          $"EDID override supported = {m_bEdidOverrideSupported}, " +
          $"EDID override size = {m_uiEdidOverrideSize}, " +
          $"Flags = {m_uiFlags}";
      }
    }  // Xmsl_MonitorInfoEx


    /// <summary>
    /// Identifies an output by type plus index, and both must match for two values to be equal.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct Xmsl_VoutId
    {
      public Xmsl_VoutType m_eVoutType;
      public UInt32 m_uiVoutIndex;


      public override bool Equals(Object obj) {
        if (obj is null) return false;
        if (GetType() != obj.GetType()) return false;

        Xmsl_VoutId other = (Xmsl_VoutId) obj;

        return m_uiVoutIndex == other.m_uiVoutIndex &&
          m_eVoutType == other.m_eVoutType;
      }

      public static bool operator ==(Xmsl_VoutId value1, Xmsl_VoutId value2) {
        return value1.Equals(value2);
      }
      public static bool operator !=(Xmsl_VoutId value1, Xmsl_VoutId value2) {
        return !(value1 == value2);
      }

      /// <summary>
      /// The type's hash goes in first and is shifted before the index hash is added, so swapping
      /// type and index values gives a different fold.
      /// </summary>
      public override int GetHashCode() {
        Int32 hash = m_eVoutType.GetHashCode();
        hash = ((hash << 2) | (hash >> (32-2))) + m_uiVoutIndex.GetHashCode();
        return hash;
      }

      public override string ToString() {
        return $"Vout type = {m_eVoutType}, Index = {m_uiVoutIndex}";
      }
    }  // Xmsl_VoutId


    /// <summary>
    /// The embedded Xmsl_VoutId is marshaled inline after the input index, not as a pointer, so its
    /// two fields follow m_uiVinIndex directly.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct Xmsl_VinPassthroughInfo
    {
      public UInt32 m_uiVinIndex;
      public Xmsl_VoutId m_oVoutId;


      public override bool Equals(Object obj) {
        if (obj is null) return false;
        if (GetType() != obj.GetType()) return false;

        Xmsl_VinPassthroughInfo other = (Xmsl_VinPassthroughInfo) obj;

        // The == here is Xmsl_VoutId's operator, so the output's type and index both take part.
        return m_uiVinIndex == other.m_uiVinIndex &&
          m_oVoutId == other.m_oVoutId;
      }

      public static bool operator ==(Xmsl_VinPassthroughInfo value1, Xmsl_VinPassthroughInfo value2) {
        return value1.Equals(value2);
      }
      public static bool operator !=(Xmsl_VinPassthroughInfo value1, Xmsl_VinPassthroughInfo value2) {
        return !(value1 == value2);
      }

      public override int GetHashCode() {
        Int32 hash = m_uiVinIndex.GetHashCode();
        // Feeds the whole Xmsl_VoutId hash in after the index, covering every field Equals
        // compares.
        hash = ((hash << 2) | (hash >> (32-2))) + m_oVoutId.GetHashCode();
        return hash;
      }

      public override string ToString() {
        return $"Video Input Index = {m_uiVinIndex}, Identifier = {m_oVoutId}";
      }
    }  // Xmsl_VinPassthroughInfo


    /// <summary>
    /// Carries a port index and a plug state, marshaled as a 4-byte index followed by a 4-byte
    /// BOOL.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct Xmsl_VinCableDetectedEvent
    {
      public UInt32 m_uiPortIndex;
      [MarshalAs(UnmanagedType.Bool)]
      public bool m_bPlugged;


      public override bool Equals(Object obj) {
        if (obj is null) return false;
        if (GetType() != obj.GetType()) return false;

        Xmsl_VinCableDetectedEvent other = (Xmsl_VinCableDetectedEvent) obj;

        return m_uiPortIndex == other.m_uiPortIndex &&
          m_bPlugged == other.m_bPlugged;
      }

      public static bool operator ==(Xmsl_VinCableDetectedEvent value1, Xmsl_VinCableDetectedEvent value2) {
        return value1.Equals(value2);
      }
      public static bool operator !=(Xmsl_VinCableDetectedEvent value1, Xmsl_VinCableDetectedEvent value2) {
        return !(value1 == value2);
      }

      public override int GetHashCode() {
        Int32 hash = m_uiPortIndex.GetHashCode();
        hash = ((hash << 2) | (hash >> (32-2))) + m_bPlugged.GetHashCode();
        return hash;
      }

      public override string ToString() {
        // Example: port 2 with m_bPlugged false prints "Video in Id = [2], Cable was detached",
        // and true prints "Attached" with a capital A.
        return $"Video in Id = [{m_uiPortIndex}], Cable was {(m_bPlugged ? "Attached" : "detached")}";
      }
    }  // Xmsl_VinCableDetectedEvent


    /// <summary>
    /// Same shape and rules as the video-input cable event, for analog audio output ports.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct Xmsl_AnalogAoutCableDetectedEvent
    {
      public UInt32 m_uiPortIndex;
      [MarshalAs(UnmanagedType.Bool)]
      public bool m_bPlugged;


      public override bool Equals(Object obj) {
        if (obj is null) return false;
        if (GetType() != obj.GetType()) return false;

        Xmsl_AnalogAoutCableDetectedEvent other = (Xmsl_AnalogAoutCableDetectedEvent) obj;

        return m_uiPortIndex == other.m_uiPortIndex &&
          m_bPlugged == other.m_bPlugged;
      }

      public static bool operator ==(Xmsl_AnalogAoutCableDetectedEvent value1, Xmsl_AnalogAoutCableDetectedEvent value2) {
        return value1.Equals(value2);
      }
      public static bool operator !=(Xmsl_AnalogAoutCableDetectedEvent value1, Xmsl_AnalogAoutCableDetectedEvent value2) {
        return !(value1 == value2);
      }

      public override int GetHashCode() {
        Int32 hash = m_uiPortIndex.GetHashCode();
        hash = ((hash << 2) | (hash >> (32-2))) + m_bPlugged.GetHashCode();
        return hash;
      }

      public override string ToString() {
        // Here both words are lowercase, so port 0 unplugged prints "Audio out Id = [0], Cable was
        // detached".
        return $"Audio out Id = [{m_uiPortIndex}], Cable was {(m_bPlugged ? "attached" : "detached")}";
      }
    }  // Xmsl_AnalogAoutCableDetectedEvent


    /// <summary>
    /// Holds only an active-parameter mask. [Serializable] lets the runtime serializers handle it,
    /// and equality and hashing use the whole enum value rather than individual bits.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct Xmsl_ExternalParamEx
    {
      public ExternalParamEx m_uiActiveParams;


      public override bool Equals(Object obj) {
        if (obj is null) return false;
        if (GetType() != obj.GetType()) return false;

        Xmsl_ExternalParamEx other = (Xmsl_ExternalParamEx) obj;

        return m_uiActiveParams == other.m_uiActiveParams;
      }

      public static bool operator ==(Xmsl_ExternalParamEx value1, Xmsl_ExternalParamEx value2) {
        return value1.Equals(value2);
      }
      public static bool operator !=(Xmsl_ExternalParamEx value1, Xmsl_ExternalParamEx value2) {
        return !(value1 == value2);
      }

      public override int GetHashCode() {
        return m_uiActiveParams.GetHashCode();
      }

      public override string ToString() {
        return $"External parameter Active parameters = {m_uiActiveParams}";
      }
    }  // Xmsl_ExternalParamEx


    /// <summary>
    /// Pairs a module type with the parameter mask struct, which is marshaled inline after the
    /// type.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct Xmsl_ExternalParamExTyped
    {
      public Xmsl_ModuleType m_eType;
      public Xmsl_ExternalParamEx m_oExternalParamEx;


      public override bool Equals(Object obj) {
        if (obj is null) return false;
        if (GetType() != obj.GetType()) return false;

        Xmsl_ExternalParamExTyped other = (Xmsl_ExternalParamExTyped) obj;

        // The == on m_oExternalParamEx is that struct's operator, so the inner mask is compared as
        // a whole enum value.
        return m_eType == other.m_eType &&
          m_oExternalParamEx == other.m_oExternalParamEx;
      }

      public static bool operator ==(Xmsl_ExternalParamExTyped value1, Xmsl_ExternalParamExTyped value2) {
        return value1.Equals(value2);
      }
      public static bool operator !=(Xmsl_ExternalParamExTyped value1, Xmsl_ExternalParamExTyped value2) {
        return !(value1 == value2);
      }

      /// <summary>
      /// Hashes the inner struct first and the type second, the reverse of field order, but still
      /// covers every field Equals checks.
      /// </summary>
      public override int GetHashCode() {
        Int32 hash = m_oExternalParamEx.GetHashCode();
        hash = (hash << 2) | (hash >> (32-2));
        hash += m_eType.GetHashCode();
        return hash;
      }

      public override string ToString() {
        return $"External parameter type Type = {m_eType} External paramerter = {m_oExternalParamEx}";
      }
    }  // Xmsl_ExternalParamExTyped


    /// <summary>
    /// Carries two native pointers plus a frame size and a pitch value. The pointers are stored as
    /// raw IntPtr addresses, and nothing in this struct frees what they point to.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct Xmsl_BufferDirectAccess
    {
      public IntPtr m_pvUserDataCb; 
      public IntPtr m_puiFrameBuffer;
      public Xmsl_Size m_oFrameSize;
      public UInt32 m_uiBufferPitchBytes;


      public override bool Equals(Object obj) {
        if (obj is null) return false;
        if (GetType() != obj.GetType()) return false;

        Xmsl_BufferDirectAccess other = (Xmsl_BufferDirectAccess) obj;

        // Pointers compare by address, so two values with identical size and pitch but different
        // buffers are unequal.
        return m_oFrameSize == other.m_oFrameSize &&
          m_puiFrameBuffer == other.m_puiFrameBuffer &&
          m_pvUserDataCb == other.m_pvUserDataCb &&
          m_uiBufferPitchBytes == other.m_uiBufferPitchBytes;
      }

      public static bool operator ==(Xmsl_BufferDirectAccess value1, Xmsl_BufferDirectAccess value2) {
        return value1.Equals(value2);
      }
      public static bool operator !=(Xmsl_BufferDirectAccess value1, Xmsl_BufferDirectAccess value2) {
        return !(value1 == value2);
      }

      /// <summary>
      /// Only frame size and pitch feed the hash, so values that differ only in their pointers
      /// share a hash. Equal values still always hash alike, since equality needs size and pitch to
      /// match too.
      /// </summary>
      public override int GetHashCode() {
        Int32 hash = m_oFrameSize.GetHashCode();
        hash = ((hash << 2) | (hash >> (32-2))) + m_uiBufferPitchBytes.GetHashCode();

        return hash;
      }

      public override string ToString() {
        // Leaves out both pointers and prints the pitch without a label after the frame size text.
        return $"BufferDirectAccess FrameSize = {m_oFrameSize} {m_uiBufferPitchBytes}";
      }
    }  // Xmsl_BufferDirectAccess


    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct Xmsl_FloatRect
    {
      public float m_fLeft;
      public float m_fTop;
      public float m_fRight;
      public float m_fBottom;

      public override bool Equals(Object obj) {
        if (obj is null) return false;
        if (GetType() != obj.GetType()) return false;

        Xmsl_FloatRect other = (Xmsl_FloatRect) obj;

        // Uses float ==, so a NaN coordinate makes a value unequal even to an exact copy of
        // itself.
        return m_fLeft == other.m_fLeft &&
          m_fTop == other.m_fTop &&
          m_fRight == other.m_fRight &&
          m_fBottom == other.m_fBottom;
      }

      public static bool operator ==(Xmsl_FloatRect value1, Xmsl_FloatRect value2) {
        return value1.Equals(value2);
      }
      public static bool operator !=(Xmsl_FloatRect value1, Xmsl_FloatRect value2) {
        return !(value1 == value2);
      }

      public override int GetHashCode() {
        Int32 hash = m_fLeft.GetHashCode();
        hash = ((hash << 2) | (hash >> (32-2))) + m_fTop.GetHashCode();
        hash = ((hash << 2) | (hash >> (32-2))) + m_fRight.GetHashCode();
        hash = ((hash << 2) | (hash >> (32-2))) + m_fBottom.GetHashCode();
        return hash;
      }

      public override string ToString() {
        // N2 prints each coordinate with two decimals and group separators for the current
        // culture; 1234.5 shows as 1,234.50 under en-US, prefixed by the field name from nameof.
        return $"{nameof(m_fLeft)}={m_fLeft:N2}, " +
          $"{nameof(m_fTop)}={m_fTop:N2}, " +
          $"{nameof(m_fRight)}={m_fRight:N2}, " +
          $"{nameof(m_fBottom)}={m_fBottom:N2}";
      }

    };  // Xmsl_FloatRect


    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct Xmsl_SelectUsbFocusEvent
    {
      /// <summary>
      /// ByValTStr embeds the string as a fixed inline buffer of 64 characters, which
      /// CharSet.Unicode makes UTF-16 characters, rather than marshaling a pointer.
      /// </summary>
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
      public string szServerIpAddr;

      public override bool Equals(Object obj) {
        if (obj is null) return false;
        if (GetType() != obj.GetType()) return false;

        Xmsl_SelectUsbFocusEvent other = (Xmsl_SelectUsbFocusEvent) obj;

        // String == is ordinal and case-sensitive, and two null fields compare equal.
        return szServerIpAddr == other.szServerIpAddr;
      }

      public static bool operator ==(Xmsl_SelectUsbFocusEvent value1, Xmsl_SelectUsbFocusEvent value2) {
        return value1.Equals(value2);
      }
      public static bool operator !=(Xmsl_SelectUsbFocusEvent value1, Xmsl_SelectUsbFocusEvent value2) {
        return !(value1 == value2);
      }

      public override int GetHashCode() {
        // A null string, as in a default-constructed value, hashes to 0, matching Equals where
        // null equals only null.
        return szServerIpAddr?.GetHashCode() ?? 0;
      }

      public override string ToString() {
        // Prints "(null)" so a missing address stays distinguishable from an empty one.
        return "szServerIpAddr=" + (szServerIpAddr ?? "(null)");
      }
    };  // Xmsl_SelectUsbFocusEvent


    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct Xmsl_ReceiveUsbHotkeyEvent
    {
      /// <summary>
      /// Compared, hashed and printed as a plain unsigned number.
      /// </summary>
      public UInt32 m_uiHotkey;

      public override bool Equals(Object obj) {
        if (obj is null) return false;
        if (GetType() != obj.GetType()) return false;

        Xmsl_ReceiveUsbHotkeyEvent other = (Xmsl_ReceiveUsbHotkeyEvent) obj;

        return m_uiHotkey == other.m_uiHotkey;
      }

      public static bool operator ==(Xmsl_ReceiveUsbHotkeyEvent value1, Xmsl_ReceiveUsbHotkeyEvent value2) {
        return value1.Equals(value2);
      }
      public static bool operator !=(Xmsl_ReceiveUsbHotkeyEvent value1, Xmsl_ReceiveUsbHotkeyEvent value2) {
        return !(value1 == value2);
      }

      public override int GetHashCode() {
        return m_uiHotkey.GetHashCode();
      }

      public override string ToString() {
        return $"{nameof(m_uiHotkey)}={m_uiHotkey}";
      }
    };  // Xmsl_ReceiveUsbHotkeyEvent


    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct Xmsl_UsbHostConnectedEvent
    {
      /// <summary>
      /// Marshals as a 4-byte BOOL; the struct's whole identity is this single flag.
      /// </summary>
      [MarshalAs(UnmanagedType.Bool)]
      public bool m_bConnected;

      public override bool Equals(Object obj) {
        if (obj is null) return false;
        if (GetType() != obj.GetType()) return false;

        Xmsl_UsbHostConnectedEvent other = (Xmsl_UsbHostConnectedEvent) obj;

        return m_bConnected == other.m_bConnected;
      }

      public static bool operator ==(Xmsl_UsbHostConnectedEvent value1, Xmsl_UsbHostConnectedEvent value2) {
        return value1.Equals(value2);
      }
      public static bool operator !=(Xmsl_UsbHostConnectedEvent value1, Xmsl_UsbHostConnectedEvent value2) {
        return !(value1 == value2);
      }

      public override int GetHashCode() {
        return m_bConnected.GetHashCode();
      }

      public override string ToString() {
        return $"{nameof(m_bConnected)}={m_bConnected}";
      }
    };  // Xmsl_UsbHostConnectedEvent


    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct Xmsl_UsbDigitizerTouchedEvent
    {
      /// <summary>
      /// A 32-character inline buffer, half the size of the address fields elsewhere in this file.
      /// </summary>
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
      public string m_szBusId;

      public override bool Equals(Object obj) {
        if (obj is null) return false;
        if (GetType() != obj.GetType()) return false;

        Xmsl_UsbDigitizerTouchedEvent other = (Xmsl_UsbDigitizerTouchedEvent) obj;

        return m_szBusId == other.m_szBusId;
      }

      public static bool operator ==(Xmsl_UsbDigitizerTouchedEvent value1, Xmsl_UsbDigitizerTouchedEvent value2) {
        return value1.Equals(value2);
      }
      public static bool operator !=(Xmsl_UsbDigitizerTouchedEvent value1, Xmsl_UsbDigitizerTouchedEvent value2) {
        return !(value1 == value2);
      }

      public override int GetHashCode() {
        return m_szBusId?.GetHashCode() ?? 0;
      }

      public override string ToString() {
        // A null m_szBusId concatenates as nothing, so the output is then just "m_szBusId=".
        return $"{nameof(m_szBusId)}=" + m_szBusId;
      }
    };  // Xmsl_UsbDigitizerTouchedEvent


    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public partial struct Xmsl_TooManyUsbDevicesEvent
    {
      /// <summary>
      /// Two inline strings of 64 and then 32 characters, marshaled in this order one after the
      /// other.
      /// </summary>
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
      public string m_szRxIpAddress;
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
      public string m_szBusId;

      public override bool Equals(Object obj) {
        if (obj is null) return false;
        if (GetType() != obj.GetType()) return false;

        Xmsl_TooManyUsbDevicesEvent other = (Xmsl_TooManyUsbDevicesEvent) obj;

        // Both strings must match ordinally, and a null field equals only null.
        return m_szRxIpAddress == other.m_szRxIpAddress &&
               m_szBusId == other.m_szBusId;
      }

      /// <summary>
      /// These operators box their operands and route through Equals(Object), like the other event
      /// structs here.
      /// </summary>
      public static bool operator ==(Xmsl_TooManyUsbDevicesEvent value1, Xmsl_TooManyUsbDevicesEvent value2) {
        return value1.Equals(value2);
      }
      public static bool operator !=(Xmsl_TooManyUsbDevicesEvent value1, Xmsl_TooManyUsbDevicesEvent value2) {
        return !(value1 == value2);
      }
    };  // Xmsl_TooManyUsbDevicesEvent
  }
}
