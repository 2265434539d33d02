/*
 * Columns of a boot history table, each tagged through ColumnSpecs with its DatabaseDataType: key
 * Id, DateTime Date, Long BootTime and Bool Optimized.
 */
using System;
using Dalrotia.Optimizer.Infrastructure.Database;

namespace Dalrotia.Optimizer.Core.Host.Database
{
    public enum BootOptimizerHistoryTableColumn
    {
        [ColumnSpecs(DatabaseDataType.PrimaryKey)] Id,
        [ColumnSpecs(DatabaseDataType.DateTime)] Date,
        [ColumnSpecs(DatabaseDataType.Long)] BootTime,
        [ColumnSpecs(DatabaseDataType.Bool)] Optimized
    };
}
