/*
 * Exposes Windows services as resources at host "launcher", path "/windows-services", and
 * registers itself during construction. Read returns a service's current status by name. Update
 * accepts only status "Running" and starts the service if needed, waiting for it to run. Both
 * methods share one controller, point it at the requested name and close it afterwards, all under
 * one lock, so calls run one at a time. Failures are rethrown as resource exceptions with an HTTP
 * status and an error naming the service.
 */
using System;
using System.ComponentModel.Composition;
using System.Net;
using System.ServiceProcess;
using Dalrotia.Acp;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.WinCore.AcpMessageProvider;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    [Export(typeof(IResourceRepository<WindowsServiceState>))]
    public class WindowsServicesRepository : BaseResourceRepository<WindowsServiceState>, IDisposable
    {
        private readonly IServiceController serviceController;
        private readonly object controllerLock = new object();
        private readonly IGlobalResourceProvider globalResourceProvider;
        private bool disposed;

        [ImportingConstructor]
        public WindowsServicesRepository(IServiceController serviceController, IGlobalResourceProvider globalResourceProvider)
        {
            this.serviceController = serviceController;
            this.globalResourceProvider = globalResourceProvider;
            RegisterResource();
        }

        private void RegisterResource()
        {
            var resourceLocation = new ResourceLocation()
            {
                Host = "launcher",
                Path = "/windows-services"
            };
            globalResourceProvider.RegisterResourceRepository(this, resourceLocation);
        }

        public override Resource<WindowsServiceState> Read(string id)
        {
            // The lock's body is the whole try/catch/finally, so Close in finally also runs while
            // the lock is held and no other call can repoint the controller in between.
            lock (controllerLock)
            try
            {
                // One controller is shared by all calls; it is pointed at the requested service
                // each time, so Read and Update calls take turns using it under a lock.
                serviceController.ServiceName = id;
                return CreateResource(serviceController.ServiceName, serviceController.Status.ToString());
            }
            catch (Exception ex)
            {
                // Any exception from naming the service or reading its status becomes 404
                // NotFound, with the original message kept as Detail.
                throw new ResourceReadException(HttpStatusCode.NotFound, new Error
                {
                    Title = $"The service '{id}' is not a existing service on the system.",
                    Detail = ex.Message
                });
            }
            finally
            {
                serviceController.Close();
            }
        }

        public override Resource<WindowsServiceState> Update(string id, Resource<WindowsServiceState> resource)
        {
            lock (controllerLock)
            try
            {
                // A null Attributes or a null Status also fails this check. The plain Exception
                // skips the three typed catches and reaches catch (Exception), so a request for
                // "Stopped" yields 500 with the title 'can not be started'.
                if (resource.Attributes?.Status != "Running")
                {
                    throw new Exception("Only status 'Running' is allowed.");
                }

                // The service is chosen by id, while the error titles below use
                // resource.Attributes?.ServiceName; a null name there interpolates as an empty
                // string.
                serviceController.ServiceName = id;

                if (serviceController.Status != ServiceControllerStatus.Running)
                {
                    StartService();
                }

                return CreateResource(serviceController.ServiceName, serviceController.Status.ToString());
            }
            catch (InvalidOperationException invalidOperationException)
            {
                // The typed catches must stay above catch (Exception); placed after it they would
                // be unreachable, and the compiler rejects that.
                throw new ResourceUpdateException(HttpStatusCode.NotFound, new Error()
                {
                    Title = $"The service '{resource.Attributes?.ServiceName}' was not found.",
                    Detail = invalidOperationException.Message
                });
            }
            catch (ArgumentException argumentException)
            {
                throw new ResourceUpdateException(HttpStatusCode.InternalServerError, new Error()
                {
                    Title = $"The syntax of the service property '{resource.Attributes?.ServiceName}' is invalid.",
                    Detail = argumentException.Message
                });
            }
            catch (System.ServiceProcess.TimeoutException timeoutException)
            {
                // This is System.ServiceProcess.TimeoutException, which is distinct from
                // System.TimeoutException. Only the former maps to 408 RequestTimeout; the latter
                // falls through to 500.
                throw new ResourceUpdateException(HttpStatusCode.RequestTimeout, new Error
                {
                    Title = $"The service '{resource.Attributes?.ServiceName}' can not be startd due to timeout.",
                    Detail = timeoutException.Message
                });
            }
            catch (Exception exception)
            {
                throw new ResourceUpdateException(HttpStatusCode.InternalServerError, new Error
                {
                    Title = $"The service '{resource.Attributes?.ServiceName}' can not be started.",
                    Detail = exception.Message
                });                
            }
            finally
            {
                // Runs on success and after any rethrow, still inside the lock, so the controller
                // is closed before the next caller repoints it.
                serviceController.Close();
            }
        }

        private void StartService()
        {
            // Start is issued only after the controller reports Stopped within 30 seconds, and the
            // second wait allows 30 more for Running. One call can therefore hold the lock for
            // about a minute. An exception from either wait propagates to Update's catch clauses.
            serviceController.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
            serviceController.Start();
            serviceController.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
        }

        private Resource<WindowsServiceState> CreateResource(string serviceName, string status)
        {
            return new Resource<WindowsServiceState>
            {
                Id = serviceName,
                Attributes = new WindowsServiceState
                {
                    Status = status,
                    ServiceName = serviceName
                },
                Type = "windows-services"
            };
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            if (disposing)
            {
                serviceController?.Dispose();
            }

            disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
