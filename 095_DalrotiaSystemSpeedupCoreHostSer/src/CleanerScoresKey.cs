/*
 * Copies cleaner score settings from the scanner settings section into the CleanerScores database
 * table, one row per key. ScoresMigrator resolves both services from the Unity container. It then
 * checks whether the table holds any rows. Only if the table is empty does it reflect over the
 * public static string fields of CleanerScoresKey and insert each key with its stored value,
 * defaulting to "0".
 */
using System.Collections.Generic;
using System.Reflection;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public static class CleanerScoresKey
    {
        /// <summary>
        /// Every public static field in this class is picked up by reflection during migration, so
        /// adding a field here adds a migrated row; a non-string field would fail the cast there.
        /// </summary>
        public static string JunkCleanerIssueScore = "JunkCleanerIssueScore";
        public static string JunkCleanerSizeScore = "JunkCleanerSizeScore";
        public static string JunkCleanerTimestamp = "JunkCleanerTimestamp";

        public static string RegistryCleanerIssueScore = "RegistryCleanerIssueScore";
        public static string RegistryCleanerSizeScore = "RegistryCleanerSizeScore";
        public static string RegistryCleanerTimestamp = "RegistryCleanerTimestamp";

        public static string PrivacyCleanerIssueScore = "PrivacyCleanerIssueScore";
        public static string PrivacyCleanerSizeScore = "PrivacyCleanerSizeScore";
        public static string PrivacyCleanerTimestamp = "PrivacyCleanerTimestamp";

        public static string SecondsSinceLastScan = "SecondsSinceLastScan";
        public static string TotalSystemUpSeconds = "TotalSystemUpSeconds";
    }

    public class ScoresMigrator
    {
        private readonly IDatabaseService _databaseService;
        private readonly ISettingsService _settingsService;

        public ScoresMigrator(IUnityContainer container)
        {
            _databaseService = container.Resolve<IDatabaseService>();
            _settingsService = container.Resolve<ISettingsService>();
        }

        private void MigrateRegistrySetting(string key)
        {
            // A key missing from settings still gets a row, stored with the value "0".
            var value = _settingsService.GetValue(new SettingsGetArgs { Section = SettingsSections.Scanner, Key = key, Default = "0" }).Value;
            _databaseService.Insert("CleanerScores", new Dictionary<string, string>
                                                              {
                                                                  { "Key", key },
                                                                  { "Value", value }
                                                              });
        }

        public void MigrateFromRegistryIfNeeded()
        {
            // The empty filter dictionary counts all rows. Any existing row means migration is
            // skipped, so repeated calls insert nothing new.
            if (_databaseService.SelectCount("CleanerScores", new Dictionary<string, string>()) > 0)
            {
                return;
            }

            Log.Verbose(LogModule.Host, "Migrating scores from registry to database");

            var fieldInfoList = typeof(CleanerScoresKey).GetFields(BindingFlags.Public | BindingFlags.Static);
            foreach (var fieldInfo in fieldInfoList)
            {
                // GetValue(null) works because the fields are static. The field's value, not its
                // name, becomes the key; here the two match.
                MigrateRegistrySetting((string) fieldInfo.GetValue(null));
            }
        }
    }
}
