/*
 * Holds one monitor's bounds in physical pixels and its scale factor, where 1.0 means 96 DPI, so a
 * DpiScale of 1.25 gives a Dpi of 120. Bounds are half-open: with X 1920 and Width 1920, Right is
 * 3840, and x 3840 lies outside.
 */
using System;
using System.Drawing;

public class PhysicalMonitorInfo
{
    public int ScreenIndex { get; set; }
    public string DeviceName { get; set; }
    public bool IsPrimary { get; set; }
    public int X { get; set; }
    public int Y { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }
    public double DpiScale { get; set; }

    public int Dpi => (int)Math.Round(DpiScale * 96d);
    public int Right => X + Width;
    public int Bottom => Y + Height;

    public bool ContainsPhysicalPoint(int x, int y)
    {
        return x >= X && x < Right && y >= Y && y < Bottom;
    }

    public Point PhysicalToLocal(int physicalX, int physicalY)
    {
        return new Point(physicalX - X, physicalY - Y);
    }

    public override string ToString()
    {
        return $"Index={ScreenIndex}, Device={DeviceName}, Primary={IsPrimary}, " +
               $"X={X}, Y={Y}, Width={Width}, Height={Height}, " +
               $"DPI={Dpi}, Scale={DpiScale:F2}";
    }
}
