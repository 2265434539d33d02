/*
 * Adds a lookup on IDictionary that returns the stored value for a key or, when the key is absent,
 * the supplied fallback, which defaults to default(TValue).
 */
#region Usings

using System.Collections.Generic;

#endregion

namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    #region Class

    public static class DictionaryExtensions
    {
        #region Methods

        public static TValue GetValueOrDefault<TKey, TValue>(
            this IDictionary<TKey, TValue> source,
            TKey key,
            TValue defaultValue = default(TValue))
        {
            return source.TryGetValue(key, out var value) ? value : defaultValue;
        }

        #endregion
    }

    #endregion
}
