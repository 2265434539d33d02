namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using Configuration;

    /// <summary>
    /// The bootstrapper's parsed options: backend environment and overrides, the action, antivirus
    /// and UI switches, the package, and the resume source. ParsingErrors collects the problems
    /// found while parsing, and IsParsingError tells whether any were found.
    /// </summary>
    public interface IProgramOptions
    {
        string OriginalFileName { get; }

        BackendEnvironment Environment { get; }

        ConfigurationOverride ConfigurationOverride { get; }

        /// <summary>
        /// Uses the System.Diagnostics SourceLevels flags to set how much the downloader logs.
        /// </summary>
        SourceLevels DownloaderLogLevel { get; }

        BootstrapperAction Action { get; }

        AntivirusInstallBehavior AntivirusInstallBehavior { get; }

        AvMode AvMode { get; }

        bool Silent { get; }

        bool LaunchUi { get; }

        bool AcceptEula { get; }

        bool SelfUpdate { get; }

        /// <summary>
        /// A mutable List, so any code that holds the options can add entries to it.
        /// </summary>
        List<string> ParsingErrors { get; }

        bool IsParsingError { get; }

        string Package { get; }

        string ResumeSource { get; }
    }
}
