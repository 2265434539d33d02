/*
 * Picks and shows an ad page in the main window's ad area, and reports ad shows and clicks to
 * Mixpanel. All public entry points store the container they receive in the shared static
 * `_container`, which the private helpers use to resolve the "MainWindow" `IAdsManager`. The usual
 * sequence is `Prepare`, which creates the area and subscribes `OnAdClicked` only for the free
 * product, then `Show`, which picks a URL and displays it, then `Hide`, which unsubscribes, tears
 * down and clears the container. Every public method catches and logs its own exceptions, so ad
 * failures never reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.UI.Common;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public static class MainWindowAdsHelper
    {
        /// <summary>
        /// Shared by every call and overwritten on each one; `Hide` sets it back to null, and
        /// `OnAdClicked` checks for that.
        /// </summary>
        private static IUnityContainer _container = null;

        private sealed class MainWindowAdsItem
        {
            public bool Online { get; set; }
            public string[] Languages { get; set; }
            public string Url { get; set; }
        }

        /// <summary>
        /// Catalog of candidate ads filtered by `GetAdsItems`. The four entries are identical,
        /// offline and marked "all", so every language matches each of them.
        /// </summary>
        private static readonly List<MainWindowAdsItem> KnownsAds = new List<MainWindowAdsItem>
        {
            new MainWindowAdsItem
            {
                Online = false,
                Languages = new[] { "all" },
                Url = @"pack://application:,,,/Dalrotia.SystemSpeedup.UI.Resources;component/Ads/SpeedupPro.{Lang}.html"
            },
            new MainWindowAdsItem
            {
                Online = false,
                Languages = new[] { "all" },
                Url = @"pack://application:,,,/Dalrotia.SystemSpeedup.UI.Resources;component/Ads/SpeedupPro.{Lang}.html"
            },
            new MainWindowAdsItem
            {
                Online = false,
                Languages = new[] { "all" },
                Url = @"pack://application:,,,/Dalrotia.SystemSpeedup.UI.Resources;component/Ads/SpeedupPro.{Lang}.html"
            },
            new MainWindowAdsItem
            {
                Online = false,
                Languages = new[] { "all" },
                Url = @"pack://application:,,,/Dalrotia.SystemSpeedup.UI.Resources;component/Ads/SpeedupPro.{Lang}.html"
            }
        };

        private static IAdsManager GetAdsManager()
        {
            // Throws if `_container` is null, for example after `Hide`; callers run inside try
            // blocks that log it.
            return _container.Resolve<IAdsManager>("MainWindow");
        }

        private static bool IsOnline()
        {
            // Constant false, so `GetAdUrl` always filters for offline entries.
            return false;
        }

        private static string GetCurrentLanguage()
        {
            return Language.GetCurrentLanguage().CultureCode;
        }

        /// <summary>
        /// An entry matches when its `Online` flag equals the argument and its language list holds
        /// the given culture code or "all", compared case-insensitively.
        /// </summary>
        private static List<MainWindowAdsItem> GetAdsItems(bool online, string language)
        {
            return KnownsAds.Where(ad => ad.Online == online
                                    && (ad.Languages.Contains(language, StringComparer.InvariantCultureIgnoreCase)
                                        || ad.Languages.Contains("all", StringComparer.InvariantCultureIgnoreCase)))
                                .ToList();
        }

        private static string GetAdUrl()
        {
            string currentLang = GetCurrentLanguage();
            string ret = string.Empty;
            var random = new Random();

            // If nothing matches the online state, the lookup is retried with the offline set.
            var itemsToLookup = GetAdsItems(IsOnline(), currentLang);
            if (!itemsToLookup.Any())
            {
                itemsToLookup = GetAdsItems(false, currentLang);
            }
            if (itemsToLookup.Any())
            {
                // Scales a random value in [0,1) to [0, Count-1] and rounds. With 4 items and 0.6
                // the result is 1.8, rounded to 2. `Math.Round` uses banker's rounding, so 0.5
                // becomes 0 and 2.5 becomes 2. The clamps below keep the index in range.
                int index = Convert.ToInt32(Math.Round(random.NextDouble() * (itemsToLookup.Count - 1)));
                if (index < 0)
                {
                    index = 0;
                }
                if (index >= itemsToLookup.Count)
                {
                    index = itemsToLookup.Count - 1;
                }
                ret = itemsToLookup.ElementAt(index).Url;
            }

            if (string.IsNullOrWhiteSpace(ret))
            {
                // Falls back to the first catalog entry when no item matched or the chosen URL is
                // blank.
                ret = KnownsAds[0].Url;
            }

            // Puts the culture code into the URL and lowercases the whole pack URI. A code of
            // "de-DE" gives a file name of "speeduppro.de-de.html".
            return ret.Replace("{Lang}", currentLang).ToLowerInvariant();
        }

        public static void Show(IUnityContainer container)
        {
            _container = container;
            try
            {
                var url = GetAdUrl();
                GetAdsManager().ShowAds(url);
                if (_container.IsRegistered<IMixpanelServiceClient>())
                {
                    // The event carries only the file-name part of the URL, such as
                    // "speeduppro.de-de.html".
                    MixpanelHelper.SendAdvertismentShowEvent(_container.Resolve<IMixpanelServiceClient>(), System.IO.Path.GetFileName(url));
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.LogModuleOSC, "Cannot show Ads area: " + ex.Message);
            }
        }

        public static void Hide(IUnityContainer container, bool removeAdsArea = true)
        {
            try
            {
                _container = container;
                // Unsubscribes before the container is cleared, so no click handler remains once
                // the area is gone.
                GetAdsManager().AdClicked -= OnAdClicked;
                if (removeAdsArea)
                {
                    GetAdsManager().RemoveAdsArea();
                }
                GetAdsManager().HideAds();
                // Reached only if the earlier calls succeed; if any of them throws, `_container`
                // keeps the container that was passed in.
                _container = null;
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.LogModuleOSC, "Cannot hide Ads area: " + ex.Message);
            }
        }

        public static void Prepare(IUnityContainer container, bool createAdsArea = true)
        {
            // Reads the product from the current license and delegates to the overload below.
            Prepare(container, container.Resolve<ILicenseServiceClient>().GetLicense().Product, createAdsArea);
        }

        public static void Prepare(IUnityContainer container, LicenseProduct product, bool createAdsArea = true)
        {
            try
            {
                // Products other than Free get neither an ad area nor a click subscription.
                if (product == LicenseProduct.Free)
                {
                    _container = container;
                    if (createAdsArea)
                    {
                        GetAdsManager().CreateAdsArea();
                    }
                    GetAdsManager().AdClicked += OnAdClicked;
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.LogModuleOSC, " Cannot create ADs area: " + ex.Message);
            }
        }

        private static void OnAdClicked(object sender, string href)
        {
            if (_container != null && _container.IsRegistered<IMixpanelServiceClient>())
            {
                MixpanelHelper.SendAdvertismentClickEvent(_container.Resolve<IMixpanelServiceClient>(), href);
            }
        }
    }
}
