// The process exclusion list (013's IProcessExclusionService, implemented nowhere in the first commit), over
// 108's ProcessExclusions table that the boost reads to leave those processes running.
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Dalrotia.GameBooster.Core.Contracts;
using Dalrotia.GameBooster.Core.Host.Database;
using Microsoft.Practices.Unity;

namespace Dalrotia.GameBooster.Core.Host.Services
{
    /// <summary>
    /// Keeps the exclusion list as rows of one database table, matched by process name, and
    /// compares running processes against it.
    /// </summary>
    public class ProcessExclusionService : IProcessExclusionService
    {
        private const string _tableName = "ProcessExclusions";

        [Dependency]
        public IDatabaseService DatabaseService { get; set; }

        /// <summary>Every row, hidden ones (the product's own defaults) included.</summary>
        public ExcludedProcessesResponse GetExcludedProcesses()
        {
            var excluded = new ExcludedProcesses();
            // Id must parse as a long, or the whole read throws instead of skipping the row.
            foreach (var record in DatabaseService.Select(_tableName, new Dictionary<string, string>()))
                excluded.Add(new ProcessInfo { Id = long.Parse(record["Id"]), Name = record["ProcessName"], CommandLine = record["CommandLine"], IsHidden = TableHelper.ToBool(record["IsHidden"]) });
            return new ExcludedProcessesResponse { Response = EResponse.Ok, ExcludedProcesses = excluded };
        }

        /// <summary>
        /// The single-item overloads wrap the process in a one-element list, so they share the list
        /// versions' validation and results.
        /// </summary>
        public DefaultResponse AddProcessToExclusion(ProcessInfo processName) => AddProcessToExclusion(new List<ProcessInfo> { processName });

        public DefaultResponse RemoveProcessFromExclusion(ProcessInfo processName) => RemoveProcessFromExclusion(new List<ProcessInfo> { processName });

        /// <summary>Names already in the list are not added twice.</summary>
        public DefaultResponse AddProcessToExclusion(List<ProcessInfo> processNames)
        {
            // One entry that is null or has an empty Name rejects the whole list with InvalidInput
            // before anything is read or written.
            if (processNames == null || processNames.Any(p => string.IsNullOrEmpty(p?.Name)))
                return new DefaultResponse { Response = EResponse.InvalidInput };
            var excluded = GetExcludedProcesses().ExcludedProcesses;
            // Entries already in the list are dropped, and duplicates within the request collapse
            // to one row whose CommandLine and IsHidden come from the first entry; for [a (x), a
            // (y), b] with b already excluded, a single row a with command line x is inserted.
            var records = processNames.Where(p => !excluded.Contains(p.Name)).GroupBy(p => p.Name).Select(g => new Dictionary<string, string>
            {
                { "ProcessName", g.Key }, { "CommandLine", g.First().CommandLine ?? "" }, { "IsHidden", TableHelper.FromBool(g.First().IsHidden) }
            }).ToList();
            // When every name was already present, records is empty and the short-circuit returns
            // Ok without calling BulkInsert.
            return new DefaultResponse { Response = records.Count == 0 || DatabaseService.BulkInsert(_tableName, records) ? EResponse.Ok : EResponse.Error };
        }

        public DefaultResponse RemoveProcessFromExclusion(List<ProcessInfo> processNames)
        {
            if (processNames == null || processNames.Any(p => string.IsNullOrEmpty(p?.Name)))
                return new DefaultResponse { Response = EResponse.InvalidInput };
            // Each name becomes its own match condition, so every row with that ProcessName is
            // deleted; names not in the table are passed to BulkDelete as they are.
            var where = processNames.Select(p => new Dictionary<string, string> { { "ProcessName", p.Name } }).ToList();
            return new DefaultResponse { Response = DatabaseService.BulkDelete(_tableName, where) ? EResponse.Ok : EResponse.Error };
        }

        /// <summary>The names of the running processes that the list does not hold, each once, sorted.</summary>
        public ProcessesResponse GetProcessesNotExcluded()
        {
            var excluded = GetExcludedProcesses().ExcludedProcesses;
            // NameOf yields null for a process that exits while the list is built, and such
            // entries are dropped; Distinct collapses several instances of one program, and
            // OrderBy sorts with the current culture's string comparison.
            var names = Process.GetProcesses().Select(NameOf).Where(n => n != null && !excluded.Contains(n)).Distinct().OrderBy(n => n).ToList();
            return new ProcessesResponse { Response = EResponse.Ok, Processes = names };
        }

        private static string NameOf(Process process)
        {
            try { return process.ProcessName; }
            catch (System.InvalidOperationException) { return null; } // exited meanwhile
        }
    }
}
