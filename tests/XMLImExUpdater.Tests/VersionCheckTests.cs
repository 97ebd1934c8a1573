using System;
using System.IO;
using System.Linq;
using BELNOLIO.WebUpdating;
using XMLImExUpdater.net.belnolio.external;
using Xunit;

namespace XMLImExUpdater.Tests
{
    public class VersionCheckTests : ServerSandbox
    {
        [Fact]
        public void CheckversionExitsOneOnlyWhenTheServiceHasANewerVersion()
        {
            File.Copy(StandIn, Path.Combine(this.Root, "XMLImExport.exe"));
            // Main is expected to find XMLImExport.exe in the current directory; the sandbox's
            // Dispose restores the old directory.
            Environment.CurrentDirectory = this.Root;
            this.Publish("xmlimexport", "client", "1.3.0.0");
            Assert.Equal(1, Program.Main(new[] { "checkversion" }));
            Assert.Equal("1.3.0.0", new SoftUpdateServiceServiceService().getVersionInfo("xmlimexport").client.version);
            this.Publish("xmlimexport", "client", "1.2.3.4");
            // An equal version is not an update, so the exit code is 0.
            Assert.Equal(0, Program.Main(new[] { "checkversion" }));
        }

        [Fact]
        public void UpdateDownloadsTheClientFilesAndStartsTheSetup()
        {
            File.Copy(StandIn, Path.Combine(this.Root, "XMLImExport.exe"));
            Environment.CurrentDirectory = this.Root;
            // readme.txt is listed before the setup, yet the test expects the printed path to be
            // the setup's.
            this.Publish("xmlimexport", "client", "2.0.0.0", "readme.txt", "setup-2.0.0.0.exe");
            File.WriteAllText(this.Data("xmlimexport", "readme.txt"), "new version");
            File.Copy(StandIn, this.Data("xmlimexport", "setup-2.0.0.0.exe"));
            string tempfolder = Path.Combine(Path.GetTempPath(), "xmlimexport");
            Directory.CreateDirectory(tempfolder);
            // The assertion below lists only the two downloaded files, so this leftover must be
            // cleared by the update.
            File.WriteAllText(Path.Combine(tempfolder, "old.txt"), "left from before");
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            // Console.Out is captured to read the printed path and is restored in finally, so that
            // a failing Main does not leave later tests writing into this StringWriter.
            Console.SetOut(output);
            try
            {
                Assert.Equal(2, Program.Main(new[] { "update" }));
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Equal(new[] { "readme.txt", "setup-2.0.0.0.exe" }, Directory.GetFiles(tempfolder).Select(Path.GetFileName).OrderBy(name => name));
            Assert.Equal("new version", File.ReadAllText(Path.Combine(tempfolder, "readme.txt")));
            Assert.Equal(Path.Combine(tempfolder, "setup-2.0.0.0.exe"), output.ToString().Trim());
        }

        [Fact]
        public void FetchUpdateDownloadsTheFilesOfTheRole()
        {
            this.Publish("xmlimexport", "client", "2.0.0.0", "client.dat");
            this.Publish("xmlimexport", "server", "2.0.0.0", "server.dat");
            File.WriteAllText(this.Data("xmlimexport", "server.dat"), "server part");
            UpdateController.Instance.AppRole = UpdateController.ApplicationRole.Server;
            // With AppRole Server, only server.dat is expected in Root; client.dat was never
            // written to the data folder.
            string[] files = UpdateController.Instance.FetchUpdate("xmlimexport", this.Root);
            Assert.Equal(new[] { Path.Combine(this.Root, "server.dat") }, files);
            Assert.Equal("server part", File.ReadAllText(files[0]));
        }

        // The stand-in is at 1.2.3.4; each row takes another branch of the comparison.
        [Theory]
        [InlineData(UpdateController.ApplicationRole.Server, "1.2.3.4", "1.3.0.0", true)]
        [InlineData(UpdateController.ApplicationRole.StandAlone, "2.0.0.0", "0.0.0.0", true)]
        [InlineData(UpdateController.ApplicationRole.Client, "0.9.9.9", "9.0.0.0", false)]
        [InlineData(UpdateController.ApplicationRole.Client, "1.3.0.0", "0.0.0.0", true)]
        [InlineData(UpdateController.ApplicationRole.StandAlone, "1.1.9.9", "9.0.0.0", false)]
        [InlineData(UpdateController.ApplicationRole.StandAlone, "1.2.4.0", "0.0.0.0", true)]
        [InlineData(UpdateController.ApplicationRole.Client, "1.2.3.9", "9.0.0.0", false)]
        public void SearchForUpdateComparesTheRolesVersion(UpdateController.ApplicationRole role, string client, string server, bool expected)
        {
            this.Publish("xmlimexport", "client", client);
            this.Publish("xmlimexport", "server", server);
            UpdateController.Instance.AppRole = role;
            Assert.Equal(expected, UpdateController.Instance.SearchForUpdate("xmlimexport", StandIn));
        }
    }
}
