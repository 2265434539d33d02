/*
 * Common settings for running an installer operation: exit-code descriptions, command-line
 * arguments, timeout, installer type, expected duration and signature check. ExitCodes is never
 * null, and Arguments resolves lazily from a fixed string or a delegate.
 */
using System;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Configuration
{
    public class OperationInfo
    {
        public ExitCodeDescriptionDictionary ExitCodes
        {
            get => _exitCodes;
            // Assigning null stores a fresh empty dictionary, so readers never need a null check.
            set => _exitCodes = value ?? new ExitCodeDescriptionDictionary();
        }

        private ExitCodeDescriptionDictionary _exitCodes = new ExitCodeDescriptionDictionary();

        public string Arguments
        {
            get
            {
                // A stored non-empty string wins. Setting Arguments to null or "" falls back to
                // GetArguments, which is called again on every read and not cached. With neither
                // set, the result is string.Empty.
                if (!string.IsNullOrEmpty(_arguments))
                {
                    return _arguments;
                }
                if (GetArguments == null)
                {
                    return string.Empty;
                }
                return GetArguments();
            }
            set => _arguments = value;
        }

        public Func<string> GetArguments { get; set; }

        /// <summary>
        /// Defaults to five minutes. AverageDuration defaults to TimeSpan.Zero, and
        /// SignatureCheckInfo defaults to null, which is what SignatureCheckInfo.ForDalrotia
        /// returns.
        /// </summary>
        public TimeSpan Timeout { get; set; } = TimeSpan.FromMinutes(5);
        public InstallerType InstallerType { get; set; }
        public TimeSpan AverageDuration { get; set; }

        public SignatureCheckInfo SignatureCheckInfo { get; set; }
        private string _arguments = string.Empty;
    }
}
