using System;

namespace Dalrotia.SystemSpeedup.Infrastructure.Common
{
    /// <summary>
    /// Informs a caller about the previous value of a table member
    /// </summary>
    /// <remarks>
    /// if equal, an assignment was avoided
    /// </remarks>
    public class IndexedSetterResult
    {
        /// <summary>
        /// AreEqual is fixed at construction; setting OldValue or NewValue later does not update
        /// it.
        /// </summary>
        public IndexedSetterResult(object oldValue, object newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
            AreEqual = object.Equals(oldValue, newValue);
        }

        public object OldValue { get; set; }
        public object NewValue { get; set; }
        public bool AreEqual { get; set; }
    }
}
