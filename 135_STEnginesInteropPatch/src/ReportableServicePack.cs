/*
 * Immutable description of one service pack: its PatchSpecifier, name and ordinal, set once by an
 * internal constructor. ProductResult holds a collection of these as its applicable service packs.
 */
namespace ST.Engines.Interop.Patch
{
    public sealed class ReportableServicePack
    {
        readonly PatchSpecifier _patchSpecifier;
        readonly string _servicePackName;
        readonly int _servicePackOrdinal;

        internal ReportableServicePack(PatchSpecifier patchSpecifier, string servicePackName, int servicePackOrdinal)
        {
            _patchSpecifier = patchSpecifier;
            _servicePackName = servicePackName;
            _servicePackOrdinal = servicePackOrdinal;
        }

        public PatchSpecifier PatchSpecifier
        {
            get { return _patchSpecifier; }
        }

        public string ServicePackName
        {
            get { return _servicePackName; }
        }

        public int ServicePackOrdinal
        {
            get { return _servicePackOrdinal; }
        }
    }
}
