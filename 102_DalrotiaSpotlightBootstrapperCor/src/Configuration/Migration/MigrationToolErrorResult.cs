/*
 * Data holder pairing a migration component and its version string with the errors reported for
 * it.
 */
using System.Collections.Generic;
using Dalrotia.Spotlight.Bootstrapper.Shared.Migration;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration
{
    public class MigrationToolErrorResult
    {
        public MigrationComponent Component { get; set; }
        public string Version { get; set; }
        public IEnumerable<MigrationToolError> Errors { get; set; }
    }
}
