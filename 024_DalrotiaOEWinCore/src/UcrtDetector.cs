/*
 * Detects the Universal C Runtime by checking for ucrtbase.dll in the system32 folder under the
 * Windows directory. A missing windir variable or any exception reports it as not installed.
 */
using System;
using System.IO;

namespace Dalrotia.OE.WinCore
{
    public static class UcrtDetector
    {
        public static bool IsUniversalCRuntimeInstalled()
        {
            try
            {
                var systemDirectory = Environment.GetEnvironmentVariable("windir"); // e.g. C:\Windows
                return !string.IsNullOrEmpty(systemDirectory) && File.Exists(Path.Combine(systemDirectory, @"system32\ucrtbase.dll"));
            }
            catch
            {
                return false;
            }
        }
    }
}
