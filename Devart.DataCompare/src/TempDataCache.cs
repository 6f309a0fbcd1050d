/*
 * Provides numbered temporary streams kept either in memory, as MemoryStreams in a dictionary, or
 * as files named by a per-instance GUID and the stream index, optionally Deflate-compressed on
 * write and decompressed on read. Fixed streams are addressed by casting a CacheStreamKind to its
 * index, and OpenStreamWithId hands out new indices from 9 up. Dispose queues the instance to a
 * shared cleaner thread that deletes its files or streams, while the finalizer cleans up directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Devart.DataCompare;

    internal sealed class TempDataCache : IDataCache
    {
        /// <summary>
        /// Floor for the file buffer size, whatever the disk reports.
        /// </summary>
        private const int LOWER_BUFFERSIZE_LIMIT = 2048;

        public TempDataCache(string directory, bool compressed, bool cached)
        {
            // The directory is required even for an in-memory cache, though only file mode creates
            // it.
            if (string.IsNullOrEmpty(directory))
                throw new ArgumentNullException("directory");

            if (!cached && !Directory.Exists(directory))
                Directory.CreateDirectory(directory);

            this.directory = directory;
            this.compressed = compressed;
            this.cached = cached;
            if (cached)
                cacheStreams = new Dictionary<int, Stream>();
            id = Guid.NewGuid().ToString("N");
            if (cached)
                bufferSize = 8192;
            else
                bufferSize = DiskHelper.GetBufferSize(directory);

            if (bufferSize < LOWER_BUFFERSIZE_LIMIT)
                bufferSize = LOWER_BUFFERSIZE_LIMIT;

            // New ids start at 9; cleanup scans indices 0 to lastCounter, so it covers kind
            // streams only if their numeric values are at most 8.
            lastCounter = 8;
        }

        ~TempDataCache()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool flag)
        {
            if (!disposed)
            {
                // Explicit disposal passes the work to the cleaner thread; the finalizer path does
                // it at once.
                if (flag)
                    Queue(this);
                else
                    DisposeCache();
                // Set in both paths, so a second Dispose queues nothing.
                disposed = true;
            }
        }

        private void DisposeCache()
        {
            if (cached)
            {
                for (int diskIndex = 0; diskIndex <= lastCounter; diskIndex++)
                {
                    Stream iiDisk;
                    if (cacheStreams.TryGetValue(diskIndex, out iiDisk))
                    {
                        if (iiDisk != null)
                            iiDisk.Dispose();
                        cacheStreams.Remove(diskIndex);
                    }
                }
            }
            else
            {
                for (int diskIndex = 0; diskIndex <= lastCounter; diskIndex++)
                {
                    string itemsPath = GenerateFilePath(diskIndex);
                    if (File.Exists(itemsPath))
                    {
                        // A file that cannot be deleted is skipped so the rest still get removed.
                        try
                        {
                            File.Delete(itemsPath);
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        private string directory;
        private bool compressed;
        private bool cached;
        private int lastCounter;
        private int bufferSize;
        private Dictionary<int, System.IO.Stream> cacheStreams;
        private string id;
        private bool disposed;

        public System.IO.Stream OpenStream(CacheStreamKind dataType)
        {
            return ((IDataCache)this).OpenStreamWithOptions((int)dataType, true, false);
        }

        Stream IDataCache.OpenStream(CacheStreamKind dataType)
        {
            return this.OpenStream(dataType);
        }

        public System.IO.Stream OpenStreamForWrite(CacheStreamKind dataType)
        {
            return ((IDataCache)this).OpenStreamWithOptions((int)dataType, false, false);
        }

        public System.IO.Stream CreateStream(CacheStreamKind dataType)
        {
            return GetWriteStream((int)dataType);
        }

        Stream IDataCache.CreateStream(CacheStreamKind dataType)
        {
            return this.CreateStream(dataType);
        }

        public System.IO.Stream OpenStreamWithId(out int newStreamIndex)
        {
            // Each call takes the next index, so the first stream handed out is 9.
            lastCounter++;
            newStreamIndex = lastCounter;
            return GetWriteStream(lastCounter);
        }

        /// <summary>
        /// Same as OpenStream but by raw index, such as one returned by OpenStreamWithId.
        /// </summary>
        public Stream GetStream(int streamIndex)
        {
            return ((IDataCache)this).OpenStreamWithOptions(streamIndex, true, false);
        }

        Stream IDataCache.GetStream(int streamIndex)
        {
            return this.GetStream(streamIndex);
        }

        public void ReleaseStream(int streamIndex)
        {
            // Releasing an unknown index does nothing in memory, and a missing file is skipped; a
            // failed delete throws here, unlike in cleanup.
            if (cached)
            {
                System.IO.Stream fileStream;
                if (cacheStreams.TryGetValue(streamIndex, out fileStream))
                {
                    fileStream.Dispose();
                    cacheStreams.Remove(streamIndex);
                }
            }
            else
            {
                string filePath = GenerateFilePath(streamIndex);
                if (File.Exists(filePath))
                    File.Delete(filePath);
            }
        }

        void IDataCache.ReleaseStream(int streamIndex)
        {
            this.ReleaseStream(streamIndex);
        }

        Stream IDataCache.OpenStreamWithOptions(int streamIndex, bool existing, bool readBuffering)
        {
            System.IO.Stream result;
            String itemsPath = null;
            if (cached)
            {
                // existing = true demands the stream: a missing in-memory index throws, and
                // FileMode.Open throws for a missing file; with false, a missing stream yields
                // null.
                if (!cacheStreams.TryGetValue(streamIndex, out result))
                {
                    if (existing)
                        throw new InvalidOperationException("The in-memory stream with index " + streamIndex + " does not exist.");
                    return null;
                }
                // Each open returns a new wrapper over the stored MemoryStream, positioned at 0.
                result = new DelegatingStream(result);
                result.Position = 0;
            }
            else
            {
                itemsPath = GenerateFilePath(streamIndex);
                if (!existing && !File.Exists(itemsPath))
                    return null;
                // Files are opened read-only with read sharing, which matches the read sharing
                // GetWriteStream allows while writing.
                result = new System.IO.FileStream(itemsPath, System.IO.FileMode.Open,
                    System.IO.FileAccess.Read, System.IO.FileShare.Read, bufferSize);
            }
            Stream result2;
            if (compressed)
                result2 = new UnzipStream(result, true);
            else
                result2 = result;

            // Extra read buffering applies only to files, at four times the buffer size, e.g. 4 ×
            // 2048 = 8192 bytes.
            if (readBuffering && !cached)
                result2 = new LinearStreamReader(result2, bufferSize * 4);

            return result2;
        }

        private System.IO.Stream GetWriteStream(int streamIndex)
        {
            System.IO.Stream result;
            String itemsPath;
            if (cached)
            {
                // A new MemoryStream replaces any stream already stored under this index.
                result = new System.IO.MemoryStream();
                cacheStreams[streamIndex] = result;
                result = new DelegatingStream(result);
            }
            else
            {
                itemsPath = GenerateFilePath(streamIndex);
                // CreateNew throws if the file already exists, so in file mode an index is never
                // written twice.
                result = new System.IO.FileStream(itemsPath, System.IO.FileMode.CreateNew,
                    System.IO.FileAccess.Write, System.IO.FileShare.Read, bufferSize);
            }
            System.IO.Stream result2;
            // A compressed stream counts what is written, because the writers record the position
            // of a value (in uncompressed bytes) to find it again; UnzipStream seeks by that count.
            if (compressed)
                result2 = new WrittenCountStream(new System.IO.Compression.DeflateStream(result, System.IO.Compression.CompressionMode.Compress));
            else
                result2 = result;
            return result2;
        }

        /// <summary>
        /// Write-only stream whose Position and Length are the bytes written so far.
        /// </summary>
        private sealed class WrittenCountStream : Stream
        {
            private readonly Stream inner;
            private long written;

            internal WrittenCountStream(Stream inner)
            {
                this.inner = inner;
            }

            public override bool CanRead { get { return false; } }
            public override bool CanSeek { get { return false; } }
            public override bool CanWrite { get { return true; } }
            /// <summary>
            /// Length and Position both report the uncompressed bytes passed to Write, not the
            /// bytes in the inner stream.
            /// </summary>
            public override long Length { get { return written; } }

            public override long Position
            {
                get { return written; }
                set { throw new NotSupportedException(); }
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                inner.Write(buffer, offset, count);
                written += count;
            }

            public override void Flush()
            {
                inner.Flush();
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                throw new NotSupportedException();
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                throw new NotSupportedException();
            }

            public override void SetLength(long value)
            {
                throw new NotSupportedException();
            }

            protected override void Dispose(bool disposing)
            {
                // Disposing the DeflateStream flushes its final compressed block and closes the
                // stream beneath it.
                if (disposing)
                    inner.Dispose();
                base.Dispose(disposing);
            }
        }

        private string GenerateFilePath(int diskIndex)
        {
            // Example: index 9 yields the directory joined with the GUID's 32 hex digits followed
            // by ".9".
            return Path.Combine(directory, id + "." + diskIndex);
        }

        private static object threadSync = new object();
        private static Queue<TempDataCache> caches = new Queue<TempDataCache>();
        /// <summary>
        /// At most one cleaner thread runs at a time, and this is null whenever none is running.
        /// </summary>
        private static Thread cleaner;

        private static void Queue(TempDataCache store)
        {
            lock (threadSync)
            {
                caches.Enqueue(store);
                if (cleaner == null)
                {
                    cleaner = new Thread(Clean);
                    // A foreground thread, so the process does not exit while queued caches are
                    // still being deleted.
                    cleaner.IsBackground = false;
                    cleaner.Start();
                }
            }
        }

        private static void Clean()
        {
            while (true)
            {
                TempDataCache store = null;
                lock (threadSync)
                {
                    if (caches.Count > 0)
                        store = caches.Dequeue();
                }
                if (store != null)
                {
                    try
                    {
                        // Disposal runs outside the lock so Queue is not held up by file deletion;
                        // failures are ignored.
                        store.DisposeCache();
                    }
                    catch {}
                }
                else
                {
                    // Yields once, then rechecks under the lock Queue also takes: a cache queued
                    // meanwhile is either found here or sees cleaner null and starts a new thread.
                    Thread.Sleep(0);
                    lock (threadSync)
                    {
                        if (caches.Count == 0)
                        {
                            cleaner = null;
                            break;
                        }
                    }
                }
            }
        }
    }
