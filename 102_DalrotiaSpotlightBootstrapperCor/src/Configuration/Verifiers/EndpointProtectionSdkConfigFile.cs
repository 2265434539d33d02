/*
 * Reads the WscAppName value from EndpointProtection.json in the endpoint protection install
 * folder. GetWscAppName chains three optional steps: the service's install path, the file's text,
 * then the deserialized value. A missing install path, a missing file or a deserialization
 * exception each give None. Only the deserialization failure is logged as an error; a missing file
 * is logged at debug level and a missing install path is not logged.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using Dalrotia.Functional;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Verifiers
{
  [ExportEx(typeof (IEndpointProtectionSdkConfigFile))]
  public class EndpointProtectionSdkConfigFile : IEndpointProtectionSdkConfigFile
  {
    private readonly ILogger _logger = LoggerFactory.GetLogger<EndpointProtectionSdkConfigFile>();
    private const string EppConfigFileName = "EndpointProtection.json";
    private readonly IEndpointProtectionService _endpointProtectionService;
    private readonly IFileSystemUtils _fileSystemUtils;
    private readonly IJsonSerializer _jsonSerializer;

    public EndpointProtectionSdkConfigFile(
      IEndpointProtectionService endpointProtectionService,
      IFileSystemUtils fileSystemUtils,
      IJsonSerializer jsonSerializer)
    {
      this._endpointProtectionService = endpointProtectionService;
      this._fileSystemUtils = fileSystemUtils;
      this._jsonSerializer = jsonSerializer;
    }

    /// <summary>
    /// Example: install path "C:\EP" holding a readable file yields Some of its WscAppName;
    /// malformed JSON is logged and yields None instead of throwing to the caller.
    /// </summary>
    public Maybe<string> GetWscAppName() => this.GetConfigFileContent().Match<Maybe<string>>((Func<string, Maybe<string>>) (configContent =>
    {
      try
      {
        return Maybe.Some<string>(this._jsonSerializer.DeserializeObject<EndpointProtectionSdkConfigFile.EpConfigData>(configContent).WscAppName);
      }
      catch (Exception ex)
      {
        this._logger.Error(ex, "Failed to deserialize EndpointProtection configuration content.");
        return Maybe<string>.None;
      }
    }), (Func<Maybe<string>>) (() => Maybe<string>.None));

    private Maybe<string> GetConfigFileContent() => this._endpointProtectionService.GetInstallPath().Match<Maybe<string>>((Func<string, Maybe<string>>) (installPath =>
    {
      string path = Path.Combine(installPath, "EndpointProtection.json");
      if (this._fileSystemUtils.FileExists(path))
        return Maybe.Some<string>(this._fileSystemUtils.ReadAllText(path));
      this._logger.Debug("Could not find EndpointProtection configuration file.");
      return Maybe<string>.None;
    }), (Func<Maybe<string>>) (() => Maybe<string>.None));

    /// <summary>
    /// Only WscAppName is declared as a data member, so it is the only value taken from the file.
    /// </summary>
    [DataContract]
    internal class EpConfigData
    {
      [DataMember]
      public string WscAppName { get; set; }
    }
  }
}
