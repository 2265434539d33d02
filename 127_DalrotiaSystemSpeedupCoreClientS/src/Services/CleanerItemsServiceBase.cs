/*
 * Forwards cleaner-item operations to the host service selected by HostServiceType, using the
 * SendRequest helpers inherited from ClientBaseService. Most query methods send a request and
 * return its response at once. They then start a task through TaskFactory.Start that polls a
 * matching Get* method with WaitForQueryResult and passes the result to a subscriber through one
 * of the four events. The Get* methods serve as the poll handlers. FetchCount and FetchRange do
 * the same send-then-poll sequence but block the caller and return the polled value directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Interface;

namespace Dalrotia.SystemSpeedup.Core.Client.Services.Services
{
    /// <summary>
    /// There is no constructor, so the parameterless ClientBaseService constructor runs and sets
    /// the registration name that every request and log line here uses.
    /// </summary>
    public class CleanerItemsServiceBase : ClientBaseService, ICleanerItemsServiceClient
    {
        private const LogModule LogModules = LogModule.ServicesClient;

        /// <summary>
        /// Every request carries this interface type, so ClientCommunicationService can ask for a
        /// matching host service when it is not yet connected.
        /// </summary>
        protected override Type HostServiceType => typeof(ICleanerItemsServiceHost);

        /// <summary>
        /// The returned response covers only the send. The category data arrives later through
        /// OnQueryCategoryData, after the polling task gets a result.
        /// </summary>
        public DefaultResponse QueryCategoryResults()
        {
            Log.Info(LogModule.ServicesClient, "QueryCategoryResults " + HostServiceRegistrationName);
            var defaultResponse =
                SendRequest<DefaultResponse>(MethodBase.GetCurrentMethod());
            // The task name argument is evaluated here in the outer method, so the task is named
            // after QueryCategoryResults, not after the anonymous delegate.
            TaskFactory.Start(MethodBase.GetCurrentMethod().Name, delegate
            {
                var cleanerItemsQueryCategoriesResultResponse =
                    (CleanerItemsQueryCategoriesResultResponse)WaitForQueryResult(
                        (PollQueryStatusHandler)GetQueryCategoriesResult, 60);
                // With no subscriber, the polled data is dropped.
                if (OnQueryCategoryData != null)
                {
                    OnQueryCategoryData.Invoke(this, cleanerItemsQueryCategoriesResultResponse.Data);
                }
            });
            return defaultResponse;
        }

        /// <summary>
        /// Follows the same pattern as QueryCategoryResults: the caller's args go to the host, and
        /// subcategory data comes back through OnQuerySubcategoryData.
        /// </summary>
        public DefaultResponse QuerySubcategoryItems(CleanerItemsQuerySubcategoryItemsArgs args)
        {
            Log.Info(LogModule.ServicesClient, "QuerySubcategoryItems " + HostServiceRegistrationName);
            var defaultResponse =
                SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());
            TaskFactory.Start(MethodBase.GetCurrentMethod().Name, delegate
            {
                var cleanerItemsQuerySubcategoriesResultResponse =
                    (CleanerItemsQuerySubcategoriesResultResponse)WaitForQueryResult(
                        (PollQueryStatusHandler)GetQuerySubcategoriesResult, 60);
                if (OnQuerySubcategoryData != null)
                {
                    OnQuerySubcategoryData.Invoke(this, cleanerItemsQuerySubcategoriesResultResponse.Data);
                }
            });
            return defaultResponse;
        }

        /// <summary>
        /// Only sends the request. The count is collected later through
        /// GetQuerySubcategoriesItemsCount, as FetchCount does.
        /// </summary>
        public DefaultResponse QuerySubcategoriesItemsCount(CleanerItemsQuerySubcategoryItemsCountArgs args)
        {
            Log.Info(LogModule.ServicesClient, "QuerySubcategoryItemsCounts " + HostServiceRegistrationName);
            return SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Only sends the request. FetchRange calls this in a loop and then polls
        /// GetQuerySubcategoriesResultRange for the data.
        /// </summary>
        public DefaultResponse QuerySubcategoriesResultRange(CleanerItemsQuerySubcategoryRangeArgs args)
        {
            Log.Info(LogModule.ServicesClient, "QuerySubcategoriesResultRange " + HostServiceRegistrationName);
            return SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Unlike the other polled queries, this one passes the whole summary response to its
        /// event, not a Data member.
        /// </summary>
        public DefaultResponse QuerySubcategorySummary(CleanerItemsQuerySubcategoryItemsArgs args)
        {
            Log.Info(LogModule.ServicesClient, "QuerySubcategorySummary " + HostServiceRegistrationName);
            var defaultResponse =
                SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());
            TaskFactory.Start(MethodBase.GetCurrentMethod().Name, delegate
            {
                var cleanerItemsSubcategoriesSummaryResponse =
                    (CleanerItemsSubcategoriesSummaryResponse)WaitForQueryResult(
                        (PollQueryStatusHandler)GetSubcategorySummary, 60);
                if (OnQuerySubcategorySummary != null)
                {
                    OnQuerySubcategorySummary.Invoke(this, cleanerItemsSubcategoriesSummaryResponse);
                }
            });
            return defaultResponse;
        }

        public DefaultResponse QuerySubcategoryExportList(CleanerItemsQuerySubcategoryExportItemsArgs args)
        {
            Log.Info(LogModule.ServicesClient, "QuerySubcategoryExportList " + HostServiceRegistrationName);
            // The writer is declared outside the try so that both the outer catch and the
            // background delegate can close it.
            StreamWriter streamWriter = null;
            try
            {
                // Passing false for append truncates any existing file, and Encoding.Unicode
                // writes the file as UTF-16.
                streamWriter = new StreamWriter(args.ExportFileName, false, Encoding.Unicode);
                streamWriter.WriteLine("-------------------------------------------------");
                streamWriter.WriteLine(string.Format("Dalrotia {0} list for {1}", (object)"Dalrotia System Speedup", (object)args.PageTitle));
                streamWriter.WriteLine((object)DateTime.Now);
                streamWriter.WriteLine("-------------------------------------------------" + Environment.NewLine);
                // The send response is not checked. Lines come only from the polling that follows.
                SendRequest<DefaultResponse>((DefaultArgs)args, MethodBase.GetCurrentMethod());
                // From here the delegate owns the writer and closes it when it finishes, whether
                // writing succeeds or fails.
                TaskFactory.Start(MethodBase.GetCurrentMethod().Name, (Action)delegate
                {
                    try
                    {
                        // The callback writes each list it receives and skips responses that are
                        // not export-list responses or have no list. The list in the final
                        // response is then appended after those lines.
                        CleanerItemsSubcategoriesExportListResponse subcategoriesExportListResponse = (CleanerItemsSubcategoriesExportListResponse)this.WaitForQueryResult((PollQueryStatusHandler)new PollQueryStatusHandler(this.GetSubcategoryExportList), 100, (Action<DefaultResponse>)(defresp =>
                       {
                           CleanerItemsSubcategoriesExportListResponse categoriesExportListResponse = defresp as CleanerItemsSubcategoriesExportListResponse;
                           if (categoriesExportListResponse == null || categoriesExportListResponse.List == null)
                               return;
                           foreach (string str in categoriesExportListResponse.List)
                               streamWriter.WriteLine(str);
                       }));
                        if (subcategoriesExportListResponse.List != null)
                        {
                            foreach (string str in subcategoriesExportListResponse.List)
                                streamWriter.WriteLine(str);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure here is only logged. Execution still reaches the Close below,
                        // so the file keeps whatever lines were written before the exception.
                        Log.Error(LogModule.Communication, "Cannot write export list: " + ex.Message);
                    }
                    streamWriter.Close();
                    streamWriter.Dispose();
                    streamWriter = null;
                });
            }
            catch (Exception ex)
            {
                // This catch handles failures before the task takes over, such as opening the
                // file, writing the header or sending, and closes the writer if it was created.
                Log.Error(LogModule.Communication, "Cannot export list: " + ex.Message);
                if (streamWriter != null)
                {
                    streamWriter.Close();
                    streamWriter.Dispose();
                    streamWriter = null;
                }
            }
            // The result is Ok whatever happened above, because errors are only logged. Callers
            // cannot tell from it whether the export succeeded.
            return new DefaultResponse()
            {
                Response = EResponse.Ok
            };
        }

        public DefaultResponse SetAllCategoryChecked(CleanerItemsQuerySetValuesArgs args)
        {
            Log.Info(LogModule.ServicesClient, "SetAllCategoryChecked " + HostServiceRegistrationName);
            return this.SendRequest<DefaultResponse>((DefaultArgs)args, MethodBase.GetCurrentMethod());
        }

        public DefaultResponse SetSubcategoryChecked(CleanerItemsQuerySetSubcategoryValueArgs args)
        {
            Log.Info(LogModule.ServicesClient, "SetSubcategoryChecked " + HostServiceRegistrationName);
            return this.SendRequest<DefaultResponse>((DefaultArgs)args, MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Sends default arguments and, unlike the setters above, writes no log entry.
        /// </summary>
        public DefaultResponse SetSafeCategoriesChecked()
        {
            return this.SendRequest<DefaultResponse>(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// The polling task is started before the request is sent. OnQuerySubItemsAllChecked
        /// receives only the Response code of the polled result, and the caller gets the send
        /// response.
        /// </summary>
        public DefaultResponse SetAllSubcategoryItemsChecked(CleanerItemsQuerySetSubcategoryValueArgs args)
        {
            Log.Info(LogModule.ServicesClient, "SetAllSubcategoryItemsChecked " + this.HostServiceRegistrationName);
            TaskFactory.Start(MethodBase.GetCurrentMethod().Name, (Action)(() =>
           {
               DefaultResponse checkAllSubItems = this.WaitForQueryResult((PollQueryStatusHandler)new PollQueryStatusHandler(this.GetCheckAllSubItems), 60);
               if (this.OnQuerySubItemsAllChecked == null)
                   return;
               this.OnQuerySubItemsAllChecked((object)this, checkAllSubItems.Response);
           }));
            return this.SendRequest<DefaultResponse>((DefaultArgs)args, MethodBase.GetCurrentMethod());
        }

        public DefaultResponse SetSubcategoryItemChecked(CleanerItemsQuerySetValueArgs args)
        {
            Log.Info(LogModule.ServicesClient, "SetSubcategoryItemChecked " + this.HostServiceRegistrationName);
            return this.SendRequest<DefaultResponse>((DefaultArgs)args, MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// The only setter that returns a typed response straight from the host instead of a
        /// DefaultResponse.
        /// </summary>
        public CleanerItemsSubcategoriesCheckResponse SetSubcategoryItemsChecked(CleanerItemsQuerySetCheckedArgs args)
        {
            Log.Info(LogModule.ServicesClient, "SetSubcategoryItemsChecked " + this.HostServiceRegistrationName);
            return this.SendRequest<CleanerItemsSubcategoriesCheckResponse>((DefaultArgs)args, MethodBase.GetCurrentMethod());
        }

        public DefaultResponse DeleteSubcategoryItems(CleanerItemsDeleteSubcategoryItemsArgs args)
        {
            return this.SendRequest<DefaultResponse>((DefaultArgs)args, MethodBase.GetCurrentMethod());
        }

        public DefaultResponse ResetAllCategoryChecked(CleanerItemsResetAllCategoryCheckedArgs args)
        {
            return this.SendRequest<DefaultResponse>((DefaultArgs)args, MethodBase.GetCurrentMethod());
        }

        public DefaultResponse ResetAllSubcategoryItemsChecked(CleanerItemsQuerySubcategoryItemsArgs args)
        {
            return this.SendRequest<DefaultResponse>((DefaultArgs)args, MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Each Get* method sends default arguments and returns the host's current result for the
        /// matching query. They serve as PollQueryStatusHandler targets.
        /// </summary>
        public CleanerItemsQueryCategoriesResultResponse GetQueryCategoriesResult()
        {
            return this.SendRequest<CleanerItemsQueryCategoriesResultResponse>(MethodBase.GetCurrentMethod());
        }

        public CleanerItemsQuerySubcategoriesResultResponse GetQuerySubcategoriesResult()
        {
            return this.SendRequest<CleanerItemsQuerySubcategoriesResultResponse>(MethodBase.GetCurrentMethod());
        }

        public CleanerItemsSubcategoriesCountResponse GetQuerySubcategoriesItemsCount()
        {
            return this.SendRequest<CleanerItemsSubcategoriesCountResponse>(MethodBase.GetCurrentMethod());
        }

        public CleanerItemsSubcategoriesRangeResponse GetQuerySubcategoriesResultRange()
        {
            return this.SendRequest<CleanerItemsSubcategoriesRangeResponse>(MethodBase.GetCurrentMethod());
        }

        public CleanerItemsSubcategoriesSummaryResponse GetSubcategorySummary()
        {
            return this.SendRequest<CleanerItemsSubcategoriesSummaryResponse>(MethodBase.GetCurrentMethod());
        }

        public DefaultResponse GetCheckAllSubItems()
        {
            return this.SendRequest<DefaultResponse>(MethodBase.GetCurrentMethod());
        }

        public CleanerItemsSubcategoriesExportListResponse GetSubcategoryExportList()
        {
            return this.SendRequest<CleanerItemsSubcategoriesExportListResponse>(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Only Category, Subcategory, SearchColumn and SearchQuery are copied into the new args.
        /// The send response is ignored, and the count comes from the polled
        /// GetQuerySubcategoriesItemsCount result.
        /// </summary>
        public int FetchCount(CleanerItemsQuerySubcategoryItemsCountArgs args)
        {
            CleanerItemsQuerySubcategoryItemsCountArgs countArgs = new CleanerItemsQuerySubcategoryItemsCountArgs();
            countArgs.Category = args.Category;
            countArgs.Subcategory = args.Subcategory;
            countArgs.SearchColumn = args.SearchColumn;
            countArgs.SearchQuery = args.SearchQuery;
            this.QuerySubcategoriesItemsCount(countArgs);
            return ((CleanerItemsSubcategoriesCountResponse)this.WaitForQueryResult((PollQueryStatusHandler)new PollQueryStatusHandler(this.GetQuerySubcategoriesItemsCount), 60)).Count;
        }

        /// <summary>
        /// Builds a fresh range request from the caller's startIndex and count plus the filter and
        /// sort fields of args, so any StartIndex and Count already set in args are ignored.
        /// </summary>
        public IList<CleanerItemsSubcategoryItemData> FetchRange(
          int startIndex,
          int count,
          CleanerItemsQuerySubcategoryRangeArgs args)
        {
            while (this.QuerySubcategoriesResultRange(new CleanerItemsQuerySubcategoryRangeArgs()
            {
                StartIndex = startIndex,
                Count = count,
                Category = args.Category,
                Subcategory = args.Subcategory,
                ItemOrder = args.ItemOrder,
                SortColumn = args.SortColumn,
                SearchColumn = args.SearchColumn,
                SearchQuery = args.SearchQuery
            }).Response == EResponse.UiLocked)
            {
                // While the host reports UiLocked, retry every 50 ms. The retry has no limit, so a
                // lock that never clears keeps this call waiting.
                System.Threading.Thread.Sleep(50);
            }
            // Once the host accepts the request, this polls with 10 rather than the 60 used
            // elsewhere and returns the Data list of the range response.
            return ((CleanerItemsSubcategoriesRangeResponse)this.WaitForQueryResult((PollQueryStatusHandler)new PollQueryStatusHandler(this.GetQuerySubcategoriesResultRange), 10)).Data;
        }

        /// <summary>
        /// These events are raised from the delegates given to TaskFactory.Start, after
        /// WaitForQueryResult returns.
        /// </summary>
        public event CleanerItemsQueryCategoryDataEventHandler OnQueryCategoryData;

        public event CleanerItemsQuerySubcategoryDataEventHandler OnQuerySubcategoryData;

        public event CleanerItemsNewSubcategorySummary OnQuerySubcategorySummary;

        public event CleanerItemsQueryAllSubItemsCheckedEventHandler OnQuerySubItemsAllChecked;
    }
}
