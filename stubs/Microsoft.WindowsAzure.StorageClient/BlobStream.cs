// Plain replacement for the old storage client library, handing on to Azure.Storage.Blobs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Azure.Storage.Blobs.Models;

namespace Microsoft.WindowsAzure.StorageClient
{
    /// <summary>
    /// A write-only stream onto a block blob. Data goes up in blocks of 4 MiB as they fill; closing
    /// the stream sends the last block and commits the block list with the blob's metadata and
    /// content type, which makes the blob appear. Closing again does nothing.
    /// </summary>
    public class BlobStream : Stream
    {
        private const int BlockSize = 4 * 1024 * 1024;

        private readonly CloudBlob _blob;
        private readonly MemoryStream _buffer = new MemoryStream();
        private readonly List<string> _blockIds = new List<string>();
        private long _length;
        private bool _closed;

        internal BlobStream(CloudBlob blob)
        {
            _blob = blob;
        }

        public override bool CanRead { get { return false; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return !_closed; } }
        public override long Length { get { return _length; } }

        public override long Position
        {
            get { return _length; }
            set { throw new NotSupportedException(); }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (_closed)
                throw new ObjectDisposedException(GetType().Name);
            while (count > 0)
            {
                int take = (int)Math.Min(count, BlockSize - _buffer.Length);
                _buffer.Write(buffer, offset, take);
                offset += take;
                count -= take;
                _length += take;
                if (_buffer.Length == BlockSize)
                    SendBlock();
            }
        }

        /// <summary>
        /// Nothing is sent before a block is full or the stream is closed.
        /// </summary>
        public override void Flush()
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !_closed)
            {
                _closed = true;
                if (_buffer.Length > 0)
                    SendBlock();
                _blob.Client.CommitBlockList(_blockIds, new CommitBlockListOptions
                {
                    HttpHeaders = _blob.HttpHeaders(),
                    Metadata = _blob.MetadataToSend()
                });
            }
            base.Dispose(disposing);
        }

        private void SendBlock()
        {
            // Block ids must all have the same length within a blob.
            string id = Convert.ToBase64String(Encoding.ASCII.GetBytes(_blockIds.Count.ToString("d8")));
            using (MemoryStream block = new MemoryStream(_buffer.GetBuffer(), 0, (int)_buffer.Length, false))
                _blob.Client.StageBlock(id, block);
            _blockIds.Add(id);
            _buffer.SetLength(0);
        }

        public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }
    }
}
