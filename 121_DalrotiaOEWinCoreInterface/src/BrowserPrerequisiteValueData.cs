/*
 * Wraps a list of browsers required as a prerequisite, with value equality. Two instances are
 * equal when their lists hold equal browsers in the same order, as compared by
 * EnumerableEqualityComparer.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Dalrotia.Acp.Resources.ConnectServices;

namespace Dalrotia.OE.WinCore.Interface
{
    [DataContract]
    public class BrowserPrerequisiteValueData
    {
        public BrowserPrerequisiteValueData(List<Browser> browsers)
        {
            Browsers = browsers;
        }

        /// <summary>
        /// Has no DataMember attribute, so a data contract serializer leaves this list out; it can
        /// only be set through the constructor.
        /// </summary>
        public List<Browser> Browsers { get; private set; }

        protected bool Equals(BrowserPrerequisiteValueData other)
        {
            // Builds a fresh comparer on each call; two null lists count as equal, and one null
            // list against a non-null one as unequal.
            return new EnumerableEqualityComparer<List<Browser>>().Equals(Browsers, other.Browsers);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((BrowserPrerequisiteValueData)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Hashes the browsers in order, so lists with equal contents give the same hash.
                int hash = 0;
                if (Browsers != null)
                {
                    foreach (var browser in Browsers)
                    {
                        // Order-sensitive fold over the elements; for example, a null or empty
                        // list hashes to 0.
                        hash = (hash * 397) ^ (browser != null ? browser.GetHashCode() : 0);
                    }
                }
                return hash;
            }
        }
    }
}
