using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace Devart.Streams
{
  /// <summary>
  /// Zip writer for script output: entries are added one after another and each is written
  /// through this stream until the next entry is added or the zip is closed.
  /// </summary>
  public class ZipStream : ZipOutputStream
  {
    private global::CompressionMethod method = global::CompressionMethod.Deflated;

    public ZipStream(Stream stream)
      : base(stream)
    {
    }

    public void SetCompressionLevel(int level)
    {
      SetLevel(level);
    }

    public void SetCompressionMethod(global::CompressionMethod method)
    {
      this.method = method;
    }

    /// <summary>
    /// Closes the current entry, if any, and starts a new one with the given name.
    /// </summary>
    public void AddEntry(string name)
    {
      ZipEntry entry = new ZipEntry(name);
      entry.CompressionMethod = (ICSharpCode.SharpZipLib.Zip.CompressionMethod)method;
      entry.DateTime = DateTime.Now;
      PutNextEntry(entry);
    }
  }
}
