/*
 * Chooses the UI culture from an ordered chain of sources, and narrows each result to the injected
 * list of supported cultures. GetCultureInfo tries the setup file name, the current-user registry
 * value, the local-machine registry value and then the thread's UI culture, falling back to en-US.
 * Two other methods each read a single source: the local-machine value, or the value under the
 * last logged-on user's hive, which is located through the LogonUI registry data.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.WindowsRegistry;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Translation;

[ExportEx(typeof(ICurrentCultureProvider))]
public class CurrentCultureProvider : ICurrentCultureProvider
{
    private const string UserInterfaceCurrentUserRegKey = @"HKEY_CURRENT_USER\SOFTWARE\Dalrotia\Security\UserInterface";
    private const string UserInterfaceLocalMachineRegKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Dalrotia\Security\UserInterface";
    private const string LastLoggedOnUserRegKey =
        @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Authentication\LogonUI";

    /// <summary>
    /// Returned as-is when every source fails, without being checked against the supported list.
    /// </summary>
    private readonly CultureInfo _defaultCulture = new("en-US");

    private readonly IEnvironment _environment;
    private readonly IRegistry _registry;
    private readonly ISetupFileNameInfoProvider _setupFileNameInfoProvider;
    private readonly IEnumerable<CultureInfo> _supportedCultures;

    public CurrentCultureProvider(ISetupFileNameInfoProvider setupFileNameInfoProvider,
        [ImportEx("supported languages")] IEnumerable<CultureInfo> supportedCultures, IRegistry registry,
        IEnvironment environment)
    {
        _setupFileNameInfoProvider = setupFileNameInfoProvider;
        _supportedCultures = supportedCultures;
        _registry = registry;
        _environment = environment;
    }

    /// <summary>
    /// Yields the name of the chosen culture, such as "de-DE".
    /// </summary>
    public string FourLetterLanguage => GetCultureInfo().Name;

    public CultureInfo GetCultureInfo()
    {
        return GetCultureInfoFromFileName() ?? GetCultureInfoFromRegistry(UserInterfaceCurrentUserRegKey) ??
            GetCultureInfoFromRegistry(UserInterfaceLocalMachineRegKey) ?? GetCultureInfoFromSystem() ?? _defaultCulture;
    }

    public CultureInfo? GetLocalMachineLanguageCulture()
    {
        return GetCultureInfoFromRegistry(UserInterfaceLocalMachineRegKey);
    }

    public CultureInfo? GetLastLoggedOnUserCulture()
    {
        // Prefers the SID that LogonUI stores directly. Only when that is null or empty is the
        // account name resolved to a SID, and when both fail no culture is returned.
        var userSid = GetLastLoggedOnUserData("LastLoggedOnUserSID");
        if (string.IsNullOrEmpty(userSid))
        {
            userSid = GetFallbackUserSid();
        }

        if (string.IsNullOrEmpty(userSid))
        {
            return null;
        }

        var userRegKeyPath = $@"HKEY_USERS\{userSid}\SOFTWARE\Dalrotia\Security\UserInterface";
        return GetCultureInfoFromRegistry(userRegKeyPath);
    }

    private string? GetFallbackUserSid()
    {
        try
        {
            var lastLoggedOnUserSid = GetLastLoggedOnUserData("LastLoggedOnUser");
            if (string.IsNullOrEmpty(lastLoggedOnUserSid))
            {
                return null;
            }

            lastLoggedOnUserSid = lastLoggedOnUserSid.Split('\\').Last();
            var ntAccount = new NTAccount(lastLoggedOnUserSid);
            return ntAccount.Translate(typeof(SecurityIdentifier)).ToString();
        }
        catch
        {
            return null;
        }
    }

    private string? GetLastLoggedOnUserData(string value)
    {
        // Passes the registry view that matches the operating system's bitness rather than the
        // default view.
        return _registry.Read(LastLoggedOnUserRegKey, value, null,
            _environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32);
    }

    private CultureInfo? GetCultureInfoFromFileName()
    {
        // A null language reaches GetValidCultureInfo, where building the culture throws and null
        // is returned, so the chain moves on to the registry.
        var cultureName = _setupFileNameInfoProvider.SetupFileNameInfo.Language!;
        return GetValidCultureInfo(cultureName);
    }

    private CultureInfo? GetCultureInfoFromRegistry(string regKeyPath)
    {
        var cultureName = _registry.Read(regKeyPath, "UiLanguage", null);
        return GetValidCultureInfo(cultureName);
    }

    private CultureInfo? GetCultureInfoFromSystem()
    {
        var cultureName = Thread.CurrentThread.CurrentUICulture.Name;
        return GetValidCultureInfo(cultureName);
    }

    private CultureInfo? GetValidCultureInfo(string? name)
    {
        try
        {
            var culture = new CultureInfo(name);
            // Tries an exact culture match first, then any supported culture with the same
            // two-letter language: with de-DE supported, "de-AT" maps to de-DE. A null or unknown
            // name throws in the constructor and yields null.
            return _supportedCultures.FirstOrDefault(x => x.Equals(culture)) ??
                   _supportedCultures.FirstOrDefault(x =>
                       x.TwoLetterISOLanguageName.Equals(culture.TwoLetterISOLanguageName,
                           StringComparison.InvariantCultureIgnoreCase));
        }
        catch
        {
            return null;
        }
    }
}
