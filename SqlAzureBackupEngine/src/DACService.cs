using System;
using System.Net.Http;
using System.Text;
using System.Xml.Linq;

namespace Devart.DACWebService
{
    /// <summary>
    /// The source database of a DAC export request.
    /// </summary>
    public sealed class ConnectionInfo
    {
        public string ServerName { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public string DatabaseName { get; set; }
    }
}

namespace Devart
{
    /// <summary>
    /// The blob a DAC export writes the .bacpac to, and the key that grants access to it.
    /// </summary>
    public sealed class StorageSettings
    {
        public string BlobUrl { get; set; }

        public string AccessKey { get; set; }

        /// <summary>
        /// DACService.StorageAccessKey or DACService.SharedAccessKey.
        /// </summary>
        public string AccessKeyType { get; set; }
    }

    /// <summary>
    /// Client of the DAC import/export web service. Export posts the request as XML to
    /// {endpoint}/Export and returns the request id the service answers with. The endpoint is the
    /// environment variable AZBACKUP_DAC_ENDPOINT (the code names no address of its own).
    /// </summary>
    public sealed class DACService
    {
        public const string StorageAccessKey = "StorageAccessKey";
        public const string SharedAccessKey = "SharedAccessKey";

        internal const string EndpointVariable = "AZBACKUP_DAC_ENDPOINT";

        public DACService()
        {
            Url = Environment.GetEnvironmentVariable(EndpointVariable);
        }

        public string Url { get; set; }

        /// <summary>
        /// Asks the service to export the database to the blob. The body is
        /// &lt;ExportInput&gt; with ServerName, UserName, Password, DatabaseName, BlobUrl, AccessKey
        /// and AccessKeyType elements; a success answer holds the request id (a GUID) as plain text.
        /// Any other answer throws with the text the service sent.
        /// </summary>
        public Guid Export(Devart.DACWebService.ConnectionInfo connectionInfo, StorageSettings storageSettings)
        {
            XElement request = new XElement("ExportInput",
                new XElement("ServerName", connectionInfo.ServerName),
                new XElement("UserName", connectionInfo.UserName),
                new XElement("Password", connectionInfo.Password),
                new XElement("DatabaseName", connectionInfo.DatabaseName),
                new XElement("BlobUrl", storageSettings.BlobUrl),
                new XElement("AccessKey", storageSettings.AccessKey),
                new XElement("AccessKeyType", storageSettings.AccessKeyType));

            if (string.IsNullOrEmpty(Url))
                throw new InvalidOperationException("The DAC service address is not set: " + EndpointVariable + ".");

            using (HttpClient client = new HttpClient())
            using (HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Post, Url.TrimEnd('/') + "/Export"))
            {
                message.Content = new StringContent(request.ToString(), Encoding.UTF8, "application/xml");
                using (HttpResponseMessage response = client.Send(message))
                {
                    string text;
                    using (System.IO.StreamReader reader = new System.IO.StreamReader(response.Content.ReadAsStream()))
                        text = reader.ReadToEnd();
                    if (!response.IsSuccessStatusCode)
                        throw new InvalidOperationException(string.Format("The DAC service has rejected the export request ({0}): {1}", (int)response.StatusCode, text));

                    return Guid.Parse(text.Trim());
                }
            }
        }
    }
}
