/*
 * Contract for per-user service model storage. Callers read or replace a user's dictionary, fetch
 * defaults, look up models by user SID or across all users, and subscribe to creation, change and
 * manifest-validation events.
 */
using System;
using System.Collections.Generic;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    public interface IServiceModelListStorage
    {
        event EventHandler<ServiceModelCreatedEventArgs> ServiceModelCreated;

        event EventHandler ServiceModelDictionaryChanged;

        event EventHandler ServiceModelManifestValidationError;

        void UpdateServiceModelDictionary(ServiceModelDictionary serviceModelDictionary, string userId);

        ServiceModelDictionary GetServiceModelDictionary(string userId);

        ServiceModel GetServiceModel(string userSid, string serviceIdentifier);

        IList<ServiceModel> GetAllUsersServiceModelsOfServiceType(string serviceIdentifier);

        ServiceModelDictionary GetDefaultServiceModelDictionary(string userId);
    }
}
