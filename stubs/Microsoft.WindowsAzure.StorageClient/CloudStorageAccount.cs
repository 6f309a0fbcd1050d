// Plain replacement for the old storage client library, handing on to Azure.Storage.Blobs.
using System;
using Azure.Storage.Blobs;
using Microsoft.WindowsAzure.StorageClient;

namespace Microsoft.WindowsAzure
{
    /// <summary>
    /// A storage account, made from a name and key or from a connection string.
    /// </summary>
    public class CloudStorageAccount
    {
        private readonly BlobServiceClient _service;

        public CloudStorageAccount(StorageCredentialsAccountAndKey credentials, bool useHttps)
        {
            string implied = string.Format("{0}://{1}.blob.core.windows.net", useHttps ? "https" : "http", credentials.AccountName);
            _service = new BlobServiceClient(EndpointSetting.Resolve(credentials.AccountName, implied), credentials.SharedKey);
        }

        private CloudStorageAccount(BlobServiceClient service)
        {
            _service = service;
        }

        /// <summary>
        /// Reads a standard connection string (DefaultEndpointsProtocol, AccountName, AccountKey,
        /// BlobEndpoint, EndpointSuffix, or UseDevelopmentStorage=true). A BlobEndpoint given in
        /// the string is used as is; otherwise AZBACKUP_BLOB_ENDPOINT, when set, supplies it.
        /// A malformed string throws FormatException.
        /// </summary>
        public static CloudStorageAccount Parse(string connectionString)
        {
            if (connectionString == null)
                throw new ArgumentNullException("connectionString");

            string accountName = null;
            bool hasBlobEndpoint = false, development = false;
            foreach (string part in connectionString.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = part.IndexOf('=');
                if (equals <= 0)
                    throw new FormatException("Invalid storage connection string.");
                string key = part.Substring(0, equals).Trim();
                string value = part.Substring(equals + 1).Trim();
                if (key.Equals("AccountName", StringComparison.OrdinalIgnoreCase))
                    accountName = value;
                else if (key.Equals("BlobEndpoint", StringComparison.OrdinalIgnoreCase))
                    hasBlobEndpoint = true;
                else if (key.Equals("UseDevelopmentStorage", StringComparison.OrdinalIgnoreCase))
                    development = value.Equals("true", StringComparison.OrdinalIgnoreCase);
            }

            if (!development && !hasBlobEndpoint && accountName != null && EndpointSetting.IsSet)
                connectionString = connectionString.TrimEnd(';') + ";BlobEndpoint=" + EndpointSetting.Resolve(accountName, null).AbsoluteUri;

            try
            {
                return new CloudStorageAccount(new BlobServiceClient(connectionString));
            }
            catch (Exception ex) when (!(ex is FormatException))
            {
                throw new FormatException("Invalid storage connection string.", ex);
            }
        }

        public CloudBlobClient CreateCloudBlobClient()
        {
            return new CloudBlobClient(_service);
        }
    }
}
