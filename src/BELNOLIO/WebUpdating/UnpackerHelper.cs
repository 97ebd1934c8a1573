/*
 * Runs an external unpacker on a downloaded setup file, then lists what it extracted. A caller
 * sets WorkFolder, and also Unpacker before calling UnPack. UnPack starts the unpacker with the
 * work folder as output and waits up to WaitTime ms. GetFiles and GetPFFiles walk a
 * placeholder-named subfolder of the work folder, such as {app}, and return paths relative to it.
 * LoadInstructions fills Instructions from an XML file, or writes a default one when the file is
 * absent, so callers can consult the never-overwrite list.
 */
using System;
using System.IO;
using System.Xml;
using System.Diagnostics;

using log4net;
using System.Reflection;

using System.Xml.Serialization;

using BELNOLIO.WebUpdating.Modelsw;

namespace BELNOLIO.WebUpdating
{
    public class UnpackerHelper
    {
        /// <summary>
        /// Selects which fixed file name GetNameFor returns.
        /// </summary>
        private enum InternalFiles
        {
            Instructions,
            UnPacker
        }

        private const string InstructionsFilename = "Instructions.xml";

        private static ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private const string UnPackerFileName = "InnoUnp.exe";

        /// <summary>
        /// Root folder the unpacker extracts into; every path built here is combined with it, so it
        /// must be set before any other member is used.
        /// </summary>
        public string WorkFolder
        {
            get;
            set;
        }

        /// <summary>
        /// Full path of the unpacker executable that UnPack starts.
        /// </summary>
        public string Unpacker
        {
            get;
            set;
        }

        /// <summary>
        /// Milliseconds UnPack waits for the unpacker before killing it; the constructor sets
        /// 60000.
        /// </summary>
        public int WaitTime
        {
            get;
            set;
        }

        public UpdateInstructionModel Instructions
        {
            get;
            set;
        }

        public UnpackerHelper()
        {
            this.WaitTime = 60000;
        }

        /// <summary>
        /// Builds the unpacker arguments; e.g. workfolder C:\T\app and setupfile C:\T\app\setup.exe
        /// give  -x -y -d"C:\T\app" "C:\T\app\setup.exe", with both paths quoted so spaces survive.
        /// </summary>
        private string GetCommandString(string workfolder, string setupfile)
        {
            return string.Format(" -x -y -d\"{0:s}\" \"{1:s}\"", workfolder, setupfile);
        }

        /// <summary>
        /// Maps an InternalFiles value to its file name; a value outside the enum, such as a cast
        /// integer, throws NotImplementedException.
        /// </summary>
        private static string GetNameFor(InternalFiles file)
        {
            string result;
            switch (file)
            {
                case InternalFiles.Instructions:
                    result = UnpackerHelper.InstructionsFilename;
                    break;
                case InternalFiles.UnPacker:
                    result = UnpackerHelper.UnPackerFileName;
                    break;
                default:
                    throw new System.NotImplementedException("GetNameFor: " + file.ToString());
            }
            return result;
        }

        /// <summary>
        /// Serializes Instructions as a one-element UpdateInstructionModel array to
        /// Instructions.xml directly in WorkFolder, overwriting any file there; the writer is
        /// closed in finally even if serialization throws.
        /// </summary>
        private void SaveInstructions()
        {
            string name = UnpackerHelper.GetNameFor(InternalFiles.Instructions);
            string filename = System.IO.Path.Combine(this.WorkFolder, name);
            System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(UpdateInstructionModel[]));
            System.IO.TextWriter textWriter = new System.IO.StreamWriter(filename);
            try
            {
                UpdateInstructionModel[] o = new UpdateInstructionModel[]
				{
					this.Instructions
				};
                xmlSerializer.Serialize(textWriter, o);
            }
            finally
            {
                textWriter.Close();
            }
        }

