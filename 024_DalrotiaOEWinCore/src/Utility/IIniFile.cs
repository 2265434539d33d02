/*
 * Declares an INI file exposing its Path and a Write operation by section, key and value.
 */
namespace Dalrotia.OE.WinCore.Utility
{
    public interface IIniFile
    {
        string Path { get; }
        void Write(string section, string key, string value);
    }
}
