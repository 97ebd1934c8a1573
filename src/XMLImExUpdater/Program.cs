/*
 * Command-line updater whose exit code reports the outcome. It returns 0 when no update is needed
 * or no known argument is given, 1 for checkversion or null args when an update exists, and 2
 * after the update branch. The update branch re-creates Temp\xmlimexport, downloads the files and
 * launches the first one whose name starts with setup and ends with .exe, without waiting for it.
 */
using System;
using System.Linq;

using BELNOLIO.WebUpdating;
using System.IO;
using log4net;
using System.Reflection;

namespace XMLImExUpdater
{
    public class Program
    {
        private static ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static int Main(string[] args)
        {
            // The version is read from XMLImExport.exe resolved against the current directory, and
            // the singleton's default StandAlone role selects the client version.
            bool needsupdate = BELNOLIO.WebUpdating.UpdateController.Instance.SearchForUpdate("xmlimexport", "XMLImExport.exe");
            if (!needsupdate)
            {
                return 0;
            }

            if ((args == null) || args.Contains("checkversion"))
            {
                if (needsupdate)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }

            if (args.Contains("update"))
            {
                string tempfolder = Path.Combine(Path.GetTempPath(), "xmlimexport");
                if (Directory.Exists(tempfolder))
                {
                    Directory.Delete(tempfolder, true);
                }
                Directory.CreateDirectory(tempfolder);

                string[] files = BELNOLIO.WebUpdating.UpdateController.Instance.FetchUpdate("xmlimexport", tempfolder);
                foreach (string file in files)
                {
                    if (Path.GetFileName(file).StartsWith("setup") && file.EndsWith(".exe"))
                    {
                        Console.WriteLine(file);
                        System.Diagnostics.Process process = new System.Diagnostics.Process();
                        process.StartInfo.FileName = file;
                        process.Start();
                        break;
                    }
                }
                // Returns 2 even when no downloaded file matched and nothing was started.
                return 2;
            }

            return 0;
        }
    }
}
