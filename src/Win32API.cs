/*
 * Wraps a few user32 calls. getMainProcessWindow finds a window by asking EnumWindows to visit
 * every top-level window and testing each one in a callback. The callback checks the window's
 * owning process id first and its title second. The other three imports are public, so callers use
 * them directly.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace RalvoNia
{
    /// <summary>
    /// The user32 calls that a second instance uses to hand its device and port to the running
    /// pop-up.
    /// </summary>
    public static class Win32API
    {
        private delegate bool EnumWindowsProc(IntPtr hwnd, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern bool EnumWindows(EnumWindowsProc callback, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hwnd, out int processId);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetWindowText(IntPtr hwnd, StringBuilder text, int maxCount);

        [DllImport("user32.dll")]
        public static extern bool PostMessage(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern IntPtr SetActiveWindow(IntPtr hwnd);

        [DllImport("user32.dll")]
        public static extern bool SetWindowPos(IntPtr hwnd, IntPtr hwndInsertAfter, int x, int y, int cx, int cy, uint flags);

        /// <summary>
        /// The handle of the process's top-level window whose title equals title, else
        /// IntPtr.Zero.
        /// </summary>
        public static IntPtr getMainProcessWindow(int processId, string title)
        {
            IntPtr found = IntPtr.Zero;
            // The anonymous delegate captures found and processId. EnumWindows runs it
            // synchronously, so found is already set when the call returns. Returning true moves
            // on to the next window, and returning false stops at the first match.
            EnumWindows(delegate (IntPtr hwnd, IntPtr lParam)
            {
                int windowProcessId;
                GetWindowThreadProcessId(hwnd, out windowProcessId);
                if (windowProcessId != processId)
                {
                    return true;
                }
                // GetWindowText counts the terminating NUL in the 256 capacity, so it keeps at
                // most 255 characters. A title argument longer than that can therefore never
                // match.
                StringBuilder text = new StringBuilder(256);
                GetWindowText(hwnd, text, text.Capacity);
                if (text.ToString() != title)
                {
                    return true;
                }
                found = hwnd;
                return false;
            }, IntPtr.Zero);
            return found;
        }
    }
}
