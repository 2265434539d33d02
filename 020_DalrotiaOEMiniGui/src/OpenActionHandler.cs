/*
 * Runs an open action by checking its data, parsing its Type text into an OpenActionType, and
 * passing the data, public keys and service identifier to the executor that the provider returns.
 */
using System;
using System.Collections.Generic;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.MiniGui
{
    public class OpenActionHandler : IOpenActionHandler
    {
        private readonly IOpenExecutorProvider openActionExecutorProvider;

        public OpenActionHandler(IOpenExecutorProvider openActionExecutorProvider)
        {
            this.openActionExecutorProvider = openActionExecutorProvider;
        }

        public void Handle(OpenActionData openActionData, IEnumerable<string> publicKeys, string serviceIdentifier)
        {
            ValidateArguments(openActionData);

            OpenActionType type = ExtractType(openActionData);
            IOpenActionExecutor openActionExecutor = openActionExecutorProvider.Get(type);

            openActionExecutor.Execute(openActionData, publicKeys, serviceIdentifier);
        }

        private void ValidateArguments(OpenActionData openActionData)
        {
            ArgumentValidator.VerifyNotNull(openActionData, "openActionData");
        }

        private OpenActionType ExtractType(OpenActionData openActionData)
        {
            // Case is ignored, so "uri" maps to OpenActionType.Uri. An unknown name throws
            // ArgumentException and a null Type throws ArgumentNullException.
            return (OpenActionType)Enum.Parse(typeof(OpenActionType), openActionData.Type, true);
        }
    }
}
