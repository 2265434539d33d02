/*
 * Client proxy for the host's exclusion list. GetList sends the request and, if the host answers
 * that it is still processing, starts a background task that re-polls GetLoadedList once a second
 * and raises OnFinished with the last response. The other methods each send one request, and every
 * method catches any exception and returns null in its place.
 */
using System;

using Dalrotia.SystemSpeedup.Core.Client.Services.Services;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using System.Reflection;
using Dalrotia.SystemSpeedup.Core.Common.Library;

namespace Dalrotia.SystemSpeedup.Core.Client.Services
{
    internal class ExclusionListService : ClientBaseService, IExclusionListServiceClient
    {
        public event OnGetListFinished OnFinished;

        protected override Type HostServiceType { get { return typeof(IExclusionListServiceHost); } }

        public ExclusionListResponse GetList(GetExclusionListRequest request)
        {
            ExclusionListResponse response = null;
            try
            {
                response = SendRequest<ExclusionListResponse>(request, MethodBase.GetCurrentMethod());

                // A null response throws here, and the catch below turns that into a null return.
                if (response.Processing)
                {
                    TaskFactory.Start(MethodBase.GetCurrentMethod().Name, delegate ()
                    {

                        // The loop also ends when GetLoadedList returns null after an exception,
                        // and OnFinished then receives null.
                        while (null != response && response.Processing)
                        {
                            response = GetLoadedList(request);
                            // The pause follows every poll, including the final one, so OnFinished
                            // comes about a second after the last answer.
                            System.Threading.Thread.Sleep(1000);
                        }
                        OnFinished?.Invoke(response);
                    });
                }
            }
            catch (Exception)
            {
            }

            return response;
        }

        public ExclusionListResponse GetLoadedList(GetExclusionListRequest request)
        {
            try
            {
                return SendRequest<ExclusionListResponse>(request, MethodBase.GetCurrentMethod());
            }
            catch (Exception)
            {
            }

            return null;
        }

        public ExclusionListResponse SetList(SetExclusionListRequest request)
        {
            try
            {
                return SendRequest<ExclusionListResponse>(request, MethodBase.GetCurrentMethod());
            }
            catch (Exception)
            {
            }

            return null;
        }

        public ExclusionListResponse DeleteRange(SetExclusionListRequest request)
        {
            try
            {
                return SendRequest<ExclusionListResponse>(request, MethodBase.GetCurrentMethod());
            }
            catch (Exception)
            {
            }

            return null;
        }
    }
}
