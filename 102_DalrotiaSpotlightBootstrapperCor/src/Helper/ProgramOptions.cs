/*
 * Defines the bootstrapper's command-line settings and their default values. ProgramOptions starts
 * each property at the matching ProgramOptionsDefaults field. The factory overwrites only
 * properties carrying CommandLineArgument whose names appear among the command-line keys, and it
 * collects conversion failures in ParsingErrors.
 */
#region Usings

using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration;

#endregion

namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    #region Constants

    /// <summary>
    /// These are static readonly fields, not constants, and editing a value here changes the
    /// starting value of the matching ProgramOptions property.
    /// </summary>
    public static class ProgramOptionsDefaults
    {
        #region Members

        public static readonly bool SelfUpdateEnabledByDefault = true;

        public static readonly string OriginalFileName = string.Empty;

        public static readonly BackendEnvironment Environment = BackendEnvironment.Prod;

        public static readonly ConfigurationOverride ConfigurationOverride = null;

        /// <summary>
        /// Error and Warning are already contained in Information, so the combination equals
        /// SourceLevels.Information; Verbose and activity tracing stay off.
        /// </summary>
        public static readonly SourceLevels DownloaderLogLevel =
            SourceLevels.Error | SourceLevels.Warning | SourceLevels.Information;

        public static readonly BootstrapperAction Action = BootstrapperAction.Install;

        public static readonly AntivirusInstallBehavior AntivirusInstallBehavior =
            AntivirusInstallBehavior.Install;

        public static readonly AvMode AvMode = AvMode.EndpointProtection;

        public static readonly bool Silent = false;

        public static readonly bool AcceptEula = false;

        public static readonly string Package = string.Empty;

        public static readonly string ResumeSource = null;

        #endregion
    }

    #endregion

    #region Class

    public class ProgramOptions : IProgramOptions
    {
        #region Members

        /// <summary>
        /// Stays null until LaunchUi is assigned, which lets the getter tell an explicit choice
        /// apart from an unset one.
        /// </summary>
        private bool? _launchUi;

        #endregion

        #region Properties

        /// <summary>
        /// The factory matches command-line keys against the property name, ignoring case. The
        /// attribute's string argument only marks the property and is not compared.
        /// </summary>
        [CommandLineArgument("LaunchUi")]
        public bool LaunchUi
        {
            // When unset, it follows Silent: Silent=true alone gives false, while LaunchUi=true
            // with Silent=true gives true.
            get { return _launchUi ?? !Silent; }
            set => _launchUi = value;
        }

        /// <summary>
        /// Becomes true after any conversion failure, and the failed properties keep their
        /// defaults.
        /// </summary>
        public bool IsParsingError
        {
            get { return ParsingErrors.Any(); }
        }

        [CommandLineArgument("OriginalFileName")]
        public string OriginalFileName { get; set; } =
            ProgramOptionsDefaults.OriginalFileName;

        [CommandLineArgument("Environment")]
        public BackendEnvironment Environment { get; set; } =
            ProgramOptionsDefaults.Environment;

        [CommandLineArgument("ConfigurationOverride")]
        public ConfigurationOverride ConfigurationOverride { get; set; } =
            ProgramOptionsDefaults.ConfigurationOverride;

        [CommandLineArgument("DownloaderLogLevel")]
        public SourceLevels DownloaderLogLevel { get; set; } =
            ProgramOptionsDefaults.DownloaderLogLevel;

        [CommandLineArgument("Action")]
        public BootstrapperAction Action { get; set; } =
            ProgramOptionsDefaults.Action;

        [CommandLineArgument("AntivirusInstallBehavior")]
        public AntivirusInstallBehavior AntivirusInstallBehavior { get; set; } =
            ProgramOptionsDefaults.AntivirusInstallBehavior;

        [CommandLineArgument("AvMode")]
        public AvMode AvMode { get; set; } =
            ProgramOptionsDefaults.AvMode;

        [CommandLineArgument("Silent")]
        public bool Silent { get; set; } =
            ProgramOptionsDefaults.Silent;

        [CommandLineArgument("AcceptEula")]
        public bool AcceptEula { get; set; } =
            ProgramOptionsDefaults.AcceptEula;

        [CommandLineArgument("SelfUpdate")]
        public bool SelfUpdate { get; set; } =
            ProgramOptionsDefaults.SelfUpdateEnabledByDefault;

        [CommandLineArgument("Package")]
        public string Package { get; set; } =
            ProgramOptionsDefaults.Package;

        /// <summary>
        /// Has no CommandLineArgument attribute and no setter, so the factory can only append to
        /// it.
        /// </summary>
        public List<string> ParsingErrors { get; } = new List<string>();

        [CommandLineArgument("ResumeSource")]
        public string ResumeSource { get; set; } =
            ProgramOptionsDefaults.ResumeSource;

        #endregion
    }

    #endregion
}
