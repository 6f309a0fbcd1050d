// Plain stand-in for the DAC import/export web service that SqlAzureBackupEngine's DACService client calls for
// -bD AS: POST {endpoint}/Export with an <ExportInput> XML body; the answer is the request id.
// Usage: DacServiceStandIn [--port N] [--log FILE]   (port 0 = a free port; prints "listening on PORT")
// The client finds it through AZBACKUP_DAC_ENDPOINT=http://127.0.0.1:PORT
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;

namespace DacServiceStandIn
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            int port = 0;
            string logFile = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length)
                    port = int.Parse(args[++i]);
                else if (args[i] == "--log" && i + 1 < args.Length)
                    logFile = args[++i];
                else
                {
                    Console.Error.WriteLine("usage: DacServiceStandIn [--port N] [--log FILE]");
                    return 2;
                }
            }

            if (port == 0)
            {
                // HttpListener takes no port 0: take a free port from the system first.
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("listening on " + port);
            Console.Out.Flush();

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string body;
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();

                int status;
                string answer;
                if (context.Request.HttpMethod != "POST" || !context.Request.Url.AbsolutePath.TrimEnd('/').EndsWith("/Export", StringComparison.OrdinalIgnoreCase))
                {
                    status = 404;
                    answer = "Only POST .../Export is served here.";
                }
                else
                {
                    if (logFile != null)
                        File.AppendAllText(logFile, body + Environment.NewLine);
                    answer = Check(body);
                    status = answer == null ? 200 : 400;
                    if (answer == null)
                        answer = Guid.NewGuid().ToString();
                }

                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.StatusCode = status;
                context.Response.ContentType = "text/plain; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        /// <summary>The export must name a server, a database, a login and a blob URL. Returns the error or null.</summary>
        private static string Check(string body)
        {
            XElement input;
            try
            {
                input = XElement.Parse(body);
            }
            catch (Exception e)
            {
                return "The export request is not valid XML: " + e.Message;
            }
            if (input.Name.LocalName != "ExportInput")
                return "The export request must be an ExportInput element.";
            foreach (string name in new[] { "ServerName", "DatabaseName", "UserName", "BlobUrl" })
            {
                XElement element = input.Element(name);
                if (element == null || string.IsNullOrWhiteSpace(element.Value))
                    return "The export request does not name the " + name + ".";
            }
            Uri blobUrl;
            if (!Uri.TryCreate(input.Element("BlobUrl").Value, UriKind.Absolute, out blobUrl))
                return "The BlobUrl is not an absolute URL.";
            return null;
        }
    }
}
