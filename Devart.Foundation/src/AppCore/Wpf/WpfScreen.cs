/*
 * Describes display monitors by bounds, primary flag and device name, read through Win32 monitor
 * calls. AllScreens enumerates the monitors once and caches the array in a static field. A
 * DisplaySettingsChanging handler clears that cache and unsubscribes, so the next AllScreens call
 * enumerates again and subscribes again. Without multi-monitor support, or for the sentinel
 * handle, a single primary screen covering the virtual screen is reported.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using Microsoft.Win32;

namespace Devart.AppCore.Wpf
{
  internal class WpfScreen
  {
    private const int SM_CMONITORS = 80;
    private const int MONITORINFOF_PRIMARY = 1;
    /// <summary>
    /// Sentinel handle, not a real monitor; the constructor treats it as the primary screen.
    /// </summary>
    private static readonly IntPtr PrimaryMonitor = new IntPtr(unchecked((int) 0xBAADF00D));

    /// <summary>
    /// Evaluated once per type load; a zero monitor count from GetSystemMetrics means multi-monitor
    /// metrics are unavailable.
    /// </summary>
    private static readonly bool multiMonitorSupport = !(NativeMethods.GetSystemMetrics(SM_CMONITORS) == 0);
    private static WpfScreen[] allScreens;
    private readonly bool primary;
    private readonly string deviceName;
    private readonly Rectangle bounds;

    internal WpfScreen(IntPtr hmonitor) : this(hmonitor, IntPtr.Zero)
    {
    }

    internal WpfScreen(IntPtr hmonitor, IntPtr hdc)
    {
      if (!multiMonitorSupport || hmonitor == PrimaryMonitor)
      {
        // Uses the whole virtual screen, so on this path Bounds spans every monitor, not just one.
        this.bounds = new System.Drawing.Rectangle((int) SystemParameters.VirtualScreenLeft, (int) SystemParameters.VirtualScreenTop, (int) SystemParameters.VirtualScreenWidth, (int) SystemParameters.VirtualScreenHeight);
        this.primary = true;
        this.deviceName = @"DISPLAY";
      }
      else
      {
        NativeMethods.MONITORINFOEX monitorInfo = new NativeMethods.MONITORINFOEX();
        NativeMethods.GetMonitorInfo(new HandleRef(null, hmonitor), monitorInfo);
        this.bounds = Rectangle.FromLTRB(monitorInfo.rcMonitor.left, monitorInfo.rcMonitor.top, monitorInfo.rcMonitor.right, monitorInfo.rcMonitor.bottom);
        this.primary = ((monitorInfo.dwFlags & MONITORINFOF_PRIMARY) != 0);
        // szDevice is a fixed char buffer; new char[1] holds a single '\0', so the trailing null
        // padding is trimmed off.
        this.deviceName = new string(monitorInfo.szDevice).TrimEnd(new char[1]);
      }
    }

    private static void OnDisplaySettingsChanging(object sender, EventArgs args)
    {
      SystemEvents.DisplaySettingsChanging -= OnDisplaySettingsChanging;
      WpfScreen.allScreens = null;
    }

    public System.Drawing.Rectangle Bounds
    {
      get
      {
        return this.bounds;
      }
    }

    public static WpfScreen PrimaryScreen
    {
      get
      {
        // A fresh instance is built on every call on this path, and it returns before AllScreens
        // is touched; AllScreens calls this property only when support is absent, so the two never
        // loop.
        if (!multiMonitorSupport)
          return new WpfScreen(PrimaryMonitor, IntPtr.Zero);
        WpfScreen[] allScreens1 = WpfScreen.AllScreens;
        for (int index = 0; index < allScreens1.Length; ++index)
        {
          if (allScreens1[index].primary)
            return allScreens1[index];
        }
        // Reached only if no enumerated monitor set the primary flag.
        return (WpfScreen) null;
      }
    }

    public static WpfScreen[] AllScreens
    {
      get
      {
        if (WpfScreen.allScreens == null)
        {
          if (WpfScreen.multiMonitorSupport)
          {
            MonitorEnumCallback callback = new MonitorEnumCallback();
            NativeMethods.MonitorEnumProc lpfnEnum = new NativeMethods.MonitorEnumProc(callback.Callback);
            NativeMethods.EnumDisplayMonitors(NativeMethods.NullHandleRef, null, lpfnEnum, IntPtr.Zero);
            // If enumeration yields no monitors, a single screen built from the sentinel handle is
            // cached instead.
            if (callback.Monitors.Count > 0)
            {
              WpfScreen[] screens = new WpfScreen[callback.Monitors.Count];
              callback.Monitors.CopyTo((Array) screens, 0);
              WpfScreen.allScreens = screens;
            }
            else
              WpfScreen.allScreens = new WpfScreen[1]
              {
                new WpfScreen(PrimaryMonitor)
              };
          }
          else
            WpfScreen.allScreens = new WpfScreen[1]
            {
              WpfScreen.PrimaryScreen
            };
          SystemEvents.DisplaySettingsChanging += OnDisplaySettingsChanging;
        }
        return WpfScreen.allScreens;
      }
    }
  }
}
