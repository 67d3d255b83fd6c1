/*
 * Declares the P/Invoke entry points of the native hardware library. All use the Cdecl convention
 * and are grouped by area. Most calls report a LowLevelReturnCode; the Liberatus and LBoard calls
 * return LStatus. Module creation, linking and parameter updates take a pointer whose structure
 * varies, so generic wrappers marshal any struct through WithNativeStructure into native memory
 * and copy it back. Strings go out as ANSI except drawing text, which is UTF-8. Boolean values use
 * the 4-byte Bool form.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Solnerel.Types;

namespace Solnerel.Device
{
    /// <summary>
    /// Entry points of the hardware library (libxmsl: XMSL sessions and modules, the Liberatus board
    /// calls, the XtoEdid helpers and the USB over IP driver).
    /// Session and device handles are pointers; module handles are 64-bit values.
    /// </summary>
    public partial class NativeMethods
    {
        /// <summary>
        /// A bare name; the runtime adds the platform's prefix and extension when it probes for the
        /// library.
        /// </summary>
        private const string XmslLibrary = "libxmsl";

        #region Library, board and session

        /// <summary>
        /// The version structure is returned by value.
        /// </summary>
        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern Xmsl_Version Xmsl_GetVersion();

        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern ulong Xmsl_GetMonotonicTimeUsec();

        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint Xmsl_GetDeviceCount();

        /// <summary>
        /// Because the structure is passed by ref, it is copied in and back out, so the caller
        /// passes an initialized struct.
        /// </summary>
        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_GetDeviceInfo(uint uiDeviceIndex, ref Xmsl_DeviceInfo poDeviceInfo);

        /// <summary>
        /// The temperature comes back through the out parameter; check the return code before using
        /// it.
        /// </summary>
        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_GetDeviceTemperature(uint uiDeviceIndex, uint uiThermometerId, out uint puiTemperature);

        /// <summary>
        /// The bool is sent as a 4-byte value.
        /// </summary>
        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern void Xmsl_SetMsgLogOptions(uint uiLogLevel, [MarshalAs(UnmanagedType.Bool)] bool bLogToFile);

        /// <summary>
        /// The session handle comes back through phSession. The callback delegate is turned into a
        /// native function pointer. The caller must keep the delegate referenced for as long as the
        /// library may call it, or the garbage collector can reclaim it.
        /// </summary>
        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_CreateSession(out IntPtr phSession, uint uiDeviceIndex, Xmsl_EventNotifyCb pfnEventNotify, IntPtr pvUserData);

        /// <summary>
        /// Takes the handle that Xmsl_CreateSession returned.
        /// </summary>
        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_DestroySession(IntPtr hSession);

        /// <summary>
        /// The 4-byte native result is converted back into a bool.
        /// </summary>
        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool Xmsl_IsHdcpCapable(IntPtr hSession);

        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool Xmsl_IsHdcpEnabled(IntPtr hSession);

        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_GetIoInfo(IntPtr hSession, uint uiPortIndex, ref Xmsl_IoInfo poIoInfo);

        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_GetAudioVolume(IntPtr hSession, [MarshalAs(UnmanagedType.Bool)] bool bInput, uint uiPortIndex, out Xmsl_AudioVolumeInfo poVolumeInfo);

        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_SetAudioVolume(IntPtr hSession, [MarshalAs(UnmanagedType.Bool)] bool bInput, uint uiPortIndex, uint uiVolume);

        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_MuteAudio(IntPtr hSession, [MarshalAs(UnmanagedType.Bool)] bool bInput, uint uiPortIndex, [MarshalAs(UnmanagedType.Bool)] bool bMute);

        /// <summary>
        /// The output id goes in by ref; the monitor information comes back through the out
        /// structure.
        /// </summary>
        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_GetMonitorInfo(IntPtr hSession, ref Xmsl_VoutId poVoutId, out Xmsl_MonitorInfo poMonitorInfo);

        /// <summary>
        /// The caller allocates the array, and uiEdidSize gives its length; for example, 128 bytes
        /// holds the base block that EdidParser reads. [Out] makes the marshaller copy the filled
        /// contents back into the managed array.
        /// </summary>
        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_GetMonitorEdid(IntPtr hSession, ref Xmsl_VoutId poVoutId, [MarshalAs(UnmanagedType.Bool)] bool bOverride, uint uiEdidSize, [MarshalAs(UnmanagedType.LPArray), Out] byte[] pauiEdid);

        /// <summary>
        /// The requested mode goes in by ref, and the nearest supported parameters come back
        /// through the out structure.
        /// </summary>
        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_GetNearestVideoParam(IntPtr hSession, ref Xmsl_VoutId poVoutId, ref Xmsl_VideoMode poVideoMode, out Xmsl_VideoParameters poVideoParameters);

        /// <summary>
        /// The transmitter address is passed as a null-terminated ANSI copy.
        /// </summary>
        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_SetKsvLink(IntPtr hSession, uint uiRxInputIndex, [MarshalAs(UnmanagedType.LPStr)] string szTxAddress, uint uiTxOutputIndex, [MarshalAs(UnmanagedType.Bool)] bool bLink);

        /// <summary>
        /// The server host is marshalled as ANSI, with the port as a separate number.
        /// </summary>
        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_SyncDeviceClockClient(IntPtr hSession, uint uiPortIndex, uint uiFlags, [MarshalAs(UnmanagedType.LPStr)] string szServerHost, uint uiServerPort);

        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_AddNetBondingArpTarget(IntPtr hSession, [MarshalAs(UnmanagedType.LPStr)] string szIpAddress);

        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_RemoveNetBondingArpTarget(IntPtr hSession, [MarshalAs(UnmanagedType.LPStr)] string szIpAddress);

        /// <summary>
        /// Returns LStatus instead of the LowLevelReturnCode used by the Xmsl calls.
        /// </summary>
        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LStatus Liberatus_Load();

        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LStatus Liberatus_UnLoad();

        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint Liberatus_GetDeviceCount();

        /// <summary>
        /// The IntPtr returned is the device handle that the LBoard custom calls take.
        /// </summary>
        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Liberatus_GetDevice(uint uiIndex);

        /// <summary>
        /// Several managed names bind to the one native LBoard_CustomCall through EntryPoint, and
        /// each fixes the structure types for one call id. In this get form the unused input is an
        /// IntPtr with its size, and the result comes back through poOut. uiOutSize gives that
        /// structure's size in bytes.
        /// </summary>
        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LBoard_CustomCall")]
        public static extern LStatus LBoard_CustomCall_GetWakeOnLanEnableState(IntPtr hDevice, LBoardCustomCallID eCallId, IntPtr pvIn, uint uiInSize, ref LBoard_CustomCall_WakeOnLanEnableState poOut, uint uiOutSize);

        /// <summary>
        /// The set form mirrors the get form: the structure goes in by ref and the unused output is
        /// an IntPtr.
        /// </summary>
        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LBoard_CustomCall")]
        public static extern LStatus LBoard_CustomCall_SetWakeOnLanEnableState(IntPtr hDevice, LBoardCustomCallID eCallId, ref LBoard_CustomCall_WakeOnLanEnableState poIn, uint uiInSize, IntPtr pvOut, uint uiOutSize);

        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LBoard_CustomCall")]
        public static extern LStatus LBoard_CustomCall_GetPowerDownButtonEnableState(IntPtr hDevice, LBoardCustomCallID eCallId, IntPtr pvIn, uint uiInSize, ref LBoard_CustomCall_PowerDownButtonEnableState poOut, uint uiOutSize);

        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LBoard_CustomCall")]
        public static extern LStatus LBoard_CustomCall_SetPowerDownButtonEnableState(IntPtr hDevice, LBoardCustomCallID eCallId, ref LBoard_CustomCall_PowerDownButtonEnableState poIn, uint uiInSize, IntPtr pvOut, uint uiOutSize);

        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LBoard_CustomCall")]
        public static extern LStatus LBoard_CustomCall_GetAutoRestartBehaviorState(IntPtr hDevice, LBoardCustomCallID eCallId, IntPtr pvIn, uint uiInSize, ref LBoard_CustomCall_AutoRestartBehaviorState poOut, uint uiOutSize);

        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LBoard_CustomCall")]
        public static extern LStatus LBoard_CustomCall_SetAutoRestartBehaviorState(IntPtr hDevice, LBoardCustomCallID eCallId, ref LBoard_CustomCall_AutoRestartBehaviorState poIn, uint uiInSize, IntPtr pvOut, uint uiOutSize);

        #endregion

        #region Modules

        /// <summary>
        /// The native function takes an untyped pointer; the public generic wrapper below supplies
        /// it.
        /// </summary>
        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl, EntryPoint = "Xmsl_CreateModule")]
        private static extern LowLevelReturnCode Xmsl_CreateModuleNative(IntPtr hSession, IntPtr poParam, out ulong phModule);

        /// <summary>Creates a module from any module parameter structure (its header tells the module type).</summary>
        public static LowLevelReturnCode Xmsl_CreateModule<T>(IntPtr hSession, ref T poParam, out ulong phModule) where T : struct
        {
            // A lambda cannot capture an out parameter, so the handle is caught in a local and
            // assigned afterwards.
            ulong module = 0;
            // The structure is copied to native memory and any changes the library makes are
            // copied back into poParam.
            var result = WithNativeStructure(ref poParam, p => Xmsl_CreateModuleNative(hSession, p, out module));
            phModule = module;
            return result;
        }

        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_DestroyModule(ulong hModule);

        /// <summary>
        /// The last argument is where the transition overload puts its native transition structure.
        /// </summary>
        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl, EntryPoint = "Xmsl_ConnectModule")]
        private static extern LowLevelReturnCode Xmsl_ConnectModuleNative(ulong hSource, ulong hDestination, uint uiPortIndex, IntPtr poLinkParam, IntPtr pvReserved);

        /// <summary>Links a source module to a destination module with any link parameter structure.</summary>
        public static LowLevelReturnCode Xmsl_ConnectModule<T>(ulong hSource, ulong hDestination, uint uiPortIndex, ref T poLinkParam, IntPtr pvReserved) where T : struct
        {
            // pvReserved is passed through unchanged; the overload below puts the transition
            // structure there.
            return WithNativeStructure(ref poLinkParam, p => Xmsl_ConnectModuleNative(hSource, hDestination, uiPortIndex, p, pvReserved));
        }

        /// <summary>Links two modules with the link parameters and the transition effects played when the link starts and stops.</summary>
        public static LowLevelReturnCode Xmsl_ConnectModule<T>(ulong hSource, ulong hDestination, uint uiPortIndex, ref T poLinkParam, ref Xmsl_TransitionParam poTransition) where T : struct
        {
            // A ref parameter cannot be captured by a lambda, so the link parameters travel
            // through a local. They are copied back afterwards, so whatever the library wrote
            // reaches the caller.
            T linkParam = poLinkParam;
            // The transition goes to native memory first, then the inner call marshals the link
            // parameters. Both native blocks exist while the library runs.
            var result = WithNativeStructure(ref poTransition, t => Xmsl_ConnectModule(hSource, hDestination, uiPortIndex, ref linkParam, t));
            poLinkParam = linkParam;
            return result;
        }

        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_DisconnectModule(ulong hSource, ulong hDestination, uint uiPortIndex);

        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl, EntryPoint = "Xmsl_SetModuleParamEx")]
        private static extern LowLevelReturnCode Xmsl_SetModuleParamExNative(ulong hModule, IntPtr poParamEx);

        /// <summary>Updates a module with any extended (typed) parameter structure.</summary>
        public static LowLevelReturnCode Xmsl_SetModuleParamEx<T>(ulong hModule, ref T poParamEx) where T : struct
        {
            // Works like Xmsl_CreateModule: the typed structure is marshalled to a pointer and
            // copied back after the call.
            return WithNativeStructure(ref poParamEx, p => Xmsl_SetModuleParamExNative(hModule, p));
        }

        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_StartSource(ulong hModule);

        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_StopSource(ulong hModule);

        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_PauseModule(ulong hModule, [MarshalAs(UnmanagedType.Bool)] bool bPause);

        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_GetModuleStats(ulong hModule, out Xmsl_ModuleStats poStats);

        /// <summary>
        /// Video and audio statistics come back as two separate out structures of the same type.
        /// </summary>
        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_GetModuleStatsEx(ulong hModule, out Xmsl_ModuleStatsEx poVideoStats, out Xmsl_ModuleStatsEx poAudioStats);

        /// <summary>
        /// Frame size, frame rate and pixel format each come back through their own out parameter.
        /// </summary>
        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_GetVideoFrameInfo(ulong hModule, out Xmsl_Size poFrameSize, out Xmsl_FrameRate poFrameRate, out Xmsl_PixelFormat pePixelFormat);

        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_GetAudioParameters(ulong hModule, out Xmsl_AudioParameters poAudioParameters);

        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_GetDisplayVideoParameters(ulong hModule, out Xmsl_VideoParameters poVideoParameters);

        /// <summary>
        /// Both content structures are copied in and back out, so they must be initialized before
        /// the call.
        /// </summary>
        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_GetNetClientContentInfo(ulong hModule, ref Xmsl_VideoContentInfo poVideoContentInfo, ref Xmsl_AudioContentInfo poAudioContentInfo);

        /// <summary>
        /// [In] copies the array to native memory only, so changes made natively are not copied
        /// back. uiCount tells the library how many entries to read.
        /// </summary>
        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_OverwriteInputParameter(ulong hModule, [In] Xmsl_InParamOverwrite[] paoParam, uint uiCount);

        /// <summary>
        /// Raw pointer and size: the caller owns the memory and keeps it valid for the call.
        /// </summary>
        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_SetUserInitData(ulong hModule, IntPtr pvUserData, uint uiSize);

        /// <summary>
        /// The path is sent as ANSI. bAppend and the format are passed through to the library as
        /// they are.
        /// </summary>
        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_WriteNextFrameToImageFile(ulong hModule, [MarshalAs(UnmanagedType.LPStr)] string szFilePath, Xmsl_ImageFileFormat eFormat, [MarshalAs(UnmanagedType.Bool)] bool bAppend);

        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_WriteNextFrameToPngFile(ulong hModule, [MarshalAs(UnmanagedType.LPStr)] string szFilePath);

        /// <summary>
        /// The count is returned directly rather than through a return code.
        /// </summary>
        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint Xmsl_GetWriteFrameWaitingCount(ulong hModule);

        #endregion

        #region Drawing

        /// <summary>
        /// The rectangle and colour are passed by ref, that is by address.
        /// </summary>
        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_DrawSolidRectangle(ulong hModule, ref Xmsl_Rect poRect, ref Xmsl_ArgbPixel poColor);

        /// <summary>
        /// The text is marshalled as UTF-8, unlike the ANSI paths and addresses elsewhere in the
        /// class.
        /// </summary>
        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_DrawText(ulong hModule, [MarshalAs(UnmanagedType.LPUTF8Str)] string szText, uint uiFontHeight, ref Xmsl_Pos poPosition, ref Xmsl_ArgbPixel poColor, ref Xmsl_Rect poClipRect, [MarshalAs(UnmanagedType.Bool)] bool bTransparency);

        /// <summary>
        /// Size, origin and advance each come back through their own out structure.
        /// </summary>
        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_GetTextSize(ulong hModule, [MarshalAs(UnmanagedType.LPUTF8Str)] string szText, uint uiFontHeight, out Xmsl_Size poSize, out Xmsl_Pos poOrigin, out Xmsl_Pos poAdvance);

        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_FlushDrawing(ulong hModule);

        /// <summary>
        /// Font faces are read one index at a time into the ref structure. The return code is the
        /// only result the managed side receives.
        /// </summary>
        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_EnumerateFontFaces(ulong hModule, uint uiIndex, ref Xmsl_FontFace poFontFace);

        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_SelectFontFace(ulong hModule, ref Xmsl_FontFace poFontFace);

        /// <summary>
        /// Needs no module handle: it takes just a path and an out size.
        /// </summary>
        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_GetPictureFileSize([MarshalAs(UnmanagedType.LPStr)] string szFilePath, out Xmsl_Size poSize);

        // A null rectangle is passed as IntPtr.Zero, so each combination of the three rectangles has its own form.
        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_DrawPictureFile(ulong hModule, [MarshalAs(UnmanagedType.LPStr)] string szFilePath, ref Xmsl_Rect poInRect, ref Xmsl_Rect poOutRect, ref Xmsl_Rect poClipRect, Xmsl_ScaleType eScaling, [MarshalAs(UnmanagedType.Bool)] bool bTransparency);

        /// <summary>
        /// Same call with no clip rectangle.
        /// </summary>
        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_DrawPictureFile(ulong hModule, [MarshalAs(UnmanagedType.LPStr)] string szFilePath, ref Xmsl_Rect poInRect, ref Xmsl_Rect poOutRect, IntPtr poClipRect, Xmsl_ScaleType eScaling, [MarshalAs(UnmanagedType.Bool)] bool bTransparency);

        /// <summary>
        /// Output rectangle omitted.
        /// </summary>
        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_DrawPictureFile(ulong hModule, [MarshalAs(UnmanagedType.LPStr)] string szFilePath, ref Xmsl_Rect poInRect, IntPtr poOutRect, ref Xmsl_Rect poClipRect, Xmsl_ScaleType eScaling, [MarshalAs(UnmanagedType.Bool)] bool bTransparency);

        /// <summary>
        /// Output and clip rectangles omitted.
        /// </summary>
        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_DrawPictureFile(ulong hModule, [MarshalAs(UnmanagedType.LPStr)] string szFilePath, ref Xmsl_Rect poInRect, IntPtr poOutRect, IntPtr poClipRect, Xmsl_ScaleType eScaling, [MarshalAs(UnmanagedType.Bool)] bool bTransparency);

        /// <summary>
        /// Input rectangle omitted.
        /// </summary>
        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_DrawPictureFile(ulong hModule, [MarshalAs(UnmanagedType.LPStr)] string szFilePath, IntPtr poInRect, ref Xmsl_Rect poOutRect, ref Xmsl_Rect poClipRect, Xmsl_ScaleType eScaling, [MarshalAs(UnmanagedType.Bool)] bool bTransparency);

        /// <summary>
        /// Input and clip rectangles omitted.
        /// </summary>
        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_DrawPictureFile(ulong hModule, [MarshalAs(UnmanagedType.LPStr)] string szFilePath, IntPtr poInRect, ref Xmsl_Rect poOutRect, IntPtr poClipRect, Xmsl_ScaleType eScaling, [MarshalAs(UnmanagedType.Bool)] bool bTransparency);

        /// <summary>
        /// Input and output rectangles omitted.
        /// </summary>
        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_DrawPictureFile(ulong hModule, [MarshalAs(UnmanagedType.LPStr)] string szFilePath, IntPtr poInRect, IntPtr poOutRect, ref Xmsl_Rect poClipRect, Xmsl_ScaleType eScaling, [MarshalAs(UnmanagedType.Bool)] bool bTransparency);

        /// <summary>
        /// All three rectangles omitted.
        /// </summary>
        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_DrawPictureFile(ulong hModule, [MarshalAs(UnmanagedType.LPStr)] string szFilePath, IntPtr poInRect, IntPtr poOutRect, IntPtr poClipRect, Xmsl_ScaleType eScaling, [MarshalAs(UnmanagedType.Bool)] bool bTransparency);

        #endregion

        #region EDID (XtoEdid)

        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern void XtoEdid_Load();

        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern void XtoEdid_Unload();

        /// <summary>
        /// The EDID data is passed by ref. bApply goes down as a 4-byte Bool, and the result comes
        /// back as a bool.
        /// </summary>
        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool XtoEdid_FilterAndApplyEdid(ref XtoEdid_EdidData poEdidData, [MarshalAs(UnmanagedType.Bool)] bool bApply);

        /// <summary>
        /// The bool passed by ref is marshalled as a 4-byte value in both directions, and the
        /// call's own bool result is separate.
        /// </summary>
        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool XtoEdid_IsAudioSupported(ref XtoEdid_EdidBuffer poEdidBuffer, [MarshalAs(UnmanagedType.Bool)] ref bool pbIsAudioPresent);

        /// <summary>
        /// The parameters to check go in by ref, and the adjusted parameters come back through the
        /// out structure.
        /// </summary>
        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool XtoEdid_ValidateVidParam(uint uiOutputIndex, ref LVideo_VidParam poVidParam, out LVideo_VidParam poValidVidParam);

        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern void XtoEdid_SetFrameDecimationOption([MarshalAs(UnmanagedType.Bool)] bool bEnable);

        #endregion

        #region USB over IP (receiver and transmitter sides)

        /// <summary>
        /// Returns a bool with no session handle, so it can be called before Xmsl_RxUsb_Enable.
        /// </summary>
        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool Xmsl_RxUsb_IsAvailable();

        /// <summary>
        /// As with session creation, the notification delegate must stay referenced while USB on
        /// the receiver side is enabled.
        /// </summary>
        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_RxUsb_Enable(IntPtr hSession, Xmsl_UsbDeviceNotifyCb pfnNotify, IntPtr pvUserData);

        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_RxUsb_Disable(IntPtr hSession);

        /// <summary>
        /// Passing bRegister as false uses the same call to unregister.
        /// </summary>
        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_RxUsb_RegisterTx(IntPtr hSession, [MarshalAs(UnmanagedType.LPStr)] string szTxIpAddr, [MarshalAs(UnmanagedType.Bool)] bool bRegister);

        /// <summary>
        /// [In] copies the hotkey array one way, and uiCount gives the number of entries.
        /// </summary>
        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_RxUsb_SetHotkeys(IntPtr hSession, [In] uint[] pauiHotkeys, uint uiCount);

        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_RxUsb_SetTxFocus(IntPtr hSession, [MarshalAs(UnmanagedType.LPStr)] string szTxIpAddr);

        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_RxUsb_EnableLocalFocus(IntPtr hSession, [MarshalAs(UnmanagedType.Bool)] bool bEnable);

        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_RxUsb_SetFocusLostCursorPos(IntPtr hSession, Xmsl_CursorPos eCursorPos);

        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_RxUsb_SetAutoFocus(IntPtr hSession, uint uiMouseLayoutId);

        /// <summary>
        /// The region goes in by ref, with float coordinates.
        /// </summary>
        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_RxUsb_SetMouseRegion(IntPtr hSession, uint uiMouseLayoutId, [MarshalAs(UnmanagedType.LPStr)] string szTxIpAddr, ref Xmsl_FloatRect poRegion);

        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_RxUsb_ClearMouseLayout(IntPtr hSession, uint uiMouseLayoutId);

        /// <summary>
        /// The size goes in by ref, next to the positioning value and the relative port.
        /// </summary>
        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_RxUsb_PositionateSource(IntPtr hSession, [MarshalAs(UnmanagedType.LPStr)] string szTxIpAddr, uint uiPort, Xmsl_Positioning ePosition, uint uiRelativePort, ref Xmsl_Size poSize);

        /// <summary>
        /// Both the bus id and the attach address are sent as ANSI strings.
        /// </summary>
        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_RxUsb_ExcludeUsbDeviceFromTx(IntPtr hSession, [MarshalAs(UnmanagedType.LPStr)] string szBusId, [MarshalAs(UnmanagedType.LPStr)] string szAttachAddr, [MarshalAs(UnmanagedType.Bool)] bool bExclude);

        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_RxUsb_SetUsbDeviceAttachRule(IntPtr hSession, USBDeviceAttachRule eRule, [MarshalAs(UnmanagedType.LPStr)] string szBusId, [MarshalAs(UnmanagedType.LPStr)] string szAttachAddr);

        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool Xmsl_TxUsb_IsAvailable();

        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_TxUsb_Enable(IntPtr hSession);

        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_TxUsb_Disable(IntPtr hSession);

        /// <summary>
        /// The receiver address and the network interface name are sent as ANSI; bRegister chooses
        /// register or unregister.
        /// </summary>
        [DllImport(XmslLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_TxUsb_RegisterRx(IntPtr hSession, [MarshalAs(UnmanagedType.LPStr)] string szRxIpAddr, [MarshalAs(UnmanagedType.LPStr)] string szNetInterface, [MarshalAs(UnmanagedType.Bool)] bool bRegister);

        #endregion

        /// <summary>
        /// Passes a copy of a parameter structure in native memory to <paramref name="call"/>, then copies
        /// back what the library wrote into it.
        /// </summary>
        private static LowLevelReturnCode WithNativeStructure<T>(ref T structure, Func<IntPtr, LowLevelReturnCode> call) where T : struct
        {
            // Allocates as many bytes as T's marshalled layout needs, which can differ from its
            // managed size.
            IntPtr pointer = Marshal.AllocHGlobal(Marshal.SizeOf<T>());
            try
            {
                // Passes false because the new block holds no earlier structure to free.
                Marshal.StructureToPtr(structure, pointer, false);
                LowLevelReturnCode result = call(pointer);
                // The copy back happens before the block is freed, so output fields written by the
                // library reach the caller.
                structure = Marshal.PtrToStructure<T>(pointer);
                // Frees memory that StructureToPtr allocated for reference fields such as strings
                // or arrays. For plain value fields there is nothing to free.
                Marshal.DestroyStructure<T>(pointer);
                return result;
            }
            finally
            {
                // The native block is freed even when the call throws.
                Marshal.FreeHGlobal(pointer);
            }
        }
    }
}
