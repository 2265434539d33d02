/*
 * Builds the program options from the process command line. Arguments of the form key=value are
 * matched, ignoring case, to ProgramOptions properties marked with CommandLineArgument. Each value
 * is converted with the TypeDescriptor converter for the property's type. Create may then redirect
 * the Action based on two product detectors and a feature flag. If anything throws, it falls back
 * to an all-default ProgramOptions.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageDetectors;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;
using ILogger = Dalrotia.Spotlight.Bootstrapper.Logging.ILogger;

#endregion

namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    #region Class

    public class ProgramOptionsFactory
    {
        #region Members

        private readonly IEnvironment _environment;

        private readonly IFeature _feature;

        private readonly ILogger _logger;

        private readonly IAvirastDetector _avirastDetector;

        private readonly ISpotlightDetector _spotlightDetector;

        #endregion

        #region Constructors

        public ProgramOptionsFactory(
            IEnvironment environment,
            IFeature feature,
            ILogger<ProgramOptionsFactory> logger,
            IAvirastDetector avirastDetector,
            ISpotlightDetector spotlightDetector)
        {
            _environment = environment;
            _feature = feature;
            _logger = logger;
            _avirastDetector = avirastDetector;
            _spotlightDetector = spotlightDetector;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Exported as a factory method, so the container supplies IProgramOptions by calling
        /// Create.
        /// </summary>
        [ExportEx]
        public IProgramOptions Create()
        {
            try
            {
                var programOptions = CreateInternal();

                // Interactive runs go to the Avirast installer when Avirast is present and
                // Spotlight is not. Silent installs switch to migration only when the
                // DalrotiaClientMigration flag is set.
                if (!programOptions.Silent && _avirastDetector.IsInstalled() && !_spotlightDetector.IsInstalled())
                {
                    // The first branch takes priority, and it overrides any Action given on the
                    // command line.
                    programOptions.Action = BootstrapperAction.OpenAvirastInstaller;
                }
                else if (programOptions.Silent && _feature.IsEnabled("DalrotiaClientMigration", false) &&
                         programOptions.Action == BootstrapperAction.Install)
                {
                    programOptions.Action = BootstrapperAction.PerformAvirastMigration;
                }

                return programOptions;
            }
            catch (Exception e)
            {
                _logger?.Error("Unable to parse program options : " + e.Message);

                // Returning defaults drops every parsed value and skips the Action redirect. A
                // duplicate key such as Silent=1 plus silent=0 ends here, because ToDictionary
                // throws on the repeated lowercase key.
                return new ProgramOptions();
            }
        }

        private ProgramOptions CreateInternal()
        {
            var programOptions = new ProgramOptions();
            var arguments = SplitCommandlineArguments();

            // Marked properties with no matching argument keep their defaults, and arguments that
            // name no marked property are ignored.
            foreach (var pair in
                from property in GetProgramOptionsPropertyInfos()
                join argument in arguments
                    on property.Name.ToLowerInvariant() equals argument.Key.ToLowerInvariant()
                select new {property, value = argument.Value})
            {
                SetValue(programOptions, pair.property, pair.value);
            }

            return programOptions;
        }

        private IDictionary<string, string> SplitCommandlineArguments()
        {
            // Splits at the first '=' only, so Package=a=b gives key package and value a=b;
            // entries without '=' are dropped.
            return _environment.GetCommandLineArgs()
                .Select(argument => argument.Split(new[] {'='}, 2))
                .Where(keyValuePair => keyValuePair.Length == 2)
                .ToDictionary(keyValuePair => keyValuePair[0].ToLowerInvariant(), keyValuePair => keyValuePair[1]);
        }

        /// <summary>
        /// A failed conversion is recorded, and the remaining properties are still processed.
        /// </summary>
        private void SetValue(IProgramOptions programOptions, PropertyInfo property, string value)
        {
            try
            {
                property.SetValue(programOptions, Convert(property, value));
            }
            catch (Exception ex)
            {
                string message = $"Error parsing {property.Name} parameter: {ex.Message}";
                _logger?.Warn(message);

                programOptions.ParsingErrors.Add(message);
            }
        }

        private static IEnumerable<PropertyInfo> GetProgramOptionsPropertyInfos()
        {
            return typeof(ProgramOptions)
                .GetProperties()
                .Where(prop => Attribute.IsDefined(prop, typeof(CommandLineArgumentAttribute)));
        }

        private static object Convert(PropertyInfo property, string value)
        {
            // For bool this is BooleanConverter, so true or False parse but 1 throws; enum
            // properties take member names.
            var converter = System.ComponentModel.TypeDescriptor.GetConverter(property.PropertyType);

            var convertedValue = converter.ConvertFromString(value);

            return convertedValue;
        }

        #endregion
    }

    #endregion
}
