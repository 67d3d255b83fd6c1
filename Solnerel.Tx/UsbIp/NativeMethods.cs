/*
 * Declares P/Invoke bindings to a native USB-over-IP transmitter library, all using the C calling
 * convention. tx_Create returns an opaque handle through its out parameter, and that handle is the
 * first argument of every other entry point. Managed code registers a callback through tx_Init,
 * and the native side calls it with the handle, the private pointer given at init, a TxEvents
 * value and an event pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace Solnerel.Tx.UsbIp
{
    internal class NativeMethods
    {
        /// <summary>
        /// Given without a file extension, so the runtime can add the platform's library suffix
        /// when it probes for the file.
        /// </summary>
        private const string LibName = "libusbiptx";

        public enum ErrCode
        {
            ErrCode_Fail = -1,
            ErrCode_Success = 0
        }

        /// <summary>
        /// Marshalled as a 32-bit integer, so the explicit values must match the event codes the
        /// native library sends.
        /// </summary>
        public enum TxEvents
        {
            TxEvent_Start = 0,
            TxEvent_StartError = 1,
            TxEvent_Stop = 2,
            TxEvent_HostConnected = 3,
            TxEvent_HostNotConnected = 4,
            TxEvent_MouseClosed = 5,
            TxEvent_KeyboardClosed = 6,
            TxEvent_StillAlive = 7,
            TxEvent_RemoveUsbDevice = 8
        }

        /// <summary>
        /// The delegate instance passed to tx_Init must stay referenced from managed code for as
        /// long as the native side may call it; otherwise the garbage collector can free it and
        /// leave the native code with a dangling function pointer.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate ErrCode tx_EventCallback(
            IntPtr hTx,
            IntPtr pPrivate,
            TxEvents uEvent,
            IntPtr pValue);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern ErrCode tx_Create(out IntPtr phTx, int iEncrypt);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern ErrCode tx_Init(
            IntPtr hTx,
            tx_EventCallback fCallback,
            IntPtr pPrivate);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void tx_Destroy(IntPtr hTx);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern ErrCode tx_LimitBulkBandwidth(IntPtr hTx, uint uiBulkBandwidthLimit);

        /// <summary>
        /// The array marshals as a bare pointer, so uiSize must carry its length; LPStr sends the
        /// IP as a null-terminated ANSI string.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern ErrCode tx_SetContentKey(
            IntPtr hTx,
            [MarshalAs(UnmanagedType.LPArray)] byte[] pucContentKey,
            int uiSize,
            [MarshalAs(UnmanagedType.LPStr)] string szTxIP);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern ErrCode tx_CreateVirtualMouse(IntPtr hTx, [MarshalAs(UnmanagedType.LPStr)] string szRxIP);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void tx_DestroyVirtualMouse(IntPtr hTx, [MarshalAs(UnmanagedType.LPStr)] string szRxIP);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern ErrCode tx_CreateVirtualKeyboard(
            IntPtr hTx,
            [MarshalAs(UnmanagedType.LPStr)] string szRxIP);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void tx_DestroyVirtualKeyboard(
            IntPtr hTx,
            [MarshalAs(UnmanagedType.LPStr)] string szRxIP);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern ErrCode tx_AttachDevice(
            IntPtr hTx,
            [MarshalAs(UnmanagedType.LPStr)] string szRxIP,
            [MarshalAs(UnmanagedType.LPStr)] string szRxBusId
        );

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void tx_DetachDevice(
            IntPtr hTx,
            [MarshalAs(UnmanagedType.LPStr)] string szRxIP,
            [MarshalAs(UnmanagedType.LPStr)] string szRxBusId
        );
    }
}
