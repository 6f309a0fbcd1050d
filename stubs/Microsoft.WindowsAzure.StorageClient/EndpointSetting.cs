// Plain replacement for the old storage client library, handing on to Azure.Storage.Blobs.
using System;

namespace Microsoft.WindowsAzure
{
    /// <summary>
    /// Where blob requests go. The environment variable AZBACKUP_BLOB_ENDPOINT, when set, is the
    /// blob endpoint URL for every account; each "{0}" in it is replaced with the account name
    /// (e.g. http://127.0.0.1:10000/{0} for a local service with path-style URLs). Without it the
    /// endpoint the caller implies is used, which is https://{account}.blob.core.windows.net.
    /// </summary>
    internal static class EndpointSetting
    {
        internal const string VariableName = "AZBACKUP_BLOB_ENDPOINT";

        internal static Uri Resolve(string accountName, string impliedEndpoint)
        {
            string setting = Environment.GetEnvironmentVariable(VariableName);
            if (string.IsNullOrEmpty(setting))
                return new Uri(impliedEndpoint);
            return new Uri(setting.Replace("{0}", accountName));
        }

        internal static bool IsSet
        {
            get { return !string.IsNullOrEmpty(Environment.GetEnvironmentVariable(VariableName)); }
        }
    }
}
