/*
 * Immutable pair of install date and installer name, both kept as the strings passed to the
 * internal constructor.
 */
namespace ST.Engines.Interop.Patch
{
    public sealed class RegistryIndicator
    {
        readonly string _installDate;

        readonly string _installedBy;

        internal RegistryIndicator(string installDate, string installedBy)
        {
            _installDate = installDate;
            _installedBy = installedBy;
        }

        public string InstallDate
        {
            get { return _installDate; }
        }

        public string InstalledBy
        {
            get { return _installedBy; }
        }
    }
}
