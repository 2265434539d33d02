/*
 * Serves the user's first name, last name and profile id as a resource repository at host
 * "launcher", path "/profiles". All three values live as application properties in data storage
 * under the keys FirstName, LastName and ProfileId. Reads always assemble fresh data from storage.
 * UpdateProfileInfo writes only the fields that differ and sends a single POST notification if any
 * field changed.
 */
using Dalrotia.OE.WinCore;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Dalrotia.Acp;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.WinCore.AcpMessageProvider;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    [Export(typeof (IProfileInfo))]
    public class ProfileInfo : BaseResourceRepository<ProfileInfoData>, IProfileInfo
    {
        private const string ProfileInfoResourcePath = "/profiles";
        private const string ProfileInfoResourceHost = "launcher";
        private const string ProfileInfoDataTypeNameProfileinfo = "profiles";
        private readonly IAcpMessageBroker acpMessageBroker;
        private readonly IDataStorage dataStorage;
        private readonly IGlobalResourceProvider globalResourceProvider;

        [ImportingConstructor]
        public ProfileInfo(IDataStorage dataStorage, IAcpMessageBroker acpMessageBroker,
            IGlobalResourceProvider globalResourceProvider)
        {
            this.dataStorage = dataStorage;
            this.acpMessageBroker = acpMessageBroker;
            this.globalResourceProvider = globalResourceProvider;
            // Registration is the last constructor step, after all three dependencies have been
            // stored.
            RegisterResourceRepository();
        }

        #region IProfileInfo members

        public void UpdateProfileInfo(ProfileInfoData profileInfoData)
        {
            // Shared by reference across the three updates. Each update can only set it to true,
            // so any single change triggers the notification once.
            var profileInfoUpdated = false;
            UpdateFirstName(profileInfoData.FirstName, ref profileInfoUpdated);
            UpdateLastName(profileInfoData.LastName, ref profileInfoUpdated);
            UpdateProfileId(profileInfoData.Id, ref profileInfoUpdated);

            if (profileInfoUpdated)
            {
                SendProfileUpdateNotification();
            }
        }

        #endregion

        #region IResourceRepository<ProfileInfoData> members

        public override Resource<ProfileInfoData> Read(string id)
        {
            // The requested id is echoed back as-is and does not select stored data; the
            // attributes always come from the current stored profile.
            return new Resource<ProfileInfoData>
                {
                    Id = id,
                    Attributes = GetProfileInfoData(),
                    Type = ProfileInfoDataTypeNameProfileinfo
                };
        }

        public override List<Resource<ProfileInfoData>> ReadAll(string filter)
        {
            var profileInfoData = GetProfileInfoData();
            return new List<Resource<ProfileInfoData>>
                {
                    new Resource<ProfileInfoData>
                        {
                            // ReadAll ignores the filter and returns exactly one resource, whose
                            // id is the stored ProfileId.
                            Id = profileInfoData.Id,
                            Attributes = profileInfoData,
                            Type = ProfileInfoDataTypeNameProfileinfo
                        }
                };
        }

        #endregion

        #region Private methods

        private void RegisterResourceRepository()
        {
            var resourceLocation = new ResourceLocation
                {
                    Host = ProfileInfoResourceHost,
                    Path = ProfileInfoResourcePath
                };
            globalResourceProvider.RegisterResourceRepository(this, resourceLocation);
        }

        private void UpdateProfileId(string profileId, ref bool wasUserIdUpdated)
        {
            if (!WasPropertyChanged("ProfileId", profileId)) return;
            UpdateDataStorageInfo("ProfileId", profileId);
            wasUserIdUpdated = true;
        }

        private void UpdateFirstName(string firstName, ref bool wasFirstNameUpdated)
        {
            if (!WasPropertyChanged("FirstName", firstName)) return;
            UpdateDataStorageInfo("FirstName", firstName);
            wasFirstNameUpdated = true;
        }

        private void UpdateLastName(string lastName, ref bool wasLastNameUpdated)
        {
            if (!WasPropertyChanged("LastName", lastName)) return;
            UpdateDataStorageInfo("LastName", lastName);
            wasLastNameUpdated = true;
        }

        private bool WasPropertyChanged(string propertyName, string newValue)
        {
            // Ordinal comparison treats null and "" as different, so replacing a null stored value
            // with "" counts as a change and leads to a delete and a notification.
            return string.CompareOrdinal(GetKnownProperty(propertyName), newValue) != 0;
        }

        private void UpdateDataStorageInfo(string propertyName, string newPropertyValue)
        {
            // Null or empty deletes the property rather than storing an empty string.
            if (string.IsNullOrEmpty(newPropertyValue))
            {
                dataStorage.DeleteApplicationProperty(propertyName);
            }
            else
            {
                dataStorage.SetApplicationProperty(propertyName, newPropertyValue);
            }
        }

        private void SendProfileUpdateNotification()
        {
            // Re-reads storage after the writes, so the notification carries exactly what is now
            // stored, including deleted fields.
            var updatedProfile = GetProfileInfoData();
            var notification = Notification.Create("POST", ProfileInfoResourcePath,
                                                  ProfileInfoResourceHost,
                                                  new SingleResourceDocument<ProfileInfoData>
                                                      {
                                                          Data = new Resource<ProfileInfoData>
                                                              {
                                                                  Attributes = updatedProfile,
                                                                  Id = updatedProfile.Id,
                                                                  Type = ProfileInfoDataTypeNameProfileinfo
                                                              }
                                                      });
            acpMessageBroker.DispatchNotification(notification);
        }

        private string GetFirstName()
        {
            return GetKnownProperty("FirstName");
        }

        private string GetLastName()
        {
            return GetKnownProperty("LastName");
        }

        private string GetProfileId()
        {
            return GetKnownProperty("ProfileId");
        }

        private string GetKnownProperty(string property)
        {
            return dataStorage.GetApplicationProperty(property);
        }

        private ProfileInfoData GetProfileInfoData()
        {
            return new ProfileInfoData
                {
                    FirstName = GetFirstName(),
                    LastName = GetLastName(),
                    Id = GetProfileId(),
                };
        }

        #endregion
    }
}
