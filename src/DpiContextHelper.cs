/*
 * Switches the calling thread's DPI awareness through the Windows SetThreadDpiAwarenessContext
 * call. Each Set method returns the previous context, which the caller passes to Restore on the
 * same thread to switch back.
 */
using System;
using System.Runtime.InteropServices;

public static class DpiContextHelper
{
    [DllImport("user32.dll", EntryPoint = "SetThreadDpiAwarenessContext")]
    private static extern IntPtr SetThreadDpiAwarenessContext(IntPtr dpiContext);

    private static readonly IntPtr DPI_AWARENESS_CONTEXT_UNAWARE = new IntPtr(-1);
    private static readonly IntPtr DPI_AWARENESS_CONTEXT_SYSTEM_AWARE = new IntPtr(-2);
    private static readonly IntPtr DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE = new IntPtr(-3);
    private static readonly IntPtr DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE_V2 = new IntPtr(-4);

    /// <summary>
    /// The native call returns null for a context it rejects, and the catch turns a missing entry
    /// point into IntPtr.Zero. Restore ignores IntPtr.Zero, so a failed switch is not followed by a
    /// switch to that value.
    /// </summary>
    public static IntPtr SetSystemAware()
    {
        try
        {
            return SetThreadDpiAwarenessContext(DPI_AWARENESS_CONTEXT_SYSTEM_AWARE);
        }
        catch
        {
            return IntPtr.Zero;
        }
    }

    public static IntPtr SetUnaware()
    {
        try
        {
            return SetThreadDpiAwarenessContext(DPI_AWARENESS_CONTEXT_UNAWARE);
        }
        catch
        {
            return IntPtr.Zero;
        }
    }

    public static IntPtr SetPerMonitorAwareV2()
    {
        try
        {
            return SetThreadDpiAwarenessContext(DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE_V2);
        }
        catch
        {
            return IntPtr.Zero;
        }
    }

    public static void Restore(IntPtr previousContext)
    {
        try
        {
            if (previousContext != IntPtr.Zero)
                SetThreadDpiAwarenessContext(previousContext);
        }
        catch
        {
        }
    }
}
