/*
 * Caches five profile values in memory in front of IDataStorage application properties: profile
 * id, first and last name, email and ConfirmationDialog. Each getter loads its value from storage
 * on first read and keeps it. Each setter updates the cache and writes through to storage. One
 * lock guards all five values, so a read and a write of the same value never interleave.
 */
namespace Dalrotia.OE.WinCore
{
    using System.ComponentModel.Composition;
    using Interface;

    [Export(typeof(IProfileStorageProvider))]
    public class ProfileStorageProvider : IProfileStorageProvider
    {
        private readonly IDataStorage dataStorage;

        /// <summary>
        /// Null means not loaded yet. Because a null from storage is stored back as null, a missing
        /// property is fetched again on every read.
        /// </summary>
        private string profileId, firstName, lastName, confirmationDialog, email;
        /// <summary>
        /// Shared by all getters and setters, so storage calls for different properties also run
        /// one at a time.
        /// </summary>
        private readonly object profileStorageLockObject = new object();
        [ImportingConstructor]
        public ProfileStorageProvider(IDataStorage dataStorage)
        {
            this.dataStorage = dataStorage;
        }

        public string ProfileId
        {
            get
            {
                lock (this.profileStorageLockObject)
                {
                    // The ?? assignment loads and caches in one expression. For example, the first
                    // read calls GetApplicationProperty("ProfileId"), and later reads return the
                    // field without touching storage.
                    return this.profileId ?? (this.profileId = this.dataStorage.GetApplicationProperty("ProfileId"));
                }
            }

            set
            {
                lock (this.profileStorageLockObject)
                {
                    this.profileId = value;
                    // The cache is updated before storage, so if SetApplicationProperty throws,
                    // the field keeps the new value while storage holds the old one.
                    this.dataStorage.SetApplicationProperty("ProfileId", value);
                }
            }
        }

        public string FirstName
        {
            get
            {
                lock (this.profileStorageLockObject)
                {
                    return this.firstName ?? (this.firstName = this.dataStorage.GetApplicationProperty("FirstName"));
                }
            }

            set
            {
                lock (this.profileStorageLockObject)
                {
                    this.firstName = value;
                    this.dataStorage.SetApplicationProperty("FirstName", value);
                }
            }
        }

        public string LastName
        {
            get
            {
                lock (this.profileStorageLockObject)
                {
                    return this.lastName ?? (this.lastName = this.dataStorage.GetApplicationProperty("LastName"));
                }
            }

            set
            {
                lock (this.profileStorageLockObject)
                {
                    this.lastName = value;
                    this.dataStorage.SetApplicationProperty("LastName", value);
                }
            }
        }

        public string Email
        {
            get
            {
                lock (this.profileStorageLockObject)
                {
                    return this.email ?? (this.email = this.dataStorage.GetApplicationProperty("Email"));
                }
            }

            set
            {
                lock (this.profileStorageLockObject)
                {
                    this.email = value;
                    this.dataStorage.SetApplicationProperty("Email", value);
                }
            }
        }

        public string ConfirmationDialog
        {
            get
            {
                lock (this.profileStorageLockObject)
                {
                    return this.confirmationDialog
                           ?? (this.confirmationDialog = this.dataStorage.GetApplicationProperty("ConfirmationDialog"));
                }
            }

            set
            {
                lock (this.profileStorageLockObject)
                {
                    this.confirmationDialog = value;
                    this.dataStorage.SetApplicationProperty("ConfirmationDialog", value);
                }
            }
        }
    }
}
