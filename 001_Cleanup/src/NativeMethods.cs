/*
 * P/Invoke declarations with no logic of their own. A caller can register a named message, walk
 * the top-level windows, match each window to its process id, and post the message to it.
 */
using System;
using System.Runtime.InteropServices;

namespace Cleanup
{
    /// <summary>
    /// The user32 and shell32 calls that find and signal the running CleanUp window.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Callback for EnumWindows. Returning false stops the enumeration early, and returning
        /// true moves on to the next window.
        /// </summary>
        internal delegate bool EnumWindowsProc(IntPtr hwnd, int lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint RegisterWindowMessage(string lpString);

        /// <summary>
        /// PreserveSig = false turns a failing HRESULT into a thrown exception rather than a return
        /// value.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
        internal static extern void SetCurrentProcessExplicitAppUserModelID(string appID);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, int lParam);

        [DllImport("user32.dll")]
        internal static extern uint GetWindowThreadProcessId(IntPtr hWnd, out int lpdwProcessId);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);
    }
}
