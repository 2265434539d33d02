/*
 * Immutable per-product record of a patch scan. It holds the product's identity (Id, Uid, name,
 * region, instance name) and its category. It also holds flags for operating system, custom and
 * ignored products, and the detected service pack with whether it is the latest. Finally it holds
 * the applicable service packs and two patch collections, missing and not missing but installed.
 * Every value is fixed by the internal constructor and read back through getters. The collections
 * are stored by reference as passed, so their contents are whatever the producer's collections
 * hold.
 */
using System;
using System.Collections.Generic;

namespace ST.Engines.Interop.Patch
{
    public sealed class ProductResult
    {
        readonly IReadOnlyCollection<ReportableServicePack> _applicableServicePacks;
        readonly int _categoryId;
        readonly string _detectedServicePackName;
        readonly Guid _detectedServicePackUid;
        readonly int _detectedSPOrdinal;
        readonly int _id;
        readonly bool _isOperatingSystem;
        readonly bool _ignoreThisProduct;
        readonly string _instanceName;
        readonly bool _isCustomProduct;
        readonly bool _isDetectedServicePackLatest;
        readonly Guid _latestServicePackUid;
        readonly IReadOnlyCollection<ReportablePatch> _missingPatches;
        readonly IReadOnlyCollection<ReportablePatch> _notMissingAndInstalledPatches;
        readonly string _productName;
        /// <summary>
        /// A 16-bit value, matching the constructor's short parameter, while PatchSpecifier keeps
        /// its region as an int.
        /// </summary>
        readonly Int16 _productRegion;
        readonly Guid _uid;

        /// <summary>
        /// Parameter order is not field order: isDetectedServicePackLatest comes second and uid
        /// follows id, so callers must match positions exactly.
        /// </summary>
        internal ProductResult(IReadOnlyCollection<ReportableServicePack> applicableServicePacks, bool isDetectedServicePackLatest, int categoryId, string detectedServicePackName, Guid detectedServicePackUid, int detectedSPOrdinal, int id, Guid uid, bool isOperatingSystem, bool ignoreThisProduct, bool isCustomProduct, string instanceName, Guid latestServicePackUid, IReadOnlyCollection<ReportablePatch> missingPatches, IReadOnlyCollection<ReportablePatch> notMissingAndInstalledPatches, string productName, short productRegion)
        {
            _applicableServicePacks = applicableServicePacks;
            _isDetectedServicePackLatest = isDetectedServicePackLatest;
            _categoryId = categoryId;
            _detectedServicePackName = detectedServicePackName;
            _detectedServicePackUid = detectedServicePackUid;
            _detectedSPOrdinal = detectedSPOrdinal;
            _id = id;
            _uid = uid;
            _isOperatingSystem = isOperatingSystem;
            _ignoreThisProduct = ignoreThisProduct;
            _isCustomProduct = isCustomProduct;
            _instanceName = instanceName;
            _latestServicePackUid = latestServicePackUid;
            _missingPatches = missingPatches;
            _notMissingAndInstalledPatches = notMissingAndInstalledPatches;
            _productName = productName;
            _productRegion = productRegion;
        }

        public IReadOnlyCollection<ReportableServicePack> ApplicableServicePacks
        {
            get { return _applicableServicePacks; }
        }

        public int CategoryId
        {
            get { return _categoryId; }
        }

        public string DetectedServicePackName
        {
            get { return _detectedServicePackName; }
        }

        public Guid DetectedServicePackUid
        {
            get { return _detectedServicePackUid; }
        }

        public int DetectedSPOrdinal
        {
            get { return _detectedSPOrdinal; }
        }

        public int Id
        {
            get { return _id; }
        }

        public bool IsOperatingSystem
        {
            get { return _isOperatingSystem; }
        }

        public bool IgnoreThisProduct
        {
            get { return _ignoreThisProduct; }
        }

        public string InstanceName
        {
            get { return _instanceName; }
        }

        public bool IsCustomProduct
        {
            get { return _isCustomProduct; }
        }

        public bool IsDetectedServicePackLatest
        {
            get { return _isDetectedServicePackLatest; }
        }

        /// <summary>
        /// IsDetectedServicePackLatest is passed in separately; it is not computed by comparing
        /// this value with DetectedServicePackUid.
        /// </summary>
        public Guid LatestServicePackUid
        {
            get { return _latestServicePackUid; }
        }

        public IReadOnlyCollection<ReportablePatch> MissingPatches
        {
            get { return _missingPatches; }
        }

        public IReadOnlyCollection<ReportablePatch> NotMissingAndInstalledPatches
        {
            get { return _notMissingAndInstalledPatches; }
        }

        public string ProductName
        {
            get { return _productName; }
        }

        public short ProductRegion
        {
            get { return _productRegion; }
        }

        public Guid Uid
        {
            get { return _uid; }
        }
    }
}
