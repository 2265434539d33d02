/*
 * Serves as the common base of the registry, service and file startup items and converts between
 * them and the flat BootStoreItem record. ToBootStoreItem fills the shared fields first, then
 * overwrites the kind-specific ones according to which item interface the object implements.
 * FromBootStoreItem picks the concrete class from Kind and maps the same fields back. The Wow64
 * and shadow-copy flags share the SystemAttributes integer as separate bits, and a registry
 * command line is split into target and arguments on the way out and recombined on the way back.
 */
using System;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Services.Interface;

namespace Dalrotia.Optimizer.Core.Host.Services.Backends
{
    public class StartupItemBase : IStartupItemBase
    {
        /// <summary>
        /// Bit flags within SystemAttributes: bit 0 marks the Wow64 registry view and bit 1 marks
        /// shadow-copy protection, so a stored 3 would carry both.
        /// </summary>
        private const int Wow64Attribute = 1;
        private const int ShadowCopyProtectedAttribute = 2;

        #region IStartupItemBase Members

        public BootStoreItemState CurrentState
        {
            get;
            set;
        }

        public string IconFileName
        {
            get;
            set;
        }

        public bool IsSystem
        {
            get;
            set;
        }

        public bool IsValid
        {
            get;
            set;
        }

        public BootStoreItemState OptimizedState
        {
            get;
            set;
        }

        public string Publisher
        {
            get;
            set;
        }

        public BootStoreItemState RecommendedState
        {
            get;
            set;
        }

        public string Title
        {
            get;
            set;
        }

        /// <summary>
        /// Builds a record marked not new and checked, with the current state as original and the
        /// recommended state as optimized. An item implementing none of the three interfaces keeps
        /// these values, and its Kind is not assigned here.
        /// </summary>
        public static BootStoreItem ToBootStoreItem(IStartupItemBase item)
        {
            BootStoreItem bsi = new BootStoreItem
            {
                Title = item.Title,
                Publisher = item.Publisher,
                IsNew = false,
                IsSystem = item.IsSystem,
                IsValid = item.IsValid,
                OriginalState = item.CurrentState,
                OptimizedState = item.RecommendedState,
                TargetFile = string.Empty,
                TargetIcon = item.IconFileName,
                TargetArgs = string.Empty,
                SystemEntry = item.Title,
                SystemRestore = string.Empty,
                IsChecked = true
            };

            IRegistryStartupItem reg = item as IRegistryStartupItem;
            if (null != reg)
            {
                bsi.UserName = reg.UserName;
                // An empty or whitespace user name means a machine-wide entry; any other value
                // marks it per-user.
                bsi.Kind = string.IsNullOrWhiteSpace(reg.UserName) ? BootStoreItemKind.Registry : BootStoreItemKind.RegistryPerUser;
                bsi.SystemPath = reg.Key;
                bsi.SystemAttributes = reg.IsWow64 ? Wow64Attribute : 0;
                // The registry value holds one command line, which FileUtils splits into target
                // file and arguments; FromBootStoreItem joins them back with CombineTargetAndArgs.
                bsi.TargetFile = FileUtils.GetCmdTarget(reg.Value);
                bsi.TargetArgs = FileUtils.GetCmdArguments(reg.Value);
            }

            IServiceStartupItem srv = item as IServiceStartupItem;
            if (null != srv)
            {
                bsi.UserName = string.Empty;
                bsi.Kind = BootStoreItemKind.Service;
                // Services are identified by name, stored in SystemEntry, under the fixed Services
                // key path rather than a per-item path.
                bsi.SystemEntry = srv.ItemName;
                bsi.SystemPath = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\";
                bsi.SystemAttributes = srv.IsShadowCopyProtected ? ShadowCopyProtectedAttribute : 0;
            }

            IFileStartupItem fil = item as IFileStartupItem;
            if (null != fil)
            {
                bsi.UserName = fil.UserName;
                bsi.Kind = string.IsNullOrWhiteSpace(fil.UserName) ? BootStoreItemKind.File : BootStoreItemKind.FilePerUser;
                // SystemEntry gets only the file-name part of the item path, while SystemPath
                // keeps the full path that FromBootStoreItem reads back as ItemFileName.
                bsi.SystemEntry = FileUtils.GetFileName(fil.ItemFileName);
                bsi.SystemPath = fil.ItemFileName;
                bsi.SystemAttributes = 0;
                bsi.TargetFile = fil.TargetFileName;
                bsi.TargetArgs = fil.CmdArgs;
                bsi.SystemRestore = fil.BackupFile;
            }

            return bsi;
        }

        /// <summary>
        /// Rebuilds a concrete item from a stored record; RecommendedState, Publisher, IsSystem and
        /// IsValid are not restored here.
        /// </summary>
        public static IStartupItemBase FromBootStoreItem(BootStoreItem item)
        {
            StartupItemBase sib;
            switch (item.Kind)
            {
                case BootStoreItemKind.Registry:
                case BootStoreItemKind.RegistryPerUser:
                    // IsWow64 tests bit 0 of SystemAttributes: a value of 1 or 3 gives true, and 2
                    // gives false.
                    sib = new RegistryStartupItem
                    {
                        Title = item.Title,
                        CurrentState = item.OriginalState,
                        OptimizedState = item.OptimizedState,
                        UserName = item.UserName,
                        Key = item.SystemPath,
                        Value = FileUtils.CombineTargetAndArgs(item.TargetFile, item.TargetArgs),
                        IsWow64 = (item.SystemAttributes & Wow64Attribute) > 0
                    };
                    break;

                case BootStoreItemKind.File:
                case BootStoreItemKind.FilePerUser:
                    sib = new FileStartupItem
                    {
                        Title = item.Title,
                        ItemFileName = item.SystemPath,
                        CurrentState = item.OriginalState,
                        OptimizedState = item.OptimizedState,
                        UserName = item.UserName,
                        TargetFileName = item.TargetFile,
                        IconFileName = item.TargetIcon,
                        CmdArgs = item.TargetArgs,
                        BackupFile = item.SystemRestore
                    };
                    break;

                case BootStoreItemKind.Service:
                    // Shadow-copy protection is read from bit 1, so SystemAttributes of 2 or 3
                    // gives true.
                    sib = new ServiceStartupItem
                    {
                        Title = item.Title,
                        ItemName = item.SystemEntry,
                        CurrentState = item.OriginalState,
                        OptimizedState = item.OptimizedState,
                        IsShadowCopyProtected = (item.SystemAttributes & ShadowCopyProtectedAttribute) > 0
                    };
                    break;

                default:
                    // Any Kind outside the five handled values throws, so a new kind needs a case
                    // here as well as in ToBootStoreItem.
                    throw new ArgumentOutOfRangeException();
            }

            return sib;
        }
        #endregion

    }
}
