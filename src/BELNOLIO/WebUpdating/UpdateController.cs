/*
 * Drives a two-stage self-update against a SOAP version service. SearchForUpdate asks the service
 * for the version that matches AppRole and compares it with a file's version. UpdateStage1
 * downloads the role's files into a fresh temp folder, unpacks the first with UnPack, records the
 * rest in thesetoo.txt and starts the unpacked copy of the running executable with folder
 * arguments. SpreadUnPackedFiles then backs up and replaces the installed files from that work
 * folder, using AppFolder, AppDataFolder and CommonDocsFolder, which must be set first.
 */
using System;
using System.IO;
using System.Net;
using System.Diagnostics;
using System.Collections.Generic;

using log4net;
using System.Reflection;
using XMLImExUpdater.net.belnolio.external;

namespace BELNOLIO.WebUpdating
{
    public class UpdateController
    {
        /// <summary>
        /// One file to install: its current installed path, where a copy of it goes before it is
        /// overwritten, and the extracted file that replaces it.
        /// </summary>
        private class UpdateFileRecord
        {
            public string Originalfilename = string.Empty;

            public string Backupfilename = string.Empty;

            public string Updatefilename = string.Empty;
        }

        /// <summary>
        /// Links a placeholder folder name used in the extracted tree, such as {app}, to the real
        /// folder it is installed into.
        /// </summary>
        private class Pair
        {
            public string Folder = string.Empty;

            public string PhysicalFolder = string.Empty;
        }

        /// <summary>
        /// Chooses which part of the service's version info is used: Server takes the server
        /// details, while Client and StandAlone both take the client details.
        /// </summary>
        public enum ApplicationRole
        {
            Client,
            Server,
            StandAlone
        }

        /// <summary>
        /// Endpoint assigned to the service proxy before each getVersionInfo call.
        /// </summary>
        public const string UPDATE_WS_URL = "http://updates.example/updates/service.php?wsdl";

        /// <summary>
        /// Download location of the unpacker; its last path segment also names the local copy.
        /// </summary>
        public const string UNPACKER_URL = "http://download.example/update/innounp.exe";

        /// <summary>
        /// UpdateStage1 writes this file into the work folder, with one file name per line for
        /// every downloaded file after the first.
        /// </summary>
        public const string ADDITIONAL_FILES_FILENAME = "thesetoo.txt";

        /// <summary>
        /// Switch names that UpdateStage1 passes to the process it starts; each folder switch is
        /// followed by a space and the folder path.
        /// </summary>
        public const string CMDPARAM_WEBUPDATE = "/webupdate";

        public const string CMDPARAM_WORKFOLDER = "/workfolder";

        public const string CMDPARAM_APPFOLDER = "/appfolder";

        public const string CMDPARAM_APPDATAFOLDER = "/appdatafolder";

        public const string CMDPARAM_COMMONDOCSFOLDER = "/commondocsfolder";

        private static ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private static UpdateController instance = null;

        /// <summary>
        /// Created on first access and reused afterwards; the constructor stays public, so separate
        /// instances can still be made.
        /// </summary>
        public static UpdateController Instance
        {
            get
            {
                if (UpdateController.instance == null)
                {
                    UpdateController.instance = new UpdateController();
                }
                return UpdateController.instance;
            }
        }

        /// <summary>
        /// Installed location mapped to the {app} placeholder; UpdateStage1 passes it on, and
        /// SpreadUnPackedFiles uses it as a destination, as it does AppDataFolder for
        /// {commonappdata} and CommonDocsFolder for {commondocs}.
        /// </summary>
        public string AppFolder
        {
            get;
            set;
        }

        public string AppDataFolder
        {
            get;
            set;
        }

        public string CommonDocsFolder
        {
            get;
            set;
        }

        public UpdateController.ApplicationRole AppRole
        {
            get;
            set;
        }

        /// <summary>
        /// Defaults to StandAlone, which reads the client part of the version info.
        /// </summary>
        public UpdateController()
        {
            this.AppRole = UpdateController.ApplicationRole.StandAlone;
        }

        /// <summary>
        /// Downloads the unpacker into workDir, overwriting any earlier copy, and returns its full
        /// local path; download errors propagate to the caller.
        /// </summary>
        public string FetchUnPacker(string workDir)
        {
            string result;
            try
            {
                string fileName = System.IO.Path.GetFileName(UpdateController.UNPACKER_URL);
                string unpacker = System.IO.Path.Combine(workDir, fileName);
                WebClient webClient = new WebClient();
                webClient.DownloadFile(new System.Uri(UpdateController.UNPACKER_URL), unpacker);
                result = unpacker;
            }
            catch (System.Exception)
            {
                throw;
            }

            return result;
        }

