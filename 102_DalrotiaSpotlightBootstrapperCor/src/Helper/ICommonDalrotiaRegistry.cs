/*
 * Declares registry value operations addressed by value name alone: typed reads with defaults,
 * write, delete and rename.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{

    public interface ICommonDalrotiaRegistry
    {
        string Read(string valueName, string defaultValue);
        int Read(string valueName, int defaultValue);
        void Write(string valueName, string value);
        void Delete(string valueName);
        void RenameValue(string valueName, string newValueName);

    }
}
