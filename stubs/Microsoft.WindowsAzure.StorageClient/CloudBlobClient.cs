// Plain replacement for the old storage client library, handing on to Azure.Storage.Blobs.
using System.Collections.Generic;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;

namespace Microsoft.WindowsAzure.StorageClient
{
    /// <summary>
    /// The blob service of one account.
    /// </summary>
    public class CloudBlobClient
    {
        private readonly BlobServiceClient _service;

        /// <summary>
        /// baseUri is the endpoint the caller implies; AZBACKUP_BLOB_ENDPOINT, when set, takes its place.
        /// </summary>
        public CloudBlobClient(string baseUri, StorageCredentialsAccountAndKey credentials)
        {
            _service = new BlobServiceClient(EndpointSetting.Resolve(credentials.AccountName, baseUri), credentials.SharedKey);
        }

        internal CloudBlobClient(BlobServiceClient service)
        {
            _service = service;
        }

        public CloudBlobContainer GetContainerReference(string containerName)
        {
            return new CloudBlobContainer(_service.GetBlobContainerClient(containerName));
        }

        /// <summary>
        /// The listing is requested when the result is enumerated, and again on each enumeration.
        /// </summary>
        public IEnumerable<CloudBlobContainer> ListContainers()
        {
            foreach (BlobContainerItem item in _service.GetBlobContainers())
                yield return GetContainerReference(item.Name);
        }
    }
}
