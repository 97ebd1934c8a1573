// Stand-in for the update web service (SOAP getVersionInfo at UpdateController.UPDATE_WS_URL) and the
// download servers (UNPACKER_URL and the file URLs that the service names), which can't be had here.
// It answers from a data folder of its own:
//   <data>/<appname>/client.txt and server.txt: first line the version, then one file name a line;
//   the files lie in <data>/<appname>/; GET serves any <data>/<path>, as /update/innounp.exe.
// Requests may come in proxy form (absolute URL in the request line), so that http_proxy, or
// WebRequest.DefaultWebProxy, sends the program's fixed URLs here.
// Start: mono UpdateServer.exe <data folder> [port]
using System;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;

namespace UpdateServer
{
    public class UpdateServer
    {
        private const string EnvelopeFormat = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:ns1=\"urn:LibSoftwareVersions-SoftUpdateServiceService\" xmlns:ns2=\"urn:LibSoftwareVersions\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:SOAP-ENC=\"http://schemas.xmlsoap.org/soap/encoding/\" SOAP-ENV:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\"><SOAP-ENV:Body>{0}</SOAP-ENV:Body></SOAP-ENV:Envelope>";

        private readonly string dataFolder;

        private readonly HttpListener listener = new HttpListener();

        public UpdateServer(string dataFolder, int port)
        {
            this.dataFolder = dataFolder;
            this.listener.Prefixes.Add(string.Format("http://*:{0}/", port));
        }

        public static int Main(string[] args)
        {
            int port = args.Length > 1 ? int.Parse(args[1]) : 8080;
            new UpdateServer(args[0], port).Start();
            Console.WriteLine("Serving {0} on port {1}; use http_proxy=http://127.0.0.1:{1}", args[0], port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        public void Start()
        {
            this.listener.Start();
            new Thread(this.Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            this.listener.Close();
        }

        private void Serve()
        {
            while (this.listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = this.listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    this.Answer(context.Request, context.Response);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        private void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            byte[] body;
            if (request.HttpMethod == "POST")
            {
                XmlDocument soap = new XmlDocument();
                soap.Load(request.InputStream);
                string appname = soap.GetElementsByTagName("appname")[0].InnerText;
                string host = request.Headers["Host"];
                string result;
                if (Directory.Exists(Path.Combine(this.dataFolder, appname)))
                {
                    result = string.Format("<ns1:getVersionInfoResponse><Result xsi:type=\"ns2:TVersionInfo\"><appname xsi:type=\"xsd:string\">{0}</appname>{1}{2}</Result></ns1:getVersionInfoResponse>",
                        SecurityElement.Escape(appname), this.Details("client", appname, host), this.Details("server", appname, host));
                }
                else
                {
                    response.StatusCode = 500;
                    result = string.Format("<SOAP-ENV:Fault><faultcode>SOAP-ENV:Client</faultcode><faultstring>Unknown application {0}</faultstring></SOAP-ENV:Fault>", SecurityElement.Escape(appname));
                }
                response.ContentType = "text/xml; charset=utf-8";
                body = Encoding.UTF8.GetBytes(string.Format(EnvelopeFormat, result));
            }
            else
            {
                string file = Path.Combine(this.dataFolder, Uri.UnescapeDataString(request.Url.AbsolutePath).TrimStart('/'));
                if (!File.Exists(file))
                {
                    response.StatusCode = 404;
                    return;
                }
                response.ContentType = "application/octet-stream";
                body = File.ReadAllBytes(file);
            }
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }

        private string Details(string role, string appname, string host)
        {
            string file = Path.Combine(Path.Combine(this.dataFolder, appname), role + ".txt");
            if (!File.Exists(file))
            {
                return string.Empty;
            }
            string[] lines = File.ReadAllLines(file);
            StringBuilder items = new StringBuilder();
            int count = 0;
            for (int i = 1; i < lines.Length; i++)
            {
                if (lines[i].Trim().Length > 0)
                {
                    items.AppendFormat("<item xsi:type=\"xsd:string\">{0}</item>", SecurityElement.Escape(string.Format("http://{0}/{1}/{2}", host, appname, lines[i].Trim())));
                    count++;
                }
            }
            return string.Format("<{0} xsi:type=\"ns2:TVersionDetails\"><version xsi:type=\"xsd:string\">{1}</version><files SOAP-ENC:arrayType=\"xsd:string[{2}]\" xsi:type=\"SOAP-ENC:Array\">{3}</files></{0}>",
                role, SecurityElement.Escape(lines[0].Trim()), count, items);
        }
    }
}
