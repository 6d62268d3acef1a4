/*
 * Declares user32.dll functions through P/Invoke for finding windows, reading their geometry and
 * titles, posting messages, reparenting and changing styles, and builds a few helpers on top of
 * them. GetChildWindows gathers handles through an enumeration callback, GetWindowTitleText sizes
 * its buffer from the title length, FixFlicker adds one style bit, and the control helpers act on
 * a Windows Forms control's handle. RECT and POINT mirror the Win32 structs, so their fields must
 * keep their sequential order for marshalling to work.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace AlraDex.MT4.Common
{
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        /// <summary>
        /// Right and Bottom are exclusive edges, so a rect from Left 10 to Right 110 is 100 pixels
        /// wide.
        /// </summary>
        public int Width => Right - Left;
        public int Height => Bottom - Top;
    }

    /// <summary>
    /// The user32.dll calls that find, size and embed into the terminal's windows.
    /// </summary>
    public static class WindowsApiService
    {
        /// <summary>
        /// Index passed to GetWindowLong and SetWindowLong to reach a window's style bits.
        /// </summary>
        private const int GWL_STYLE = -16;
        /// <summary>
        /// Style bit that leaves the area covered by child windows out of the parent's painting.
        /// </summary>
        private const int WS_CLIPCHILDREN = 0x02000000;

        public enum GetAncestorFlags
        {
            GetParent = 1,
            GetRoot = 2,
        }

        public enum GetWindow_Cmd
        {
            GW_CHILD = 5,
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int X;
            public int Y;
        }

        /// <summary>
        /// The callback returns true to keep enumerating; returning false ends EnumChildWindows
        /// early.
        /// </summary>
        private delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern IntPtr GetAncestor(IntPtr hWnd, GetAncestorFlags flags);

        [DllImport("user32.dll")]
        public static extern IntPtr FindWindowEx(IntPtr parentHandle, IntPtr childAfter, string className, string windowTitle);

        [DllImport("user32.dll")]
        public static extern IntPtr GetWindow(IntPtr hWnd, int uCmd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CloseWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern uint RegisterWindowMessage(string message);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool PostMessage(IntPtr hWnd, uint msg, int wParam, int lParam);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetWindowRect(IntPtr hWnd, out RECT rect);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetCursorPos(out POINT point);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ScreenToClient(IntPtr hWnd, ref POINT point);

        [DllImport("user32.dll")]
        private static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool EnumChildWindows(IntPtr hWndParent, EnumWindowsProc callback, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern int GetWindowTextLength(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern int GetWindowText(IntPtr hWnd, StringBuilder text, int maxCount);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int index);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int index, int newLong);

        /// <summary>
        /// Every descendant of the parent, depth first.
        /// </summary>
        public static List<IntPtr> GetChildWindows(IntPtr parent)
        {
            var handles = new List<IntPtr>();
            // Always returns true, so the enumeration runs through every descendant.
            EnumWindowsProc callback = (hWnd, lParam) =>
            {
                handles.Add(hWnd);
                return true;
            };
            EnumChildWindows(parent, callback, IntPtr.Zero);
            // Keeps the delegate reachable until the native call returns, because the function
            // pointer handed to user32 does not by itself stop the delegate being collected.
            GC.KeepAlive(callback);
            return handles;
        }

        public static string GetWindowTitleText(IntPtr hWnd)
        {
            var length = GetWindowTextLength(hWnd);
            // GetWindowTextLength does not count the terminating null, so a 12-character title
            // needs a capacity of 13 for GetWindowText to copy all of it.
            var text = new StringBuilder(length + 1);
            GetWindowText(hWnd, text, text.Capacity);
            return text.ToString();
        }

        /// <summary>
        /// Clips the host's painting to the area outside its child windows, so the chart no longer
        /// draws over the controls put into it.
        /// </summary>
        public static void FixFlicker(IntPtr hostFrame)
        {
            // Read-modify-write keeps the existing style bits; OR-ing the flag into a window that
            // already has it changes nothing.
            SetWindowLong(hostFrame, GWL_STYLE, GetWindowLong(hostFrame, GWL_STYLE) | WS_CLIPCHILDREN);
        }

        public static void SetControlWindowFrame(Control control, IntPtr hostFrame)
        {
            // Reading control.Handle creates the control's window if it does not exist yet, so it
            // can be reparented before it is shown.
            SetParent(control.Handle, hostFrame);
        }

        public static bool IsControlVisibleToUser(Control control)
        {
            // IsHandleCreated is checked first so that reading Handle does not create a window for
            // a control that was never shown.
            return control.IsHandleCreated && IsWindowVisible(control.Handle);
        }
    }
}
