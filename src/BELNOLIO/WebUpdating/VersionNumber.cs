/*
 * Four integer parts of a dotted version string as parsed by SearchForUpdate; parts that were not
 * parsed stay 0.
 */
namespace BELNOLIO.WebUpdating
{
    public class VersionNumber
    {
        public int Major
        {
            get;
            set;
        }

        public int Minor
        {
            get;
            set;
        }

        public int Release
        {
            get;
            set;
        }

        public int Build
        {
            get;
            set;
        }
    }
}
