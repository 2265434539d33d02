/*
 * Client proxy for the host's cleaner contract: each method sends its arguments and its own
 * MethodBase through the base SendRequest, tagged with ICleanerItemsServiceHost. A Query method
 * sends a start request. Only when the host answers Success does it start a background task that
 * polls the matching Get method every 250 ms until the reply is no longer Running. The task then
 * raises the matching event with that final reply. Callers get the start response at once and the
 * results later through OnResultCategories, OnResultItems or OnItemsSummary.
 */
using System;
using System.Reflection;
using System.Threading;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.Core.CommonUtils;
using Dalrotia.PrivacyPal.Core.Contracts;

namespace Dalrotia.PrivacyPal.Core.Client
{
    public class ClientCleanerItemsService : ClientBaseService, ICleanerItemsServiceClient
    {
        #region Private Members
        /// <summary>
        /// Milliseconds slept between polls; if the host reports Running for three polls and then
        /// finishes, the query makes four Get calls and sleeps about 750 ms.
        /// </summary>
        private const int PollInterval = 250;
        #endregion

        #region Base Overrides
        /// <summary>
        /// Its FullName is the service type the communication service asks the host to create when
        /// no pipe is connected yet.
        /// </summary>
        protected override Type HostServiceType { get { return typeof(ICleanerItemsServiceHost); } }
        #endregion

        #region ICleanerItemsServiceClient Members

        /// <summary>
        /// Raised on the polling task's thread, not the caller's, after QueryResultCategories sees
        /// a non-Running reply; with no subscriber that reply is dropped.
        /// </summary>
        public event CleanerResultCategoriesEventHandler OnResultCategories;

        public HasCategoriesResponse HasCategories(CleanerHasCategoriesArgs args)
        {
            Log.Info(LogModule.ClientCalls, MethodInfo.GetCurrentMethod().Name);
            return SendRequest<HasCategoriesResponse>(args, MethodInfo.GetCurrentMethod());
        }

        public DefaultResponse QueryResultCategories(CleanerQueryCategoriesArgs args)
        {
            Log.Info(LogModule.ClientCalls, MethodInfo.GetCurrentMethod().Name);
            var response = SendRequest<DefaultResponse>(args, MethodInfo.GetCurrentMethod());
            // Any reply other than Success starts no task, so OnResultCategories is not raised for
            // this call.
            if (response.Response == EResponse.Success)
            {
                // The name argument is evaluated here, inside QueryResultCategories and before the
                // delegate exists, so the task is named after this method.
                CommonUtils.TaskFactory.Start(MethodInfo.GetCurrentMethod().Name, delegate
               {
                   Log.Verbose(LogModule.ClientCalls, "Waiting for query result categories");

                   var resultsResponse = GetResultCategories(new CleanerGetResultsArgs
                   {
                       Cleaner = args.Cleaner
                   });
                   // The loop ends on any non-Running value, errors included, so the event can
                   // carry a failed reply as well as finished results.
                   while (resultsResponse.Response == EResponse.Running)
                   {
                       Thread.Sleep(PollInterval);
                       resultsResponse = GetResultCategories(new CleanerGetResultsArgs
                       {
                           Cleaner = args.Cleaner
                       });
                   }
                   Log.Verbose(LogModule.ClientCalls, "Query result categories is finished");
                   if (OnResultCategories != null)
                   {
                       OnResultCategories(this, resultsResponse);
                   }
               });
            }
            return response;
        }

        /// <summary>
        /// Like the other Get methods it logs nothing, so the 250 ms polling loops add no log
        /// lines.
        /// </summary>
        public CleanerCategoriesResponse GetResultCategories(CleanerGetResultsArgs args)
        {
            return SendRequest<CleanerCategoriesResponse>(args, MethodInfo.GetCurrentMethod());
        }

        public event CleanerResultItemsEventHandler OnResultItems;

