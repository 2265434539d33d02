/*
 * Holds one startup entry as plain public fields with no behavior: its kind, name, command,
 * registry root value, WOW64 flag, backup file, path and user name.
 */
using System.IO;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Host.Services.Cleaners;
using Dalrotia.Optimizer.Core.Host.Services.Cleaners.Common;
using Dalrotia.Optimizer.Infrastructure.Common;

namespace Dalrotia.Optimizer.Core.Host.Services.Startup
{
    public class MsconfigItemInfo
    {
        public MscEntityType EntityType;
        public string Name;
        public string Command;
        public uint RegRootKey;
        public bool IsWow64;
        public string BackupFile;
        public string Path;
        public string UserName;
    }
}
