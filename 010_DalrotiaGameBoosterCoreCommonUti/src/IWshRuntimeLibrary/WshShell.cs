// The Windows Script Host shell object (COM, a Windows host part) that 013 and 014 create to read shortcuts; late-bound like FileUtils.ShortcutTargetExists.
using System;

namespace IWshRuntimeLibrary
{
    public class WshShell
    {
        private readonly dynamic _shell = Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8")));

        public object CreateShortcut(string pathLink) => _shell.CreateShortcut(pathLink);
    }
}
