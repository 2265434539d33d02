/*
 * Merges two dictionaries into a new one without changing either input, settling duplicate keys by
 * the chosen strategy.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.Common.Mixpanel.Extensions
{
    internal static class DictionaryExtensions
    {
        public static Dictionary<TKey, TValue> Merge<TKey, TValue>
        (
            this IDictionary<TKey, TValue> dictionary,
            IDictionary<TKey, TValue> other,
            ConflictResolutionStrategy conflictResolutionStrategy
        )
        {
            // Copies the first dictionary with the default key comparer; a null first dictionary
            // throws here.
            var mergedDictionary = new Dictionary<TKey, TValue>(dictionary);

            // A null other returns just the copy, so the strategy is never checked.
            if (other == null)
            {
                return mergedDictionary;
            }

            foreach (var pair in other)
            {
                switch (conflictResolutionStrategy)
                {
                    case ConflictResolutionStrategy.KeepExisting:
                        if (mergedDictionary.ContainsKey(pair.Key))
                        {
                            continue;
                        }

                        // Key absent, so fall through to the TakeNew assignment; e.g. existing
                        // {a:1}, other {a:2,b:3} gives {a:1,b:3}.
                        goto case ConflictResolutionStrategy.TakeNew;
                    case ConflictResolutionStrategy.TakeNew:
                        mergedDictionary[pair.Key] = pair.Value;
                        break;
                    default:
                        throw new ArgumentException("Unknown conflict resolution strategy", nameof(conflictResolutionStrategy));
                }
            }

            return mergedDictionary;
        }
    }
}
