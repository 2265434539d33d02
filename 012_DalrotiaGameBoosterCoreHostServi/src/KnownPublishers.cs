// The game publishers whose uninstall entries count as games (missing from the first commit).
// The list is KnownPublishers.txt beside the host, one company a line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dalrotia.GameBooster.Core.Service.Interface;

namespace Dalrotia.GameBooster.Core.Service.Library
{
    public static class KnownPublishers
    {
        public static List<string> GetCompanies(IFileSystemBackend fileSystem)
        {
            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "KnownPublishers.txt");
            if (!fileSystem.FileExists(file)) return new List<string>();
            return fileSystem.ReadAllText(file).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Trim()).ToList();
        }
    }
}
