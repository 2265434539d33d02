/*
 * Opens an https URI in a browser and reports with a bool whether a launch call went through. It
 * first passes the URI's absolute form to the process factory as the program to start, with no
 * arguments. If that throws a Win32Exception, it starts IExplore.exe with the URI as the argument
 * instead. Null and non-https URIs are rejected with an error log. Any other exception, or a
 * failure of the fallback, is logged and turned into false.
 */
using System;
using System.ComponentModel;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;


namespace Dalrotia.Spotlight.Bootstrapper.Helper
{
    [ExportEx(typeof(IDefaultBrowserLauncher), IfAlreadyExported.AppendNotKeyed)]
    public class DefaultBrowserLauncher : IDefaultBrowserLauncher
    {
        private readonly IProcessFactory _processFactory;
        private readonly ILogger _logger;

        public DefaultBrowserLauncher(IProcessFactory processFactory, ILogger<DefaultBrowserLauncher> logger)
        {
            _processFactory = processFactory;
            _logger = logger;
        }

        public bool Open(Uri uri)
        {
            if (uri == null)
            {
                _logger.Error("The passed Uri is null.");
                return false;
            }

            if (uri.Scheme != Uri.UriSchemeHttps)
            {
                _logger.Error("Invalid Uri scheme. Expected " + Uri.UriSchemeHttps + " but was " + uri.Scheme + ".");
                return false;
            }

            try
            {
                // A Win32Exception from the first attempt is caught inside OpenWithDefaultBrowser
                // and leads here to the fallback, while other exceptions skip the fallback and
                // reach the catch below.
                if (!OpenWithDefaultBrowser(uri))
                {
                    OpenWithInternetExplorer(uri);
                }

                // True only means a start call returned without throwing, not that a page was
                // shown.
                return true;
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Couldn't open url ({uri}).");
                return false;
            }
        }

        private void OpenWithInternetExplorer(Uri uri)
        {
            _logger.Info($"Using IExplore to open URL {uri}");
            _processFactory.CreateStarted("IExplore.exe", uri.AbsoluteUri, true);
        }

        private bool OpenWithDefaultBrowser(Uri uri)
        {
            try
            {
                _processFactory.CreateStarted(uri.AbsoluteUri, null, true);
                return true;
            }
            catch (Win32Exception e)
            {
                _logger.Warn($"Failed to open URL '{uri}' with default browser. Exception: '{e.Message}'");
                return false;
            }
        }
    }
}
