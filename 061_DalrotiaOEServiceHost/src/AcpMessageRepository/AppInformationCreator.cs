/*
 * Builds AppDetailInformation, the display data for an app or bundle, from backend app data, a
 * license and the user's service model. Three entry points start from different inputs: an app
 * instance resolved to its app and license, an app and license passed directly, or a license
 * resource whose "app" relationship is looked up in the backend. For non-bundle apps, those three
 * paths return null unless a service model exists for the user and the app prototype. Bundles get
 * fixed values instead. The service-model entry point always returns a resource and uses the
 * resolved app instance only when the service is neither logged out nor unknown. Warning flags and
 * tooltip text come from the license type, the expiry date and the service state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Dalrotia.Acp.Extensions;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;
using Dalrotia.OE.WinCore.Interface.Utility;
using Dalrotia.OE.WinCore.RemoteResources;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    using Dalrotia.Acp.Resources.Common;
    using Dalrotia.Acp.Resources.ConnectClient;
    using Dalrotia.Acp.Resources.ConnectServices;

    /// <summary>
    /// Creates the app detail information for apps and bundles.
    /// </summary>
    [Export(typeof(IAppInformationCreator))]
    public class AppInformationCreator : IAppInformationCreator
    {
        private readonly IAppImageHelper appImageHelper;
        private readonly IExpirationLogic expirationLogic;
        private readonly IAppInstancesResolver appInstancesResolver;
        /// <summary>
        /// Backend app lookup, used both to resolve the app named in a license relationship and to
        /// fetch a one-liner by acronym.
        /// </summary>
        private readonly IRemoteResource<App> appRemoteResource;
        private readonly IServiceModelListStorage serviceModelListStorage;
        private readonly IBrowserInstallActionResolver browserInstallActionResolver;

        /// <summary>
        /// The singleton logger.
        /// </summary>
        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        /// <summary>
        /// Initializes a new instance of the <see cref="AppInformationCreator"/> class.
        /// </summary>
        /// <param name="appImageHelper">The application image helper.</param>
        /// <param name="expirationLogic">The expiration logic.</param>
        /// <param name="appInstancesResolver">The app instances resolver.</param>
        /// <param name="appRemoteResource">The app backend data.</param>
        /// <param name="serviceModelListStorage">The service model list from the ccu.appData file.</param>
        /// <param name="browserInstallActionResolver">The browser install action resolver</param>
        [ImportingConstructor]
        public AppInformationCreator(
            IAppImageHelper appImageHelper,
            IExpirationLogic expirationLogic,
            IAppInstancesResolver appInstancesResolver,
            IRemoteResource<App> appRemoteResource,
            IServiceModelListStorage serviceModelListStorage,
            IBrowserInstallActionResolver browserInstallActionResolver)
        {
            this.appInstancesResolver = appInstancesResolver;
            this.appRemoteResource = appRemoteResource;
            this.serviceModelListStorage = serviceModelListStorage;
            this.browserInstallActionResolver = browserInstallActionResolver;
            this.appImageHelper = appImageHelper;
            this.expirationLogic = expirationLogic;
        }

        /// <inheritdoc />
        public Resource<AppDetailInformation> GetAppInfoResource(Resource<AppInstance> appInstance, string userSid)
        {
            // The resolver supplies the app and license for the instance. A null result, or null
            // detail information further down, makes the whole resource null.
            var resolvedAppInstance = this.appInstancesResolver.Get(appInstance);

            if (resolvedAppInstance == null)
            {
                return null;
            }

            var appInformation = this.GetAppDetailInformation(resolvedAppInstance.App, resolvedAppInstance.License, userSid);

            if (appInformation == null)
            {
                return null;
            }

            // The resource id is the app prototype, not the id of the app instance.
            return new Resource<AppDetailInformation>
            {
                Id = resolvedAppInstance.App.Prototype,
                Type = typeof(AppDetailInformation).GetAcpTypeName(),
                Attributes = appInformation
            };
        }

        /// <inheritdoc />
        public AppDetailInformation GetAppDetailInformation(App app, LicenseBase license, string userSid)
        {
            if (app == null || license == null)
            {
                return null;
            }

            // For non-bundles, a service model must exist for this user and prototype. For
            // example, a user whose stored list lacks that prototype gets null.
            if (app.Type != AppType.Bundle)
            {
                var model = this.serviceModelListStorage.GetServiceModel(userSid, app.Prototype);

                return model == null
                    ? null
                    : this.CreateAppInformation(model, app, license);
            }

            // Bundles skip the service-model lookup entirely.
            return this.CreateBundleInformation(app, license);
        }

        /// <inheritdoc />
        public AppDetailInformation GetAppDetailInformation<T>(Resource<T> license, string userSid)
            where T : LicenseBase
        {
            if (license == null)
            {
                return null;
            }

            // The app is read from the backend through the license's "app" relationship. Any
            // failure there yields null.
            var backendAppData = this.GetAppFromLicense(license);

            if (backendAppData == null)
            {
                return null;
            }

            if (backendAppData.Type != AppType.Bundle)
            {
                var model = this.serviceModelListStorage.GetServiceModel(userSid, backendAppData.Prototype);

                return model == null
                    ? null
                    : this.CreateAppInformation(model, backendAppData, license.Attributes);
            }

            return this.CreateBundleInformation(backendAppData, license.Attributes);
        }

        private App GetAppFromLicense<T>(Resource<T> license)
            where T : LicenseBase
        {
            // Only the first "app" relationship is used. A missing relationship or an empty data
            // list returns null.
            var relationship = license.GetRelationships("app")?.Data?.FirstOrDefault();

            if (relationship == null)
            {
                return null;
            }

            try
            {
                var appResource = this.appRemoteResource.Get(relationship.Id);

                if (appResource?.Attributes == null)
                {
                    return null;
                }

                var app = appResource.Attributes;
                // The resource id is copied onto the attributes because CreateAppInformation and
                // CreateBundleInformation read app.Id. The Attributes object returned by the
                // lookup is modified in place.
                app.Id = appResource.Id;

                return app;
            }
            catch (Exception e)
            {
                // A failed lookup is logged as a warning and becomes null, so the public caller
                // returns null instead of throwing.
                LoggerFacade.GetCurrentClassLogger().Warn($"Not possible to get app from appinstance: {e.Message}");

                return null;
            }
        }

        /// <summary>
        /// Gets an ACP resource containing information about the associated usage app with the given <c>serviceModel</c>. <c>null</c> otherwise.
        /// </summary>
        /// <param name="serviceModel">The service model.</param>
        /// <returns>AppInformation.</returns>
        public Resource<AppDetailInformation> GetAppInfoResource(ServiceModel serviceModel)
        {
            // Unlike the other entry points, this one never returns null. The attributes fall back
            // to service-model values when no app instance is found.
            return new Resource<AppDetailInformation>
            {
                Id = serviceModel.ServiceIdentifier,
                Type = typeof(AppDetailInformation).GetAcpTypeName(),
                Attributes = this.CreateAppInformation(serviceModel)
            };
        }

        private AppDetailInformation CreateAppInformation(ServiceModel serviceModel)
        {
            var resolvedAppInstance = this.GetResolvedAppInstance(serviceModel);

            return this.CreateAppInformation(serviceModel, resolvedAppInstance?.App, resolvedAppInstance?.License);
        }

        private AppDetailInformation CreateAppInformation(ServiceModel serviceModel, App app, LicenseBase license)
        {
            // The state string is derived from the service status and drives both ShowWarning and
            // the choice of warning style.
            var state = ServiceStateProvider.GetState(serviceModel.CurrentStatus);
            // With no app, the fallbacks are AppType Usage, the ServiceIdentifier as prototype,
            // the ServiceName as display text and "NA" as license type. Icon starts empty and is
            // filled by SetIconData.
            var appInformation = new AppDetailInformation
            {
                AppType = app?.Type ?? AppType.Usage,
                Id = app?.Id,
                LicenseType = license?.Type.ToString() ?? "NA",
                Prototype = app?.Prototype ?? serviceModel.ServiceIdentifier,
                Order = serviceModel.Order,
                DisplayText = app?.Resource?.Name ?? serviceModel.ServiceName,
                State = state,
                Icon = new Dalrotia.Acp.Resources.ConnectClient.AppIconData(),
                Visible = serviceModel.Visible,
                ShowWarning = this.ShouldShowWarning(app, license, state),
                Upgradeable = app?.IsUpgradeable ?? false,
                HasMarketingCard = serviceModel.HasMarketingCard,
                MarketingText = this.GetMarketingText(serviceModel, app),
                UpgradeText = app?.Resource?.UpgradeText,
                IsSponsored = serviceModel.IsSponsored,
                InstallAction = this.GetInstallAction(serviceModel),
                InstallOption = this.GetInstallOption(serviceModel)
            };

            // Warning details are computed only when a warning is shown and a license exists to
            // supply an expiry date.
            if (appInformation.ShowWarning && license != null)
            {
                var licenseExpirationDate = license.GetExpirationDateAsUtc();
                appInformation.AppWarningInfo = this.GetAppWarningInfo(licenseExpirationDate, state);
            }

            this.SetIconData(serviceModel, appInformation);

            return appInformation;
        }

        private List<ExtensionInstallOption> GetInstallOption(ServiceModel serviceModel)
        {
            // Only extension install actions produce options. Every other case returns an empty
            // list rather than null.
            if (serviceModel.InstallActionData is null ||
                serviceModel.InstallActionData.Type != InstallActionType.Extension)
            {
                return new List<ExtensionInstallOption>();
            }

            return this.browserInstallActionResolver.GetInstallationOptions(serviceModel.ServiceIdentifier, serviceModel.InstallActionData);
        }

        private InstallActionType GetInstallAction(ServiceModel serviceModel)
        {
            // A service model without install action data reports Undefined.
            return serviceModel.InstallActionData?.Type ?? InstallActionType.Undefined;
        }

        private AppDetailInformation CreateBundleInformation(App app, LicenseBase license)
        {
            // Bundle information uses fixed values: Order 1, Visible 1 and the bundle.png icon. It
            // sets no state, warning, marketing text or install data, and AppType falls back to
            // Bundle when app is null.
            return new AppDetailInformation
            {
                AppType = app?.Type ?? AppType.Bundle,
                Id = app?.Id,
                LicenseType = license?.Type.ToString() ?? "NA",
                Order = 1,
                DisplayText = app?.Resource?.Name,
                Icon = new Dalrotia.Acp.Resources.ConnectClient.AppIconData { Active = this.appImageHelper.GetServiceIconPath("bundle.png") },
                Visible = 1,
                Upgradeable = app?.IsUpgradeable ?? false,
                UpgradeText = app?.Resource?.UpgradeText
            };
        }

        private ResolvedAppInstance GetResolvedAppInstance(ServiceModel serviceModel)
        {
            // For logged-out or unknown services no app instance is looked up, so app and license
            // are null and the service-model fallbacks apply.
            if (serviceModel.CurrentStatus == ServiceModel.Status.Logout || serviceModel.CurrentStatus == ServiceModel.Status.Unknown)
            {
                return null;
            }

            return this.appInstancesResolver.Get(serviceModel.ServiceIdentifier);
        }

        private string GetMarketingText(ServiceModel serviceModel, App app)
        {
            // The order of preference is the app's own OneLiner, then the backend app named by
            // DefaultAcronym, else null when no acronym is set. For example, no app and acronym
            // "XY" gives the one-liner of backend app "XY".
            return app?.Resource?.OneLiner ?? (string.IsNullOrEmpty(serviceModel.DefaultAcronym) ? null : this.GetOneLiner(serviceModel));
        }

        private string GetOneLiner(ServiceModel serviceModel)
        {
            try
            {
                // Any lookup failure is logged at debug level and leaves the marketing text null.
                return this.appRemoteResource.Get(serviceModel.DefaultAcronym)?.Attributes?.Resource?.OneLiner;
            }
            catch (Exception e)
            {
                this.logger.Value.Debug($"Not possible to get one liner for app: {serviceModel.DefaultAcronym}. Reason: {e.Message}");

                return null;
            }
        }

        private bool ShouldShowWarning(App app, LicenseBase license, string state)
        {
            // The checks run in order: no license means no warning, and a test license always
            // warns. An expiring license with no subscription warns unless the app is perpetual;
            // with a null app the comparison is null against Perpetual, so it still warns.
            // Otherwise a warning or restart_required state decides.
            if (license == null)
            {
                return false;
            }

            if (license.Type == LicenseType.Testlicense)
            {
                return true;
            }

            if (this.expirationLogic.WillExpire(license.GetExpirationDateAsUtc()) && license.Subscription == Subscription.None && (app?.LicenseType != LicenseType.Perpetual))
            {
                return true;
            }

            return this.IsWarningState(state);
        }

        private AppWarningInfo GetAppWarningInfo(DateTime licenseExpirationDate, string state)
        {
            // An attention-requiring state takes precedence over expiry, so the renewal tooltip
            // appears only when the warning came from the license.
            if (this.IsWarningState(state))
            {
                return this.CreateAttentionRequiredAppWarning();
            }

            return this.CreateRenewalAppWarning(licenseExpirationDate);
        }

        private bool IsWarningState(string state)
        {
            // The comparison is exact and case-sensitive against the strings produced by
            // ServiceStateProvider.
            return state.Equals("warning") || state.Equals("restart_required");
        }

        private AppWarningInfo CreateRenewalAppWarning(DateTime licenseExpirationDate)
        {
            // The {{DAYS}} placeholder in the resource string is replaced by the day count; for
            // example, 5 days left puts "5" into the tooltip. The style becomes attention when
            // WillExpireSoon holds for that count, and warning otherwise.
            var daysLeft = this.expirationLogic.GetDaysLeft(licenseExpirationDate);
            var renewalToolTip = Properties.ResourcesEvreBexServiceHost.renewalToolTip;

            return new AppWarningInfo
            {
                TooltipText = renewalToolTip.Replace("{{DAYS}}", daysLeft.ToString()),
                Style = this.expirationLogic.WillExpireSoon(daysLeft) ? "attention" : "warning"
            };
        }

        private AppWarningInfo CreateAttentionRequiredAppWarning()
        {
            return new AppWarningInfo
            {
                Style = "attention"
            };
        }

        private void SetIconData(ServiceModel serviceModel, Dalrotia.Acp.Resources.ConnectClient.AppInformation appInformation)
        {
            if (serviceModel.Icon != null)
            {
                // Active and inactive paths come from the same icon name. Without an icon, both
                // use the placeholder path.
                appInformation.Icon.Active = this.appImageHelper.GetServiceIconPath(serviceModel.Icon.Name);
                appInformation.Icon.Inactive = this.appImageHelper.GetInactiveServiceIconPath(serviceModel.Icon.Name);
            }
            else
            {
                appInformation.Icon.Active = AppImageHelper.IconPlaceHolderPath;
                appInformation.Icon.Inactive = AppImageHelper.IconPlaceHolderPath;
            }
        }
    }
}
