/*
 * Asks an update service over REST whether a newer version exists. It wraps the caller's
 * parameters in a version-1 getUpdateUrl command, posts it to one of two endpoints and hands the
 * raw response to an update-info factory. The endpoint is chosen once, in the constructor, from a
 * registry value under the company's Bootstrapper key.
 */
using System;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper.Rest;
using Dalrotia.Spotlight.Bootstrapper.Engine.UpdateBridge;
using Dalrotia.Spotlight.Bootstrapper.Engine.WindowsRegistry;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using Dalrotia.Spotlight.Bootstrapper.ProductLabel.Common.Interfaces;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.UpdateBridge;

[ExportEx(typeof(IUpdateBridge))]
public class UpdateBridge : IUpdateBridge
{
    private readonly IRestClient _restClient;
    private readonly IUpdateInfoFactory _updateInfoFactory;
    private readonly bool _isTestEnvironment;
    private readonly ILogger _logger = LoggerFactory.GetLogger<UpdateBridge>();

    public UpdateBridge(IRestClient restClient, IUpdateInfoFactory updateInfoFactory, IRegistry registry, IProduct product)
    {
        _restClient = restClient;
        _updateInfoFactory = updateInfoFactory;
        // A missing value reads as the empty default, which leads to the regular endpoint.
        var updateBridgeEnvironment = registry.Read(@"HKEY_LOCAL_MACHINE\SOFTWARE\" + product.CompanyName + @"\Bootstrapper", "UpdateBridgeEnvironment", string.Empty);
        // Only "Test", in any letter case, selects the test endpoint; any other value, such as
        // "Staging", uses the regular one.
        _isTestEnvironment = "Test".Equals(updateBridgeEnvironment, StringComparison.OrdinalIgnoreCase);
    }

    public UpdateInfo GetUpdateInfo(CommandParams commandParams)
    {
        var restResponse = _restClient.Post<UpdateBridgeCommand, UpdateBridgeResponse>(GetUpdateBridgeUri(), CreateRequestCommand(commandParams));
        // The null-conditional chain logs a null response, body or error as empty instead of
        // throwing.
        _logger.Debug($"Response status code: {restResponse?.StatusCode}, update bridge error code: {restResponse?.Body?.Error?.Code}");

        // The response goes to the factory unchecked, even when it is null; the next log line uses
        // ?. so a null result is logged rather than throwing.
        var updateInfo = _updateInfoFactory.Create(restResponse);
        _logger.Info($"Newer version available for product {commandParams.ProductId} with version {commandParams.ProductVersion}: {updateInfo?.IsValid}");

        return updateInfo;
    }

    private UpdateBridgeCommand CreateRequestCommand(CommandParams commandParams)
    {
        return new UpdateBridgeCommand
        {
            ApiVersion = 1,
            Method = "getUpdateUrl",
            CommandParams = commandParams
        };
    }

    private Uri GetUpdateBridgeUri()
    {
        return new Uri(_isTestEnvironment
            ? "https://testing.update-bridge.example"
            : "https://dispatch.update-service.example/");
    }
}