        /// <summary>
        /// Follows the same start-then-poll pattern as QueryResultCategories, but polls
        /// GetResultItems and raises OnResultItems.
        /// </summary>
        public DefaultResponse QueryResultItems(CleanerCategoryArgs args)
        {
            Log.Info(LogModule.ClientCalls, MethodInfo.GetCurrentMethod().Name);
            var response = SendRequest<DefaultResponse>(args, MethodInfo.GetCurrentMethod());
            if (response.Response == EResponse.Success)
            {
                CommonUtils.TaskFactory.Start(MethodInfo.GetCurrentMethod().Name, delegate
                {
                    Log.Verbose(LogModule.ClientCalls, "Waiting for query result items");

                    // Only args.Cleaner goes into each poll; anything else in the category
                    // arguments is sent with the start request alone.
                    var resultsResponse = GetResultItems(new CleanerGetResultItemsArgs
                    {
                        Cleaner = args.Cleaner
                    });
                    while (resultsResponse.Response == EResponse.Running)
                    {
                        Thread.Sleep(PollInterval);
                        resultsResponse = GetResultItems(new CleanerGetResultItemsArgs
                        {
                            Cleaner = args.Cleaner
                        });
                    }
                    Log.Verbose(LogModule.ClientCalls, "Query result items is finished");
                    if (OnResultItems != null)
                    {
                        OnResultItems(this, resultsResponse);
                    }
                });
            }
            return response;
        }

        public CleanerItemsResponse GetResultItems(CleanerGetResultItemsArgs args)
        {
            return SendRequest<CleanerItemsResponse>(args, MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// The Check methods are one-shot calls: the reply is returned as it is and no polling or
        /// event follows.
        /// </summary>
        public DefaultResponse CheckResultCategory(CleanerCategoryCheckArgs args)
        {
            Log.Info(LogModule.ClientCalls, MethodInfo.GetCurrentMethod().Name);
            return SendRequest<DefaultResponse>(args, MethodInfo.GetCurrentMethod());
        }

        public DefaultResponse CheckAllResultCategories(CleanerCategoryCheckAllArgs args)
        {
            Log.Info(LogModule.ClientCalls, MethodInfo.GetCurrentMethod().Name);
            return SendRequest<DefaultResponse>(args, MethodInfo.GetCurrentMethod());
        }

        public DefaultResponse CheckResultItem(CleanerItemCheckArgs args)
        {
            Log.Info(LogModule.ClientCalls, MethodInfo.GetCurrentMethod().Name);
            return SendRequest<DefaultResponse>(args, MethodInfo.GetCurrentMethod());
        }

        public DefaultResponse CheckAllResultItems(CleanerItemCheckAllArgs args)
        {
            Log.Info(LogModule.ClientCalls, MethodInfo.GetCurrentMethod().Name);
            return SendRequest<DefaultResponse>(args, MethodInfo.GetCurrentMethod());
        }

        public event CleanerItemsSummaryEventHandler OnItemsSummary;

        /// <summary>
        /// Unlike the other queries it logs at Verbose rather than Info, and it polls with
        /// CleanerGetResultsArgs built from args.Cleaner.
        /// </summary>
        public DefaultResponse QueryItemsSummary(CleanerGetResultItemsArgs args)
        {
            Log.Verbose(LogModule.ClientCalls, "Starting query items summary");
            var response = SendRequest<DefaultResponse>(args, MethodInfo.GetCurrentMethod());
            if (response.Response == EResponse.Success)
            {
                // The literal name matches this method, giving the same task name the other
                // queries get from GetCurrentMethod.
                CommonUtils.TaskFactory.Start("QueryItemsSummary", delegate
                {
                    Log.Verbose(LogModule.ClientCalls, "Waiting for query items summary");

                    var resultsResponse = GetItemsSummary(new CleanerGetResultsArgs
                    {
                        Cleaner = args.Cleaner
                    });
                    while (resultsResponse.Response == EResponse.Running)
                    {
                        Thread.Sleep(PollInterval);
                        resultsResponse = GetItemsSummary(new CleanerGetResultsArgs
                        {
                            Cleaner = args.Cleaner
                        });
                    }
                    Log.Verbose(LogModule.ClientCalls, "Query items summary is finished");
                    if (OnItemsSummary != null)
                    {
                        OnItemsSummary(this, resultsResponse);
                    }
                });
            }
            return response;
        }

        public CleanerItemsSummaryResponse GetItemsSummary(CleanerGetResultsArgs args)
        {
            return SendRequest<CleanerItemsSummaryResponse>(args, MethodInfo.GetCurrentMethod());
        }

        public DefaultResponse ResetAllItemsToDefault(CleanerItemCheckAllArgs args)
        {
            Log.Info(LogModule.ClientCalls, MethodInfo.GetCurrentMethod().Name);
            return SendRequest<DefaultResponse>(args, MethodInfo.GetCurrentMethod());
        }

        #endregion
    }
}
