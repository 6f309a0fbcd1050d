using System;
using System.IO;
using System.Runtime.InteropServices;

internal static class DiskHelper
{
  /// <summary>
  /// The cluster size of the volume that holds the directory, used as the file buffer size;
  /// 4096 where the volume does not report one.
  /// </summary>
  internal static int GetBufferSize(string directory)
  {
    uint sectorsPerCluster, bytesPerSector, freeClusters, totalClusters;
    if (OperatingSystem.IsWindows() && GetDiskFreeSpace(Path.GetPathRoot(Path.GetFullPath(directory)),
        out sectorsPerCluster, out bytesPerSector, out freeClusters, out totalClusters))
      return (int)(sectorsPerCluster * bytesPerSector);
    return 4096;
  }

  [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
  private static extern bool GetDiskFreeSpace(string rootPathName, out uint sectorsPerCluster,
    out uint bytesPerSector, out uint numberOfFreeClusters, out uint totalNumberOfClusters);
}
