// Plain replacement for the old storage client library, handing on to Azure.Storage.Blobs.
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Specialized;

namespace Microsoft.WindowsAzure.StorageClient
{
    /// <summary>
    /// A blob container.
    /// </summary>
    public class CloudBlobContainer
    {
        private readonly BlobContainerClient _container;

        internal CloudBlobContainer(BlobContainerClient container)
        {
            _container = container;
        }

        public string Name
        {
            get { return _container.Name; }
        }

        /// <summary>
        /// Returns true when the container was created, false when it already existed.
        /// </summary>
        public bool CreateIfNotExist()
        {
            return _container.CreateIfNotExists() != null;
        }

        /// <summary>
        /// Reads the container's properties; throws when the container does not exist.
        /// </summary>
        public void FetchAttributes()
        {
            _container.GetProperties();
        }

        public CloudBlob GetBlobReference(string blobName)
        {
            return new CloudBlob(_container.GetBlockBlobClient(blobName));
        }
    }
}
