// Plain replacement for the old storage client library, handing on to Azure.Storage.Blobs.
using Azure.Storage;

namespace Microsoft.WindowsAzure
{
    /// <summary>
    /// A storage account name and its access key (base64), signing requests with the shared key.
    /// </summary>
    public class StorageCredentialsAccountAndKey
    {
        public StorageCredentialsAccountAndKey(string accountName, string key)
        {
            AccountName = accountName;
            SharedKey = new StorageSharedKeyCredential(accountName, key);
        }

        public string AccountName { get; private set; }

        internal StorageSharedKeyCredential SharedKey { get; private set; }
    }
}
