/*
 * Startup item backed by a file: item and target file names, command arguments, owning user name
 * and a backup file.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IFileStartupItem: IStartupItemBase
    {
        string ItemFileName { get; set; }
        string TargetFileName { get; set; }
        string CmdArgs { get; set; }
        string UserName { get; set; }
        string BackupFile { get; set; }
    }
}