        /// <summary>
        /// Fetches the version info for appId, picks the file URL list for AppRole and downloads
        /// each URL into tempfolder under the URL's last path segment. Returns the local paths in
        /// the server's order; two URLs ending in the same name write the same local file. An empty
        /// list gives an empty array. A failed download is logged and rethrown, and files already
        /// saved stay in tempfolder.
        /// </summary>
        public string[] FetchUpdate(string appId, string tempfolder)
        {

                System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();

                SoftUpdateServiceServiceService s = new SoftUpdateServiceServiceService();
                s.Url = UpdateController.UPDATE_WS_URL;
                XMLImExUpdater.net.belnolio.external.TVersionInfo versioninfo = s.getVersionInfo(appId);
                 string[] files = new string[0];
                switch (this.AppRole)
                {
                    case UpdateController.ApplicationRole.Server:
                        files = versioninfo.server.files;
                        break;
                    case UpdateController.ApplicationRole.Client:
                        files = versioninfo.client.files;
                        break;
                    case UpdateController.ApplicationRole.StandAlone:
                        files = versioninfo.client.files;
                        break;
                    default:
                        // Reached only for a value outside the three defined roles, such as an
                        // integer cast to ApplicationRole.
                        throw new System.Exception(string.Format("ApplicationRole {0} is not handled in switch-statement.", this.AppRole.ToString()));
                }
                if (files.Length != 0)
                {
                    for (int i = 0; i < files.Length; i++)
                    {
                        string url = files[i];
                        string fileName = System.IO.Path.GetFileName(url);
                        fileName = System.IO.Path.Combine(tempfolder, fileName);
                        UpdateController.logger.Info(string.Format("Downloading file {0:s} to {1:s}", url, fileName));
                        System.IO.Stream stream = null;
                        System.IO.Stream fileStream = null;
                        System.Net.WebResponse webResponse = null;
                        try
                        {
                            System.Net.WebRequest webRequest = System.Net.WebRequest.Create(url);
                            if (webRequest != null)
                            {
                                webResponse = webRequest.GetResponse();
                                try
                                {
                                    if (webResponse != null)
                                    {
                                        stream = webResponse.GetResponseStream();
                                        fileStream = System.IO.File.Create(fileName);
                                        try
                                        {
                                            // Copies the response in 8096-byte chunks until Read
                                            // returns 0; that last pass writes zero bytes.
                                            byte[] buffer = new byte[8096];
                                            int read;
                                            do
                                            {
                                                read = stream.Read(buffer, 0, buffer.Length);
                                                fileStream.Write(buffer, 0, read);
                                            }
                                            while (read > 0);
                                            // A path is recorded only after its whole body has
                                            // been written.
                                            list.Add(fileName);
                                        }
                                        finally
                                        {
                                            fileStream.Close();
                                        }
                                    }
                                }
                                finally
                                {
                                    // Closing the response also releases the stream taken from it.
                                    webResponse.Close();
                                }
                            }
                        }
                        catch (System.Exception ex)
                        {
                            UpdateController.logger.Debug("DownLoadFile", ex);
                            throw ex;
                        }
                    }
                }
                return list.ToArray();

        }

        /// <summary>
        /// Reads the version resource of currentVersionFileName and delegates; a relative name
        /// resolves against the current directory. Errors, including a missing file, are logged and
        /// rethrown.
        /// </summary>
        public bool SearchForUpdate(string appId, string currentVersionFileName)
        {
            bool result;
            try
            {
                System.Diagnostics.FileVersionInfo fileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(currentVersionFileName);
                result = this.SearchForUpdate(appId, fileVersionInfo);
            }
            catch (System.Exception exception)
            {

                UpdateController.logger.Error(exception.Message, exception);
                throw;
            }
            return result;
        }

