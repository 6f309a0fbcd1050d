// Plain replacement for the old storage client library, handing on to Azure.Storage.Blobs.
namespace Microsoft.WindowsAzure.StorageClient
{
    /// <summary>
    /// Blob properties kept locally: written by SetProperties and on upload, read by FetchAttributes.
    /// </summary>
    public class BlobProperties
    {
        public string ContentType { get; set; }
    }
}
