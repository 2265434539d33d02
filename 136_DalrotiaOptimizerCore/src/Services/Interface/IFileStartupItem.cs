/*
 * File-based startup item: the item file, its target and arguments, a user name and a backup file
 * path.
 */
namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public interface IFileStartupItem : IStartupItemBase
    {
        string ItemFileName { get; set; }
        string TargetFileName { get; set; }
        string CmdArgs { get; set; }
        string UserName { get; set; }
		string BackupFile { get; set; }
    }
}
