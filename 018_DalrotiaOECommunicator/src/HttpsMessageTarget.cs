/*
 * Posts a JSON-serialized document to a path under a backend base URI with a bearer token, and
 * reports the outcome only through a status-code callback. PostDataAsync writes the body
 * synchronously, then starts reading the response with BeginGetResponse. It hands the callback and
 * the request to FinishWebRequest inside a ResponseHandlerData. FinishWebRequest ends the request,
 * closes any response and passes its status code to the callback. Error responses pass their own
 * code, while failures with no response pass InternalServerError, and the callback may run on a
 * thread other than the caller's.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Net;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.Communicator.Properties;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.Communicator.Interface;
using ServiceStack.Text;

namespace Dalrotia.OE.Communicator
{
    /// <summary>
    /// Temporarily sends messages via https.
    /// //DEPRECATED: Access via https is deprecated. It is only used as a temporary solution to build up backend and launcher in parallel.
    /// </summary>
    [Export(typeof(IHttpsMessageTarget))]
    public class HttpsMessageTarget : IHttpsMessageTarget
    {
        /// <summary>
        /// Each post path is resolved against this base by relative URI rules, which replace the
        /// last segment. A base ending in /api/ with path items gives /api/items, while a base
        /// ending in /api gives /items.
        /// </summary>
        private readonly Uri httpsBackendUri;

        /// <summary>
        /// The composition constructor takes the base from the HttpsURI application setting, and an
        /// invalid value makes the Uri constructor throw during composition.
        /// </summary>
        [ImportingConstructor]
        public HttpsMessageTarget()
            :this(Settings.Default.HttpsURI)
        {
        }

        public HttpsMessageTarget(string httpsBackendUri)
        {
            this.httpsBackendUri = new Uri(httpsBackendUri);
        }

        /// <summary>
        /// The logger singleton.
        /// </summary>
        readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        /// <summary>
        /// Sends data to the given path at <see cref="httpsBackendUri"/>.
        /// </summary>
        /// <param name="token"></param>
        /// <param name="path"></param>
        /// <param name="data"></param>
        /// <param name="responseAction"></param>
        public void PostDataAsync<T>(
            string token,
            string path,
            SingleResourceDocument<T> data,
            Action<HttpStatusCode> responseAction)
        {
            // Invalid input sends nothing and is reported as InternalServerError through the
            // callback when one exists. Without a callback, only the debug log records it.
            if (string.IsNullOrEmpty(token) || path == null || data == null || responseAction == null)
            {
                this.logger.Value.Debug("Message could not be sent because a parameter is null or empty.");
                if (responseAction != null)
                {
                    responseAction(HttpStatusCode.InternalServerError);
                }
                return;
            }
            try
            {
                var json = JsonSerializer.SerializeToString(data);
                var request = WebRequest.Create(new Uri(httpsBackendUri, path));
                request.Headers.Add("Authorization", "Bearer " + token);
                request.ContentType = "application/json";
                request.Method = "POST";
                // The body is written before the response is awaited, and disposing the writer
                // closes the request stream, which must happen before the response can be fetched.
                using (StreamWriter writer = new StreamWriter(request.GetRequestStream()))
                {
                    writer.Write(json);
                    writer.Flush();
                }


                this.logger.Value.Info(string.Format("HTTPS Message send to {0}: {1}", request.RequestUri, json));

                // The state object carries both the callback and the request, because
                // FinishWebRequest needs the request to call EndGetResponse.
                request.BeginGetResponse(FinishWebRequest, new ResponseHandlerData()
                {
                    ResponseAction = responseAction,
                    WebRequest = request,
                });
            }
            catch (Exception ex)
            {
                this.logger.Value.Error(ex, "Request could not be sent to backend via https.");

                // Failures before the asynchronous read starts, such as serialization errors or
                // errors opening the request stream, are reported as InternalServerError.
                responseAction(HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Handler to process the response from the backend.
        /// </summary>
        /// <param name="result"></param>
        private void FinishWebRequest(IAsyncResult result)
        {
            var responseHandler = result.AsyncState as ResponseHandlerData;
            // Without the state object no callback is known, so the result is only logged and
            // nobody is notified.
            if (responseHandler == null)
            {
                this.logger.Value.Warn("HTTPS Message received, but it is invalid.");
                return;
            }

            try
            {
                var response = responseHandler.WebRequest.EndGetResponse(result) as HttpWebResponse;
                var status = response != null ? response.StatusCode : HttpStatusCode.InternalServerError;
                if(response != null)
                {
                    response.Close();
                }

                this.logger.Value.Debug(string.Format("HTTPS Message received with status code {0}.", status));

                responseHandler.ResponseAction(status);
            }
            catch (WebException ex)
            {
                // WebRequest raises WebException for non-success HTTP statuses, so this branch
                // forwards the backend's real code, for example 401. Only failures that carry no
                // response fall back to InternalServerError.
                var response = ex.Response as HttpWebResponse;
                var status = response != null ? response.StatusCode : HttpStatusCode.InternalServerError;
                if (response != null)
                {
                    response.Close();
                }
                this.logger.Value.Error(ex, string.Format("Received error response with status code: {0}", status));

                responseHandler.ResponseAction(status);
            }
            catch (Exception e)
            {
                this.logger.Value.Error(e, "Response could not be received.");

                responseHandler.ResponseAction(HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Wrapper to pass the throu the request, therefore it is aviable to support async callbacks.
        /// </summary>
        internal class ResponseHandlerData
        {
            /// <summary>
            /// Action that shall be called after the Webrequest finished.
            /// </summary>
            public Action<HttpStatusCode> ResponseAction { get; set; }

            /// <summary>
            /// Send request
            /// </summary>
            public WebRequest WebRequest { get; set; }
        }
    }
}
