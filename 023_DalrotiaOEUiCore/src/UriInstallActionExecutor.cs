/*
 * Opens the URI carried in an install action through the injected URI handler. The three-argument
 * Execute calls the four-argument one with an empty property dictionary, and only Value.Uri is
 * used; the identifier, source and properties are ignored.
 */
using System;
using System.Collections.Generic;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.UiCore
{
    /// <summary>
    /// This class is responsible for executing <see cref="InstallActionType.Uri"/>.
    /// A uri install action will open an webpage in the default web browser.
    /// </summary>
    public class UriInstallActionExecutor : IInstallActionExecutor
    {
        private readonly IUriHandler uriHandler;

        public UriInstallActionExecutor(IUriHandler uriHandler)
        {
            this.uriHandler = uriHandler;
        }

        public void Execute(InstallActionData installAction, string serviceIdentifier, string deploySource)
        {
            Execute(installAction, serviceIdentifier, deploySource, new Dictionary<string, string>());
        }

        public void Execute(InstallActionData installAction, string serviceIdentifier, string deploySource, IDictionary<string, string> customProperties)
        {
            // The checks go from outer to inner (action, then Value, then Uri), so the first null
            // reported is the outermost one.
            ValidateArguments(installAction);

            OpenUri(installAction.Value.Uri);
        }

        private void ValidateArguments(InstallActionData installAction)
        {
            ArgumentValidator.VerifyNotNull(installAction, "installAction");
            ArgumentValidator.VerifyNotNull(installAction.Value, "installAction.Value");
            ArgumentValidator.VerifyNotNull(installAction.Value.Uri, "installAction.Value.Uri");
        }

        private void OpenUri(string uriString)
        {
            // A relative or malformed string such as "docs/setup" throws UriFormatException here,
            // before the handler is called.
            Uri uri = new Uri(uriString);
            uriHandler.Handle(uri);
        }
    }
}
