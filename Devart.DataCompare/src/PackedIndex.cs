/*
 * Records one 3-bit stream-kind code per record in 4096-byte chunks, and maps a record's absolute
 * index back to its kind and to its ordinal among earlier records of that kind. Each chunk has a
 * 49-byte header of seven 56-bit counts, one per kind, covering all records before the chunk,
 * followed by codes packed eight to a 3-byte group. The writer appends codes in order; the reader
 * loads the header of a record's chunk and counts forward or back from its last position.
 */
using System;
using System.IO;

  internal sealed class PackedIndexReader : IDisposable
  {
    const int CHUNK = 4096;
    const int DISK_HEADER = 49;
    /// <summary>
    /// (4096 − 49) / 3 = 1349 groups of eight codes, so 10792 records fill one chunk.
    /// </summary>
    const long MAX_RECORD_COUNT = 10792;

    private Stream disk;
    private long recordCount;
    private long first;
    private long end;
    private byte[] r;
    private long[] allocated;
    private long record;

    public PackedIndexReader(Stream zstream, long count)
    {
      this.disk = zstream;
      this.r = new byte[CHUNK + 4];
      this.allocated = new long[7];
      this.recordCount = count;
      this.first = -1;
      this.end = -1;
    }

    public unsafe void ReadRecord(long count, out CacheStreamKind id, out long chunk)
    {
      if (count < 0 || count >= recordCount)
        throw new ArgumentException("The specified absolute record index is out of bounds.", "masterIndex");
      if (count < first || count > end)
      {
        long forward = count / MAX_RECORD_COUNT;
        long newPosition = forward * CHUNK;
        disk.Seek(newPosition, SeekOrigin.Begin);
        disk.Read(r, 0, CHUNK);

        fixed (byte* rd = r)
        {
          byte* p = rd;
          for (int m = 0; m < 7; m++)
          {
            // Read as 8 bytes and masked to 7, because the writer advances 7 bytes per count and
            // the next count overwrites the eighth.
            allocated[m] = *(long*)p & 0xffffffffffffff;
            p += 7;
          }
        }
        first = forward * MAX_RECORD_COUNT;
        end = first + MAX_RECORD_COUNT - 1;
        record = first;
      }
      fixed (byte* rd = r)
      {
        // allocated holds kind counts for records first..record-1, and stepping record to count
        // adjusts them, so chunk is the number of earlier same-kind records. Example: header count
        // for kind 0 is 5 and codes are 0,1,0; asking for record first+2 adds records 0 and 1,
        // giving allocated[0] = 6, then returns kind 0 and chunk 6.
        int d = (int)(count - record);
        if (d > 0)
        {
          int i = (int)(record - first);
          while (d > 0)
          {
            CacheStreamKind id0;
            DecodeId(rd, i, out id0);
            allocated[(int)id0]++;
            record++;
            i++;
            d--;
          }
        }
        else if (d < 0)
        {
          int i = (int)(record - first) - 1;
          while (d < 0)
          {
            CacheStreamKind id0;
            DecodeId(rd, i, out id0);
            allocated[(int)id0]--;
            record--;
            i--;
            d++;
          }
        }
        DecodeId(rd, (int)(record - first), out id);
        chunk = allocated[(int)id];
      }
    }

    private static unsafe void DecodeId(byte* rd, int i, out CacheStreamKind id)
    {
      // Example: i = 9 gives bit 27, the second 3-byte group at offset 52, and a shift of 3.
      int bits = i * 3;
      int byteOffset = DISK_HEADER + (bits / 24) * 3;
      int mask = bits % 24;
      int f = *(int*)(rd + byteOffset);
      id = (CacheStreamKind)((f >> mask) & 0x7);
    }

    public void Dispose()
    {
      if (disk != null)
      {
        disk.Close();
        disk = null;
      }
    }
  }

  internal sealed class PackedIndexWriter : IDisposable
  {
    const int CHUNK = 4096;
    const int DISK_HEADER = 49;
    const int MAX_RECORD_COUNT = 10792;

    private Stream disk;
    private long[] allocated;
    private long recordCount;
    private byte[] r;
    private int r2;
    private int value;
    private int bitOffset;

    public PackedIndexWriter(Stream zstream)
    {
      disk = zstream;
      r = new byte[CHUNK + 4];
      allocated = new long[7];
    }

    public long GetRecordCount()
    {
      return recordCount;
    }

    public unsafe void WriteRecord(CacheStreamKind id)
    {
      // Each chunk begins with a snapshot of the per-kind counts of all records written before it.
      if (r2 == 0)
      {
        fixed (byte* rd = r)
        {
          byte* p = rd;
          for (int m = 0; m < 7; m++)
          {
            *(long*)p = allocated[m];
            p += 7;
          }
        }
        r2 += DISK_HEADER;
      }
      {
        int i = (int)id;
        value |= i << bitOffset;
        bitOffset += 3;
        if (bitOffset == 24)
        {
          fixed (byte* rd = r)
            *(int*)(rd + r2) = value;
          r2 += 3;
          value = 0;
          bitOffset = 0;
          if (r2 == CHUNK)
            WriteRecordsChunk();
        }
        allocated[i]++;
        recordCount++;
      }
    }

    private void WriteRecordsChunk()
    {
      if (r2 > 0)
      {
        disk.Write(r, 0, r2);
        r2 = 0;
      }
    }

    public void Dispose()
    {
      // Flushes a partial chunk, including any kind codes still held in value that have not
      // filled a 24-bit group.
      if (bitOffset > 0)
      {
        r[r2] = (byte)value;
        r[r2 + 1] = (byte)(value >> 8);
        r[r2 + 2] = (byte)(value >> 16);
        r2 += 3;
        value = 0;
        bitOffset = 0;
      }
      WriteRecordsChunk();
      if (disk != null)
      {
        disk.Close();
        disk = null;
      }
    }
  }
