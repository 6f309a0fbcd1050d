using System.IO;
using System.IO.Compression;
using Devart.Streams;
using Xunit;

namespace Tests.Foundation
{
  public class ZipStreamTests
  {
    [Fact]
    public void EntriesWrittenThroughEntryStreamsReadBack()
    {
      MemoryStream output = new MemoryStream();
      using (ZipStream zip = new ZipStream(output))
      {
        zip.IsStreamOwner = false;
        zip.SetCompressionLevel(9);
        zip.SetCompressionMethod(CompressionMethod.Deflated);
        foreach (string name in new[] { "db_schema.sql", "db_data.sql" })
        {
          zip.AddEntry(name);
          using (StreamWriter writer = new StreamWriter(new DelegatingStream(zip)))
            writer.Write("-- " + name);
        }
      }

      output.Position = 0;
      using (ZipArchive archive = new ZipArchive(output, ZipArchiveMode.Read))
      {
        Assert.Equal(2, archive.Entries.Count);
        using (StreamReader reader = new StreamReader(archive.GetEntry("db_data.sql").Open()))
          Assert.Equal("-- db_data.sql", reader.ReadToEnd());
      }
    }
  }
}
