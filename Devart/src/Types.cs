using System;
using ICSharpCode.SharpZipLib.Core;

/// <summary>
/// Specifies a result code.
/// </summary>
public enum ResultCode
{
  /// <summary>
  /// Explicit values keep the numeric codes stable; code must not depend on the order in which the
  /// members are declared.
  /// </summary>
  None = 0,
  Ready = 1,
  Connecting = 26113,
  Authenticating = 26114,
  Negotiating = 26115,
  Transferring = 26121,
  Paused = 26126,
  Resuming = 26127,
  Finalizing = 26128,
  Warned = 26370,
  Retrying = 26400,
  Throttled = 26401,
  Queued = 26625,
  Unknown = 65535,
}

/// <summary>
/// Specifies option flags.
/// </summary>
[Flags]
public enum OptionFlags
{
  Read = 1,
  /// <summary>
  /// ReadWrite is 6, made of bits 2 and 4, and does not include the Read bit 1. So (ReadWrite &amp;
  /// Read) is zero.
  /// </summary>
  ReadWrite = 6,
  Append = 8,
  Hidden = 16,
  Archive = 32,
  Compressed = 64,
  Encrypted = 128,
  Sparse = 256,
  Temporary = 512,
  Offline = 1024,
  Readonly = 2048,
  System = 4096,
  Shared = 8192,
  Directory = 16384,
  Normal = 32768,
}

/// <summary>
/// Specifies a message code.
/// </summary>
public enum MessageCode
{
  Success = 0,
  Pending = 1,
  Cancelled = 2,
  Timeout = 3,
  Refused = 4,
  Disconnected = 5,
  Overflow = 6,
  Invalid = 7,
  NotFound = 8,
  Duplicate = 9,
  Denied = 10,
  Expired = 11,
  Corrupt = 12,
  Incomplete = 13,
  Busy = 14,
  Locked = 15,
  Deprecated = 16,
  Retry = 17,
  Partial = 18,
  Closed = 19,
  Other = 99,
}

/// <summary>
/// Specifies the compression method of an archive entry.
/// </summary>
public enum CompressionMethod
{
  /// <summary>
  /// The values are fixed numbers because they are kept as numeric codes, so they must not be
  /// renumbered.
  /// </summary>
  Stored = 0,
  Deflated = 8,
  Deflate64 = 9,
  BZip2 = 12,
  Aes = 99,
}

/// <summary>
/// Specifies how a file is transferred.
/// </summary>
public enum CopyMode
{
  Copy = 0,
  Move = 1,
  Replace = 2,
}

/// <summary>
/// Specifies how an archive is updated.
/// </summary>
public enum UpdateMode
{
  Immediate = 0,
  Deferred = 1,
}

/// <summary>
/// Specifies the kind of an entry.
/// </summary>
public enum EntryKind
{
  File = 0,
  Directory = 1,
  Symlink = 2,
  Volume = 3,
  Encrypted = 4,
  Unknown = 5,
}

/// <summary>
/// Specifies the transform direction.
/// </summary>
public enum TransformMode
{
  Forward = 0,
  Reverse = 1,
}

/// <summary>
/// Specifies the compression strategy.
/// </summary>
public enum Strategy
{
  Fastest = 0,
  Normal = 1,
  Smallest = 2,
}

/// <summary>
/// Handles data events.
/// </summary>
public delegate void DataEventHandler(object sender, ProgressArgs e);

/// <summary>
/// Handles progress events.
/// </summary>
public delegate void ProgressHandler(object sender, ProgressArgs e);

/// <summary>
/// Handles error reports.
/// </summary>
public delegate void ErrorReportHandler(ErrorSource source, ErrorKind kind, string message);

/// <summary>
/// Handles names of items.
/// </summary>
public delegate void NameHandler(ItemSource source, string name);

/// <summary>
/// Handles archive entry events.
/// </summary>
public delegate void ZipEntryHandler(object sender, ZipEventArgs e);

/// <summary>
/// Handles archive file events.
/// </summary>
public delegate void ZipFileHandler(object sender, ZipEventArgs e);

/// <summary>
/// Handles scan events.
/// </summary>
public delegate void ScanHandler(object sender, ScanEventArgs e);

/// <summary>
/// Handles notifications.
/// </summary>
public delegate void NotifyHandler(object sender, NotifyArgs e);
