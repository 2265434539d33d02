/*
 * Carries the scanner mode used to query categories.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class QueryCategoriesArgs : DefaultArgs
    {
        public MasterScannerMode Mode { get; set; }

        /// <summary>
        /// Mode starts as Advanced unless the caller sets it.
        /// </summary>
        public QueryCategoriesArgs()
        {
            Mode = MasterScannerMode.Advanced;
        }
    }
}
