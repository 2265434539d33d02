/*
 * Records a write's previous and proposed values, and whether Object.Equals found them equal,
 * computed once at construction; later changes to OldValue or NewValue don't update AreEqual.
 */
using System;

namespace Dalrotia.GameBooster.Infrastructure.Common
{
    public class IndexedSetterResult
    {
        public IndexedSetterResult(object oldValue, object newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
            AreEqual = Object.Equals(oldValue, newValue);
        }

        public object OldValue { get; set; }

        public object NewValue { get; set; }

        public bool AreEqual { get; set; }
    }
}
