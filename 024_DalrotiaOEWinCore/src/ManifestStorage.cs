/*
 * Keeps the manifest as one string property named "data" in a data storage file, by default
 * manifest.avdata in the apps folder of the app data directory. Writing stores the caller's string
 * exactly as given, and loading parses it into a JsonObject. Failures in either direction are
 * logged as errors and swallowed: loading falls back to an empty JsonObject and writing reports
 * false.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using ServiceStack.Text;

namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// Provides methods to read and write from or to the manifest cache.
    /// </summary>
    [Export(typeof(IManifestStorage))]
    public class ManifestStorage : IManifestStorage
    {
        /// <summary>File name of the manifest cache file.</summary>
        public const string DefaultManifestFileName = "manifest.avdata";

        /// <summary>Default folder name of the manifest cache.</summary>
        public const string DefaultManifestFolderName = "apps";

        private const string ManifestDataPropertyName = "data";
        private readonly IDataStorage dataStorage;
        private readonly Lazy<ILogger> logger = new Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        /// <summary>
        /// Creates a new instance of <see cref="ManifestStorage"/>.
        /// </summary>
        /// <param name="oeProductInfo">Product information service to find the correct path for the manifest cache.</param>
        [ImportingConstructor]
        public ManifestStorage(IOeProductInfo oeProductInfo)
        {
            // Combines to "apps\manifest.avdata" and resolves it under the app data directory; the
            // DataStorage owns that file from here on.
            var pathToFile = oeProductInfo.MakeFullPathInAppDataDirectory(Path.Combine(DefaultManifestFolderName, DefaultManifestFileName));
            this.dataStorage = new DataStorage(pathToFile);
        }

        /// <summary>
        /// Creates a new instance of <see cref="ManifestStorage"/>.
        /// </summary>
        /// <param name="dataStorage">
        /// Backup datastorage for unittests.
        /// </param>
        public ManifestStorage(IDataStorage dataStorage)
        {
            // No path is computed here; every read and write goes to the storage the caller passes
            // in.
            this.dataStorage = dataStorage;
        }

        /// <inheritdoc />
        public JsonObject LoadManifestData()
        {
            // A fresh empty object is returned on every failure path, so callers never receive
            // null from this method.
            var defaultJson = new JsonObject();
            try
            {
                // A null result from the deserializer is replaced by the empty object as well.
                return JsonSerializer.DeserializeFromString<JsonObject>(this.dataStorage.GetApplicationProperty(ManifestDataPropertyName)) ?? defaultJson;
            }
            catch (Exception exception)
            {
                this.logger.Value.Error(exception, "Can't read the manifest data from data storage.");
                return defaultJson;
            }
        }

        /// <inheritdoc />
        public bool WriteManifestData(string data)
        {
            try
            {
                // The string is not checked or parsed here; malformed data is only noticed when
                // LoadManifestData later fails to read it.
                this.dataStorage.SetApplicationProperty(ManifestDataPropertyName, data);
                return true;
            }
            catch (Exception exception)
            {
                this.logger.Value.Error(exception, "Can't write the manifest data to data storage.");
            }

            return false;
        }
    }
}