        /// <summary>
        /// Resets Instructions, then reads WorkFolder\{tmp}\Instructions.xml. When that file is
        /// missing, it builds a default model whose never-overwrite list holds {app}\texter.cds and
        /// saves it through SaveInstructions. When the file is present, the first array element
        /// becomes Instructions. Any failure is logged at debug level and rethrown.
        /// </summary>
        public void LoadInstructions()
        {
            this.Instructions = null;
            try
            {
                string name = UnpackerHelper.GetNameFor(InternalFiles.Instructions);
                string filename = System.IO.Path.Combine(this.WorkFolder, "{tmp}");
                filename = System.IO.Path.Combine(filename, name);
                if (!System.IO.File.Exists(filename))
                {
                    this.Instructions = new UpdateInstructionModel();
                    // Backslashes are doubled because SpreadUnPackedFiles doubles them in the name
                    // it looks up; e.g. {app}\texter.cds is stored as {app}\\texter.cds.
                    this.Instructions.NeverOverwrites.Add(System.IO.Path.Combine("{app}", "texter.cds").Replace("\\", "\\\\"));
                    this.Instructions.NeverOverwrites.Add(System.IO.Path.Combine("{app}", "texter.cds").Replace("\\", "\\\\"));
                    this.SaveInstructions();
                }
                else
                {
                    System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(UpdateInstructionModel[]));
                    System.IO.TextReader textReader = new System.IO.StreamReader(filename);
                    try
                    {
                        UpdateInstructionModel[] array = (UpdateInstructionModel[])xmlSerializer.Deserialize(textReader);
                        // A null or empty deserialized array leaves Instructions null, and
                        // SpreadUnPackedFiles then skips every never-overwrite check.
                        if (array != null && array.Length != 0)
                        {
                            this.Instructions = array[0];
                        }
                    }
                    finally
                    {
                        textReader.Close();
                    }
                }
            }
            catch (System.Exception ex)
            {
                UnpackerHelper.logger.Debug("LoadInstructions failed", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Starts the unpacker hidden with the command line from GetCommandString and blocks until
        /// it exits or WaitTime elapses. A timeout kills the process and throws, and a nonzero exit
        /// code also throws, so a normal return means exit code 0. Every failure, including a
        /// failure to start, is logged and rethrown.
        /// </summary>
        public void UnPack(string filename)
        {
            try
            {
                string commandString = this.GetCommandString(this.WorkFolder, filename);
                using (System.Diagnostics.Process process = new System.Diagnostics.Process())
                {
                    process.StartInfo = new System.Diagnostics.ProcessStartInfo(this.Unpacker);
                    process.StartInfo.Arguments = commandString;
                    process.StartInfo.UseShellExecute = true;
                    process.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                    UnpackerHelper.logger.Debug("Unpacking with: " + this.Unpacker);
                    UnpackerHelper.logger.Debug("args" + commandString);
                    process.Start();
                    UnpackerHelper.logger.Debug("Executed unpacker");
                    // WaitForExit returns false on timeout; the kill keeps the unpacker from
                    // running on after the exception.
                    if (!process.WaitForExit(this.WaitTime))
                    {
                        process.Kill();
                        throw new System.Exception(string.Format("Utility {0:s} did not exit within {1:d} ms", this.Unpacker, this.WaitTime));
                    }
                    if (process.ExitCode != 0)
                    {
                        throw new System.Exception(string.Format("Incorrect exitcode from utility {0:d}", process.ExitCode));
                    }
                    UnpackerHelper.logger.Debug(string.Format("Unpacker exited with errorcode {0:d}", process.ExitCode));
                }
            }
            catch (System.Exception ex)
            {
                UnpackerHelper.logger.Debug("Unpacker failed miserably", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Lists files under WorkFolder\folder relative to it. For any folder other than {app},
        /// every occurrence of DraraLix\OnlineOrder plus a separator is also removed from each
        /// path; e.g. DraraLix\OnlineOrder\data\x.db becomes data\x.db. SpreadUnPackedFiles adds
        /// that segment back for {commonappdata} when it builds the source path.
        /// </summary>
        public string[] GetFiles(string folder)
        {
            string[] result;
            if (folder == "{app}")
            {
                result = this.GetPFFiles(folder);
            }
            else
            {
                string[] pFFiles = this.GetPFFiles(folder);
                for (int i = 0; i < pFFiles.Length; i++)
                {
                    pFFiles[i] = pFFiles[i].Replace(System.IO.Path.Combine("DraraLix", "OnlineOrder") + System.IO.Path.DirectorySeparatorChar, "");
                }
                result = pFFiles;
            }
            return result;
        }

        /// <summary>
        /// Recursively lists every file under WorkFolder\folder, each converted by ToRelativePath;
        /// a missing folder yields an empty array rather than an exception.
        /// </summary>
        public string[] GetPFFiles(string folder)
        {
            string path = System.IO.Path.Combine(this.WorkFolder, folder);
            string[] result;
            if (!System.IO.Directory.Exists(path))
            {
                result = new string[0];
            }
            else
            {
                string[] files = System.IO.Directory.GetFiles(path, "*.*", System.IO.SearchOption.AllDirectories);
                for (int i = 0; i < files.Length; i++)
                {
                    files[i] = UnpackerHelper.ToRelativePath(path, files[i]);
                }
                result = files;
            }
            return result;
        }

        /// <summary>
        /// Returns path relative to basePath by Uri arithmetic. An empty path gives null, and an
        /// empty basePath or a relative path returns path unchanged.
        /// </summary>
        public static string ToRelativePath(string basePath, string path)
        {

            string result;
            if (string.IsNullOrEmpty(path))
            {
                result = null;
            }
            else if (string.IsNullOrEmpty(basePath))
            {
                result = path;
            }
            else
            {
                Uri uri = new Uri(path, UriKind.RelativeOrAbsolute);
                if (uri.IsAbsoluteUri)
                {
                    // The appended slash makes the last base segment count as a folder; e.g. base
                    // C:\W\{app} and path C:\W\{app}\sub\a.dll give sub/a.dll, which without the
                    // slash would come out as {app}/sub/a.dll.
                    Uri baseUri = new Uri(basePath + "/", UriKind.Absolute);
                    // Unescaping turns escaped characters such as %20 back into spaces, and
                    // slashes become the platform separator, so the example yields sub\a.dll.
                    result = Uri.UnescapeDataString(baseUri.MakeRelativeUri(uri).ToString()).Replace('/', System.IO.Path.DirectorySeparatorChar);
                }
                else
                {
                    result = path;
                }
            }
            return result;
        }
    }
}
