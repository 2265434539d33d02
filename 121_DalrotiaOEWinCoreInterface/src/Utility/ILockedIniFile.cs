/*
 * Works on one INI file at Path: it writes a key in a section, reads everything as nested section
 * and key maps, and then Release is called.
 */
using System.Collections.Generic;
namespace Dalrotia.OE.WinCore.Interface.Utility
{
    public interface ILockedIniFile
    {
        string Path { get; }
        void AddOrOverWrite(string section, string key, string value);
        Dictionary<string, Dictionary<string, string>> ReadFileContent();
        void Release();
    }
}
