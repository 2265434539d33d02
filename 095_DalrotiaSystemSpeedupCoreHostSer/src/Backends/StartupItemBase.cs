/*
 * Holds the state that every startup item kind shares, and converts items to and from
 * BootStoreItem records. ToBootStoreItem fills the common fields first, then adds kind-specific
 * fields by switching on the item's runtime interface. FromBootStoreItem goes the other way,
 * picking a concrete class from Kind. A round trip is lossy: Publisher, IsSystem, IsValid and
 * RecommendedState are not restored. ToBootStoreItem stores RecommendedState in OptimizedState,
 * and the reverse reads that back into OptimizedState.
 */
using System;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Backends
{
    public class StartupItemBase : IStartupItemBase
    {
        public BootStoreItemState CurrentState { get; set; }

        public string IconFileName { get; set; }

        public bool IsSystem { get; set; }

        public bool IsValid { get; set; }

        public BootStoreItemState OptimizedState { get; set; }

        public string Publisher { get; set; }

        public BootStoreItemState RecommendedState { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// The cases are tested in order and the first matching interface wins, so an object that
        /// implements several item interfaces is treated as a registry item. An item that matches
        /// none keeps only the common values, and Kind is never assigned.
        /// </summary>
        public static BootStoreItem ToBootStoreItem(IStartupItemBase item)
        {
            // SystemEntry starts as the title, and the text fields start as empty strings; each
            // case below overwrites only the fields that apply to its kind.
            var bootStoreItem = new BootStoreItem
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
                IsChecked = true,
                Description = string.Empty
            };

            switch (item)
            {
                case IRegistryStartupItem registryStartupItem:
                    bootStoreItem.UserName = registryStartupItem.UserName;
                    // A blank user name marks a machine-wide entry. For example, UserName "" or "
                    // " gives RegMachine, while any non-blank name gives RegUser.
                    bootStoreItem.Kind = string.IsNullOrWhiteSpace(registryStartupItem.UserName)
                        ? BootStoreItemKind.RegMachine
                        : BootStoreItemKind.RegUser;
                    bootStoreItem.SystemPath = registryStartupItem.Key;
                    // Bit 1 of SystemAttributes carries the Wow64 flag, and FromBootStoreItem
                    // reads it back with & 1.
                    bootStoreItem.SystemAttributes = registryStartupItem.IsWow64 ? 1 : 0;
                    // The single Value string is split into TargetFile and TargetArgs;
                    // FromBootStoreItem joins them again with CombineTargetAndArgs.
                    bootStoreItem.TargetFile = Common.Library.FileUtils.GetCmdTarget(registryStartupItem.Value);
                    bootStoreItem.TargetArgs = Common.Library.FileUtils.GetCmdArguments(registryStartupItem.Value);
                    break;
                case IServiceStartupItem serviceStartupItem:
                    bootStoreItem.UserName = string.Empty;
                    bootStoreItem.Kind = BootStoreItemKind.Service;
                    // A service is identified by its name in SystemEntry, which FromBootStoreItem
                    // reads back as ItemName. SystemPath is a fixed registry prefix shared by all
                    // services.
                    bootStoreItem.SystemEntry = serviceStartupItem.ItemName;
                    bootStoreItem.SystemPath = "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Services\\";
                    // Value 2 uses a different bit from the Wow64 flag; the reverse conversion
                    // tests & 2.
                    bootStoreItem.SystemAttributes = serviceStartupItem.IsShadowCopyProtected ? 2 : 0;
                    break;
                case IFileStartupItem fileStartupItem:
                    bootStoreItem.UserName = fileStartupItem.UserName;
                    // The same blank-name rule as for registry entries: a blank user name gives
                    // FileCommon, otherwise FileUser.
                    bootStoreItem.Kind = string.IsNullOrWhiteSpace(fileStartupItem.UserName)
                        ? BootStoreItemKind.FileCommon
                        : BootStoreItemKind.FileUser;
                    // SystemEntry gets the name derived from the full ItemFileName, while
                    // SystemPath keeps the full value; FromBootStoreItem restores ItemFileName
                    // from SystemPath.
                    bootStoreItem.SystemEntry = Common.Library.FileUtils.GetFileName(fileStartupItem.ItemFileName);
                    bootStoreItem.SystemPath = fileStartupItem.ItemFileName;
                    bootStoreItem.SystemAttributes = 0;
                    bootStoreItem.TargetFile = fileStartupItem.TargetFileName;
                    bootStoreItem.TargetArgs = fileStartupItem.CmdArgs;
                    bootStoreItem.SystemRestore = fileStartupItem.BackupFile;
                    break;
                case ISchedulerStartupItem schedulerStartupItem:
                    // Scheduler items leave SystemEntry as the title and never assign
                    // SystemAttributes, and Description stays empty here even though
                    // FromBootStoreItem reads it.
                    bootStoreItem.Kind = BootStoreItemKind.Scheduler;
                    bootStoreItem.SystemPath = schedulerStartupItem.Path;
                    bootStoreItem.TargetFile = schedulerStartupItem.TargetFileName;
                    bootStoreItem.TargetArgs = schedulerStartupItem.TargetArgs;
                    bootStoreItem.SystemRestore = schedulerStartupItem.SystemRestore;
                    bootStoreItem.UserName = string.Empty;
                    break;
            }

            return bootStoreItem;
        }

        /// <summary>
        /// Both user and machine variants of a kind map to the same class, so the user distinction
        /// survives only through UserName.
        /// </summary>
        public static IStartupItemBase FromBootStoreItem(BootStoreItem item)
        {
            switch (item.Kind)
            {
                case BootStoreItemKind.RegMachine:
                case BootStoreItemKind.RegUser:
                    // Value is rebuilt from target and arguments, and IsWow64 from bit 1;
                    // IconFileName is not restored for this kind.
                    return new RegistryStartupItem
                    {
                        Title = item.Title,
                        CurrentState = item.OriginalState,
                        OptimizedState = item.OptimizedState,
                        UserName = item.UserName,
                        Key = item.SystemPath,
                        Value = Common.Library.FileUtils.CombineTargetAndArgs(item.TargetFile, item.TargetArgs),
                        IsWow64 = (item.SystemAttributes & 1) > 0
                    };
                case BootStoreItemKind.FileCommon:
                case BootStoreItemKind.FileUser:
                    return new FileStartupItem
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
                case BootStoreItemKind.Service:
                    // ItemName comes from SystemEntry, and IsShadowCopyProtected from bit 2 of
                    // SystemAttributes.
                    return new ServiceStartupItem
                    {
                        Title = item.Title,
                        ItemName = item.SystemEntry,
                        CurrentState = item.OriginalState,
                        OptimizedState = item.OptimizedState,
                        IsShadowCopyProtected = (item.SystemAttributes & 2) > 0
                    };
                case BootStoreItemKind.Scheduler:
                    // TargetFileName and TargetArgs are not restored for scheduler items.
                    return new SchedulerStartupItem
                    {
                        Title = item.Title,
                        CurrentState = item.OriginalState,
                        OptimizedState = item.OptimizedState,
                        Path = item.SystemPath,
                        SystemRestore = item.SystemRestore,
                        Description = item.Description
                    };
                default:
                    // Any Kind without a case here throws.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
