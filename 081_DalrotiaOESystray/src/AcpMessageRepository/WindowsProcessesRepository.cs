/*
 * Exposes a resource repository through which incoming requests start Windows processes for the
 * logged-on user. The constructor registers the instance with the global resource provider at
 * "/windows-processes" on the launcher UI host for that user's SID. Create validates the request,
 * starts the process on the UI thread through UiThreadHelper and waits up to five seconds for the
 * attempt. On success it returns the resource with the process id as its Id and raises a created
 * event. Every failure surfaces as a ResourceCreateException carrying an HTTP status code.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using Dalrotia.Acp;
using Dalrotia.Acp.Extensions;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.CertificateTools;
using Dalrotia.OE.UiCore;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.AcpMessageProvider;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Acp;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.Systray.AcpMessageRepository
{
    public class WindowsProcessesRepository : BaseResourceRepository<WindowsProcess>
    {
        private readonly IGlobalResourceProvider globalResourceProvider;
        private readonly IProcessStarter processStarter;
        private readonly IAuthenticodeVerifier authenticodeVerifier;

        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        internal WindowsProcessesRepository(IGlobalResourceProvider globalResourceProvider, IProcessStarter processStarter,
            IAuthenticodeVerifier authenticodeVerifier)
        {
            this.globalResourceProvider = globalResourceProvider;
            this.processStarter = processStarter;
            this.authenticodeVerifier = authenticodeVerifier;
            AuthenticodeVerifier = new AuthenticodeVerifier();
            // Registration runs after the fields are assigned, because it hands out this instance
            // and requests routed to it depend on the process starter and the verifier.
            RegisterRepository();
        }

        internal IAuthenticodeVerifier AuthenticodeVerifier { get; set; }

        public override Resource<WindowsProcess> Create(Resource<WindowsProcess> resource)
        {
            ValidateCreateRequest(resource);
            // The UI-thread delegate sets this event on both the success and the failure path, so
            // the wait below ends as soon as the start attempt finishes.
            var processStartedEvent = new ManualResetEvent(false);
            IProcess process = null;
            // An exception thrown inside the delegate is captured here instead of escaping on the
            // UI thread, and is reported below as a 500 with its message.
            Exception processStartException = null;

            UiThreadHelper.InvokeFromActiveWindow(() =>
            {
                try
                {
                    // With UseShellExecute false, FileName is launched directly as an executable
                    // rather than through shell file associations.
                    var startInfo = new ProcessStartInfo
                    {
                        FileName = resource.Attributes.FilePath,
                        Arguments = resource.Attributes.Arguments,
                        UseShellExecute = false
                    };
                    logger.Value.Debug("starting process... file name: {0}, arguments: {1}",
                        startInfo.FileName, startInfo.Arguments);
                    process = processStarter.Start(startInfo);
                }
                catch (Exception ex)
                {
                    processStartException = ex;
                }
                processStartedEvent.Set();
            });
            // If the delegate has not signalled within five seconds, the request fails with 408
            // Request Timeout.
            if (!processStartedEvent.WaitOne(TimeSpan.FromSeconds(5)))
                throw new ResourceCreateException(HttpStatusCode.RequestTimeout);
            if (processStartException != null)
                throw new ResourceCreateException(HttpStatusCode.InternalServerError,
                    new Error { Detail = string.Format("Starting process failed: {0}", processStartException.Message) });
            // This line is reached only when the event was signalled and no exception was
            // captured.
            resource.Id = process.Id.ToString();
            OnCreated(new CreatedEventArgs<WindowsProcess>(resource.Attributes, resource.Id, resource.Type));
            return resource;
        }

        /// <summary>
        /// Every failed check throws 400 with a detail message, and the checks run in order. The
        /// signature check therefore only sees a non-empty, rooted path.
        /// </summary>
        private void ValidateCreateRequest(Resource<WindowsProcess> resource)
        {
            if (resource.Type != typeof (WindowsProcess).GetAcpTypeName())
                throw new ResourceCreateException(HttpStatusCode.BadRequest,
                    new Error { Detail = string.Format("The type of the resource should be '{0}', but was {1}", typeof(WindowsProcess).GetAcpTypeName(), resource.Type) });
            if (string.IsNullOrEmpty(resource.Attributes.FilePath))
                throw new ResourceCreateException(HttpStatusCode.BadRequest,
                    new Error { Detail = "The property 'file_path' is missing" });
            // For example, "C:\\Tools\\app.exe" passes this check, while "app.exe" is rejected as
            // relative.
            if (!Path.IsPathRooted(resource.Attributes.FilePath))
                throw new ResourceCreateException(HttpStatusCode.BadRequest,
                    new Error { Detail = "The property 'file_path' does not contain absolute path information." });
            if (!HasValidDalrotiaSignature(resource.Attributes.FilePath))
                throw new ResourceCreateException(HttpStatusCode.BadRequest,
                    new Error { Detail = "The specified file does not have a valid signature." });
        }

        /// <summary>
        /// Delegates to the verifier injected through the constructor.
        /// </summary>
        private bool HasValidDalrotiaSignature(string filePath)
        {
            return authenticodeVerifier.VerifyDalrotiaSignature(filePath);
        }

        private void RegisterRepository()
        {
            // The host is derived from the logged-on user's SID, so each user session gets its own
            // address for this repository.
            var location = new ResourceLocation
            {
                Host = Hosts.LauncherUi(SessionUtils.GetLoggedOnUserSid()),
                Path = "/windows-processes"
            };
            globalResourceProvider.RegisterResourceRepository(this, location);
        }
    }
}
