/*
 * Loads definition text into a ref string, either whole, by section or as Winapp2 for a cleaner
 * type, and expands it per session; each call returns bool.
 */
namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public interface IDefinitionFileLoaderBackend
    {
        bool                        Load( ref string content, string filename, string section = null );
        bool                        Expand( ref string content, int session );
        bool                        LoadWinApp2( ref string content, string filename, Winapp2CleanerType cleanerType );
    }
}
