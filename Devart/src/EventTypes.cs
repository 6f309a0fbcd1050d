using System;
using ICSharpCode.SharpZipLib.Zip;

/// <summary>
/// Carries the progress of an operation on a named item.
/// </summary>
public sealed class ProgressArgs : EventArgs
{
  public ProgressArgs(string name, long processed, long target)
  {
    Name = name;
    Processed = processed;
    Target = target;
  }

  public string Name { get; private set; }
  public long Processed { get; private set; }
  public long Target { get; private set; }
}

/// <summary>
/// Carries the archive entry an event is about.
/// </summary>
public sealed class ZipEventArgs : EventArgs
{
  public ZipEventArgs(ZipEntry entry)
  {
    Entry = entry;
  }

  public ZipEntry Entry { get; private set; }
}

/// <summary>
/// Carries a notification message.
/// </summary>
public sealed class NotifyArgs : EventArgs
{
  public NotifyArgs(string message)
  {
    Message = message;
  }

  public string Message { get; private set; }
}

/// <summary>
/// Specifies where an error occurred.
/// </summary>
public enum ErrorSource
{
  Read,
  Write,
}

/// <summary>
/// Specifies the severity of a reported error.
/// </summary>
public enum ErrorKind
{
  Warning,
  Error,
}

/// <summary>
/// Specifies the kind of a named item.
/// </summary>
public enum ItemSource
{
  File,
  Directory,
}

/// <summary>
/// Gives the type of the drive that holds a path.
/// </summary>
internal static class PathHasher
{
  /// <summary>
  /// Returns the drive type of the root path as the numeric drive type code (0 unknown, 1 no root
  /// directory, 2 removable, 3 fixed, 4 network, 5 CD-ROM, 6 RAM disk).
  /// </summary>
  internal static int GetType(string rootPathName)
  {
    return (int)new System.IO.DriveInfo(rootPathName).DriveType;
  }
}
