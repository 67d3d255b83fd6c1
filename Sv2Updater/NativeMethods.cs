using System;
using System.Runtime.InteropServices;

namespace Sv2Updater
{
    /// <summary>
    /// Win32 calls that tune the progress bars. Off Windows (Mono) no native control takes these
    /// messages, so they are not sent.
    /// </summary>
    internal static class NativeMethods
    {
        private static readonly bool IsWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;

        [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessageWin32(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("uxtheme.dll", EntryPoint = "SetWindowTheme", CharSet = CharSet.Unicode)]
        private static extern int SetWindowThemeWin32(IntPtr hWnd, string pszSubAppName, string pszSubIdList);

        public static IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            return IsWindows ? SendMessageWin32(hWnd, msg, wParam, lParam) : IntPtr.Zero;
        }

        public static int SetWindowTheme(IntPtr hWnd, string pszSubAppName, string pszSubIdList)
        {
            return IsWindows ? SetWindowThemeWin32(hWnd, pszSubAppName, pszSubIdList) : 0;
        }
    }
}
