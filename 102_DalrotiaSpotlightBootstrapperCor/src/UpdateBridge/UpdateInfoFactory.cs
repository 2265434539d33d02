/*
 * Turns an update service reply into an UpdateInfo, or returns an empty, invalid UpdateInfo
 * whenever the reply cannot be used. Create screens the HTTP status, and CreateSafe wraps the
 * parsing so that any exception is logged and swallowed. CreateFromResponse picks the file path
 * and joins it to the server address.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper.Rest;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.UpdateBridge;

[ExportEx(typeof(IUpdateInfoFactory))]
public class UpdateInfoFactory : IUpdateInfoFactory
{
    private readonly ILogger _logger = LoggerFactory.GetLogger<UpdateInfoFactory>();

    public UpdateInfo Create(RestResponse<UpdateBridgeResponse> response)
    {
        // A null response or any status other than 200 skips parsing entirely.
        if (response is null || response.StatusCode != HttpStatusCode.OK)
        {
            return new UpdateInfo();
        }

        return CreateSafe(response);
    }

    private UpdateInfo CreateSafe(RestResponse<UpdateBridgeResponse> response)
    {
        try
        {
            var updateInfo = CreateFromResponse(response.Body);
            return updateInfo;
        }
        catch (Exception exception)
        {
            _logger.Error(exception, "Failed to create UpdateInfo");
        }

        return new UpdateInfo();
    }

    private UpdateInfo CreateFromResponse(UpdateBridgeResponse response)
    {
        string ExtractComponentId()
        {
            if (string.IsNullOrEmpty(response.Result!.ComponentId))
            {
                return string.Empty;
            }

            return response.Result.ComponentId!;
        }

        string ExtractFilePath()
        {
            if (string.IsNullOrEmpty(response.Result!.Filename!))
            {
                // A null Filenames list throws here, and an empty one yields a null path that
                // fails later in UriCombine; both cases end in CreateSafe's catch.
                return response.Result.Filenames!.FirstOrDefault()!;
            }

            return response.Result.Filename!;
        }

        if (HasError(response) || !HasResult(response))
        {
            return new UpdateInfo();
        }

        var server = response.Result!.Server!;
        var componentId = ExtractComponentId();
        var filePath = ExtractFilePath();
        var fileName = Path.GetFileName(filePath);
        return new UpdateInfo(componentId, fileName, UriCombine(server, filePath), response.Result.Version);
    }

    private static bool HasError(UpdateBridgeResponse? response)
    {
        return response?.Error is not null;
    }

    private static bool HasResult(UpdateBridgeResponse? response)
    {
        return response?.Result is not null;
    }

    /// <summary>
    /// Trims the slashes on both sides of the joint so that exactly one remains: "a/" and
    /// "/b/f.bin" join to "a/b/f.bin", and the file name taken earlier is "f.bin". The joined text
    /// must form an absolute URI, or the Uri constructor throws.
    /// </summary>
    private static Uri? UriCombine(string server, string path)
    {
        server = server.TrimEnd('/');
        path = path.TrimStart('/');
        return new Uri(server + "/" + path);
    }
}
