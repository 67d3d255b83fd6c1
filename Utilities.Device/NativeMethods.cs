/*
 * Declares the native entry points this assembly calls: systemd's notify, start and stop of IP
 * change monitoring with a Cdecl callback, a device handle looked up by index, and board
 * information read through that handle into a struct the caller owns. Both structs are laid out
 * sequentially, so their fields map in declaration order onto the native layout.
 */
using System;
using System.Runtime.InteropServices;

namespace Utilities.Device
{
    /// <summary>
    /// Native calls of the hardware library used by this assembly: board information and the
    /// IP change notifications of the network interfaces; systemd's notification.
    /// </summary>
    internal static class NativeMethods
    {
        private const string LibraryName = "libxmsl";

        /// <summary>
        /// Native code holds this delegate after StartMonitoringIPChanges returns, so the delegate
        /// instance must stay referenced until StopMonitoringIPChanges, or the garbage collector
        /// can reclaim it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void OnIPChange(ref InterfaceChangeValue returnData);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        internal struct InterfaceChangeValue
        {
            public OperationType Operation;
            /// <summary>
            /// Marshalled as an inline ANSI buffer of 16 characters; the text is read up to its
            /// first null.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string InterfaceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 46)]
            public string IPAdress;
            public int eventMark;

            public override string ToString() => $"{Operation} {InterfaceName} {IPAdress} #{eventMark}";
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct LBoard_Info
        {
            public uint uiSize;
            public uint uiDecoderLimit;
            public uint uiEncoderLimit;

            /// <summary>
            /// Sets uiSize to the marshalled size, 12 bytes for three uints, so build the struct
            /// through this rather than with default.
            /// </summary>
            public static LBoard_Info Create() => new LBoard_Info { uiSize = (uint)Marshal.SizeOf<LBoard_Info>() };

            public override string ToString() => $"Decoder Limit = {uiDecoderLimit}, Encoder Limit = {uiEncoderLimit}";
        }

        /// <summary>
        /// systemd's service notification (watchdog keep-alive).
        /// </summary>
        [DllImport("libsystemd.so.0", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int sd_notify(int unset_environment, string state);

        [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int StartMonitoringIPChanges(OnIPChange callback);

        [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int StopMonitoringIPChanges();

        [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr Liberatus_GetDevice(uint deviceIndex);

        [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int LBoard_GetBoardInformation(IntPtr device, ref LBoard_Info boardInfo);
    }
}