        /// <summary>
        /// Returns true when the service's version for AppRole is newer than currentversion. The
        /// version string is split on literal dots into Major, Minor, Release and Build. Parsing
        /// stops at the first part that is missing or not a number, and the later parts stay 0;
        /// e.g. 2.3 leaves Release and Build at 0.
        /// </summary>
        public bool SearchForUpdate(string appId, System.Diagnostics.FileVersionInfo currentversion)
        {
            UpdateController.logger.Info("Searching for updates...");

                SoftUpdateServiceServiceService s = new SoftUpdateServiceServiceService();
                s.Url = UpdateController.UPDATE_WS_URL;
                XMLImExUpdater.net.belnolio.external.TVersionInfo versioninfo = s.getVersionInfo(appId);
                string version = "";
                switch (this.AppRole)
                {
                    case UpdateController.ApplicationRole.Server:
                        version = versioninfo.server.version;
                        break;
                    case UpdateController.ApplicationRole.Client:
                        version = versioninfo.client.version;
                        break;
                    case UpdateController.ApplicationRole.StandAlone:
                        version = versioninfo.client.version;
                        break;
                    default:
                        throw new System.Exception(string.Format("ApplicationRole {0} is not handled in switch-statement.", this.AppRole.ToString()));
                }
                System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("\\.");
                string[] array = regex.Split(version);
                VersionNumber versionNumber = new VersionNumber();
                try
                {
                    versionNumber.Major = int.Parse(array[0]);
                    versionNumber.Minor = int.Parse(array[1]);
                    versionNumber.Release = int.Parse(array[2]);
                    versionNumber.Build = int.Parse(array[3]);
                }
                catch (System.Exception)
                {
                }
                bool result;
                if (currentversion.FileMajorPart > versionNumber.Major)
                {
                    result = false;
                }
                else if (currentversion.FileMajorPart < versionNumber.Major)
                {
                    result = true;
                }
                else if (currentversion.FileMinorPart > versionNumber.Minor)
                {
                    result = false;
                }
                else if (currentversion.FileMinorPart < versionNumber.Minor)
                {
                    result = true;
                }
                else if (currentversion.FileBuildPart < versionNumber.Release)
                {
                    result = true;
                }
                else
                {
                    result = false;
                }
                return result;
        }

        /// <summary>
        /// Stage one of an update for appId. Clears and recreates Temp\appId, downloads the files,
        /// unpacks the first and lists the others in thesetoo.txt. It then starts the extracted
        /// {app} copy of the executable that has this assembly's file name, passing /webupdate and
        /// the folder switches. It returns as soon as that process starts, and no files are
        /// installed here. Throws when nothing was downloaded.
        /// </summary>
        public void UpdateStage1(string appId)
        {
    
            UpdateController.logger.Info("Start");
            string workfolder = System.IO.Path.GetTempPath();
            workfolder = System.IO.Path.Combine(workfolder, appId);
            try
            {
                if (System.IO.Directory.Exists(workfolder))
                {
                    // A failed delete is only logged; the work then continues in the existing
                    // folder, whose old contents remain.
                    try
                    {
                        System.IO.Directory.Delete(workfolder, true);
                    }
                    catch (System.Exception ex)
                    {
                        UpdateController.logger.Error(string.Format("Error when trying to delete temp folder {0}: {1}", workfolder, ex.Message), ex);
                    }
                }
                if (!System.IO.Directory.Exists(workfolder))
                {
                    System.IO.Directory.CreateDirectory(workfolder);
                }
                UpdateController.logger.Info("Downloading update ...");
                string[] files = this.FetchUpdate(appId, workfolder);
                UpdateController.logger.Info("Installning");
                if (files.Length == 0)
                {
                    throw new System.Exception("No files were downloaded and therefoe no files will be updated.");
                }
                // Only the first downloaded file is unpacked; which file comes first depends on
                // the service's file list.
                string file = files[0];   
                this.UnPack(workfolder, file);
                if (files.Length > 1)
                {
                    using (System.IO.TextWriter textWriter = System.IO.File.CreateText(System.IO.Path.Combine(workfolder, ADDITIONAL_FILES_FILENAME)))
                    {
                        for (int i = 1; i < files.Length; i++)
                        {
                            textWriter.WriteLine(System.IO.Path.GetFileName(files[i]));
                        }
                    }
                }
                // CodeBase is a URI, so its last segment gives the running file's name; e.g. a
                // CodeBase ending in /App/Up.exe yields Up.exe.
                string fileName = System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
                string path = System.IO.Path.Combine(workfolder, "{app}");
                path = System.IO.Path.Combine(path, fileName);
                System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
                list.Add(UpdateController.CMDPARAM_WEBUPDATE);
                list.Add(string.Format("{0} {1}", UpdateController.CMDPARAM_WORKFOLDER, workfolder));
                list.Add(string.Format("{0} {1}", UpdateController.CMDPARAM_APPFOLDER,  this.AppFolder));
                list.Add(string.Format("{0} {1}", UpdateController.CMDPARAM_APPDATAFOLDER, this.AppDataFolder));
                list.Add(string.Format("{0} {1}", UpdateController.CMDPARAM_COMMONDOCSFOLDER, this.CommonDocsFolder));
                // The arguments read like /webupdate /workfolder C:\T\app /appfolder C:\App,
                // followed by the two data folder switches in the same form.
                string arguments = string.Join(" ", list);
                System.Diagnostics.Process process = new System.Diagnostics.Process();
                process.StartInfo = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = path,
                    WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal,
                    Arguments = arguments
                };
                // The process is started and not waited on.
                process.Start();
            }
            finally
            {
                UpdateController.logger.Debug("Update finished");
                UpdateController.logger.Info("Finish");
            }
        }

