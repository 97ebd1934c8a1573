using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using BELNOLIO.WebUpdating;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace XMLImExUpdater.Tests
{
    // A folder of the test's own, the stand-in update server on a free port in-process, answering from
    // Root/data, and the program's fixed URLs sent to it through WebRequest.DefaultWebProxy.
    public class ServerSandbox : IDisposable
    {
        // The XMLImExport stand-in, built at version 1.2.3.4 for the tests.
        public static readonly string StandIn = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "XMLImExport.exe");

        public readonly string Root = Path.Combine(Path.GetTempPath(), "xmlimexupdater-tests-" + Guid.NewGuid().ToString("N"));

        private readonly UpdateServer.UpdateServer server;

        private readonly IWebProxy oldProxy = WebRequest.DefaultWebProxy;

        private readonly string oldDirectory = Environment.CurrentDirectory;

        public ServerSandbox()
        {
            Directory.CreateDirectory(this.Data("update"));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "innounp.exe"), this.Data("update", "innounp.exe"));
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            this.server = new UpdateServer.UpdateServer(this.Data(), port);
            this.server.Start();
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
        }

        public string Data(params string[] parts)
        {
            return Path.Combine(Path.Combine(this.Root, "data"), Path.Combine(parts));
        }

        // Writes <data>/<appId>/<role>.txt: the version, then the names of files that lie in that folder already.
        public void Publish(string appId, string role, string version, params string[] files)
        {
            Directory.CreateDirectory(this.Data(appId));
            File.WriteAllLines(this.Data(appId, role + ".txt"), new[] { version }.Concat(files));
        }

        public void Dispose()
        {
            this.server.Stop();
            WebRequest.DefaultWebProxy = this.oldProxy;
            Environment.CurrentDirectory = this.oldDirectory;
            UpdateController.Instance.AppRole = UpdateController.ApplicationRole.StandAlone;
            Directory.Delete(this.Root, true);
        }
    }
}
