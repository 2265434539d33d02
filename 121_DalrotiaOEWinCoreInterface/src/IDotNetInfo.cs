/*
 * Contract reporting the highest installed .NET version as a string.
 */
namespace Dalrotia.OE.WinCore.Interface
{
    public interface IDotNetInfo
    {
        string GetHighestVersionInstalled();
    }
}
