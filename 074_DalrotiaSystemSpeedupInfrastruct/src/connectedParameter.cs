namespace Dalrotia.SystemSpeedup.Infrastructure.Domain
{
    /// <summary>
    /// Pairs one where-clause value with how it joins the other conditions.
    /// </summary>
    public class connectedParameter
    {
        /// <summary> Constructor with connecting comparator being "AND" </summary>
        /// <param name="value">Parameter to be added to where clause</param>
        public connectedParameter(object value) :
            this(value, combination.AND)
        { }

        /// <param name="value">Parameter to be added to where clause</param>
        /// <param name="combination">Type of connection to other parameter - OR/AND</param>
        public connectedParameter(object value, combination combination)
        {
            // Value is stored as given, and null is not rejected.
            Value = value;
            Combination = combination;
        }

        public object Value
        {
            get;
            // Only the constructors assign Value and Combination, so they never change after
            // creation.
            private set;
        }

        public combination Combination
        {
            get;
            private set;
        }
    }
}
