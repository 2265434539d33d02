/*
 * Decides which upsell banner or registration popup an anonymous user sees, and reacts when those
 * banners change. All progress is kept in shared settings: buyPrimeBannerCount,
 * buyPrimeBannerShown, trialPrimeBannerShown, and ShowRegisterPopup as a timestamp.
 * GetBannerToShow, GetPopupToShow and the event handlers all read and write this same state. A
 * banner update can post an open request to the launcher UI and then removes the banner, and
 * registering removes both banners.
 */
using System;
using System.Collections.Generic;
using Dalrotia.Acp;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.ServiceHost.Properties;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Extensions;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Acp;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost
{
    public class BannerLogic : IBannerLogic
    {
        /// <summary>
        /// Once the stored count reaches this value, the next guiOpened call switches from buyPrime
        /// to trialPrime.
        /// </summary>
        private const int BuyPrimeBannerClickCount = 5;
        private readonly IResourceRepository<BannerInformation> bannerRepository;
        private readonly IAcpOauthValidator oauthValidator;
        private readonly ISessionManager sessionManager;
        private readonly IAcpMessageBroker messageBroker;
        private readonly IBackendDeviceIdProvider backendDeviceIdProvider;
        private readonly IKeepConnectionOpenHandler keepConnectionOpenHandler;
        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        public BannerLogic(IResourceRepository<BannerInformation> bannerRepository, IAcpOauthValidator oauthValidator,
            ISessionManager sessionManager, IAcpMessageBroker messageBroker, IBackendDeviceIdProvider backendDeviceIdProvider,
            IKeepConnectionOpenHandler keepConnectionOpenHandler)
        {
            this.bannerRepository = bannerRepository;
            this.oauthValidator = oauthValidator;
            this.sessionManager = sessionManager;
            this.messageBroker = messageBroker;
            this.backendDeviceIdProvider = backendDeviceIdProvider;
            this.keepConnectionOpenHandler = keepConnectionOpenHandler;
            RegisterEvents();
        }

        private void RegisterEvents()
        {
            bannerRepository.Updated += BannerRepositoryOnUpdated;
            oauthValidator.AnonymousToRegistered += OnAnonymousToRegistered;
            OeSharedSettingsAccessor.Instance.OeSharedSettingsChanged += OnOeSharedSettingsChanged;
        }

        /// <summary>
        /// Only the popupRegister type for an anonymous user can yield a popup. A missing or
        /// unparseable ShowRegisterPopup schedules the popup one day ahead and shows nothing now.
        /// Otherwise the popup is due once the stored Unix timestamp is at or before the current
        /// one.
        /// </summary>
        public string GetPopupToShow(string type)
        {
            if (type != "popupRegister" || !oauthValidator.IsAnonymous())
                return string.Empty;

            double converted;
            if (!double.TryParse(OeSharedSettings.ShowRegisterPopup, out converted))
            {
                OeSharedSettings.ShowRegisterPopup = DateTime.UtcNow.AddDays(1).ToUnixTimeStamp().ToString();
                return string.Empty;
            }
            if (converted <= DateTime.UtcNow.ToUnixTimeStamp())
                return "popupRegister";

            return string.Empty;
        }

        /// <summary>
        /// Registered users get no banner, and neither does a ShowFtu value of 1. After buyPrime is
        /// marked shown, trialPrime is offered until it is marked shown too. Sources other than
        /// guiOpened get buyPrime without touching the counter.
        /// </summary>
        public string GetBannerToShow(string source)
        {
            if (string.IsNullOrEmpty(source))
                return string.Empty;

            string showFtu = OeSharedSettings.ShowFtu;

            if (!oauthValidator.IsAnonymous() || showFtu == "1")
                return string.Empty;

            if (OeSharedSettingsAccessor.Instance.Get("buyPrimeBannerShown") == "1")
                return GetTrialPrimeBanner();

            if (source != "guiOpened")
                return "buyPrime";

            int buyPrimeBannerCount;
            // Example from a fresh state: the first guiOpened call seeds the count at 1, stores 2
            // and returns buyPrime. Calls that read 2, 3 and 4 also return buyPrime. The call that
            // reads 5 marks buyPrime shown and returns trialPrime. A stored count that is not an
            // integer gives an empty result.
            if (int.TryParse(GetBuyPrimeBannerCount(), out buyPrimeBannerCount))
                return UpdateBuyPrimeBannerCountAndGetBanner(buyPrimeBannerCount);

            return string.Empty;
        }

        private string GetTrialPrimeBanner()
        {
            if (OeSharedSettingsAccessor.Instance.Get("trialPrimeBannerShown") == "1")
                return string.Empty;

            return "trialPrime";
        }

        /// <summary>
        /// At or above the threshold, this sets buyPrimeBannerShown, so later calls take the
        /// trialPrime path, and it returns trialPrime without checking trialPrimeBannerShown.
        /// </summary>
        private string UpdateBuyPrimeBannerCountAndGetBanner(int buyPrimeBannerCount)
        {
            if (buyPrimeBannerCount >= BuyPrimeBannerClickCount)
            {
                OeSharedSettingsAccessor.Instance.Set("buyPrimeBannerShown", "1");
                return "trialPrime";
            }

            buyPrimeBannerCount++;
            OeSharedSettingsAccessor.Instance.Set("buyPrimeBannerCount", buyPrimeBannerCount.ToString());
            return "buyPrime";
        }

        /// <summary>
        /// A missing or empty setting is seeded with 1, so the first counted opening counts as
        /// number 1.
        /// </summary>
        private string GetBuyPrimeBannerCount()
        {
            string buyPrimeBannerCount = OeSharedSettingsAccessor.Instance.Get("buyPrimeBannerCount");

            if (!string.IsNullOrEmpty(buyPrimeBannerCount))
                return buyPrimeBannerCount;

            OeSharedSettingsAccessor.Instance.Set("buyPrimeBannerCount", "1");

            return "1";
        }

        /// <summary>
        /// When ShowFtu becomes 0 for an anonymous user, this creates a resource for the first
        /// banner not yet marked shown: buyPrime before trialPrime, and none if both are shown.
        /// </summary>
        internal void OnOeSharedSettingsChanged(object sender, OeSharedSettingsChangedEventArgs e)
        {
            if (!e.Key.Equals("ShowFtu") || !e.Value.Equals("0") || !oauthValidator.IsAnonymous())
                return;

            if (OeSharedSettingsAccessor.Instance.Get("buyPrimeBannerShown") != "1")
            {
                bannerRepository.Create(CreateBannerResource("buyPrime"));
                return;
            }

            if (OeSharedSettingsAccessor.Instance.Get("trialPrimeBannerShown") != "1")
                bannerRepository.Create(CreateBannerResource("trialPrime"));
        }

        /// <summary>
        /// Marks both banners shown and removes them, so neither GetBannerToShow nor the settings
        /// handler offers them after registration.
        /// </summary>
        private void OnAnonymousToRegistered(object sender, EventArgs e)
        {
            DeleteBanner("buyPrime");
            DeleteBanner("trialPrime");
        }

        private Resource<BannerInformation> CreateBannerResource(string bannerId)
        {
            return new Resource<BannerInformation>
            {
                Id = bannerId,
                Type = "bannerInformation"
            };
        }

        /// <summary>
        /// An update to popupRegister moves its due time to DateTime.MaxValue, which the current
        /// time cannot reach, so GetPopupToShow stops returning it. For either banner, the open
        /// request is sent only for the open action, but any update marks the banner shown and
        /// deletes it.
        /// </summary>
        private void BannerRepositoryOnUpdated(object sender, UpdatedEventArgs<BannerInformation> updatedEventArgs)
        {
            if (updatedEventArgs.ResourceId.Equals("popupRegister"))
            {
                OeSharedSettings.ShowRegisterPopup = DateTime.MaxValue.ToUnixTimeStamp().ToString();
                return;
            }

            if (!updatedEventArgs.ResourceId.Equals("buyPrime") &&
                !updatedEventArgs.ResourceId.Equals("trialPrime"))
                return;

            if (updatedEventArgs.UpdatedResource.Action.Equals("open"))
                SendUriRequest(updatedEventArgs.ResourceId);

            DeleteBanner(updatedEventArgs.ResourceId);
        }

        /// <summary>
        /// Any key other than buyPrime gets the trial banner's Uri action. The request goes as a
        /// one-item executions resource to the launcher UI host of the active session's user, and
        /// its response is only logged.
        /// </summary>
        private void SendUriRequest(string key)
        {
            var actionData = key.Equals("buyPrime") ? GetOpenActionDataForEmbeddedBuyPrimeBanner() : GetOpenActionDataForTrialPrimeBanner();

            var request = Request.Create("POST", Hosts.LauncherUi(sessionManager.GetActiveSession().UserSid), "/executions",
                new Resource<List<OpenActionData>>
                {
                    Type = "executions",
                    Attributes = new List<OpenActionData> { actionData }
                });

            keepConnectionOpenHandler.Start();
            messageBroker.DispatchRequest(request, response => logger.Value.Debug("Uri open request result: " + response.StatusCode));
        }

        private OpenActionData GetOpenActionDataForTrialPrimeBanner()
        {
            return new OpenActionData
            {
                Type = "Uri", Value = new OpenActionData.ValueData { Uri = ResolveDeviceIdFromUri(ResourcesEvreBexServiceHost.TrialPrimeBannerUri) }
            };
        }

        /// <summary>
        /// The trial banner opens as a plain Uri, but this one opens embedded in a centred external
        /// window with id buyPrimeBanner.
        /// </summary>
        private OpenActionData GetOpenActionDataForEmbeddedBuyPrimeBanner()
        {
            return new OpenActionData
            {
                Type = "Embedded", Value = new OpenActionData.ValueData { ExternalWindow = true, ExternalWindowId = "buyPrimeBanner", ExternalWindowPosition = WindowPosition.Middle, Uri = ResolveDeviceIdFromUri(ResourcesEvreBexServiceHost.BuyPrimeBannerUri) }
            };
        }

        /// <summary>
        /// Appending BannerShown gives the settings keys read elsewhere; for example, buyPrime
        /// becomes buyPrimeBannerShown.
        /// </summary>
        private void DeleteBanner(string key)
        {
            OeSharedSettingsAccessor.Instance.Set(key + "BannerShown", "1");
            bannerRepository.Delete(key);
        }

        /// <summary>
        /// Fills placeholders {0} and {1} of the resource URI with the backend device id, asking
        /// the provider once for each.
        /// </summary>
        private string ResolveDeviceIdFromUri(string uri)
        {
            return string.Format(uri, backendDeviceIdProvider.GetDeviceId(), backendDeviceIdProvider.GetDeviceId());
        }
    }
}
