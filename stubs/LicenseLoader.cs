// Stand-in: the licence reader is not part of this source, and no licence ships or is made.
// Load always answers with values that fail ServerExplorer's check (a "third" value that does not
// end in "$"), so the Server Explorer stays closed.
namespace LatticeFrameworkStudio
{
    internal class LicenseLoader
    {
        public ConfigValues Load()
        {
            ConfigValues values = new ConfigValues();
            values.third = "unlicensed";
            return values;
        }
    }
}
