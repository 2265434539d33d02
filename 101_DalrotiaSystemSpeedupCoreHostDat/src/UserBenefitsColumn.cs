using System;

namespace Dalrotia.SystemSpeedup.Core.Host.Database
{
    /// <summary>
    /// Member names double as SQL column names; renaming one is a schema change.
    /// </summary>
    public enum UserBenefitsColumn
    {
        Id,
        Type,
        Value,
        Date,
        // used by the host services (095), declared nowhere
        UserBenefit,
        // used by the device optimization worker (123), declared nowhere
        Score,
        QuantityInt,
        TodayTimestamp
    }
}
