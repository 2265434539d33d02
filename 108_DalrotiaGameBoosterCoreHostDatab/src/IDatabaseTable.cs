/*
 * Describes one table: its name, schema version, migration check, typed column layout and index
 * definitions.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.GameBooster.Core.Host.Database
{
    public interface IDatabaseTable
    {
        string Name();

        int Version();

        bool CanMigrate(int currentVersion);

        Dictionary<object, DatabaseDataType> Layout();
        
        /// <summary>
        /// Each tuple pairs a string with a list of strings, the same shape that
        /// IDatabaseService.Index takes.
        /// </summary>
        List<Tuple<string, List<string>>> Index();
    }
}
