/*
 * Holds the instructions for one update, read from and written to an XML file as a one-element
 * array: relative paths of files that must not replace existing copies, stored with doubled
 * backslashes, plus a list of files named for backup.
 */
using System.Collections.Generic;
using System.Reflection;
using log4net;


namespace BELNOLIO.WebUpdating.Modelsw
{
    public class UpdateInstructionModel
    {

        private static ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private List<string> neverOverWrites = new List<string>();
        public List<string> alwaysbackup = new List<string>();

        public List<string> NeverOverwrites
        {
            get
            {
                return this.neverOverWrites;
            }
            set
            {
                this.neverOverWrites = value;
            }
        }
        public List<string> AlwaysBackup
        {
            get
            {
                return this.alwaysbackup;
            }
            set
            {
                this.alwaysbackup = value;
            }
        }

    }
}
