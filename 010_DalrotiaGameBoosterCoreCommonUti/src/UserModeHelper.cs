// Writes the environment of the current session to the session folder (GlobalFunctions.WriteSessionFile; missing from the first commit).
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Dalrotia.GameBooster.Core.CommonUtils
{
    public class UserModeHelper
    {
        public string GetUserVarsFileName() => Path.Combine(GlobalFunctions.FullSessionDir, Process.GetCurrentProcess().SessionId + ".usp");

        public void WriteEnvVarList()
        {
            Directory.CreateDirectory(GlobalFunctions.FullSessionDir);
            var vars = Environment.GetEnvironmentVariables();
            File.WriteAllLines(GetUserVarsFileName(), vars.Keys.Cast<string>().Select(k => k + "=" + vars[k]));
        }
    }
}
