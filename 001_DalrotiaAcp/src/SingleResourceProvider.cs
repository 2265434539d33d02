/*
 * Serves a single resource of type T through request messages. HandleMessage picks a handler by
 * verb, and that handler reads or updates the resource through the repository. The resulting
 * response goes to the message broker. Every non-null request yields exactly one response, and the
 * outcome is carried by the HTTP status code rather than by exceptions.
 */
namespace Dalrotia.Acp
{
    public class SingleResourceProvider<T> where T : class
    {
        private readonly ISingleResourceRepository<T> repository;

        #region Fields

        private readonly IAcpMessageBroker messageBroker;

        #endregion

        #region Constructors

        public SingleResourceProvider(ISingleResourceRepository<T> repository, IAcpMessageBroker messageBroker)
        {
            this.repository = repository;
            this.messageBroker = messageBroker;
        }

        #endregion

        #region Methods

        public void HandleMessage(Messages.Request request)
        {
            // A null request is dropped without sending any response.
            if (request == null)
            {
                return;
            }

            Messages.Response response;

            // Verb matching is case-sensitive, so "get" falls through to 405.
            switch (request.Verb)
            {
                case "GET":
                    response = HandleGetRequest(request);
                    break;

                case "POST":
                    response = HandlePostRequest(request);
                    break;

                default:
                    response = Messages.Response.Create(request.Id, System.Net.HttpStatusCode.MethodNotAllowed);
                    break;
            }

            messageBroker.HandleResponse(response);
        }

        private Messages.Response HandlePostRequest(Messages.Request request)
        {
            var requestData = request.GetPayloadData<T>(request);
            // A missing payload or missing attributes gives 400 without touching the repository.
            if (requestData == null || requestData.Attributes == null)
            {
                return Messages.Response.Create(request.Id, System.Net.HttpStatusCode.BadRequest);
            }

            var success = repository.Update(requestData.Attributes);

            // A POST response carries only a status, never the stored resource.
            return Messages.Response.Create(request.Id, success ? System.Net.HttpStatusCode.OK : System.Net.HttpStatusCode.InternalServerError);
        }

        private Messages.Response HandleGetRequest(Messages.Request request)
        {
            var data = repository.Get();
            // A null resource from Get is reported as 404; otherwise 200 carries the resource.
            if (data == null)
            {
                return Messages.Response.Create(request.Id, System.Net.HttpStatusCode.NotFound);
            }

            return Messages.Response.Create<T>(request.Id, System.Net.HttpStatusCode.OK, data);
        }

        #endregion
    }
}
