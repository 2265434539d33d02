// Reads an INI file while holding it open against writers (first commit lacks the class).
using System;
using System.Collections.Generic;
using System.IO;

namespace Dalrotia.OE.WinCore.Utility
{
    public partial class LockedIniFile : IDisposable, Dalrotia.OE.WinCore.Interface.Utility.ILockedIniFile
    {
        private readonly FileStream stream;

        /// <summary>Opens the file for reading; others may read it but not write it until this is disposed.</summary>
        public LockedIniFile(string path)
        {
            Path = path;
            try { stream = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.Read); }
            catch (UnauthorizedAccessException) { stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read); }
        }

        /// <summary>Sections by name, each a dictionary of its keys; lines before the first section and comments are skipped.</summary>
        public Dictionary<string, Dictionary<string, string>> ReadFileContent()
        {
            var sections = new Dictionary<string, Dictionary<string, string>>();
            Dictionary<string, string> current = null;
            stream.Position = 0;
            var reader = new StreamReader(stream);
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line[0] == ';' || line[0] == '#')
                    continue;
                if (line[0] == '[' && line.EndsWith("]"))
                {
                    current = new Dictionary<string, string>();
                    sections[line.Substring(1, line.Length - 2)] = current;
                    continue;
                }
                var separator = line.IndexOf('=');
                if (current != null && separator > 0)
                    current[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
            }
            return sections;
        }

        public void Dispose()
        {
            stream.Dispose();
        }
    }
}
