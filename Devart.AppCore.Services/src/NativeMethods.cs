/*
 * Declares the kernel32 structures and entry points that read processor and memory details, plus a
 * helper that lists the running processes sharing this process's name. Each structure is passed by
 * reference to its matching extern function, which fills it in place.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Devart.Common
{
  /// <summary>
  /// Win32 structures read by the error report (kernel32; Windows only).
  /// </summary>
  internal static class NativeMethods
  {
    /// <summary>
    /// Sequential layout maps the fields in order onto the Win32 SYSTEM_INFO structure, so none may
    /// be reordered, added or removed; the pointer-sized fields make its size differ between 32-
    /// and 64-bit processes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct SYSTEMINFO
    {
      public ushort wProcessorArchitecture;
      public ushort wReserved;
      public uint dwPageSize;
      public IntPtr lpMinimumApplicationAddress;
      public IntPtr lpMaximumApplicationAddress;
      public UIntPtr dwActiveProcessorMask;
      public uint dwNumberOfProcessors;
      public uint dwProcessorType;
      public uint dwAllocationGranularity;
      public ushort wProcessorLevel;
      public ushort wProcessorRevision;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct MEMORYSTATUSEX
    {
      /// <summary>
      /// GlobalMemoryStatusEx reads this size first, so it must be set to the structure's marshaled
      /// size before the call, or the call fails.
      /// </summary>
      public uint dwLength;
      public uint dwMemoryLoad;
      public ulong ullTotalPhys;
      public ulong ullAvailPhys;
      public ulong ullTotalPageFile;
      public ulong ullAvailPageFile;
      public ulong ullTotalVirtual;
      public ulong ullAvailVirtual;
      public ulong ullAvailExtendedVirtual;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct MEMORYSTATUS
    {
      public uint dwLength;
      public uint dwMemoryLoad;
      /// <summary>
      /// nuint matches the pointer-sized SIZE_T of the Win32 structure, so these fields are 32 bits
      /// wide in a 32-bit process.
      /// </summary>
      public nuint dwTotalPhys;
      public nuint dwAvailPhys;
      public nuint dwTotalPageFile;
      public nuint dwAvailPageFile;
      public nuint dwTotalVirtual;
      public nuint dwAvailVirtual;
    }
  }

  /// <summary>
  /// kernel32 calls; elsewhere than Windows they throw DllNotFoundException and the report section
  /// that needs them is left out.
  /// </summary>
  internal static class UnsafeNativeMethods
  {
    /// <summary>
    /// The ref bool is marshaled as a 4-byte Win32 BOOL; a false return means the call failed, and
    /// SetLastError keeps the error code for Marshal.GetLastWin32Error.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    internal static extern bool IsWow64Process(IntPtr hProcess, [MarshalAs(UnmanagedType.Bool)] ref bool wow64Process);

    /// <summary>
    /// Unlike GetSystemInfo, this reports the real machine architecture even when a 32-bit process
    /// runs under WOW64.
    /// </summary>
    [DllImport("kernel32.dll")]
    internal static extern void GetNativeSystemInfo(ref NativeMethods.SYSTEMINFO systemInfo);

    [DllImport("kernel32.dll")]
    internal static extern void GetSystemInfo(ref NativeMethods.SYSTEMINFO systemInfo);

    [DllImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    internal static extern bool GlobalMemoryStatusEx(ref NativeMethods.MEMORYSTATUSEX buffer);

    [DllImport("kernel32.dll")]
    internal static extern void GlobalMemoryStatus(ref NativeMethods.MEMORYSTATUS buffer);
  }
}

namespace Devart.Shell.Utils
{
  internal static class MiscUtils
  {
    /// <summary>
    /// The running processes of this program (same process name), this one included.
    /// </summary>
    internal static IList<Process> GetCurrentProcessInstances()
    {
      // Names are matched without the file extension, so a different program whose executable has
      // the same name is counted too.
      return Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName);
    }
  }
}
