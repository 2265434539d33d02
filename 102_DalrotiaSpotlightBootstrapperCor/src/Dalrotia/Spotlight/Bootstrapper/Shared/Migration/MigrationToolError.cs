/*
 * Serializable record of one error: its context, source and message text, all settable and
 * unvalidated.
 */
using System;

namespace Dalrotia.Spotlight.Bootstrapper.Shared.Migration
{
    [Serializable]
    public sealed class MigrationToolError
    {
        public string Context { get; set; }
        public string Source { get; set; }
        public string Error { get; set; }
    }
}
