/*
 * Keeps one ID string per user under a single registry key, using the user's SID as the value name
 * and falling back to the LocalSystem SID when the SID is null or empty. Load turns an empty
 * stored value into null. Save first calls Load to learn the current value, then may also update
 * the LocalSystem entry before writing the user's own entry.
 */
using Dalrotia.OE.WinCore.Interface;
using System.ComponentModel.Composition;

namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// Component that receives SAIDs and stores them in the Windows Registry.
    /// </summary>
    [Export(typeof(ISoftAuthenticationIdStorage))]
    public class SoftAuthenticationIdStorage : ISoftAuthenticationIdStorage
    {
        /// <summary>
        /// Sid of the LocalSystem account.
        /// </summary>
        private const string LocalSystemSid = "S-1-5-18";

        /// <summary>
        /// Registry key where the SAIDs are stored.
        /// </summary>
        private const string SoftAuthenticationIdRegKeyPath = @"HKEY_CLASSES_ROOT\{80b8c23c-16e0-4cd8-bbc3-cecec9a78b79}\users";

        private readonly IRegistryAccess registryAccess;

        /// <summary>
        /// Creates a new instance of <see cref="SoftAuthenticationIdStorage"/>
        /// </summary>
        /// <param name="registryAccess">Used to access the registry HKEY_CLASSES_ROOT</param>
        [ImportingConstructor]
        public SoftAuthenticationIdStorage(IRegistryAccess registryAccess)
        {
            this.registryAccess = registryAccess;
        }

        public string Load(string userSid)
        {
            if (!IsValidUserSid(userSid))
            {
                userSid = LocalSystemSid;
            }

            var savedSaid = this.registryAccess.GetValue(SoftAuthenticationIdRegKeyPath, userSid);
            // An empty string from the registry access is reported as null, so callers and Save
            // treat it as "nothing stored".
            if (savedSaid == string.Empty)
            {
                return null;
            }

            return savedSaid;
        }

        public bool Save(string userSid, string softAuthenticationId, AlreadyExistsBehavior alreadyExistsBehavior)
        {
            // Normalising here makes the LocalSystem check below see the same SID that Load used.
            userSid = IsValidUserSid(userSid) ? userSid : LocalSystemSid;
            string currentSaid = this.Load(userSid);

            // With DontOverwrite, an existing value makes Save return false and write nothing.
            if (alreadyExistsBehavior == AlreadyExistsBehavior.DontOverwrite && currentSaid != null)
            {
                return false;
            }

            if (userSid != LocalSystemSid)
            {
                var localSystemSaid = this.Load(LocalSystemSid);
                // LocalSystem follows this user only while it is empty or equal to the user's old
                // value: both "A" means both get the new ID, but a LocalSystem "B" beside a user
                // "A" stays "B".
                if (localSystemSaid == null || localSystemSaid == currentSaid)
                {
                    this.registryAccess.SetValue(SoftAuthenticationIdRegKeyPath, LocalSystemSid, softAuthenticationId, RegistryView.Registry64);
                }
            }

            this.registryAccess.SetValue(SoftAuthenticationIdRegKeyPath, userSid, softAuthenticationId, RegistryView.Registry64);

            return true;
        }

        private bool IsValidUserSid(string userSid)
        {
            return !string.IsNullOrEmpty(userSid);
        }
    }
}
