/*
 * Client-side proxy for the result-items host: querying categories, subcategory items and the
 * backend summary, exporting, and setting or resetting checked state. The long-running calls send
 * the request, return the host's immediate reply, and start a named background task. That task
 * hands a Get method to WaitForQueryResult and raises the matching event with the result. Handlers
 * must be attached before a task completes, because the null check happens then.
 * GetQuerySubcategoryItems first learns the item type from the host, then fetches a typed list and
 * flattens it into ResultItem.
 */
using System;
using System.Collections.Generic;
using Microsoft.Practices.Unity;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Interface;

namespace Dalrotia.SystemSpeedup.Core.Client.Services.Services
{
    public class ClientResultItemsService : ClientBaseService, IResultItemsServiceClient
    {
        protected override Type HostServiceType
        {
            get { return typeof(IResultItemsServiceHost); }
        }

        /// <summary>
        /// Returns the host's immediate answer. The categories arrive later through
        /// OnQueryCategoriesFinished, raised from the background task once WaitForQueryResult,
        /// given GetQueryCategories, returns.
        /// </summary>
        public DefaultResponse QueryCategories(QueryCategoriesArgs args)
        {
            // Logs the method name joined directly to HostServiceRegistrationName, with no
            // separator.
            Log.Info(LogModule.COM, System.Reflection.MethodBase.GetCurrentMethod().Name + HostServiceRegistrationName);
            var response = SendRequest<DefaultResponse>(args, System.Reflection.MethodBase.GetCurrentMethod());

            TaskFactory.Start(
                System.Reflection.MethodBase.GetCurrentMethod().Name,
                () =>
                {
                    // The cast expects the value from WaitForQueryResult to be a
                    // QueryCategoriesResponse; handlers receive only its Categories.
                    var result = (QueryCategoriesResponse)WaitForQueryResult(GetQueryCategories);
                    if (OnQueryCategoriesFinished != null)
                    {
                        OnQueryCategoriesFinished(this, result.Categories);
                    }
                });

            return response;
        }

