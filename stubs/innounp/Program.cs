// Stand-in for the Inno Setup unpacker innounp.exe, which can't be had here. For this stand-in a setup
// file is a zip archive holding {app}/..., {tmp}/..., {commonappdata}/... and {commondocs}/...;
// "innounp -x -y -d<folder> <setup file>", as UnpackerHelper.UnPack calls it, extracts it into <folder>,
// overwriting files. Exit code 0, or 1 with a message when the archive can't be read.
using System;
using System.IO;
using System.IO.Compression;

namespace innounp
{
    public class Program
    {
        public static int Main(string[] args)
        {
            string folder = ".";
            string setupfile = null;
            foreach (string arg in args)
            {
                if (arg.StartsWith("-d"))
                {
                    folder = arg.Substring(2).Trim('"');
                }
                else if (!arg.StartsWith("-"))
                {
                    setupfile = arg.Trim('"');
                }
            }
            try
            {
                using (ZipArchive archive = ZipFile.OpenRead(setupfile))
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        if (entry.Name.Length == 0)
                        {
                            continue;
                        }
                        string target = Path.Combine(folder, entry.FullName);
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        entry.ExtractToFile(target, true);
                    }
                }
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("innounp: cannot unpack {0}: {1}", setupfile, ex.Message);
                return 1;
            }
        }
    }
}
