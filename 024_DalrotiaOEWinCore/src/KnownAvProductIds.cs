using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// List of known product id's
    /// </summary>
    public static class KnownAvProductIds
    {
        private const int Free = 57;
        private const int Pro = 150;
        private const int AutoRenewer = 208;
        private const int Server = 210;

        /// <summary>
        /// Wrapped read-only so callers cannot add or remove ids at runtime; adding a new edition
        /// means adding a constant and listing it here.
        /// </summary>
        private static readonly ReadOnlyCollection<int> KnownAvProductIdsCollection = new ReadOnlyCollection<int>(
            new List<int>()
            {
                Free,
                Pro,
                AutoRenewer,
                Server,
            }
            );

        /// <summary>
        /// Returns true if <paramref name="productId"/> is a known product id.
        /// </summary>
        /// <param name="productId">the product id to test</param>
        /// <returns>true if the product id is a known product id</returns>
        public static bool IsKnownAvProduct(int productId)
        {
            // Linear search over four entries; any id not listed, including zero or negative,
            // returns false.
            return KnownAvProductIdsCollection.Contains(productId);
        }
    }
}