        /// <summary>
        /// Downloads a fresh unpacker into workfolder and checks that both it and filename exist.
        /// An UnpackerHelper then extracts filename into workfolder with the default 60000 ms wait.
        /// Throws if either file is missing or the unpacker fails.
        /// </summary>
        public void UnPack(string workfolder, string filename)
        {
            UpdateController.logger.Debug("Unpacking data");
            string unpacker = this.FetchUnPacker(workfolder);
            if (!System.IO.File.Exists(unpacker))
            {
                UpdateController.logger.Debug("Unpacker is missing: " + unpacker);
                throw new System.Exception(string.Format("Utility {0:s} does not exist!. Unpack failed", unpacker));
            }
            if (!System.IO.File.Exists(filename))
            {
                UpdateController.logger.Debug(string.Format("Filename is missing: {0:s}", filename));
                throw new System.Exception(string.Format("Installation file is not available {0:s}", filename));
            }
            UpdateController.logger.Info("Creating backup folder");
            UnpackerHelper unpackerHelper = new UnpackerHelper();
            unpackerHelper.Unpacker = unpacker;
            unpackerHelper.WorkFolder = workfolder;
            UpdateController.logger.Info("Unpackning file ...");
            unpackerHelper.UnPack(filename);
            UpdateController.logger.Info("File unpacked ...");
        }

