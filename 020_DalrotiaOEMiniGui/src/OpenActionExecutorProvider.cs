/*
 * Hands out the executor for each open action type, creating it on first request and reusing it
 * afterwards. Uri actions use the shared URI handler, and Executable actions get an executor with
 * its own process starter.
 */
using System;
using System.Collections.Generic;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.MiniGui
{
    public class OpenActionExecutorProvider : IOpenExecutorProvider
    {
        private readonly IUriHandler uriHandler;
        private readonly Dictionary<OpenActionType, IOpenActionExecutor> openActionExecutors = new Dictionary<OpenActionType, IOpenActionExecutor>();

        public OpenActionExecutorProvider(IUriHandler uriHandler)
        {
            this.uriHandler = uriHandler;
        }

        public IOpenActionExecutor Get(OpenActionType type)
        {
            IOpenActionExecutor openActionExecutor;
            if (!openActionExecutors.TryGetValue(type, out openActionExecutor))
            {
                openActionExecutor = CreateOpenActionExecutor(type);
                // Added only after creation succeeds, so an unsupported type throws on each call
                // and is never cached.
                openActionExecutors.Add(type, openActionExecutor);
            }

            return openActionExecutor;
        }

        private IOpenActionExecutor CreateOpenActionExecutor(OpenActionType type)
        {
            switch (type)
            {
                case OpenActionType.Uri:
                    return new UriOpenActionExecutor(uriHandler);
                case OpenActionType.Executable:
                    return new ExecutableOpenActionExecutor(new ProcessStarter());
                default:
                    // Types other than Uri and Executable end here.
                    throw new ArgumentException(string.Format("Open action '{0}' is not supported.", type), "type");
            }
        }
    }
}
