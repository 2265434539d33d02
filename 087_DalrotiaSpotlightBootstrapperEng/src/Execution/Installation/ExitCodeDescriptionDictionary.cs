/*
 * Maps installer exit codes to descriptions of their outcome and whether a restart is needed.
 * Known codes are stored in SpecificExitCodes. Any other code gets a new description that carries
 * that code with the default outcome and restart flag, which is failed without restart unless a
 * default is passed in.
 */
using System.Collections.Generic;
using System.Linq;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation
{
    public class ExitCodeDescriptionDictionary : IEnumerable<ExitCodeDescription>
    {
        private readonly ExitCodeDescription _defaultExitCodeDescription;

        public IDictionary<int, ExitCodeDescription> SpecificExitCodes { get; }

        /// <summary>
        /// Uses the given dictionary as it is. Unlike the other constructors, it does not add an
        /// entry for exit code 0.
        /// </summary>
        public ExitCodeDescriptionDictionary(IDictionary<int, ExitCodeDescription> specificExitCodes)
        {
            SpecificExitCodes = specificExitCodes;
            _defaultExitCodeDescription = new ExitCodeDescription(-1, OperationOutcome.Failed, false);
        }

        public ExitCodeDescriptionDictionary(params ExitCodeDescription[] specificDescriptions)
            : this(specificDescriptions, null) { }

        public ExitCodeDescriptionDictionary(IEnumerable<ExitCodeDescription> specificDescriptions,
            ExitCodeDescription defaultDescription)
        {
            _defaultExitCodeDescription = defaultDescription ??
                                          new ExitCodeDescription(-1, OperationOutcome.Failed, false);
            // ToDictionary throws ArgumentException if two descriptions share an exit code, and a
            // null sequence gives an empty dictionary.
            SpecificExitCodes = specificDescriptions?.ToDictionary(description => description.ExitCode)
                                ?? new Dictionary<int, ExitCodeDescription>();

            // Code 0 counts as success unless the caller described it otherwise, so passing only
            // an entry for code 5 still leaves 0 as succeeded.
            if (!SpecificExitCodes.ContainsKey(0))
            {
                SpecificExitCodes.Add(0, new ExitCodeDescription(0, OperationOutcome.Succeeded, false));
            }
        }

        public ExitCodeDescription GetDescription(int exitCode)
        {
            if (!SpecificExitCodes.TryGetValue(exitCode, out var description))
            {
                // With the built-in default, code 7 yields a description with code 7, outcome
                // Failed and no restart.
                return new ExitCodeDescription(exitCode,
                    _defaultExitCodeDescription.Outcome,
                    _defaultExitCodeDescription.RestartRequired);
            }
            return description;
        }
    
        // Collection initializers of the package creators add the specific codes one by one.
        public void Add(ExitCodeDescription description) => SpecificExitCodes[description.ExitCode] = description;

        public IEnumerator<ExitCodeDescription> GetEnumerator() => SpecificExitCodes.Values.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
