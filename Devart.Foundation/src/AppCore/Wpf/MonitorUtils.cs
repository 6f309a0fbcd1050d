/*
 * Declares the user32 calls and interop layouts used to enumerate display monitors and query their
 * bounds. A MonitorEnumCallback instance's Callback method is the intended MonitorEnumProc target,
 * collecting one WpfScreen per monitor into its list. The RECT and COMRECT types convert between
 * Win32 edge coordinates and System.Drawing rectangles.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;

namespace Devart.AppCore.Wpf
{
    public static class NativeMethods
    {
        /// <summary>
        /// A HandleRef wrapping a zero handle, for arguments such as EnumDisplayMonitors' device
        /// context where no handle is passed.
        /// </summary>
        public static HandleRef NullHandleRef = new HandleRef(null, IntPtr.Zero);

        [DllImport("user32.dll", SetLastError = false, ExactSpelling = true, CharSet = CharSet.Auto)]
        public static extern int GetSystemMetrics(int nIndex);

        /// <summary>
        /// The delegate passed as lpfnEnum must stay reachable until this call returns, or the
        /// native side may call into a collected delegate.
        /// </summary>
        [DllImport("user32.dll", SetLastError = false, ExactSpelling = true)]
        public static extern bool EnumDisplayMonitors(HandleRef hdc, COMRECT rcClip, MonitorEnumProc lpfnEnum, IntPtr dwData);

        /// <summary>
        /// The info object is marshalled in and out, so its cbSize must already hold the structure
        /// size before the call.
        /// </summary>
        [DllImport("user32.dll", SetLastError = false, CharSet = CharSet.Auto)]
        public static extern bool GetMonitorInfo(HandleRef hmonitor, [In, Out] MONITORINFOEX info);

        public delegate bool MonitorEnumProc(IntPtr monitor, IntPtr hdc, IntPtr lprcMonitor, IntPtr lParam);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto, Pack = 4)]
        public class MONITORINFOEX
        {
            /// <summary>
            /// GetMonitorInfo reads cbSize to decide which structure layout to fill, so it is set
            /// from the marshalled size at construction.
            /// </summary>
            internal int cbSize = Marshal.SizeOf(typeof(MONITORINFOEX));
            internal RECT rcMonitor = new RECT();
            internal RECT rcWork = new RECT();
            internal int dwFlags = 0;
            /// <summary>
            /// Fixed 32-character inline buffer, matching the native device-name field size.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            internal char[] szDevice = new char[32];
        }

        /// <summary>
        /// A class rather than a struct, so it is passed by reference and a null instance can stand
        /// for no clipping rectangle.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class COMRECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;

            public override string ToString()
            {
                return "Left = " + left + " Top " + top + " Right = " + right + " Bottom = " + bottom;
            }

            public COMRECT()
            {
            }

            public COMRECT(Rectangle r)
            {
                this.left = r.X;
                this.top = r.Y;
                this.right = r.Right;
                this.bottom = r.Bottom;
            }

            public COMRECT(int left, int top, int right, int bottom)
            {
                this.left = left;
                this.top = top;
                this.right = right;
                this.bottom = bottom;
            }

            /// <summary>
            /// Converts size to edges: x=10, y=20, width=100, height=50 gives left 10, top 20,
            /// right 110, bottom 70.
            /// </summary>
            public static COMRECT FromXYWH(int x, int y, int width, int height)
            {
                return new COMRECT(x, y, x + width, y + height);
            }
        }

        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;

            public RECT(int left, int top, int right, int bottom)
            {
                this.left = left;
                this.top = top;
                this.right = right;
                this.bottom = bottom;
            }

            public RECT(Rectangle r)
            {
                left = r.Left;
                top = r.Top;
                right = r.Right;
                bottom = r.Bottom;
            }

            public static RECT FromXYWH(int x, int y, int width, int height)
            {
                return new RECT(x, y, x + width, y + height);
            }

            /// <summary>
            /// Width and height come from edge differences, so left 10 and right 110 give width
            /// 100.
            /// </summary>
            public Size Size
            {
                get
                {
                    return new Size(this.right - this.left, this.bottom - this.top);
                }
            }
        }
    }

    internal class MonitorEnumCallback
    {
        public ArrayList Monitors = new ArrayList();

        /// <summary>
        /// Returning true tells the enumeration to continue with the next monitor, so every monitor
        /// is added in enumeration order.
        /// </summary>
        public virtual bool Callback(IntPtr monitor, IntPtr hdc, IntPtr lprcMonitor, IntPtr lParam)
        {
            Monitors.Add(new WpfScreen(monitor, hdc));
            return true;
        }
    }
}
