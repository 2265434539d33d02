/*
 * Keeps service models per user, one ServiceModelDictionary per user id, and raises events for
 * creation, update, removal, HTML property changes, dictionary changes and manifest validation
 * errors. Callers can read one model by user SID and service identifier, the models of one service
 * across all users, or the whole map from user to dictionary.
 */
namespace Dalrotia.OE.WinCore.Interface
{
    #region Uses

    using System;
    using System.Collections.Generic;

    #endregion

    public interface IServiceModelListStorage
    {
        event EventHandler<ServiceModelCreatedEventArgs> ServiceModelCreated;
        /// <summary>
        /// Update events reuse ServiceModelCreatedEventArgs, so Created and Updated handlers share
        /// one argument type.
        /// </summary>
        event EventHandler<ServiceModelCreatedEventArgs> ServiceModelUpdated;

        event EventHandler<ServiceModelRemovedEventArgs> ServiceModelRemoved;

        event EventHandler<ServiceModelHtmlPropertyChangedEventArgs> ServiceModelHtmlPropertyChanged;
        event EventHandler ServiceModelDictionaryChanged;

        event EventHandler ServiceModelManifestValidationError;

        void RefreshServiceModelDictionaries();

        ServiceModelDictionary GetServiceModelDictionary(string userId);

        void InitializeServiceModelDictionary(string userId);

        ServiceModel GetServiceModel(string userSid, string serviceIdentifier);

        IList<ServiceModel> GetAllUsersServiceModelsOfServiceType(string serviceIdentifier);

        IDictionary<string, ServiceModelDictionary> GetAllServiceModels();

        /// <summary>
        /// Takes only a service identifier, with no user, unlike GetServiceModel.
        /// </summary>
        void RemoveServiceModel(string serviceIdentifier);
    }
}
