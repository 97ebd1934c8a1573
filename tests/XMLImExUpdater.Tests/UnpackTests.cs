using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using BELNOLIO.WebUpdating;
using Xunit;

namespace XMLImExUpdater.Tests
{
    public class UnpackTests : ServerSandbox
    {
        private const string AppId = "webupdatingtest";

        /// <summary>
        /// This lies outside Root, so the sandbox's Dispose does not remove it.
        /// </summary>
        private readonly string workfolder = Path.Combine(Path.GetTempPath(), AppId);

        // Writes what innounp unpacks from a setup into folder.
        private void WritePackage(string folder)
        {
            // Each file's content is "new " plus its package path, so an assertion can tell which
            // source file landed where; for example, app/sub/b.txt must read "new
            // {app}/sub/b.txt".
            string[] files = { "{app}/a.txt", "{app}/keep.ini", "{app}/sub/b.txt", "{commonappdata}/DraraLix/OnlineOrder/x.dat", "{commondocs}/doc.txt" };
            foreach (string file in files)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, file)));
                File.WriteAllText(Path.Combine(folder, file), "new " + file);
            }
            Directory.CreateDirectory(Path.Combine(folder, "{tmp}"));
            // One instruction marks {app}/keep.ini as never overwritten; the spread test then
            // expects keep.ini to keep "old keep".
            File.WriteAllText(Path.Combine(folder, "{tmp}", "Instructions.xml"),
                "<ArrayOfUpdateInstructionModel><UpdateInstructionModel><NeverOverwrites><string>{app}/keep.ini</string></NeverOverwrites></UpdateInstructionModel></ArrayOfUpdateInstructionModel>");
        }

        /// <summary>
        /// These folders sit under Root and are deleted with it on Dispose.
        /// </summary>
        private string Folder(string name)
        {
            return Path.Combine(this.Root, name);
        }

        [Fact]
        public void UpdateStage1UnpacksTheFirstFileAndStartsTheNextStage()
        {
            // setup.exe is listed first and extra.txt second; the test expects the first to be
            // unpacked and the rest to be written, one name a line, to ADDITIONAL_FILES_FILENAME
            // in the work folder.
            this.Publish(AppId, "client", "2.0.0.0", "setup.exe", "extra.txt");
            this.WritePackage(this.Folder("package"));
            File.Copy(StandIn, Path.Combine(this.Folder("package"), "{app}", "XMLImExUpdater.exe"));
            ZipFile.CreateFromDirectory(this.Folder("package"), this.Data(AppId, "setup.exe"));
            File.WriteAllText(this.Data(AppId, "extra.txt"), "extra");
            UpdateController.Instance.UpdateStage1(AppId);
            Assert.Equal("new {app}/sub/b.txt", File.ReadAllText(Path.Combine(this.workfolder, "{app}", "sub", "b.txt")));
            Assert.True(File.Exists(Path.Combine(this.workfolder, "{commonappdata}", "DraraLix", "OnlineOrder", "x.dat")));
            Assert.Equal(new[] { "extra.txt" }, File.ReadAllLines(Path.Combine(this.workfolder, UpdateController.ADDITIONAL_FILES_FILENAME)));
        }

        [Fact]
        public void UpdateStage1FailsWithoutAnUnpackableFirstFile()
        {
            // A version with no file names: the test expects UpdateStage1 to throw with "No files
            // were downloaded".
            this.Publish(AppId, "client", "2.0.0.0");
            Exception noFiles = Assert.Throws<Exception>(() => UpdateController.Instance.UpdateStage1(AppId));
            Assert.Contains("No files were downloaded", noFiles.Message);
            File.WriteAllText(this.Data(AppId, "setup.exe"), "no archive");
            this.Publish(AppId, "client", "2.0.0.0", "setup.exe");
            Exception badSetup = Assert.Throws<Exception>(() => UpdateController.Instance.UpdateStage1(AppId));
            Assert.Contains("Incorrect exitcode", badSetup.Message);
            // With a WaitTime of 1, the test expects UnPack to give up waiting on the unpacker and
            // throw "did not exit".
            UnpackerHelper slow = new UnpackerHelper { Unpacker = this.Data("update", "innounp.exe"), WorkFolder = this.Root, WaitTime = 1 };
            Exception timeout = Assert.Throws<Exception>(() => slow.UnPack(this.Data(AppId, "setup.exe")));
            Assert.Contains("did not exit", timeout.Message);
        }

        [Fact]
        public void SpreadUnPackedFilesInstallsTheFoldersAndBacksUpWhatItReplaces()
        {
            this.WritePackage(this.Folder("work"));
            Directory.CreateDirectory(this.Folder("app"));
            File.WriteAllText(Path.Combine(this.Folder("app"), "a.txt"), "old a");
            File.WriteAllText(Path.Combine(this.Folder("app"), "keep.ini"), "old keep");
            UpdateController controller = UpdateController.Instance;
            // Pointing all three target folders inside Root keeps the spread away from real
            // install and data folders.
            controller.AppFolder = this.Folder("app");
            controller.AppDataFolder = this.Folder("appdata");
            controller.CommonDocsFolder = this.Folder("docs");
            controller.SpreadUnPackedFiles(this.Folder("work"), this.Folder("backups"));
            Assert.Equal("new {app}/a.txt", File.ReadAllText(Path.Combine(this.Folder("app"), "a.txt")));
            Assert.Equal("new {app}/sub/b.txt", File.ReadAllText(Path.Combine(this.Folder("app"), "sub", "b.txt")));
            // The test expects the two folders below {commonappdata} to be dropped, so x.dat lands
            // directly in AppDataFolder.
            Assert.Equal("new {commonappdata}/DraraLix/OnlineOrder/x.dat", File.ReadAllText(Path.Combine(this.Folder("appdata"), "x.dat")));
            Assert.Equal("new {commondocs}/doc.txt", File.ReadAllText(Path.Combine(this.Folder("docs"), "doc.txt")));
            Assert.Equal("old keep", File.ReadAllText(Path.Combine(this.Folder("app"), "keep.ini")));
            // Single demands exactly one backup folder per spread, and inside it the replaced file
            // keeps its placeholder path, {app}/a.txt.
            string backup = Directory.GetDirectories(this.Folder("backups")).Single();
            Assert.Equal("old a", File.ReadAllText(Path.Combine(backup, "{app}", "a.txt")));
        }

        [Fact]
        public void LoadInstructionsWritesTheDefaultWhenThePackageHasNone()
        {
            // This package has no {tmp}/Instructions.xml.
            Directory.CreateDirectory(Path.Combine(this.Folder("work"), "{app}"));
            File.WriteAllText(Path.Combine(this.Folder("work"), "{app}", "texter.cds"), "new texter");
            Directory.CreateDirectory(this.Folder("app"));
            File.WriteAllText(Path.Combine(this.Folder("app"), "texter.cds"), "old texter");
            UpdateController.Instance.AppFolder = this.Folder("app");
            UpdateController.Instance.SpreadUnPackedFiles(this.Folder("work"), this.Folder("backups"));
            // texter.cds keeps its old content even though no instruction names it, so the test
            // expects the default instructions to protect it, and the default to be written at the
            // work folder's root.
            Assert.Equal("old texter", File.ReadAllText(Path.Combine(this.Folder("app"), "texter.cds")));
            Assert.True(File.Exists(Path.Combine(this.Folder("work"), "Instructions.xml")));
        }
    }
}
