/*
 * Lists the desktop's visible, titled top-level windows through user32 calls, keyed by window
 * handle with each title as value. GetOpenWindows runs EnumWindows with an inline callback that
 * filters each window and reads its title into a new dictionary, so every call returns a fresh
 * snapshot.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

public static class OpenWindowGetter
{
    [DllImport("USER32.DLL")]
    static extern bool EnumWindows(EnumWindowsProc enumFunc, int lParam);

    [DllImport("USER32.DLL")]
    static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

    [DllImport("USER32.DLL")]
    static extern int GetWindowTextLength(IntPtr hWnd);

    [DllImport("USER32.DLL")]
    static extern bool IsWindowVisible(IntPtr hWnd);

    [DllImport("USER32.DLL")]
    static extern IntPtr GetShellWindow();

    private delegate bool EnumWindowsProc(IntPtr hWnd, int lParam);

    static public IDictionary<IntPtr, string> GetOpenWindows()
    {
        IntPtr shellWindow = GetShellWindow();
        Dictionary<IntPtr, string> windows = new Dictionary<IntPtr, string>();
        // Returning true keeps the enumeration going; the shell window and the hidden and
        // untitled windows are passed over.
        EnumWindows(delegate (IntPtr hWnd, int lParam) {
            if (hWnd == shellWindow) return true;
            if (!IsWindowVisible(hWnd)) return true;
            int length = GetWindowTextLength(hWnd);
            if (length == 0) return true;
            var sb = new StringBuilder(length);
            // The count passed is length + 1 to leave room for the terminating null; for a
            // 5-character title, 6 is passed and 5 characters come back.
            GetWindowText(hWnd, sb, length + 1);
            windows[hWnd] = sb.ToString();
            return true;
        }, 0);

        return windows;
    }
}
