// Stand-in for XMLImExport, the application whose file version XMLImExUpdater checks: it does nothing.
namespace XMLImExport
{
    public class Program
    {
        public static int Main(string[] args)
        {
            return 0;
        }
    }
}
