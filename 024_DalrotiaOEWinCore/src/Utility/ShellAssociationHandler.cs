/*
 * Finds the command line that opens a protocol or extension for a user, reading registry values
 * through IRegistryAccess. It first follows the ProgId in the user's UrlAssociations UserChoice
 * key, then falls back to the protocol name itself. Each key is tried under the user's
 * Software\Classes, then under HKEY_LOCAL_MACHINE\Software\Classes. For "http" with a ProgId P,
 * the command is read from the user hive's Software\Classes\P\shell\open\command.
 */
using System.ComponentModel.Composition;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.WinCore.Utility
{
    [Export(typeof(IShellAssociationHandler))]
    public class ShellAssociationHandler : IShellAssociationHandler
    {
        private readonly IRegistryAccess registryAccess;

        [ImportingConstructor]
        public ShellAssociationHandler(IRegistryAccess registryAccess)
        {
            this.registryAccess = registryAccess;
        }

        public string GetShellOpenCommandForCurrentUser(string extension)
        {
            // The hive is passed as its name, so paths are built as
            // "HKEY_CURRENT_USER\Software\...".
            return GetShellOpenCommandUsingUsersRegistryHive(extension, "HKEY_CURRENT_USER");
        }

        public string GetShellHttpOpenCommand(string userSid)
        {
            return GetShellOpenCommand("http", userSid);
        }

        public string GetShellHttpOpenCommandForCurrentUser()
        {
            return GetShellOpenCommandForCurrentUser("http");
        }

        public string GetShellOpenCommand(string extension, string userSid)
        {
            var usersRegistryHive =
                    string.IsNullOrEmpty(userSid) ? string.Empty : @"HKEY_USERS\" + userSid;
            return GetShellOpenCommandUsingUsersRegistryHive(extension, usersRegistryHive);
        }

        private string GetShellOpenCommandUsingUsersRegistryHive(string extension, string usersRegistryHive)
        {
            var commandLine = GetShellAssociationCommandFromUsersRegistry(usersRegistryHive, extension);
            if (string.IsNullOrEmpty(commandLine))
            {
                // Used when UserChoice gives no ProgId or its command is empty, taking the
                // extension as the class name.
                commandLine = GetShellOpenCommandFromRegistry(usersRegistryHive, extension);
            }
            return commandLine;
        }

        private string GetShellAssociationCommandFromUsersRegistry(string usersRegistryHive, string extension)
        {
            // No user hive means no UserChoice key can be built.
            if (string.IsNullOrEmpty(usersRegistryHive))
            {
                return string.Empty;
            }

            var urlAssociationUserChoiceRegistryPath = usersRegistryHive +
                                                       @"\Software\Microsoft\Windows\Shell\Associations\UrlAssociations\"
                                                       + extension + @"\UserChoice";

            // The ProgId may be empty, in which case the next call returns an empty string at
            // once.
            var progIdForProtocol = registryAccess.GetValue(urlAssociationUserChoiceRegistryPath, "ProgId");

            return GetShellOpenCommandFromRegistry(usersRegistryHive, progIdForProtocol);
        }

        private string GetShellOpenCommandFromRegistry(string usersRegistryHive, string protocolOrProgId)
        {
            if (string.IsNullOrEmpty(protocolOrProgId))
            {
                return string.Empty;
            }

            var registryKeyPath = protocolOrProgId + @"\shell\open\command";

            return GetRegistryValueFromClassesRoot(usersRegistryHive, registryKeyPath, string.Empty);
        }

        private string GetRegistryValueFromClassesRoot(string usersRegistryHive, string registryPathRelativeToClassesRoot, string valueKey)
        {
            // With an empty hive prefix this path begins with "\Software\Classes\".
            var currentUserRegistryKey = usersRegistryHive + @"\Software\Classes\" + registryPathRelativeToClassesRoot;
            var value = registryAccess.GetValue(currentUserRegistryKey, valueKey);

            if (string.IsNullOrEmpty(value))
            {
                // fallback, ProgId may be unknown
                var machineWideRegistrationForProtocol = @"HKEY_LOCAL_MACHINE\Software\Classes\" +
                                                         registryPathRelativeToClassesRoot;
                value = registryAccess.GetValue(machineWideRegistrationForProtocol, valueKey);
            }

            return value;
        }
    }
}