        /// <summary>
        /// Fetches the finished category result; the background task in QueryCategories hands this
        /// method to WaitForQueryResult.
        /// </summary>
        public QueryCategoriesResponse GetQueryCategories()
        {
            return SendRequest<QueryCategoriesResponse>(System.Reflection.MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Same two-step pattern as QueryCategories, but handlers receive the whole response,
        /// including ItemType and Response, as assembled by GetQuerySubcategoryItems.
        /// </summary>
        public DefaultResponse QuerySubcategoryItems(CategoryArgs args)
        {
            Log.Info(LogModule.COM, System.Reflection.MethodBase.GetCurrentMethod().Name + HostServiceRegistrationName);
            var response = SendRequest<DefaultResponse>(args, System.Reflection.MethodBase.GetCurrentMethod());

            TaskFactory.Start(
                System.Reflection.MethodBase.GetCurrentMethod().Name,
                () =>
                {
                    var result = (QuerySubcategoryItemsResponse)WaitForQueryResult(GetQuerySubcategoryItems);
                    if (OnQuerySubcategoryItemsFinished != null)
                    {
                        OnQuerySubcategoryItemsFinished(this, result);
                    }
                });

            return response;
        }

        /// <summary>
        /// Uses the SendRequest overload with a second type argument, so the host reply is read as
        /// a list of the concrete item class T.
        /// </summary>
        public QuerySubcategoryItemsResponseByType<T> GetQuerySubcategoryItemsByType<T>() where T : class
        {
            return SendRequest<QuerySubcategoryItemsResponseByType<T>, T>(System.Reflection.MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Asks the host which ResultItemType the pending subcategory result holds;
        /// GetQuerySubcategoryItems needs this before it can pick T.
        /// </summary>
        public StatusQueryItemsResponse GetItemTypeQuerySubcategoryItems()
        {
            return SendRequest<StatusQueryItemsResponse>(System.Reflection.MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Builds a non-generic response in two round trips: the item type first, then the typed
        /// items copied into a List of ResultItem.
        /// </summary>
        public QuerySubcategoryItemsResponse GetQuerySubcategoryItems()
        {
            // Starts as Ok with an empty list, so the error exit below still returns an empty,
            // non-null Items.
            QuerySubcategoryItemsResponse aux = new QuerySubcategoryItemsResponse
            {
                Response = EResponse.Ok,
                Items = new List<ResultItem>()
            };
            var ItemType = GetItemTypeQuerySubcategoryItems();
            // Example: if the host answers Error here, the caller gets Response Error, zero items
            // and no second request.
            if (ItemType.Response == EResponse.Error)
            {
                aux.Response = EResponse.Error;
                return aux;
            }

            DefaultResponse baseResponse = null;
            // The generic argument must be fixed at compile time, so each known item type gets its
            // own call to GetQuerySubcategoryItemsByType.
            switch (ItemType.ItemType)
            {
                case ResultItemType.MixedResultItem:
                    baseResponse = GetQuerySubcategoryItemsByType<MixedResultItem>();
                    break;
                case ResultItemType.FileResultItem:
                    baseResponse = GetQuerySubcategoryItemsByType<FileResultItem>();
                    break;
                case ResultItemType.RegistryResultItem:
                    baseResponse = GetQuerySubcategoryItemsByType<RegistryResultItem>();
                    break;
                case ResultItemType.DatabaseResultItem:
                    baseResponse = GetQuerySubcategoryItemsByType<DatabaseResultItem>();
                    break;
                case ResultItemType.StartupResultItem:
                    baseResponse = GetQuerySubcategoryItemsByType<StartupResultItem>();
                    break;
            }
            // The typed reply is held as DefaultResponse, so this switch casts it back to the same
            // generic type to reach Items; both switches must list the same cases.
            switch (ItemType.ItemType)
            {
                case ResultItemType.MixedResultItem:
                    aux.Items.AddRange((baseResponse as QuerySubcategoryItemsResponseByType<MixedResultItem>).Items);
                    break;
                case ResultItemType.FileResultItem:
                    aux.Items.AddRange((baseResponse as QuerySubcategoryItemsResponseByType<FileResultItem>).Items);
                    break;
                case ResultItemType.RegistryResultItem:
                    aux.Items.AddRange((baseResponse as QuerySubcategoryItemsResponseByType<RegistryResultItem>).Items);
                    break;
                case ResultItemType.DatabaseResultItem:
                    aux.Items.AddRange((baseResponse as QuerySubcategoryItemsResponseByType<DatabaseResultItem>).Items);
                    break;
                case ResultItemType.StartupResultItem:
                    aux.Items.AddRange((baseResponse as QuerySubcategoryItemsResponseByType<StartupResultItem>).Items);
                    break;
            }
            // Response is copied from the typed reply, so an Error there replaces the initial Ok
            // while ItemType stays set.
            aux.ItemType = ItemType.ItemType;
            aux.Response = baseResponse.Response;
            return aux;
        }

        /// <summary>
        /// Each event is raised from a background task started by one of the query or set methods;
        /// OnSetSubcategoryItemsFinished is shared by SetAllSubcategoryItemsChecked and
        /// SetItemChecked.
        /// </summary>
        public event ItemsQueryCategoriesFinishedEventHandler OnQueryCategoriesFinished;
        public event ItemsQuerySubcategoryItemsFinishedEventHandler OnQuerySubcategoryItemsFinished;
        public event ItemsSubcategoryExportFinishedEventHandler OnExportSubcategoryItemsFinished;
        public event ItemsSetAllSubcategoryItemsFinishedEventHandler OnSetSubcategoryItemsFinished;
        public event CleanerBackendSummaryEventHandler OnQueryBackendData;

        /// <summary>
        /// Delivers the CleanerBackendSummary from GetBackendSummary through OnQueryBackendData
        /// after the immediate reply has been returned.
        /// </summary>
        public DefaultResponse QueryBackendSummary(BackendSummaryArgs args)
        {
            Log.Info(LogModule.COM, System.Reflection.MethodBase.GetCurrentMethod().Name + HostServiceRegistrationName);
            var response = SendRequest<DefaultResponse>(args, System.Reflection.MethodBase.GetCurrentMethod());

            TaskFactory.Start(
                System.Reflection.MethodBase.GetCurrentMethod().Name,
                () =>
                {
                    var result = (CleanerBackendSummary)WaitForQueryResult(GetBackendSummary);
                    if (OnQueryBackendData != null)
                    {
                        OnQueryBackendData(this, result);
                    }
                });

            return response;
        }


        /// <summary>
        /// The export carries no data back: OnExportSubcategoryItemsFinished handlers get only the
        /// EResponse produced through GetStatusExportCategoryItems.
        /// </summary>
        public DefaultResponse ExportCategoryItems(ExportCategoryItemsArgs args)
        {
            Log.Info(LogModule.COM, System.Reflection.MethodBase.GetCurrentMethod().Name + HostServiceRegistrationName);
            var response = SendRequest<DefaultResponse>(args, System.Reflection.MethodBase.GetCurrentMethod());

            TaskFactory.Start(
                System.Reflection.MethodBase.GetCurrentMethod().Name,
                () =>
                {
                    var result = WaitForQueryResult(GetStatusExportCategoryItems);
                    if (OnExportSubcategoryItemsFinished != null)
                    {
                        OnExportSubcategoryItemsFinished(this, result.Response);
                    }
                });

            return response;
        }

        public DefaultResponse GetStatusExportCategoryItems()
        {
            return SendRequest<DefaultResponse>(System.Reflection.MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// The checked-state setters without a follow-up task return the host reply directly and
        /// raise no event.
        /// </summary>
        public DefaultResponse SetCategoryChecked(SetCategoryCheckedArgs args)
        {
            Log.Info(LogModule.COM, System.Reflection.MethodBase.GetCurrentMethod().Name + HostServiceRegistrationName);
            return SendRequest<DefaultResponse>(args, System.Reflection.MethodBase.GetCurrentMethod());
        }

        public DefaultResponse SetSubcategoryChecked(SetCategoryCheckedArgs args)
        {
            Log.Info(LogModule.COM, System.Reflection.MethodBase.GetCurrentMethod().Name + HostServiceRegistrationName);
            return SendRequest<DefaultResponse>(args, System.Reflection.MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Completion is read through GetStatusSetCategoryItemsChecked and announced on
        /// OnSetSubcategoryItemsFinished with just its EResponse.
        /// </summary>
        public DefaultResponse SetAllSubcategoryItemsChecked(SetCategoryItemsCheckedArgs args)
        {
            Log.Info(LogModule.COM, System.Reflection.MethodBase.GetCurrentMethod().Name + HostServiceRegistrationName);
            var response = SendRequest<DefaultResponse>(args, System.Reflection.MethodBase.GetCurrentMethod());

            TaskFactory.Start(
                System.Reflection.MethodBase.GetCurrentMethod().Name,
                () =>
                {
                    var result = WaitForQueryResult(GetStatusSetCategoryItemsChecked);
                    if (OnSetSubcategoryItemsFinished != null)
                    {
                        OnSetSubcategoryItemsFinished(this, result.Response);
                    }
                });

            return response;
        }

        public DefaultResponse GetStatusSetCategoryItemsChecked()
        {
            return SendRequest<DefaultResponse>(System.Reflection.MethodBase.GetCurrentMethod());
        }

        public CleanerBackendSummary GetBackendSummary()
        {
            Log.Info(LogModule.COM, System.Reflection.MethodBase.GetCurrentMethod().Name + HostServiceRegistrationName);
            return SendRequest<CleanerBackendSummary>(System.Reflection.MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Reuses the same status getter and event as SetAllSubcategoryItemsChecked, so a handler
        /// cannot tell which of the two calls finished.
        /// </summary>
        public DefaultResponse SetItemChecked(SetItemCheckedArgs args)
        {
            Log.Info(LogModule.COM, System.Reflection.MethodBase.GetCurrentMethod().Name + HostServiceRegistrationName);
            var response = SendRequest<DefaultResponse>(args, System.Reflection.MethodBase.GetCurrentMethod());

            TaskFactory.Start(
                System.Reflection.MethodBase.GetCurrentMethod().Name,
                () =>
                {
                    var result = WaitForQueryResult(GetStatusSetCategoryItemsChecked);
                    if (OnSetSubcategoryItemsFinished != null)
                    {
                        OnSetSubcategoryItemsFinished(this, result.Response);
                    }
                });

            return response;
        }

        /// <summary>
        /// Unlike SetItemChecked, this neither logs nor starts a background task; the typed reply
        /// is returned as is.
        /// </summary>
        public SetItemsCheckedResponse SetItemsChecked(SetItemsCheckedArgs args)
        {
            return SendRequest<SetItemsCheckedResponse>(args, System.Reflection.MethodBase.GetCurrentMethod());
        }
        
        /// <summary>
        /// The reset and exclude calls log, then return the host's reply with no follow-up task.
        /// </summary>
        public DefaultResponse ResetAllCategoriesChecked()
        {
            Log.Info(LogModule.COM, System.Reflection.MethodBase.GetCurrentMethod().Name + HostServiceRegistrationName);
            return SendRequest<DefaultResponse>(System.Reflection.MethodBase.GetCurrentMethod());
        }

        public DefaultResponse ResetAllSubcategoryItemsChecked(CategoryArgs args)
        {
            Log.Info(LogModule.COM, System.Reflection.MethodBase.GetCurrentMethod().Name + HostServiceRegistrationName);
            return SendRequest<DefaultResponse>(args, System.Reflection.MethodBase.GetCurrentMethod());
        }

        public DefaultResponse ExcludeItemFromResult(ExcludeArgs args)
        {
            Log.Info(LogModule.COM, System.Reflection.MethodBase.GetCurrentMethod().Name + HostServiceRegistrationName);
            return SendRequest<DefaultResponse>(args, System.Reflection.MethodBase.GetCurrentMethod());
        }
    }
}
