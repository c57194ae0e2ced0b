/*
 * Computes the desktop's display scaling by dividing its physical vertical resolution by its
 * logical one, both read through GDI on a screen device context.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;

namespace Sysatro.Dorvoza
{
    public abstract class Screen
    {
        [DllImport("gdi32.dll")]
        static extern int GetDeviceCaps(IntPtr hdc, int nIndex);
        public enum DeviceCap
        {
            VERTRES = 10,
            DESKTOPVERTRES = 117
        }

        public static float ScreenScalingFactor() // 1.25 = 125%
        {
            Graphics g = Graphics.FromHwnd(IntPtr.Zero);
            IntPtr desktop = g.GetHdc();
            int LogicalScreenHeight = GetDeviceCaps(desktop, (int)DeviceCap.VERTRES);
            int PhysicalScreenHeight = GetDeviceCaps(desktop, (int)DeviceCap.DESKTOPVERTRES);

            // For example, 1350 physical rows over 1080 logical rows gives 1.25.
            float ScreenScalingFactor = (float)PhysicalScreenHeight / (float)LogicalScreenHeight;

            // The device context is released before the Graphics that handed it out is disposed.
            g.ReleaseHdc(desktop);
            g.Dispose();

            return ScreenScalingFactor; 
        }
    }
}
