/*
 * Loads definition text into a ref string, either from a file section or from a Winapp2 file by
 * cleaner type, and expands it for a session. Each call reports success.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IDefinitionFileLoaderBackend
    {
        bool Load(ref string content, string filename, string section);
        bool Expand(ref string content, int session);
        bool LoadWinApp2(ref string content, string filename, Winapp2CleanerType cleanerType);
    }
}
