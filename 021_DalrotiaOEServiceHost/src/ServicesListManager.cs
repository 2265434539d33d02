/*
 * Keeps each user's list of service models in step with what is installed on this machine, sends
 * those lists to clients, and turns deploy requests and stored bundle records into queued install
 * tasks. Messages arrive through HandleMessage and are passed to handlers that read the model
 * storage, enqueue work on the install queue and dispatch serialized replies through the
 * communicator. Events from the status provider container and from the model storage change models
 * in place, setting status, display name and open-action paths. The constructor subscribes to
 * those events and registers the message handlers. Dispose unregisters the message handlers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dalrotia.OE.BrowserExtensionConnector;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.SpeedupConnector.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Extensions;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost
{
    /// <summary>
    /// Serves as both the communicator's message handler for four commands and the subscriber to
    /// status and storage events, so a single instance links incoming requests to the shared model
    /// storage.
    /// </summary>
    internal class ServicesListManager : IMessageHandler, IDisposable
    {
        /// <summary>
        /// The logger is created lazily on first use through LoggerFacade, so building the manager
        /// does not create a logger.
        /// </summary>
        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
        private readonly ICommunicator communicator;
        private readonly IServiceStatusProviderContainer serviceStatusProviderContainer;
        private readonly IServiceInstallQueue serviceInstallQueue;
        private readonly IServiceModelListStorage serviceModelListStorage;
        private readonly IBundledProductsStorage bundledProductsStorage;
        private readonly IDesktopApplications desktopApplications;
        /// <summary>
        /// The two factories are created here rather than passed in. Every install task built below
        /// gets its installer and custom installer from them.
        /// </summary>
        private readonly ICustomInstallerFactory customInstallerFactory = new CustomInstallerFactory();
        private readonly IServiceInstallerFactory serviceInstallerFactory = new ServiceInstallerFactory();
        private bool disposed;

        /// <summary>
        /// Stores the collaborators, then subscribes to three provider events and three storage
        /// events, and only then registers the message descriptors and handlers. The message
        /// descriptors are registered before the handlers so the serializer knows these message
        /// types when the first message is handled.
        /// </summary>
        internal ServicesListManager(IServiceStatusProviderContainer serviceStatusProviderContainer, ICommunicator communicator, IServiceInstallQueue serviceInstallQueue, IServiceModelListStorage serviceModelListStorage, IBundledProductsStorage bundledProductsStorage, IDesktopApplications desktopApplications)
        {
            this.serviceStatusProviderContainer = serviceStatusProviderContainer;

            this.communicator = communicator;

            this.serviceInstallQueue = serviceInstallQueue;
            this.serviceModelListStorage = serviceModelListStorage;
            this.bundledProductsStorage = bundledProductsStorage;
            this.desktopApplications = desktopApplications;
            // Provider events carry a service identifier and fan out to every user's model of that
            // service type, or to one user's model (see the handlers below).
            this.serviceStatusProviderContainer.ServiceStateChanged += ServiceStatusProviderContainerOnServiceStateChanged;
            this.serviceStatusProviderContainer.ServiceNameChanged += ServiceStatusProviderContainerOnServiceNameChanged;
            this.serviceStatusProviderContainer.InstallLocationChanged += ServiceStatusProviderContainerOnInstallLocationChanged;

            // Created models get a PropertyChanged publisher plus local enrichment. Updated models
            // only get enrichment. A dictionary change triggers a full list dispatch.
            this.serviceModelListStorage.ServiceModelCreated += ServiceModelListStorage_ServiceModelCreated;
            this.serviceModelListStorage.ServiceModelUpdated += ServiceModelListStorage_ServiceModelUpdated;
            this.serviceModelListStorage.ServiceModelDictionaryChanged += ServiceModelDictionaryChanged;

            InitMessageDescriptors();
            RegisterMessageHandlers();
        }

        /// <summary>
        /// Prefers the SID of the user who authenticated on the communicator and otherwise falls
        /// back to the logged-on session user. It can still be null or empty, so every caller
        /// checks it before use.
        /// </summary>
        private string UserSid
        {
            get { return communicator.Authenticator.AuthenticatedUserSid ?? SessionUtils.GetLoggedOnUserSid(); }
        }

        /// <summary>
        /// Each registration binds one command string to this instance. HandleMessage acts on three
        /// of these commands, and a command it does not match falls through with no action.
        /// </summary>
        private void RegisterMessageHandlers()
        {
            communicator.RegisterMessageHandler(this, "SVC.GET_SERVICEMODEL_LIST", null);
            communicator.RegisterMessageHandler(this, "SVC.DEPLOY", null);
            communicator.RegisterMessageHandler(this, "ABSMONITOR.UPDATE", null);
            communicator.RegisterMessageHandler(this, "ABSMONITOR.SHOWNOTIFICATION", null);
        }

        /// <summary>
        /// Each command is unregistered through its own Catch.All call, so these are separate
        /// attempts rather than one chained sequence.
        /// </summary>
        private void UnregisterMessageHandlers()
        {
            TryUnregisterMessageHandler("SVC.GET_SERVICEMODEL_LIST");
            TryUnregisterMessageHandler("SVC.DEPLOY");
            TryUnregisterMessageHandler("ABSMONITOR.UPDATE");
            TryUnregisterMessageHandler("ABSMONITOR.SHOWNOTIFICATION");
        }

        private void TryUnregisterMessageHandler(string commandId)
        {
            Catch.All(() => communicator.UnregisterMessageHandler(this, commandId));
        }

        /// <summary>
        /// Runs when the storage reports a changed dictionary. It rereads the current user's
        /// dictionary, applies static install checks to every model in it, and sends the whole list
        /// to that user. Nothing happens if no user SID can be found.
        /// </summary>
        private void ServiceModelDictionaryChanged(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(UserSid))
            {
                return;
            }

            ServiceModelDictionary serviceModelDictionary = serviceModelListStorage.GetServiceModelDictionary(UserSid);

            UpdateStaticInstallCheck(serviceModelDictionary);

            DispatchServiceModelDictionary(serviceModelDictionary, UserSid);
        }


        /// <summary>
        /// Dispatches by exact, case-sensitive command string. Only SVC.DEPLOY deserializes here.
        /// ABSMONITOR.UPDATE passes the raw JSON on and deserializes it later. The messageAcl
        /// argument is not read.
        /// </summary>
        public void HandleMessage(string command, string message, MessageAcl messageAcl = MessageAcl.Authenticated)
        {
            if (command.Equals("SVC.DEPLOY"))
            {
                // The `as` cast yields null when the serializer returns some other message type.
                // That case is caught below along with a missing parameter block.
                var jsonObjectMessage = MessageSerializer.DeSerializeMessage(command, message) as Message<ServiceDeployMessage>;

                if (jsonObjectMessage == null || jsonObjectMessage.Parameters == null)
                {
                    logger.Value.Error("Invalid service deploy message received.");
                    return;
                }

                HandleServiceDeployCommand(jsonObjectMessage);
            }
            else if (command.Equals("SVC.GET_SERVICEMODEL_LIST"))
            {
                HandleServicesGetServiceModelList();
            }
            else if (command.Equals("ABSMONITOR.UPDATE"))
            {
                UpdateAbsStatusToUi(command, message);
            }
        }

        /// <summary>
        /// Unlike the other handlers, this one uses the logged-on session SID directly rather than
        /// UserSid. It replies with the full dictionary only when the storage returns one for that
        /// user.
        /// </summary>
        private void HandleServicesGetServiceModelList()
        {
            var userId = SessionUtils.GetLoggedOnUserSid();
            if (string.IsNullOrEmpty(userId))
            {
                return;
            }

            ServiceModelDictionary serviceModelDictionary = serviceModelListStorage.GetServiceModelDictionary(userId);

            if (serviceModelDictionary != null)
            {
                DispatchServiceModelDictionary(serviceModelDictionary, userId);
            }
        }

        /// <summary>
        /// Builds one install task from a backend deploy request, adds any missing prerequisites,
        /// saves the request as a bundle record, enqueues the task, and sends the user the
        /// refreshed list. The request is dropped with a warning when the service identifier is not
        /// in the user's model list.
        /// </summary>
        private void HandleServiceDeployCommand(Message<ServiceDeployMessage> jsonObjectMessage)
        {
            string userSid = UserSid;

            if (string.IsNullOrEmpty(userSid) || jsonObjectMessage == null) return;

            ServiceDeployMessage serviceDeployMessage = jsonObjectMessage.Parameters;
            ServiceModel serviceModel = serviceModelListStorage.GetServiceModel(userSid, serviceDeployMessage.ServiceIdentifier);

            if (serviceModel == null)
            {
                logger.Value.Warn("Could not deploy {0}. Service is not known.", serviceDeployMessage.ServiceIdentifier);
                return;
            }

            // The finished callback captures this serviceModel, so completion updates the same
            // model instance that was queued. It removes the stored bundle record on success or
            // cancel.
            var installTask = new ServiceInstallTask
            {
                ServiceModel = serviceModel,
                UserServiceId = serviceDeployMessage.UserServiceIdentifier,
                FinishedAction = (eventArgs) => 
                    BundleServiceInstallationFinished(serviceModel, eventArgs),
                ServiceInstaller = serviceInstallerFactory.Create(serviceModel, communicator),
                DeploySource = DeploySource.Backend,
                DownloadProgressUpdateInterval = (serviceDeployMessage.ProgressSendIntervalInSeconds == 0)
                    ? TimeSpan.Zero
                    : TimeSpan.FromSeconds(serviceDeployMessage.ProgressSendIntervalInSeconds),
                Package = new List<IPackageItem>
                {
                    new PackageItem
                    {
                        // An empty Parameters string is stored as null, so "" becomes null, and
                        // "/quiet" or null pass through unchanged.
                        DownloadUri = serviceDeployMessage.Url, 
                        LicenseKey = serviceDeployMessage.License,
                        Email = serviceDeployMessage.Email, 
                        CommandLineParameters = (serviceDeployMessage.Parameters != string.Empty) ? serviceDeployMessage.Parameters : null,
                        PublicKeys = serviceModel.PublicKeys,
                        ProcessStartBehavior = (serviceDeployMessage.ProcessStartContext.HasValue)
                                    ? serviceDeployMessage.ProcessStartContext.Value
                                    : ProcessStartBehavior.CurrentProcess,
                        CustomInstaller = customInstallerFactory.Create(serviceModel, communicator),
                        ServiceInstallerMonitor = ServiceInstallerMonitorFactory.Create(serviceDeployMessage.ServiceIdentifier),
                        ReturnCodeActions = serviceDeployMessage.ReturnCodeActions
                    }
                }
            };

            // Prerequisites are appended after the main package item, so the main item stays first
            // in Package.
            AddPrerequisitesToInstallTask(serviceModel, installTask);

            // Saving the request as a bundle record means it is still on record if the install
            // does not finish. CheckBundledProductsConfiguration re-enqueues every stored record
            // it finds a model for, and BundleServiceInstallationFinished deletes the record only
            // on success or cancel. The URI is stored as its AbsoluteUri string.
            bundledProductsStorage.AddBundledProduct(installTask.ServiceModel.ServiceIdentifier, serviceDeployMessage.Url.AbsoluteUri,
                    serviceDeployMessage.License, serviceDeployMessage.Email,
                    serviceDeployMessage.Parameters, serviceDeployMessage.ProcessStartContext, serviceDeployMessage.ReturnCodeActions);

            serviceInstallQueue.EnqueueServiceInstall(installTask);

            // The dictionary is reread after enqueueing so the reply reflects any state the queue
            // set on the model.
            ServiceModelDictionary serviceModelDictionary = serviceModelListStorage.GetServiceModelDictionary(userSid);
            DispatchServiceModelDictionary(serviceModelDictionary, userSid);
        }

        /// <summary>
        /// Registers the two ABS monitor message types and the services message types with the
        /// shared serializer. The serializer uses them when deserializing SVC.DEPLOY and
        /// ABSMONITOR.UPDATE messages.
        /// </summary>
        protected void InitMessageDescriptors()
        {
            MessageSerializer.RegisterMessage(AbsMonitorMessages.NotificationMessageDescriptor);
            MessageSerializer.RegisterMessage(AbsMonitorMessages.UpdateMessageDescriptor);

            MessageSerializer.RegisterMessages(ServicesInfoMessages.MessageDescriptors);
        }

        /// <summary>
        /// Re-enqueues every stored bundle whose service identifier matches a model of the
        /// logged-on user. The result reports why nothing was done. It returns BundlesFound
        /// whenever records exist and a user is logged on, even if no record matched a model and
        /// nothing was enqueued.
        /// </summary>
        public CheckBundledProductsResult CheckBundledProductsConfiguration()
        {
            List<BundledProduct> bundledProducts = bundledProductsStorage.GetBundledProducts();
            if (!bundledProducts.Any()) return CheckBundledProductsResult.NoBundles;

            var loggedOnUserSid = SessionUtils.GetLoggedOnUserSid();

            if (string.IsNullOrEmpty(loggedOnUserSid)) return CheckBundledProductsResult.NoLoggedInUser;

            foreach (var bundledProduct in bundledProducts)
            {
                logger.Value.Debug("Found bundle: " + bundledProduct.ServiceIdentifier);
                // A record whose identifier has no model for this user is skipped without a log
                // entry and stays in storage.
                ServiceModel serviceModel = serviceModelListStorage.GetServiceModel(loggedOnUserSid, bundledProduct.ServiceIdentifier);

                if (serviceModel != null)
                {
                    ICustomInstaller customInstaller = customInstallerFactory.Create(serviceModel, communicator);
                    IServiceInstaller serviceInstaller = serviceInstallerFactory.Create(serviceModel, communicator);
                    // Language placeholders in the stored URI are resolved at enqueue time, so the
                    // culture in effect now decides the download URL. new Uri throws if the
                    // resolved string is not a valid absolute URI.
                    string resolvedUri = ReplacePlaceholders(bundledProduct.DownloadUri);
                    // Bundle tasks use the service identifier as UserServiceId and leave
                    // DownloadProgressUpdateInterval unset, unlike backend deploy tasks.
                    ServiceInstallTask serviceInstallTask = new ServiceInstallTask
                    {
                        ServiceModel = serviceModel,
                        UserServiceId = bundledProduct.ServiceIdentifier,
                        FinishedAction = (eventArgs) =>
                            BundleServiceInstallationFinished(serviceModel, eventArgs),
                        ServiceInstaller = serviceInstaller,
                        DeploySource = DeploySource.Bundle,
                        Package = new List<IPackageItem>()
                        {
                            new PackageItem
                            {
                                DownloadUri = new Uri(resolvedUri),
                                CustomInstaller = customInstaller,
                                ServiceInstallerMonitor = ServiceInstallerMonitorFactory.Create(serviceModel.ServiceIdentifier),
                                Email = bundledProduct.Email,
                                ProcessStartBehavior = bundledProduct.ProcessStartBehavior ?? ProcessStartBehavior.CurrentProcess,
                                LicenseKey = bundledProduct.Base64EncodedLicenseKey,
                                PublicKeys = serviceModel.PublicKeys,
                                CommandLineParameters = bundledProduct.CommandLineParameters,
                                ReturnCodeActions = bundledProduct.ReturnCodeActions
                            }
                        }
                    };

                    AddPrerequisitesToInstallTask(serviceModel, serviceInstallTask);

                    serviceInstallQueue.EnqueueServiceInstall(serviceInstallTask);
                }
            }

            return CheckBundledProductsResult.BundlesFound;
        }

        /// <summary>
        /// Adds one PrerequisitePackageItem for each prerequisite that has install data and fails
        /// PrerequisiteChecker. Entries with a null Value or null Install are skipped, and a model
        /// with no prerequisites adds nothing.
        /// </summary>
        private void AddPrerequisitesToInstallTask(ServiceModel serviceModel, ServiceInstallTask serviceInstallTask)
        {
            if (serviceModel.Prerequisites == null) return;

            foreach (PrerequisiteData prerequisite in serviceModel.Prerequisites.Where(p => p.Value != null && p.Value.Install != null))
            {
                // Only prerequisites that fail the check are added. One that already passes, for
                // example because the installed version meets MinVersion, adds nothing to the
                // package.
                if (!PrerequisiteChecker.Instance.Check(prerequisite))
                {
                    logger.Value.Debug("Added Prerequisite to installation. Type:{0} MinVersion:{1}",
                        prerequisite.Type, prerequisite.Value.MinVersion);

                    // Prerequisite items have no service model, so the custom installer is created
                    // with null and the monitor with an empty identifier.
                    serviceInstallTask.Package.Add(new PrerequisitePackageItem
                    {
                        DownloadUri = new Uri(prerequisite.Value.Install.Url),
                        PublicKeys = prerequisite.Value.Install.PublicKeys,
                        CommandLineParameters = prerequisite.Value.Install.Parameters,
                        CustomInstaller = customInstallerFactory.Create(null, communicator),
                        ServiceInstallerMonitor = ServiceInstallerMonitorFactory.Create(string.Empty),
                        ReturnCodeActions = prerequisite.Value.Install.ReturnCodeActions
                    });
                }
            }
        }

        /// <summary>
        /// Replaces every occurrence of the two language tokens with values taken from the product
        /// culture via extension methods. A string without either token comes back unchanged.
        /// </summary>
        private string ReplacePlaceholders(string parameter)
        {
            System.Globalization.CultureInfo feedCulture = OeProductInfo.Instance.Culture;

            string uri = parameter.Replace("$(TWO_LETTER_LANGUAGE)", feedCulture.GetShortLanguage());
            uri = uri.Replace("$(ENGLISH_LANGUAGE_NAME)", feedCulture.GetLanguageInEnglish());

            return uri;
        }

        /// <summary>
        /// Passes allowOverrideDeploymentState true so the provider's state replaces whatever
        /// deployment state the install left on the model.
        /// </summary>
        private void ServiceInstallationFinished(ServiceModel serviceModel)
        {
            ApplyLocalInformationToServiceModel(serviceModel, UserSid, allowOverrideDeploymentState: true);
        }

        /// <summary>
        /// Shared finish callback for backend and bundle tasks. The bundle record is removed on
        /// success or cancel, so a failed install keeps its record for the next
        /// CheckBundledProductsConfiguration. The model is refreshed in every case.
        /// </summary>
        private void BundleServiceInstallationFinished(ServiceModel serviceModel, ServiceDeploymentStateChangeEventArgs eventArgs)
        {
            if (eventArgs.InstallFinishedSuccessfully || serviceModel.IsInDeployCanceledState)
            {
                bundledProductsStorage.RemoveBundledProduct(serviceModel.ServiceIdentifier);
            }

            ServiceInstallationFinished(serviceModel);
        }

        /// <summary>
        /// Wraps the whole dictionary in a SVC.GET_SERVICEMODEL_LIST.SUCCESS message and sends it
        /// only to the given user. The same reply is used for requests, deploys and storage
        /// changes.
        /// </summary>
        private void DispatchServiceModelDictionary(ServiceModelDictionary serviceModelDictionary, string userId)
        {
            var message = new Message<ServiceModelDictionary>(new Message.MessageCommand("SVC.GET_SERVICEMODEL_LIST.SUCCESS"), serviceModelDictionary);
            var serializeMessage = MessageSerializer.SerializeMessage(message);

            communicator.DispatchMessage("SVC.GET_SERVICEMODEL_LIST.SUCCESS", serializeMessage, userId);
        }

        /// <summary>
        /// An update never overrides an existing deployment state. The provider's status is applied
        /// only if the model has none yet.
        /// </summary>
        private void ServiceModelListStorage_ServiceModelUpdated(object sender, ServiceModelCreatedEventArgs e)
        {
            ApplyLocalInformationToServiceModel(e.ServiceModel, e.UserSid, allowOverrideDeploymentState: false);
        }

        private void ServiceModelListStorage_ServiceModelCreated(object sender, ServiceModelCreatedEventArgs e)
        {
            // The lambda captures this model and its owner SID, so each property change sends that
            // one model to that user. It is attached before enrichment, so any PropertyChanged
            // raised by the enrichment below also reaches it.
            e.ServiceModel.PropertyChanged += (o, args) => PublishServiceModelChange(e.ServiceModel, e.UserSid);

            ApplyLocalInformationToServiceModel(e.ServiceModel, e.UserSid, allowOverrideDeploymentState: false);
        }

        /// <summary>
        /// Enriches a model from local data in a fixed order: provider status, provider name,
        /// install-location paths, static install checks, then the speedup fallback. Static checks
        /// run after provider status, so a staticValue check decides the final status.
        /// </summary>
        private void ApplyLocalInformationToServiceModel(ServiceModel serviceModel, string userSid, bool allowOverrideDeploymentState)
        {
            if (!serviceModel.HasDeploymentState || allowOverrideDeploymentState)
            {
                ApplyServiceStatusProviderState(serviceModel);
            }

            ApplyServiceName(serviceModel);
            ResolvePlaceholderInOpenActions(serviceModel, userSid);
            UpdateStaticInstallCheck(serviceModel);

            // The identifier comparison is exact and case-sensitive.
            if (serviceModel.ServiceIdentifier == "speedup")
            {
                AddOpenActionFallbackForSpeedup(serviceModel);
            }
        }

        /// <summary>
        /// Adds an executable open action pointing at the control center path from the speedup
        /// product info in the DI container. Nothing is added when that path is empty or when an
        /// existing action already has that exact path, so repeated calls do not add duplicates.
        /// </summary>
        private void AddOpenActionFallbackForSpeedup(ServiceModel serviceModel)
        {
            var speedupProductInfo = DiContainer.CompositionContainer.GetExportedValue<ISpeedupProductInfo>();
            
            string cleanPCFolderFile = speedupProductInfo.ControlCenterPath;

            if (string.IsNullOrEmpty(cleanPCFolderFile))
            {
                // speedup is not installed
                return;
            }

            // The duplicate check compares paths with ordinal, case-sensitive string equality. It
            // skips actions whose Value is null.
            if (serviceModel.OpenActions != null)
            {
                foreach (var openActionData in serviceModel.OpenActions)
                {
                    if (openActionData.Value != null && openActionData.Value.Path == cleanPCFolderFile)
                    {
                        return;
                    }
                }
            }

            // add  open action openInSpeedup
            List<OpenActionData> copy = new List<OpenActionData>(serviceModel.OpenActions ?? new List<OpenActionData>());
            copy.Add(new OpenActionData
            {
                Type = "executable",
                Value = new OpenActionData.ValueData
                {
                    Path = cleanPCFolderFile
                }
            });
            serviceModel.OpenActions = copy;
        }

        /// <summary>
        /// The provider returns a nullable status. Null means it knows nothing about the service,
        /// and the model's status is then left as it is.
        /// </summary>
        private void ApplyServiceStatusProviderState(ServiceModel serviceModel)
        {
            var probableServiceState = serviceStatusProviderContainer.GetServiceState(serviceModel.ServiceIdentifier);
            if (probableServiceState != null)
            {
                ApplyServiceStatus(probableServiceState.Value, serviceModel);
            }
        }

        /// <summary>
        /// A null or empty name from the provider leaves the model's current ServiceName unchanged.
        /// </summary>
        private void ApplyServiceName(ServiceModel serviceModel)
        {
            var probableServiceName = serviceStatusProviderContainer.GetServiceName(serviceModel.ServiceIdentifier);
            if (!string.IsNullOrEmpty(probableServiceName))
            {
                serviceModel.ServiceName = probableServiceName;
            }
        }

        /// <summary>
        /// Looks up the app for this service and user and resolves install-location placeholders
        /// with it. A null AppInfo leaves every path unchanged.
        /// </summary>
        private void ResolvePlaceholderInOpenActions(ServiceModel serviceModel, string userSid)
        {
            AppInfo localTargetApp = desktopApplications.GetAppInfo(serviceModel.ServiceIdentifier, userSid);
            ResolveInstallationPlaceHolderInOpenActions(localTargetApp, serviceModel);
        }
       
        /// <summary>
        /// The actions are resolved in place on their existing objects, and OpenActions is then
        /// assigned a new list holding the same items.
        /// </summary>
        private void ResolveInstallationPlaceHolderInOpenActions(AppInfo appInfo, ServiceModel serviceModel)
        {
            if (serviceModel.OpenActions == null)
            {
                return;
            }

            List<OpenActionData> openActions = new List<OpenActionData>(serviceModel.OpenActions);
            foreach (OpenActionData openActionData in serviceModel.OpenActions)
            {
                ResolveInstallLocationPlaceholder(appInfo, openActionData);
            }

            serviceModel.OpenActions = openActions;
        }

        /// <summary>
        /// Only executable actions whose path contains the token are rewritten, and only when the
        /// app reports an install location. Once replaced, the token is gone, so a later
        /// install-location change cannot rewrite the same path again.
        /// </summary>
        private void ResolveInstallLocationPlaceholder(AppInfo appData, OpenActionData openAction)
        {
            if (appData == null)
            {
                return;
            }

            if (openAction.Type != "executable" || !openAction.Value.Path.Contains("%%installLocation%%")
                || string.IsNullOrEmpty(appData.InstallLocation))
            {
                return;
            }

            string item = openAction.Value.Path;
            item = item.Replace("%%installLocation%%", appData.InstallLocation);
            // Path.GetFullPath normalizes the joined path. For example,
            // "%%installLocation%%\\bin\\app.exe" with location "C:\\Apps\\X" becomes
            // "C:\\Apps\\X\\bin\\app.exe".
            item = Path.GetFullPath(item);

            openAction.Value.Path = item;
        }

        /// <summary>
        /// Applies the provider's new status to every user's model of the given service type.
        /// </summary>
        private void ServiceStatusProviderContainerOnServiceStateChanged(object sender, ServiceStateChangedEventArgs serviceStateChangedEventArgs)
        {
            var serviceModels = serviceModelListStorage.GetAllUsersServiceModelsOfServiceType(serviceStateChangedEventArgs.ServiceIdentifier);
            foreach (var serviceModel in serviceModels)
            {
                // Models that are still processing are skipped, so the provider's status does not
                // replace the status of a model being worked on.
                if (serviceModel.IsProcessing)
                {
                    continue;
                }

                ApplyServiceStatus(serviceStateChangedEventArgs.State, serviceModel);
            }
        }

        /// <summary>
        /// Copies a non-empty new name to every user's model of that service type. An empty name
        /// changes nothing.
        /// </summary>
        private void ServiceStatusProviderContainerOnServiceNameChanged(object sender, ServiceNameChangedEventArgs serviceNameChangedEventArgs)
        {
            var serviceModels = serviceModelListStorage.GetAllUsersServiceModelsOfServiceType(serviceNameChangedEventArgs.ServiceIdentifier);
            foreach (var serviceModel in serviceModels)
            {
                var serviceName = serviceNameChangedEventArgs.ServiceName;
                if (!string.IsNullOrEmpty(serviceName))
                {
                    serviceModel.ServiceName = serviceName;
                }
            }
        }

        /// <summary>
        /// An all-users install updates every user's model of the service type. Any other scope
        /// updates only the current user's model, if UserSid resolves to one.
        /// </summary>
        private void ServiceStatusProviderContainerOnInstallLocationChanged(object sender, InstallLocationChangedEventArgs installLocationChangedEventArgs)
        {
            if (installLocationChangedEventArgs.AppInfo.AppInstallScope == AppInstallScope.AllUsers)
            {
                var serviceModels = serviceModelListStorage.GetAllUsersServiceModelsOfServiceType(installLocationChangedEventArgs.ServiceIdentifier);
                foreach (var serviceModel in serviceModels)
                {
                    ResolveInstallationPlaceHolderInOpenActions(installLocationChangedEventArgs.AppInfo, serviceModel);
                }
            }
            else
            {
                var serviceModel = serviceModelListStorage.GetServiceModel(UserSid, installLocationChangedEventArgs.ServiceIdentifier);
                if (serviceModel != null)
                {
                    ResolveInstallationPlaceHolderInOpenActions(installLocationChangedEventArgs.AppInfo, serviceModel);
                }
            }
        }

        /// <summary>
        /// Sends one changed model, wrapped in a one-element list, as SVC.MODEL_CHANGED to the
        /// model's owner. It is called from the PropertyChanged handler attached on creation.
        /// </summary>
        private void PublishServiceModelChange(ServiceModel serviceModel, string userSid)
        {
            var message = new Message<List<ServiceModel>>(new Message.MessageCommand("SVC.MODEL_CHANGED"), 
                new List<ServiceModel> { serviceModel });

            string serializeMessage = MessageSerializer.SerializeMessage(message);

            communicator.DispatchMessage("SVC.MODEL_CHANGED", serializeMessage, userSid);
        }

        private void ApplyServiceStatus(ServiceModel.Status status, ServiceModel serviceModel)
        {
            serviceModel.CurrentStatus = status;
        }

        /// <summary>
        /// Result of CheckBundledProductsConfiguration. The first two values mean nothing was
        /// enqueued.
        /// </summary>
        public enum CheckBundledProductsResult
        {
            /// <summary>
            /// No bundle records are stored.
            /// </summary>
            NoBundles,
            /// <summary>
            /// Records exist but no session user SID could be found.
            /// </summary>
            NoLoggedInUser,
            /// <summary>
            /// Records exist and a user was found. Enqueueing still depended on each record
            /// matching a model.
            /// </summary>
            BundlesFound
        }

        /// <summary>
        /// Applies the single-model check to every entry in the dictionary.
        /// </summary>
        private void UpdateStaticInstallCheck(ServiceModelDictionary serviceModelDictionary)
        {
            foreach (var serviceModel in serviceModelDictionary)
            {
                UpdateStaticInstallCheck(serviceModel.Value);
            }
        }

        /// <summary>
        /// Sets CurrentStatus from "staticValue" install checks whose value is a string. When
        /// several qualify, the last one wins. Null entries, other types and non-string values are
        /// skipped.
        /// </summary>
        private void UpdateStaticInstallCheck(ServiceModel serviceModel)
        {
            var installChecks = serviceModel.InstallChecks;

            if (installChecks == null) return;

            foreach (var installCheck in installChecks)
            {
                if (installCheck == null || installCheck.Type != "staticValue" || !(installCheck.Value is string)) continue;

                // The comparison is case-insensitive through ToLower. "Installed" gives Installed,
                // "NOTINSTALLED" gives NotInstalled, and any other string, such as "yes", gives
                // Unknown.
                switch (((string)installCheck.Value).ToLower())
                {
                    case "installed":
                        serviceModel.CurrentStatus = ServiceModel.Status.Installed;
                        break;
                    case "notinstalled":
                        serviceModel.CurrentStatus = ServiceModel.Status.NotInstalled;
                        break;
                    default:
                        serviceModel.CurrentStatus = ServiceModel.Status.Unknown;
                        break;
                }
            }
        }

        /// <summary>
        /// Deserializes an ABS monitor update and sets the current user's "abs" model to Installed
        /// or NotInstalled from its boolean flag. It does nothing when there is no user SID, the
        /// message does not deserialize to this type, or the user has no "abs" model.
        /// </summary>
        internal void UpdateAbsStatusToUi(string command, string jsonMessage)
        {
            if (string.IsNullOrEmpty(UserSid))
            {
                return;
            }

            var jsonObjectMessage = MessageSerializer.DeSerializeMessage(command, jsonMessage) as Message<AbsMonitorUpdateMessage>;

            if (jsonObjectMessage == null)
            {
                return;
            }

            ServiceModel serviceModel = serviceModelListStorage.GetServiceModel(UserSid, "abs");

            if (serviceModel != null)
            {
                serviceModel.CurrentStatus = jsonObjectMessage.Parameters.AbsInstallationState
                    ? ServiceModel.Status.Installed
                    : ServiceModel.Status.NotInstalled;
            }
        }

        /// <summary>
        /// Standard dispose pattern. The finalizer call is suppressed after the managed cleanup.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Message handlers are unregistered only on the first call with disposing true. disposed
        /// is set on every call, so later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !disposed)
            {
                UnregisterMessageHandlers();
            }

            disposed = true;
        }
    }

    /// <summary>
    /// Event data for a service status change: the service identifier and its new status. The
    /// status-changed handler applies the status to every user's model of that identifier.
    /// </summary>
    public class ServiceStateChangedEventArgs : EventArgs
    {
        public ServiceStateChangedEventArgs(string serviceIdentifier, ServiceModel.Status state)
        {
            ServiceIdentifier = serviceIdentifier;
            State = state;
        }

        /// <summary>
        /// Both properties are set only by the constructor.
        /// </summary>
        public string ServiceIdentifier { get; private set; }
        public ServiceModel.Status State { get; private set; }
    }
}
