/*
 * Immutable identifier for a patch in scan results: its Guid, whether it is a service pack, and a
 * region number. Only the internal constructor sets these values.
 */
using System;

namespace ST.Engines.Interop.Patch
{
    public sealed class PatchSpecifier
    {
        readonly bool _isServicePack;

        readonly Guid _patchId;

        readonly int _region;

        internal PatchSpecifier(Guid patchId, bool isServicePack, int region)
        {
            _patchId = patchId;
            _isServicePack = isServicePack;
            _region = region;
        }

        public bool IsServicePack
        {
            get { return _isServicePack; }
        }

        public Guid PatchId
        {
            get { return _patchId; }
        }

        public int Region
        {
            get { return _region; }
        }
    }
}
