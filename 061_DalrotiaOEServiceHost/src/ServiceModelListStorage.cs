/*
 * Keeps one catalogue of service models per user, built from the manifest after services whose
 * prerequisites cannot be met are filtered out, and raises events as entries appear, change or
 * disappear. A user's catalogue is created on first request. Each manifest update is then diffed
 * into every existing catalogue, and created, updated and removed models are reported per user.
 * Icon downloads and HTML UI property changes on single models are passed on as storage-level
 * events. All access to the per-user map is serialized on that map's own lock; creation events
 * fire while it is held, refresh events only after it is released.
 */
namespace Dalrotia.OE.ServiceHost
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;

    using Dalrotia.OE.WinCore;
    using Dalrotia.OE.WinCore.Interface;

    [Export(typeof(IServiceModelListStorage))]
    public class ServiceModelListStorage : IServiceModelListStorage
    {
        private readonly IManifestReader manifestReader;

        private readonly IManifestIconHandler manifestIconHandler;

        private readonly IPrerequisiteChecker prerequisiteChecker;

        /// <summary>
        /// Maps a user id to that user's catalogue, and also serves as the lock object for every
        /// read and write of the map in this class.
        /// </summary>
        private readonly Dictionary<string, ServiceModelDictionary> userSpecificServiceModelDictionary = new Dictionary<string, ServiceModelDictionary>();

        /// <summary>
        /// The logger is resolved on first use rather than at construction.
        /// </summary>
        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(WinCore.LoggerFacade.GetCurrentClassLogger);

        [ImportingConstructor]
        public ServiceModelListStorage(IManifestReader manifestReader, IManifestIconHandler manifestIconHandler, IPrerequisiteChecker prerequisiteChecker)
        {
            this.manifestReader = manifestReader;
            this.manifestIconHandler = manifestIconHandler;
            this.prerequisiteChecker = prerequisiteChecker;
            // Any manifest update re-diffs every user's catalogue, on whatever thread raises the
            // event.
            this.manifestReader.ManifestUpdated += (sender, args) => this.RefreshServiceModelDictionaries();
            this.manifestReader.ManifestValidationError += this.ManifestValidationError;
            this.manifestIconHandler.IconDownloaded += this.IconDownloaded;
        }

        public event EventHandler<ServiceModelCreatedEventArgs> ServiceModelCreated;

        public event EventHandler<ServiceModelCreatedEventArgs> ServiceModelUpdated;

        public event EventHandler<ServiceModelRemovedEventArgs> ServiceModelRemoved;

        public event EventHandler<ServiceModelHtmlPropertyChangedEventArgs> ServiceModelHtmlPropertyChanged;

        public event EventHandler ServiceModelDictionaryChanged;

        public event EventHandler ServiceModelManifestValidationError;

        private void IconDownloaded(object sender, DownloadIconFileArgs args)
        {
            // Each user's copy of the service gets a new IconData naming the downloaded file;
            // users without that service are untouched.
            foreach (var serviceModel in this.GetAllUsersServiceModelsOfServiceType(args.ServiceIdentifier))
            {
                serviceModel.Icon = new IconData { Name = args.FileName };
            }
        }

        private void ManifestValidationError(object sender, EventArgs e)
        {
            // Passes on empty args, so subscribers learn only that validation failed, not which
            // error occurred.
            this.ServiceModelManifestValidationError.SafeInvoke(this, EventArgs.Empty);
        }

        public void RefreshServiceModelDictionaries()
        {
            // Becomes true if any user's catalogue changed, and decides whether the icon handler
            // and listeners are notified at the end.
            bool toReturn = false;
            ServiceModelDictionary currentData = this.ReadServiceModelDictionaryFromManifest();

            // The filtered manifest snapshot is merged into the first user; every further user gets
            // its own snapshot, so model instances are not shared between users' catalogues.
            currentData = this.RemoveUnsupportedServices(currentData);

            // Copying the keys lets the loop run without holding the map lock while other threads
            // add users; a user added meanwhile is not refreshed in this pass.
            List<string> userIds;
            lock (this.userSpecificServiceModelDictionary)
            {
                userIds = this.userSpecificServiceModelDictionary.Keys.ToList();
            }

            foreach (var userId in userIds)
            {
                if (currentData == null)
                {
                    currentData = this.RemoveUnsupportedServices(this.ReadServiceModelDictionaryFromManifest());
                }

                toReturn |= this.RefreshServiceModelDictionary(userId, currentData);
                currentData = null;
            }

            // With no registered users, or no differences found, nothing is signalled even though
            // the manifest was read.
            if (!toReturn)
            {
                return;
            }

            // Icons are handled for the new manifest before listeners hear that the catalogues
            // changed.
            this.manifestIconHandler.HandleNewManifest();
            this.ServiceModelDictionaryChanged.SafeInvoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Diffs a manifest snapshot into one user's stored catalogue, then raises Updated, Created
        /// and Removed events per model, in that order, and returns whether anything changed. A
        /// user whose catalogue is no longer in the map yields false.
        /// </summary>
        private bool RefreshServiceModelDictionary(string userId, ServiceModelDictionary serviceModelDictionary)
        {
            if (string.IsNullOrEmpty(userId))
            {
                return false;
            }

            List<ServiceModel> updatedServiceModels = new List<ServiceModel>();
            List<ServiceModel> createdServiceModels = new List<ServiceModel>();
            List<string> removedServiceModels = new List<string>();

            lock (this.userSpecificServiceModelDictionary)
            {
                ServiceModelDictionary sourceList;
                if (this.userSpecificServiceModelDictionary.TryGetValue(userId, out sourceList))
                {
                    // The fresh snapshot is the source and the stored catalogue the destination,
                    // so stored model instances survive and only their manifest data is updated.
                    this.UpdateServiceModelDictionary(serviceModelDictionary, sourceList, ref updatedServiceModels, ref createdServiceModels, ref removedServiceModels);
                }
            }

            // Events are raised after the lock is released, so the map lock is not held while
            // handlers run.
            updatedServiceModels.ForEach(m => this.ServiceModelUpdated.SafeInvoke(this, new ServiceModelCreatedEventArgs(m, userId)));
            createdServiceModels.ForEach(
                m =>
                    {
                        // Newly added models need the same HTML property forwarding that
                        // CreateServiceModelDictionary attaches to the initial models.
                        this.AttachToHtmlUiPropertyChangedEvent(m, userId);
                        this.ServiceModelCreated.SafeInvoke(this, new ServiceModelCreatedEventArgs(m, userId));
                    });
            // The model is already gone from this user's catalogue, so the flag is true only if no
            // other user still has it.
            removedServiceModels.ForEach(m => this.ServiceModelRemoved.SafeInvoke(this, new ServiceModelRemovedEventArgs(m, userId, this.IsLastServiceModel(m))));

            return updatedServiceModels.Any() || createdServiceModels.Any() || removedServiceModels.Any();
        }

        /// <summary>
        /// Null or empty ids and already known users are ignored; otherwise the catalogue is built
        /// and creation events are raised while the lock is held.
        /// </summary>
        public void InitializeServiceModelDictionary(string userId)
        {
            if (string.IsNullOrEmpty(userId))
            {
                return;
            }

            lock (this.userSpecificServiceModelDictionary)
            {
                if (this.userSpecificServiceModelDictionary.ContainsKey(userId))
                {
                    return;
                }

                this.CreateServiceModelDictionary(userId);
            }
        }

        /// <summary>
        /// Both callers hold the map lock while this runs. It reads and filters a new snapshot,
        /// wires HTML property forwarding, registers the snapshot and raises Created for each
        /// model. If a Created handler throws, the user entry is removed again and the exception
        /// rethrown, so a later request builds the catalogue from scratch.
        /// </summary>
        private ServiceModelDictionary CreateServiceModelDictionary(string userId)
        {
            ServiceModelDictionary serviceModelDictionary = this.ReadServiceModelDictionaryFromManifest();
            serviceModelDictionary = this.RemoveUnsupportedServices(serviceModelDictionary);

            foreach (var serviceId in serviceModelDictionary)
            {
                this.AttachToHtmlUiPropertyChangedEvent(serviceId.Value, userId);
            }

            this.userSpecificServiceModelDictionary.Add(userId, serviceModelDictionary);

            try
            {
                this.InvokeServiceModelCreated(serviceModelDictionary, userId);
            }
            catch (Exception exception)
            {
                this.logger.Value.Error(exception, "Unable to create service model");
                this.userSpecificServiceModelDictionary.Remove(userId);
                throw;
            }

            return serviceModelDictionary;
        }

        /// <summary>
        /// Unlike GetServiceModel, a null or empty id throws here. An unknown user gets a catalogue
        /// created on the spot, and the stored instance itself is returned, not a copy.
        /// </summary>
        public ServiceModelDictionary GetServiceModelDictionary(string userId)
        {
            if (string.IsNullOrEmpty(userId))
            {
                throw new ArgumentException("userId");
            }

            ServiceModelDictionary serviceModelDictionary;
            lock (this.userSpecificServiceModelDictionary)
            {
                if (!this.userSpecificServiceModelDictionary.TryGetValue(userId, out serviceModelDictionary))
                {
                    serviceModelDictionary = this.CreateServiceModelDictionary(userId);
                }
            }

            return serviceModelDictionary;
        }

        private void AttachToHtmlUiPropertyChangedEvent(ServiceModel serviceModel, string userId)
        {
            // The lambda captures the model and the user id, so the forwarded event names whose
            // model changed.
            serviceModel.HtmlUiPropertyChanged += (sender, args) => this.ServiceModelHtmlPropertyChanged.SafeInvoke(this, new ServiceModelHtmlPropertyChangedEventArgs(serviceModel, args.PropertyName, userId));
        }

        /// <summary>
        /// Mutates the given instance and returns it. Keys are gathered first and removed
        /// afterwards because removing inside the foreach would change the collection being
        /// enumerated; the storage itself is passed to the checker.
        /// </summary>
        private ServiceModelDictionary RemoveUnsupportedServices(ServiceModelDictionary serviceModelDictionary)
        {
            var removedServices = new List<string>();
            foreach (var entry in serviceModelDictionary)
            {
                if (!this.prerequisiteChecker.CanFulfillPrerequisites(entry.Value.Prerequisites, this))
                {
                    removedServices.Add(entry.Key);
                    this.logger.Value.Info("service " + entry.Key + " does not fulfill the prerequisites and will be removed.");
                }
            }

            foreach (var removedService in removedServices)
            {
                serviceModelDictionary.Remove(removedService);
            }

            return serviceModelDictionary;
        }

        public ServiceModel GetServiceModel(string userSid, string serviceIdentifier)
        {
            // Logs and returns null rather than throwing, unlike GetServiceModelDictionary.
            if (string.IsNullOrEmpty(userSid))
            {
                this.logger.Value.Error(new ArgumentException("userSid"), "Failed to get service model.");
                return null;
            }

            lock (this.userSpecificServiceModelDictionary)
            {
                // GetServiceModelDictionary takes the same lock again on this thread, which C#
                // lock allows because it is reentrant; it may create the user's catalogue as a
                // side effect.
                ServiceModelDictionary serviceModelDictionary = this.GetServiceModelDictionary(userSid);
                if (serviceModelDictionary.ContainsKey(serviceIdentifier))
                {
                    return serviceModelDictionary[serviceIdentifier];
                }
            }

            // Null is also returned when the user's catalogue lacks the identifier.
            return null;
        }

        /// <summary>
        /// Reads under the lock; the match is an exact, case-sensitive key compare.
        /// </summary>
        public IList<ServiceModel> GetAllUsersServiceModelsOfServiceType(string serviceIdentifier)
        {
            var serviceModels = new List<ServiceModel>();
            lock (this.userSpecificServiceModelDictionary)
            {
                foreach (var serviceModelDictionary in this.userSpecificServiceModelDictionary.Values)
                {
                    foreach (var serviceModel in serviceModelDictionary)
                    {
                        if (serviceModel.Key.Equals(serviceIdentifier))
                        {
                            serviceModels.Add(serviceModel.Value);
                        }
                    }
                }
            }

            return serviceModels;
        }

        public IDictionary<string, ServiceModelDictionary> GetAllServiceModels()
        {
            lock (this.userSpecificServiceModelDictionary)
            {
                // Only the outer map is copied; the catalogues inside are the live stored
                // instances.
                return new Dictionary<string, ServiceModelDictionary>(this.userSpecificServiceModelDictionary);
            }
        }

        /// <summary>
        /// Removes the identifier from every user's catalogue and raises one Removed event per user
        /// after the lock is released, including for users who never had that service.
        /// </summary>
        public void RemoveServiceModel(string serviceIdentifier)
        {
            var removedArgs = new List<ServiceModelRemovedEventArgs>();
            lock (this.userSpecificServiceModelDictionary)
            {
                foreach (var serviceModelDictionaryEntry in this.userSpecificServiceModelDictionary)
                {
                    serviceModelDictionaryEntry.Value.Remove(serviceIdentifier);
                    removedArgs.Add(new ServiceModelRemovedEventArgs(serviceIdentifier, serviceModelDictionaryEntry.Key, this.IsLastServiceModel(serviceIdentifier)));
                }
            }

            removedArgs.ForEach(a => this.ServiceModelRemoved.SafeInvoke(this, a));
        }

        /// <summary>
        /// True when no user's catalogue contains the identifier; with no users at all, All also
        /// yields true.
        /// </summary>
        private bool IsLastServiceModel(string serviceIdentifier)
        {
            lock (this.userSpecificServiceModelDictionary)
            {
                return this.userSpecificServiceModelDictionary.All(d => !d.Value.ContainsKey(serviceIdentifier));
            }
        }

        /// <summary>
        /// Brings destList in line with sourceList. Example: with stored {a, b} and manifest {b,
        /// c}, b stays and is reported as updated only if UpdateManifestData reports a change, c's
        /// manifest instance is inserted and reported as created, and a is removed and reported.
        /// </summary>
        private void UpdateServiceModelDictionary(ServiceModelDictionary sourceList, ServiceModelDictionary destList, ref List<ServiceModel> updatedServiceModels, ref List<ServiceModel> createdServiceModels, ref List<string> removedServiceModels)
        {
            foreach (var sourceServiceModelEntry in sourceList.Keys)
            {
                ServiceModel sourceServiceModel = sourceList[sourceServiceModelEntry];
                if (destList.ContainsKey(sourceServiceModelEntry))
                {
                    ServiceModel destServiceModel = destList[sourceServiceModelEntry];
                    if (destServiceModel.UpdateManifestData(sourceServiceModel))
                    {
                        updatedServiceModels.Add(destServiceModel);
                    }
                }
                else
                {
                    destList.Add(sourceServiceModelEntry, sourceServiceModel);
                    createdServiceModels.Add(sourceServiceModel);
                }
            }

            // The keys to drop are materialized with ToList before removal, because removing from
            // destList while enumerating its keys would break the enumeration.
            foreach (var destServiceModelEntry in destList.Keys.Where(serviceIdentifier => !sourceList.ContainsKey(serviceIdentifier)).ToList())
            {
                removedServiceModels.Add(destServiceModelEntry);
                destList.Remove(destServiceModelEntry);
            }
        }

        private ServiceModelDictionary ReadServiceModelDictionaryFromManifest()
        {
            return this.manifestReader.GetServiceModelDictionary();
        }

        private void InvokeServiceModelCreated(ServiceModelDictionary serviceModelDictionary, string userSid)
        {
            // A null catalogue raises no events.
            if (serviceModelDictionary == null)
            {
                return;
            }

            // The values are copied first, so a handler that changes the catalogue does not
            // disturb this loop.
            foreach (var serviceModel in serviceModelDictionary.Values.ToList())
            {
                this.ServiceModelCreated.SafeInvoke(this, new ServiceModelCreatedEventArgs(serviceModel, userSid));
            }
        }
    }
}
