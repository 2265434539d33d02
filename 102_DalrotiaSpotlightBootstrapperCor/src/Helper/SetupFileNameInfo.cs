/*
 * Splits the setup program's original file name into underscore-separated fields and logs them
 * alongside the program options. SetupFileNameInfoProvider parses once in its constructor and
 * exposes the result. SetupFileNameInfo holds the five fields and hands the last one to
 * DownloadSourceInfo.Parse.
 */
using System;
using System.Linq;
using DryIocAttributes;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Logging;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    public class SetupFileNameInfo
    {
        public SetupFileNameInfo(string language, string bundleId, string trackingId, string token, string downloadSource)
        {
            Language = language;
            BundleId = bundleId;
            TrackingId = trackingId;
            Token = token;
            // Receives an empty string when the file name has fewer than six fields.
            DownloadSource = DownloadSourceInfo.Parse(downloadSource);
        }

        public string Language { get; }
        public string BundleId { get; }
        public string TrackingId { get; }
        public string Token { get; }
        public DownloadSourceInfo DownloadSource { get; }
    }

    [ExportEx(typeof(ISetupFileNameInfoProvider), IfAlreadyExported.AppendNotKeyed)]
    public class SetupFileNameInfoProvider : ISetupFileNameInfoProvider
    {
        private readonly IProgramOptions _programOptions;
        private readonly IRunModeProvider _runModeProvider;
        private readonly ILogger _logger;

        public SetupFileNameInfoProvider(IProgramOptions programOptions, IRunModeProvider runModeProvider, ILogger<SetupFileNameInfoProvider> logger)
        {
            _programOptions = programOptions;
            _logger = logger;
            _runModeProvider = runModeProvider;
            // Parsing must come before logging, because the log reads the parsed property. A null
            // OriginalFileName makes TakeWhile throw here, which fails construction.
            SetupFileNameInfo = Parse(programOptions.OriginalFileName);
            LogSetupFileNameInfo(programOptions.OriginalFileName);
        }

        public SetupFileNameInfo SetupFileNameInfo { get; }
        /// <summary>
        /// Field 0, the part before the first underscore, is skipped. Fields 1 to 5 become
        /// Language, BundleId, TrackingId, Token and DownloadSource, and any missing field is
        /// empty. For "setup_en_b1_t2_tok_src.exe" the stripped name "setup_en_b1_t2_tok_src"
        /// yields Language "en" through DownloadSource "src"; fields after the sixth are ignored.
        /// </summary>
        private static SetupFileNameInfo Parse(string fileName)
        {
            var items = StripFileName(fileName).Split('_');
            var length = items.Length;

            return new SetupFileNameInfo(
                length > 1 ? items[1] : string.Empty,
                length > 2 ? items[2] : string.Empty,
                length > 3 ? items[3] : string.Empty,
                length > 4 ? items[4] : string.Empty,
                length > 5 ? items[5] : string.Empty);
        }

        /// <summary>
        /// Keeps the longest prefix made of lowercase ASCII letters, digits, underscores and
        /// hyphens, stopping at the first other character, such as the dot before an extension or
        /// any uppercase letter. A name starting with "Setup" therefore strips to an empty string,
        /// which splits into one empty field and leaves every parsed value empty.
        /// </summary>
        private static string StripFileName(string fileName)
        {
            const string allowedCharacters = "abcdefghijklmnopqrstuvwxyz0123456789_-";
            return new string(fileName.TakeWhile(character => allowedCharacters.Contains(character.ToString())).ToArray());
        }

        /// <summary>
        /// Writes one multi-line, tab-indented entry that combines the raw file name, the program
        /// options, the run mode and the parsed fields, including the download source's experiment
        /// details.
        /// </summary>
        private void LogSetupFileNameInfo(string originalFileName)
        {
            if (SetupFileNameInfo == null)
                return;

            _logger.Info($"Setup filename info ({originalFileName})" +
                         $"\r\n\tEnvironment: {_programOptions.Environment}"+
                         $"\r\n\tAction: {_programOptions.Action}"+
                         $"\r\n\tAntivirusInstallBehavior: {_programOptions.AntivirusInstallBehavior}"+
                         $"\r\n\tAvMode: {_programOptions.AvMode}"+
                         $"\r\n\tSilent: {_programOptions.Silent}"+
                         $"\r\n\tLaunchUi: {_programOptions.LaunchUi}"+
                         $"\r\n\tAcceptEula: {_programOptions.AcceptEula}"+
                         $"\r\n\tSelfUpdate: {_programOptions.SelfUpdate}" +
                         $"\r\n\tPackage: {_programOptions.Package}"+
                         $"\r\n\tRunMode: {_runModeProvider.RunMode}" +
                         $"\r\n\tLanguage: {SetupFileNameInfo.Language}" +
                         $"\r\n\tBundleId: {SetupFileNameInfo.BundleId}" +
                         $"\r\n\tTrackingId: {SetupFileNameInfo.TrackingId}" +
                         $"\r\n\tToken: {SetupFileNameInfo.Token}" +
                         $"\r\n\tDownloadSource: {SetupFileNameInfo.DownloadSource.FullDownloadSource}" +
                         $"\r\n\t\tSource: {SetupFileNameInfo.DownloadSource.Source}" +
                         $"\r\n\t\tExperimentId: {SetupFileNameInfo.DownloadSource.Experiment.Id}" +
                         $"\r\n\t\tExperimentGroup: {SetupFileNameInfo.DownloadSource.Experiment.Group}" +
                         $"\r\n\t\tRegulatedDownloadSource: {SetupFileNameInfo.DownloadSource.RegulatedDownloadSource}");
        }
    }
}
