// Plain replacement for the old storage client library, handing on to Azure.Storage.Blobs.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Blobs.Specialized;

namespace Microsoft.WindowsAzure.StorageClient
{
    /// <summary>
    /// A block blob. Metadata and Properties are local copies: FetchAttributes fills them from the
    /// service, SetMetadata/SetProperties and the upload (BlobStream close) send them.
    /// </summary>
    public class CloudBlob
    {
        private readonly NameValueCollection _metadata = new NameValueCollection();
        private readonly BlobProperties _properties = new BlobProperties();

        internal CloudBlob(BlockBlobClient blob)
        {
            Client = blob;
        }

        internal BlockBlobClient Client { get; private set; }

        public NameValueCollection Metadata
        {
            get { return _metadata; }
        }

        public BlobProperties Properties
        {
            get { return _properties; }
        }

        /// <summary>
        /// Deletes the blob with its snapshots; returns false when there was none.
        /// </summary>
        public bool DeleteIfExists()
        {
            return Client.DeleteIfExists(DeleteSnapshotsOption.IncludeSnapshots).Value;
        }

        /// <summary>
        /// The blob is written when the returned stream is closed, with the metadata and content
        /// type held at that moment.
        /// </summary>
        public BlobStream OpenWrite()
        {
            return new BlobStream(this);
        }

        public Stream OpenRead()
        {
            return Client.OpenRead();
        }

        public void FetchAttributes()
        {
            Azure.Storage.Blobs.Models.BlobProperties properties = Client.GetProperties().Value;
            _metadata.Clear();
            foreach (KeyValuePair<string, string> pair in properties.Metadata)
                _metadata[pair.Key] = pair.Value;
            _properties.ContentType = properties.ContentType;
        }

        public void SetProperties()
        {
            Client.SetHttpHeaders(HttpHeaders());
        }

        public void SetMetadata()
        {
            Client.SetMetadata(MetadataToSend());
        }

        internal BlobHttpHeaders HttpHeaders()
        {
            return new BlobHttpHeaders { ContentType = _properties.ContentType };
        }

        /// <summary>
        /// Entries whose value is null are not sent.
        /// </summary>
        internal IDictionary<string, string> MetadataToSend()
        {
            Dictionary<string, string> metadata = new Dictionary<string, string>();
            foreach (string key in _metadata.AllKeys)
            {
                string value = _metadata[key];
                if (key != null && value != null)
                    metadata[key] = value;
            }
            return metadata;
        }
    }
}