        /// <summary>
        /// Stage two installs the files extracted into workfolder. It creates a timestamped folder
        /// under backupsRoot, loads the instructions, lists the extracted files of each placeholder
        /// folder and maps each file to an installed, backup and source path. A file is skipped
        /// only when it is on the never-overwrite list and already exists at its installed path.
        /// All backups are made before any file is replaced, so a failure during installation
        /// leaves backups of every existing target. Errors are logged and rethrown.
        /// </summary>
        public void SpreadUnPackedFiles(string workfolder, string backupsRoot)
        {
            try
            {
                string backupfolder = UpdateController.CreateBackupFolder(backupsRoot);
                UnpackerHelper unpackerHelper = new UnpackerHelper();
                unpackerHelper.WorkFolder = workfolder;
                UpdateController.logger.Info("Unpackning file ...");
                unpackerHelper.LoadInstructions();
                System.Collections.Generic.List<UpdateController.UpdateFileRecord> list = new System.Collections.Generic.List<UpdateController.UpdateFileRecord>();
                System.Collections.Generic.List<UpdateController.Pair> folders = new System.Collections.Generic.List<UpdateController.Pair>();
                UpdateController.Pair item = new UpdateController.Pair
                {
                    Folder = "{app}",
                    PhysicalFolder = this.AppFolder
                };
                folders.Add(item);
                item = new UpdateController.Pair {
                    Folder = "{commonappdata}",
                    PhysicalFolder = this.AppDataFolder
                };
                folders.Add(item);
                item = new UpdateController.Pair
                {
                    Folder = "{commondocs}",
                    PhysicalFolder = this.CommonDocsFolder
                };
                folders.Add(item);
                UpdateController.logger.Debug("NeverOverwrites == ");
                if (unpackerHelper.Instructions != null)
                {
                    foreach (string arg in unpackerHelper.Instructions.NeverOverwrites)
                    {
                        UpdateController.logger.Debug(arg);
                    }
                }
                foreach (UpdateController.Pair pair in folders)
                {
                    string[] files = unpackerHelper.GetFiles(pair.Folder);
                    for (int i = 0; i < files.Length; i++)
                    {
                        string file = files[i];
                        string originalfilename = System.IO.Path.Combine(pair.PhysicalFolder, file);
                        string updatefilename = System.IO.Path.Combine(unpackerHelper.WorkFolder, pair.Folder);
                        // Extracted {commonappdata} files sit under DraraLix\OnlineOrder, which
                        // GetFiles stripped from the relative name, so the segment is added back
                        // for the source path only; e.g. data\x.db is read from
                        // workfolder\{commonappdata}\DraraLix\OnlineOrder\data\x.db and installed
                        // to AppDataFolder\data\x.db.
                        if (pair.Folder.ToUpper() == "{commonappdata}".ToUpper())
                        {
                            updatefilename = System.IO.Path.Combine(updatefilename, System.IO.Path.Combine("DraraLix", "OnlineOrder"));
                        }
                        updatefilename = System.IO.Path.Combine(updatefilename, file);
                        string instructionname = System.IO.Path.Combine(pair.Folder, file);
                        // Backups keep the placeholder folder level, e.g.
                        // backupfolder\{app}\sub\a.dll.
                        string backupfilename = System.IO.Path.Combine(System.IO.Path.Combine(backupfolder, pair.Folder), file);
                        if (unpackerHelper.Instructions != null)
                        {
                            UpdateController.logger.Info(string.Format("CheckSkip{0:s}", instructionname));
                            // The list stores paths with doubled backslashes, so the name is
                            // doubled the same way before matching; e.g. {app}\texter.cds is
                            // looked up as {app}\\texter.cds. Contains compares strings exactly,
                            // so case must match too.
                            if (unpackerHelper.Instructions.NeverOverwrites.Contains(instructionname.Replace("\\", "\\\\")))
                            {
                                UpdateController.logger.Info(string.Format("FileExists{0:s}", originalfilename));
                                if (System.IO.File.Exists(originalfilename))
                                {
                                    UpdateController.logger.Info(string.Format("Skip {0:s}", file));
                                    continue;
                                }
                            }
                        }
                        UpdateController.UpdateFileRecord record = new UpdateController.UpdateFileRecord
                        {
                            Backupfilename = backupfilename,
                            Originalfilename = originalfilename,
                            Updatefilename = updatefilename
                        };
                        list.Add(record);
                    }
                }
                UpdateController.logger.Info("Begin backup copy ... ");
                foreach (UpdateController.UpdateFileRecord current in list)
                {
                    UpdateController.logger.Info(string.Format("Copies {0:s} to {1:s}", current.Originalfilename, current.Backupfilename));
                    string directoryName = System.IO.Path.GetDirectoryName(current.Backupfilename);
                    if (!System.IO.Directory.Exists(directoryName))
                    {
                        System.IO.Directory.CreateDirectory(directoryName);
                    }
                    // A file that is new to the installation has nothing to back up, but its
                    // backup folder is still created.
                    if (System.IO.File.Exists(current.Originalfilename))
                    {
                        // Copy without overwrite throws if that backup file already exists, e.g.
                        // when two runs fall in the same second and share a folder.
                        System.IO.File.Copy(current.Originalfilename, current.Backupfilename);
                    }
                }
                UpdateController.logger.Info("Begin installation ... ");
                foreach (UpdateController.UpdateFileRecord current in list)
                {
                    UpdateController.logger.Info(string.Format("Copies {0:s} to {1:s}", current.Updatefilename, current.Originalfilename));
                    string directoryName = System.IO.Path.GetDirectoryName(current.Originalfilename);
                    if (!System.IO.Directory.Exists(directoryName))
                    {
                        System.IO.Directory.CreateDirectory(directoryName);
                    }
                    // Overwrites the installed file; a missing source file throws and stops
                    // installation partway, with the backups already in place.
                    System.IO.File.Copy(current.Updatefilename, current.Originalfilename, true);
                }
            }
            catch (System.Exception exception)
            {
                UpdateController.logger.Error(exception.Message, exception);
                throw;
            }
        }

        /// <summary>
        /// Creates backupsRoot\&lt;timestamp&gt; from local time, formatted as year, month, day,
        /// underscore, then hour, minute and second, and returns it. Runs within the same second
        /// get the same folder, because CreateDirectory accepts one that already exists.
        /// </summary>
        private static string CreateBackupFolder(string backupsRoot)
        {
            string result;
            try
            {
                string timestamp = System.DateTime.Now.ToString("yyyyMMdd_HHmmss");
                string backupfolder = System.IO.Path.Combine(backupsRoot, timestamp);
                System.IO.Directory.CreateDirectory(backupfolder);
                result = backupfolder;
            }
            catch (System.Exception ex)
            {
                UpdateController.logger.Debug("CreateBackupFolder", ex);
                throw ex;
            }
            return result;
        }
    }
}
