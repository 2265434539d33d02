/*
 * Columns of a cleaner item cache keyed by RuleCategory, holding each rule's check state, item
 * counts and sizes, a warning flag and a backend.
 */
using System;
using Dalrotia.Optimizer.Infrastructure.Database;
using Dalrotia.Optimizer.Core.Host.Interfaces;

namespace Dalrotia.Optimizer.Core.Host.Database
{
    public enum CleanerItemsCacheTableColumn
    {
        [ColumnSpecs(DatabaseDataType.PrimaryKey)] RuleCategory,
        /// <summary>
        /// RuleSubcategory carries no ColumnSpecs attribute, so no type is declared for it here.
        /// </summary>
        RuleSubcategory,
        [ColumnSpecs(DatabaseDataType.Bool)] Checked,
        /// <summary>
        /// Counts and sizes are declared String, not Long, so any arithmetic on them needs parsing
        /// first.
        /// </summary>
        [ColumnSpecs(DatabaseDataType.String)] TotalItems,
        [ColumnSpecs(DatabaseDataType.String)] TotalSize,
        [ColumnSpecs(DatabaseDataType.String)] CheckedItems,
        [ColumnSpecs(DatabaseDataType.String)] CheckedSize,
        [ColumnSpecs(DatabaseDataType.Bool)] DefaultChecked,
        [ColumnSpecs(DatabaseDataType.Bool)] Warning,
        [ColumnSpecs(DatabaseDataType.Long)] Backend,
    }
}
