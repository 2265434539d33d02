namespace ST.Engines.Interop.Patch {
    /// <summary>
    /// Specifies whether to scan for missing or installed patches in addition to the
    /// list of products.
    /// </summary>
    public enum ScanItemsFilter : int {
        /// <summary>Specifies a scan for list of products and patches.</summary>
        ProductListAndPatches = 0,

        /// <summary>Specifies a scan only for product list without patch data.</summary>
        ProductListOnly = 2,

        /// <summary>Specifies the last enum value to preserve ascendant order of enums</summary>
        ScanItemsFilterLastEnumValue = 3
    }
}
