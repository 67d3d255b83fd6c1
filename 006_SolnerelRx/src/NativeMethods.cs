/*
 * Declares the P/Invoke entry points of the native "libusbiprx" receiver library, all with the
 * Cdecl convention. rx_Create hands back an opaque handle through its out parameter. Every other
 * entry point, and the event callback, takes that handle as its first argument, and rx_Destroy is
 * the call that releases it. Strings are marshalled as null-terminated ANSI text. Text results are
 * written into caller-supplied StringBuilder buffers.
 */
using Solnerel.Types;
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Solnerel.Rx
{
	class NativeMethods
	{
		/// <summary>
		/// The handle arrives through phRx. The two options are plain Int32 values, and the ErrCode
		/// result names only -1 (fail) and 0 (success).
		/// </summary>
		[DllImport ( "libusbiprx", CallingConvention = CallingConvention.Cdecl)]
		public static extern ErrCode rx_Create (out IntPtr phRx, Int32 iEncrypt, Int32 iPointToPoint);

		/// <summary>
		/// The delegate is marshalled as a native function pointer. The caller must keep the
		/// delegate instance referenced for as long as the library may invoke it, or the garbage
		/// collector can reclaim it.
		/// </summary>
		[DllImport ( "libusbiprx", CallingConvention = CallingConvention.Cdecl)]
		public static extern ErrCode rx_Init (IntPtr hRx, rx_EventCallback fCallback, IntPtr pPrivate);

		[DllImport ( "libusbiprx", CallingConvention = CallingConvention.Cdecl)]
		public static extern void rx_Destroy (IntPtr hRx);

		[DllImport ( "libusbiprx", CallingConvention = CallingConvention.Cdecl)]
		public static extern void rx_AllowedTxIP (IntPtr hRx, [MarshalAs(UnmanagedType.LPStr)] string szTxIP);

		/// <summary>
		/// This overload accepts a raw pointer, such as IntPtr.Zero, where the string overload
		/// would pass text.
		/// </summary>
		[DllImport ( "libusbiprx", CallingConvention = CallingConvention.Cdecl)]
		public static extern void rx_AllowedTxIP (IntPtr hRx, IntPtr none);

		/// <summary>
		/// The native side receives only a pointer to pucContentKey, so uiSize must give its
		/// length.
		/// </summary>
		[DllImport ( "libusbiprx", CallingConvention = CallingConvention.Cdecl)]
		public static extern ErrCode rx_SetContentKey (IntPtr hRx, Byte[] pucContentKey, Int32 uiSize,
			[MarshalAs(UnmanagedType.LPStr)] string szTxIP);

		/// <summary>
		/// Each element is a packed hotkey code as built by NativeConverters.ToNative. uiSize gives
		/// the element count, which the pointer alone cannot convey.
		/// </summary>
		[DllImport ( "libusbiprx", CallingConvention = CallingConvention.Cdecl)]
		public static extern ErrCode rx_SetHotkeys (IntPtr hRx, uint[] puiHotkeys, Int32 uiSize);

		[DllImport ( "libusbiprx", CallingConvention = CallingConvention.Cdecl)]
		public static extern ErrCode rx_ShareDevice (IntPtr hRx, [MarshalAs(UnmanagedType.LPStr)] string szBusId);

		[DllImport ( "libusbiprx", CallingConvention = CallingConvention.Cdecl)]
		public static extern void rx_UnshareDevice (IntPtr hRx, [MarshalAs(UnmanagedType.LPStr)] string szBusId);

		[DllImport ( "libusbiprx", CallingConvention = CallingConvention.Cdecl)]
		public static extern ErrCode rx_SelectTx (IntPtr hRx, [MarshalAs(UnmanagedType.LPStr)] string szTxIP);

		/// <summary>
		/// This is the raw-pointer twin of the string overload above, for passing IntPtr.Zero.
		/// </summary>
		[DllImport ( "libusbiprx", CallingConvention = CallingConvention.Cdecl)]
		public static extern ErrCode rx_SelectTx (IntPtr hRx, IntPtr szTxIP);

		[DllImport ( "libusbiprx", CallingConvention = CallingConvention.Cdecl)]
		public static extern USBDeviceType rx_GetDeviceType (IntPtr hRx, [MarshalAs(UnmanagedType.LPStr)] string szBusId);

		[DllImport ( "libusbiprx", CallingConvention = CallingConvention.Cdecl)]
		public static extern ErrCode rx_IsDeviceConnected (IntPtr hRx, [MarshalAs(UnmanagedType.LPStr)] string szBusId);

		[DllImport ( "libusbiprx", CallingConvention = CallingConvention.Cdecl)]
		public static extern UInt32 rx_GetDeviceID (IntPtr hRx, [MarshalAs(UnmanagedType.LPStr)] string szBusId);

		/// <summary>
		/// The StringBuilder serves as the output buffer. Its capacity should be at least uiSize so
		/// that native writes stay inside it.
		/// </summary>
		[DllImport ( "libusbiprx", CallingConvention = CallingConvention.Cdecl)]
		public static extern UInt32 rx_GetVendorName (IntPtr hRx,
			[MarshalAs(UnmanagedType.LPStr)] string szBusId, 
			UInt32 uiSize,
			[MarshalAs(UnmanagedType.LPStr)] StringBuilder szVendor);

		[DllImport ( "libusbiprx", CallingConvention = CallingConvention.Cdecl)]
		public static extern UInt32 rx_GetProductName (IntPtr hRx,
			[MarshalAs(UnmanagedType.LPStr)] string szBusId, 
			UInt32 uiSize,
			[MarshalAs(UnmanagedType.LPStr)] StringBuilder szProduct);

		[DllImport ( "libusbiprx", CallingConvention = CallingConvention.Cdecl)]
		public static extern UInt32 rx_GetSerialNumber (IntPtr hRx,
			[MarshalAs(UnmanagedType.LPStr)] string szBusId, 
			UInt32 uiSize,
			[MarshalAs(UnmanagedType.LPStr)] StringBuilder szSerial);

		[DllImport ( "libusbiprx", CallingConvention = CallingConvention.Cdecl)]
		public static extern USBDeviceClass rx_GetClass (IntPtr hRx, [MarshalAs(UnmanagedType.LPStr)] string szBusId);


		/// <summary>
		/// A C# enum can hold any int, so values other than these two can still come back unnamed.
		/// </summary>
		public enum ErrCode : int
		{
			ErrCode_Fail = -1,
			ErrCode_Success = 0,
		}

		/// <summary>
		/// These codes arrive as uEvent in rx_EventCallback. They run without gaps from 0x00 to
		/// 0x0d.
		/// </summary>
		public enum RxEvents : int
		{
			RxEvent_Start           =  0x00,
			RxEvent_StartError      =  0x01,
			RxEvent_Stop            =  0x02,
			RxEvent_AddDevice       =  0x03,
			RxEvent_RemoveDevice    =  0x04,
			RxEvent_HotkeyEvent     =  0x05,

			RxEvent_AddDeviceUnbinded =  0x06,
			RxEvent_BindDevice      =  0x07,
			RxEvent_UnbindDevice    =  0x08,
			RxEvent_TxShareMouse    =  0x09,
			RxEvent_TxUnshareMouse  =  0x0a,
			RxEvent_TxShareKeyboard =  0x0b,
			RxEvent_TxUnshareKeyboard = 0x0c,

			RxEvent_StillAlive		= 0x0d
		}

		/// <summary>
		/// The Cdecl attribute matches the DllImport convention. What pValue points to is not fixed
		/// by this signature.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate ErrCode rx_EventCallback (IntPtr hRx, IntPtr pPrivate, RxEvents uEvent, IntPtr pValue);
	}
}
