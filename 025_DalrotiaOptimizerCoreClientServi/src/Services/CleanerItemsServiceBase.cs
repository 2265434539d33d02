/*
 * Forwards each cleaner operation to a host service as a request named after the calling method,
 * through SendRequest from ClientBaseService. Query methods send a start request, return the
 * host's immediate reply, and start a background task that polls the matching Get* method through
 * WaitForQueryResult and hands the result to an event. FetchCount and FetchRange instead block
 * their caller until the result is read. Subclasses choose which cleaner on the host is addressed
 * by overriding HostServiceRegistrationName, which the log lines here also print.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Communication.Interface;
using TaskFactory = Dalrotia.Optimizer.Core.Common.Library.TaskFactory;

namespace Dalrotia.Optimizer.Core.Client.Services.Services
{
    /// <summary>
    /// Subclasses differ only in HostServiceRegistrationName, so every request, wait and event in
    /// this class goes to whichever host registration they return.
    /// </summary>
    public class CleanerItemsServiceBase : ClientBaseService, ICleanerItemsServiceClient, ICleanerItemsServiceBase,
        ICleanerItemsServiceEvents, ICategoryResultsProvider<CleanerItemsSubcategoryItemData>,
        IItemsProvider<CleanerItemsSubcategoryItemData>
    {
        /// <summary>
        /// Info logging in this class goes to the Cleaner module, while the export errors below are
        /// logged under Core.
        /// </summary>
        private const LogModule LogModules = LogModule.Cleaner;

        /// <summary>
        /// Tells ClientBaseService which host contract requests are sent against; the Junk, Privacy
        /// and Registry subclasses all share this one interface type.
        /// </summary>
        protected override Type HostServiceType { get { return typeof (ICleanerItemsServiceHost); } }

        #region ICleanerItemsServiceBase methods

        public DefaultResponse QueryCategoryResults()
        {
            Log.Info(LogModules, "QueryCategoryResults " + HostServiceRegistrationName);

#pragma warning disable 612
            DefaultResponse resp = SendRequest<DefaultResponse>(MethodBase.GetCurrentMethod());
#pragma warning restore 612

            // The background task waits for the finished category data and raises
            // OnQueryCategoryData with its Data, so the caller sees results only through the
            // event.
            TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
                {
                    CleanerItemsQueryCategoriesResultResponse res =
// ReSharper disable once ImplicitlyCapturedClosure
                        (CleanerItemsQueryCategoriesResultResponse) WaitForQueryResult(GetQueryCategoriesResult, 60);

                    // With no handler attached, the result is still fetched but then discarded.
                    if (OnQueryCategoryData != null)
                        // ReSharper disable once ImplicitlyCapturedClosure
                        OnQueryCategoryData(this, res.Data);
                });

            // This is the host's reply to the start request, not the category data.
            return resp;
        }

        public DefaultResponse QuerySubcategoryItems(CleanerItemsQuerySubcategoryItemsArgs args)
        {
            Log.Info(LogModules, "QuerySubcategoryItems " + HostServiceRegistrationName);
            
            DefaultResponse resp = SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());


            // Same pattern as QueryCategoryResults: the subcategory data reaches callers only
            // through OnQuerySubcategoryData.
            TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
                {
                    CleanerItemsQuerySubcategoriesResultResponse res =
// ReSharper disable once ImplicitlyCapturedClosure
                        (CleanerItemsQuerySubcategoriesResultResponse) WaitForQueryResult(GetQuerySubcategoriesResult, 60);

                    if (OnQuerySubcategoryData != null)
                        // ReSharper disable once ImplicitlyCapturedClosure
                        OnQuerySubcategoryData(this, res.Data);
                });

            return resp;
        }

        /// <summary>
        /// Only sends the count request; FetchCount reads the count afterwards through
        /// GetQuerySubcategoriesItemsCount.
        /// </summary>
        public DefaultResponse QuerySubcategoriesItemsCount(CleanerItemsQuerySubcategoryItemsCountArgs args)
        {
            Log.Info(LogModules, "QuerySubcategoryItemsCounts " + HostServiceRegistrationName);

            DefaultResponse resp = SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());

            return resp;
        }

        /// <summary>
        /// Only starts the range query; FetchRange resends it while the reply is InProgress and
        /// then reads the data with GetQuerySubcategoriesResultRange.
        /// </summary>
        public DefaultResponse QuerySubcategoriesResultRange(CleanerItemsQuerySubcategoryRangeArgs args)
        {
            Log.Info(LogModules, "QuerySubcategoriesResultRange " + HostServiceRegistrationName);

            DefaultResponse resp = SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());

            return resp;
        }

        public DefaultResponse QuerySubcategorySummary(CleanerItemsQuerySubcategoryItemsArgs args)
        {

            Log.Info(LogModules, "QuerySubcategorySummary " + HostServiceRegistrationName);
            
            DefaultResponse resp = SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());

            // Unlike the other events, OnQuerySubcategorySummary receives the whole response
            // object rather than just its Data.
            TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
            {
                CleanerItemsSubcategoriesSummaryResponse res =
                    // ReSharper disable once ImplicitlyCapturedClosure
                    (CleanerItemsSubcategoriesSummaryResponse)WaitForQueryResult(GetSubcategorySummary, 60);

                if (OnQuerySubcategorySummary != null)
                    OnQuerySubcategorySummary(this, res);
            });

            return resp;
        }

        /// <summary>
        /// Writes a header to ExportFileName, then asks the host for the list and appends its lines
        /// from a background task that also closes the file. Success is returned at once, before
        /// the list lines are written and even when the file could not be opened; failures appear
        /// only in the log.
        /// </summary>
        public DefaultResponse QuerySubcategoryExportList(CleanerItemsQuerySubcategoryExportItemsArgs args)
        {
            Log.Info(LogModules, "QuerySubcategoryExportList " + HostServiceRegistrationName);
            StreamWriter exportFile = null;
            try
            {
                // Passing false overwrites any existing file; text is written as UTF-16 through
                // Encoding.Unicode.
                exportFile = new StreamWriter(args.ExportFileName, false, Encoding.Unicode);
                exportFile.WriteLine("-------------------------------------------------");
                exportFile.WriteLine("Dalrotia Optimizer list for {0}", args.PageTitle);
                exportFile.WriteLine(DateTime.Now);
                exportFile.WriteLine(
                    "-------------------------------------------------" + Environment.NewLine);

                // The reply to the start request is ignored; the export goes on to wait for lines
                // whatever it says.
                SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());

                TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
                {
                    try
                    {
                        
                        // The callback writes the List of any export response WaitForQueryResult
                        // passes to it, and the List of the returned response is written after the
                        // wait, so the file receives both.
                        CleanerItemsSubcategoriesExportListResponse res =
                            // ReSharper disable once ImplicitlyCapturedClosure
                            (CleanerItemsSubcategoriesExportListResponse)WaitForQueryResult(
                                GetSubcategoryExportList, 100,
                                defresp =>
                                {
                                    CleanerItemsSubcategoriesExportListResponse r =
                                        defresp as CleanerItemsSubcategoriesExportListResponse;
                                    if (r != null && r.List != null)
                                        foreach (string s in r.List)
                                            // ReSharper disable once AccessToModifiedClosure
                                            exportFile.WriteLine(s);
                                });

                        if (res.List != null)
                            foreach (string s in res.List)
                                // ReSharper disable once AccessToModifiedClosure
                                exportFile.WriteLine(s);
                    }

                    catch (Exception ex)
                    {
                        // A failure while waiting or writing is logged here, and the writer is
                        // still closed below because the close follows the catch rather than
                        // sitting inside the try.
                        Log.Error(LogModule.Core,
                            @"Cannot write export list: " + ex.Message);
                    }
                    // ReSharper disable once AccessToModifiedClosure
                    exportFile.Close();
                    // ReSharper disable once AccessToModifiedClosure
                    exportFile.Dispose();
                    // ReSharper disable once RedundantAssignment
                    exportFile = null;
                });
            }
            catch (Exception exx)
            {
                // Reaching here means opening the file, writing the header, sending the request or
                // starting the task failed; the writer is closed here because the task that
                // normally closes it may not have started.
                Log.Error(LogModule.Core, "Cannot export list: " + exx.Message);
                if (exportFile != null)
                {
                    exportFile.Close();
                    exportFile.Dispose();
                    exportFile = null;
                }
            }

            return new DefaultResponse {Response = EResponse.Success};
        }

        public DefaultResponse SetAllCategoryChecked(CleanerItemsQuerySetValuesArgs args)
        {
            Log.Info(LogModules, "SetAllCategoryChecked " + HostServiceRegistrationName);

            return SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());
        }

        public DefaultResponse SetSubcategoryChecked(CleanerItemsQuerySetSubcategoryValueArgs args)
        {
            Log.Info(LogModules, "SetSubcategoryChecked " + HostServiceRegistrationName);

            return SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());
        }

        public DefaultResponse SetSafeCategoriesChecked()
        {
            return SendRequest<DefaultResponse>(MethodBase.GetCurrentMethod());
        }

        public DefaultResponse SetAllSubcategoryItemsChecked(CleanerItemsQuerySetSubcategoryValueArgs args)
        {
            Log.Info(LogModules, "SetAllSubcategoryItemsChecked " + HostServiceRegistrationName);

            // The wait task starts before the request at the end is sent, the reverse of the order
            // in the other query methods; only the result's Response code, not any data, goes to
            // OnQuerySubItemsAllChecked.
            TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
            {
                DefaultResponse res =
                    // ReSharper disable once ImplicitlyCapturedClosure
                    WaitForQueryResult(GetCheckAllSubItems, 60);
                if (OnQuerySubItemsAllChecked != null)
                    // ReSharper disable once ImplicitlyCapturedClosure
                    OnQuerySubItemsAllChecked(this, res.Response);
            });
            // The caller gets the host's reply to this request; the completion status arrives only
            // through the event.
            return SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());
        }

        public DefaultResponse SetSubcategoryItemChecked(CleanerItemsQuerySetValueArgs args)
        {
            Log.Info(LogModules, "SetSubcategoryItemChecked " + HostServiceRegistrationName);

            return SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Returns the host's typed check response directly, with no background wait or event.
        /// </summary>
        public CleanerItemsSubcategoriesCheckResponse SetSubcategoryItemsChecked(CleanerItemsQuerySetCheckedArgs args)
        {
            Log.Info(LogModules, "SetSubcategoryItemsChecked " + HostServiceRegistrationName);

            return SendRequest<CleanerItemsSubcategoriesCheckResponse>(args, MethodBase.GetCurrentMethod());
        }

        public DefaultResponse DeleteSubcategoryItems(CleanerItemsDeleteSubcategoryItemsArgs args)
        {
            return SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());
        }

        public DefaultResponse ResetAllCategoryChecked(CleanerItemsResetAllCategoryCheckedArgs args)
        {
            return SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());
        }

        public DefaultResponse ResetAllSubcategoryItemsChecked(CleanerItemsQuerySubcategoryItemsArgs args) 
        {
            return SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// These Get* methods read a finished result from the host; the query and fetch methods
        /// pass them to WaitForQueryResult rather than calling them once.
        /// </summary>
        public CleanerItemsQueryCategoriesResultResponse GetQueryCategoriesResult()
        {
            return SendRequest<CleanerItemsQueryCategoriesResultResponse>(MethodBase.GetCurrentMethod());
        }

        public CleanerItemsQuerySubcategoriesResultResponse GetQuerySubcategoriesResult()
        {
            return SendRequest<CleanerItemsQuerySubcategoriesResultResponse>(MethodBase.GetCurrentMethod());
        }

        public CleanerItemsSubcategoriesCountResponse GetQuerySubcategoriesItemsCount()
        {
            return SendRequest<CleanerItemsSubcategoriesCountResponse>(MethodBase.GetCurrentMethod());
        }

        public CleanerItemsSubcategoriesRangeResponse GetQuerySubcategoriesResultRange()
        {
            return SendRequest<CleanerItemsSubcategoriesRangeResponse>(MethodBase.GetCurrentMethod());
        }

        public CleanerItemsSubcategoriesSummaryResponse GetSubcategorySummary()
        {
            return SendRequest<CleanerItemsSubcategoriesSummaryResponse>(MethodBase.GetCurrentMethod());
        }

        public DefaultResponse GetCheckAllSubItems()
        {
            return SendRequest<DefaultResponse>(MethodBase.GetCurrentMethod());
        }

        public CleanerItemsSubcategoriesExportListResponse GetSubcategoryExportList()
        {
            return SendRequest<CleanerItemsSubcategoriesExportListResponse>(MethodBase.GetCurrentMethod());
        }

        #endregion ICleanerItemsServiceBase methods

        #region ICategoryResultsProvider methods

        /// <summary>
        /// Copies only the category, subcategory and search fields into a fresh args object, sends
        /// the count request, then blocks in WaitForQueryResult until the count can be read and
        /// returned.
        /// </summary>
        public int FetchCount(CleanerItemsQuerySubcategoryItemsCountArgs args)
        {
            CleanerItemsSubcategoriesCountResponse res;

            var queryArgs = new CleanerItemsQuerySubcategoryItemsCountArgs
            {
                Category = args.Category,
                Subcategory = args.Subcategory,
                SearchColumn = args.SearchColumn,
                SearchQuery = args.SearchQuery,
            };
            QuerySubcategoriesItemsCount(queryArgs);
            res = (CleanerItemsSubcategoriesCountResponse)WaitForQueryResult(GetQuerySubcategoriesItemsCount, 60);
            
            return res.Count;
        }

        /// <summary>
        /// Each loop pass builds a fresh args object with startIndex and count plus the category,
        /// sort and search fields of args; any other fields of args are not sent.
        /// </summary>
        public IList<CleanerItemsSubcategoryItemData> FetchRange(int startIndex, int count, CleanerItemsQuerySubcategoryRangeArgs args)
        {
            CleanerItemsSubcategoriesRangeResponse res;
            DefaultResponse resp;
// ReSharper disable RedundantTypeArgumentsOfMethod
            while ((resp = QuerySubcategoriesResultRange(new CleanerItemsQuerySubcategoryRangeArgs
            {
                StartIndex = startIndex,
                Count = count,
                Category = args.Category,
                Subcategory = args.Subcategory,
                ItemOrder = args.ItemOrder,
                SortColumn = args.SortColumn,
                SearchColumn = args.SearchColumn,
                SearchQuery = args.SearchQuery,
            })).Response == EResponse.InProgress)
            {
                // The host is still busy with an earlier range, so this waits 50 ms and retries. The
                // retry has no limit, so a host that stays InProgress keeps the caller waiting.
                Thread.Sleep(50);
            }
            // Waits with 10 rather than the 60 used elsewhere, and only after the host has stopped
            // answering InProgress.
            res = (CleanerItemsSubcategoriesRangeResponse)WaitForQueryResult(GetQuerySubcategoriesResultRange, 10);
// ReSharper restore RedundantTypeArgumentsOfMethod

            return res.Data;
        }
        #endregion ICategoryResultsProvider methods

        #region ICleanerItemsServiceEvents methods

        /// <summary>
        /// These four events are raised from the background tasks in QueryCategoryResults,
        /// QuerySubcategoryItems, QuerySubcategorySummary and SetAllSubcategoryItemsChecked, not by
        /// the calls themselves.
        /// </summary>
        public event CleanerItemsQueryCategoryDataEventHandler OnQueryCategoryData;
        public event CleanerItemsQuerySubcategoryDataEventHandler OnQuerySubcategoryData;
        public event CleanerItemsNewSubcategorySummary OnQuerySubcategorySummary;
        public event CleanerItemsQueryAllSubItemsCheckedEventHandler OnQuerySubItemsAllChecked;

        #endregion ICleanerItemsServiceEvents methods
    }
}
