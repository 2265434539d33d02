/*
 * Probes a fixed set of directories for write and delete access and returns one result per
 * directory. The constructor resolves four labelled paths: the product folder under Program Files,
 * the product folder under common application data, the user temp path and the expansion of
 * %temp%. For each entry, a uniquely named file is created, written and then deleted. The create
 * and delete outcomes are merged into a single AccessInfo.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageInfoCreators.Helpers
{
    [ExportEx(typeof(IAccessInfoProvider))]
    internal class AccessInfoProvider : IAccessInfoProvider
    {
        /// <summary>
        /// Keyed by label, which callers embed in tracking property names; the values are full
        /// directory paths fixed at construction.
        /// </summary>
        private readonly Dictionary<string, string> _directories;
        private readonly IFileSystemUtils _fileSystemUtils;
        private readonly IEnvironment _environment;
        private readonly IGuidFactory _guidFactory;
        private static readonly string ProductPath = $"{ProductDefinitions.CompanyName}\\{ProductDefinitions.ProductName}";

        public AccessInfoProvider(IFileSystemUtils fileSystemUtils, IEnvironment environment, IGuidFactory guidFactory)
        {
            _fileSystemUtils = fileSystemUtils;
            _environment = environment;
            _guidFactory = guidFactory;

            _directories = new Dictionary<string, string>
            {
                {nameof(Environment.SpecialFolder.ProgramFiles), Path.Combine(environment.ProgramFilesPath, ProductPath)},
                {nameof(Environment.SpecialFolder.CommonApplicationData), Path.Combine(environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ProductPath)},
                {"UserTemp", Path.GetTempPath()},
                {"WindowsTemp", environment.ExpandEnvironmentVariables("%temp%")}
            };
        }

        public IEnumerable<IAccessInfo> GetInfo()
        {
            // Select is deferred, so the file probes run each time the returned sequence is
            // enumerated, not when GetInfo is called.
            return _directories.Select(kv => TryAccess(kv.Key, kv.Value));
        }

        private IAccessInfo TryAccess(string pathLabel, string path)
        {
            string fileName = Path.Combine(path, GenerateName());
            AccessInfo createInfo = TryCreateFile(pathLabel, fileName, "This is accessibility test");
            // Deletion is attempted even when creation failed, so that both errors can be
            // reported.
            AccessInfo deleteInfo = TryDeleteFile(fileName, pathLabel);
            return MergeAccessInfos(createInfo, deleteInfo, pathLabel);
        }

        /// <summary>
        /// Both accessible gives a fresh accessible result, and exactly one failure returns that
        /// failure as is. Two failures give one result whose error joins both texts with the
        /// environment's newline.
        /// </summary>
        private IAccessInfo MergeAccessInfos(IAccessInfo info1, IAccessInfo info2, string pathLabel)
        {
            if (info1.IsAccessible && info2.IsAccessible)
            {
                return AccessInfo.CreateAccessible(pathLabel);
            }

            if (!info1.IsAccessible && info2.IsAccessible)
            {
                return info1;
            }

            if (info1.IsAccessible && !info2.IsAccessible)
            {
                return info2;
            }

            return AccessInfo.CreateInaccessible(pathLabel, $"{info1.AccessError}{_environment.NewLine}{info2.AccessError}");
        }

        private AccessInfo TryCreateFile(string pathLabel, string fileName, string content)
        {
            try
            {
                _fileSystemUtils.CreateFile(fileName);
                _fileSystemUtils.WriteAllText(fileName, content);
                return AccessInfo.CreateAccessible(pathLabel);
            }
            catch (Exception e)
            {
                // Any exception, including one from the write after a successful create, becomes
                // an inaccessible result carrying the full exception text.
                return AccessInfo.CreateInaccessible(pathLabel, e.ToString());
            }
        }

        private AccessInfo TryDeleteFile(string fileName, string pathLabel)
        {
            try
            {
                _fileSystemUtils.DeleteFile(fileName);
                return AccessInfo.CreateAccessible(pathLabel);
            }
            catch (Exception e)
            {
                return AccessInfo.CreateInaccessible(pathLabel, e.ToString());
            }
        }

        private string GenerateName()
        {
            // The N format gives 32 hex digits without hyphens, so each probe file gets a new name
            // built from the company name and a fresh GUID.
            return $"{ProductDefinitions.CompanyName}-{_guidFactory.Create():N}";
        }
    }
}
