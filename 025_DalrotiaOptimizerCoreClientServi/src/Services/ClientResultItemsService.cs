/*
 * Client proxy for cleaner result items held by a host service, where the public calls log and
 * forward through the inherited SendRequest. Long-running operations share one pattern. The
 * starter method returns the host's immediate DefaultResponse, then starts a named background
 * task. That task calls WaitForQueryResult with the matching Get or GetStatus method and raises an
 * event with the outcome. Item lists arrive typed per result kind and are merged into one
 * ResultItem list by GetQuerySubcategoryItems. The event delegates are private fields behind
 * explicit add and remove accessors, invoked only by the completion handlers.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Common.Library.Common;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Communication.Interface;
using Dalrotia.Optimizer.Infrastructure.Communication.Pipes;
using Dalrotia.Optimizer.Infrastructure.Exception;

namespace Dalrotia.Optimizer.Core.Client.Services.Services
{
	public class ClientResultItemsService : ClientBaseService, IResultItemsServiceClient, IResultItemsServiceBase, IItemsServiceEvents
	{
		#region IResultItemsServiceClient Methods

		public DefaultResponse QueryCategories(QueryCategoriesArgs args)
		{
			// The log text is the method name followed directly by the host registration name,
			// with no separator.
			Log.Info(LogModule.IPC, MethodInfo.GetCurrentMethod().Name + this.HostServiceRegistrationName, false);
			var response = SendRequest<DefaultResponse>(args, MethodInfo.GetCurrentMethod());

			// Completion is reported through OnQueryCategoriesFinished, not through the returned
			// response, which is only the host's acknowledgement of the request.
			Core.Common.Library.TaskFactory.Start(MethodInfo.GetCurrentMethod().Name, new Action(this.onQueryCategoriesFinished));
			return response;
		}

		public QueryCategoriesResponse GetQueryCategories()
		{
			return SendRequest<QueryCategoriesResponse>(MethodInfo.GetCurrentMethod());
		}

		public DefaultResponse QuerySubcategoryItems(CategoryArgs args)
		{
			Log.Info(LogModule.IPC, MethodInfo.GetCurrentMethod().Name + this.HostServiceRegistrationName, false);
			var response = SendRequest<DefaultResponse>(args, MethodInfo.GetCurrentMethod());

			Core.Common.Library.TaskFactory.Start(MethodInfo.GetCurrentMethod().Name, new Action(this.onQuerySubcategoryItemsFinished));
			return response;
		}


		/// <summary>
		/// Uses the SendRequest overload that also takes T, so the reply is read as a list of that
		/// item type.
		/// </summary>
		public QuerySubcategoryItemsResponseByType<T> GetQuerySubcategoryItemsByType<T>() where T : class
		{
			var response = SendRequest<QuerySubcategoryItemsResponseByType<T>, T>(MethodInfo.GetCurrentMethod());
			return response;
		}

		public StatusQueryItemsResponse GetItemTypeQuerySubcategoryItems()
		{
			return SendRequest<StatusQueryItemsResponse>(MethodInfo.GetCurrentMethod());
		}

		/// <summary>
		/// Builds the merged result in two round trips: it first asks which item type the host
		/// holds, then fetches the list typed for that kind. For example, ItemType Registry calls
		/// GetQuerySubcategoryItemsByType&lt;RegistryResultItem&gt; and copies its Items into the
		/// ResultItem list. It then returns ItemType Registry with the typed reply's Response.
		/// </summary>
		public QuerySubcategoryItemsResponse GetQuerySubcategoryItems()
		{
			var returnResponse = new QuerySubcategoryItemsResponse { Response = EResponse.Success, Items = new List<ResultItem>() };

			var responseType = GetItemTypeQuerySubcategoryItems();
			// On an Error type reply the empty list is returned with Error, and ItemType keeps its
			// default value.
			if (responseType.Response == EResponse.Error)
			{
				returnResponse.Response = responseType.Response;
				return returnResponse;
			}

			DefaultResponse response = null;

			switch (responseType.ItemType)
			{
				// All is fetched and read as file items, the same as File.
				case ResultItemType.All:
				case ResultItemType.File:
					response = GetQuerySubcategoryItemsByType<FileResultItem>();
					break;

				case ResultItemType.Registry:
					response = GetQuerySubcategoryItemsByType<RegistryResultItem>();
					break;

				case ResultItemType.Database:
					response = GetQuerySubcategoryItemsByType<DatabaseResultItem>();
					break;

				case ResultItemType.Startup:
					response = GetQuerySubcategoryItemsByType<StartupResultItem>();
					break;
			}

			// Each cast here must name the same item type requested in the first switch, because a
			// different type makes the as cast yield null.
			switch (responseType.ItemType)
			{
				case ResultItemType.All:
				case ResultItemType.File:
					returnResponse.Items.AddRange((response as QuerySubcategoryItemsResponseByType<FileResultItem>).Items);
					break;

				case ResultItemType.Registry:
					returnResponse.Items.AddRange((response as QuerySubcategoryItemsResponseByType<RegistryResultItem>).Items);
					break;

				case ResultItemType.Database:
					returnResponse.Items.AddRange((response as QuerySubcategoryItemsResponseByType<DatabaseResultItem>).Items);
					break;

				case ResultItemType.Startup:
					returnResponse.Items.AddRange((response as QuerySubcategoryItemsResponseByType<StartupResultItem>).Items);
					break;
			}
			returnResponse.ItemType = responseType.ItemType;
			// The overall status comes from the typed list reply, replacing the Success set at
			// construction.
			returnResponse.Response = response.Response;
			return returnResponse;
		}

		public DefaultResponse QueryBackendSummary()
		{
			Log.Info(LogModule.IPC, MethodInfo.GetCurrentMethod().Name + this.HostServiceRegistrationName, false);
			var response = SendRequest<DefaultResponse>(MethodInfo.GetCurrentMethod());

			// The summary itself is delivered by OnQueryBackendData once GetBackendSummary returns
			// a result.
			Core.Common.Library.TaskFactory.Start(MethodInfo.GetCurrentMethod().Name, new Action(this.onQueryBackendDataFinished));
			return response;
		}

		public DefaultResponse ExportCategoryItems(ExportCategoryItemsArgs args)
		{
			Log.Info(LogModule.IPC, MethodInfo.GetCurrentMethod().Name + this.HostServiceRegistrationName, false);
			var response = SendRequest<DefaultResponse>(args, MethodInfo.GetCurrentMethod());

			// Export completion is read from GetStatusExportCategoryItems, and only its Response
			// status reaches OnExportSubcategoryItemsFinished.
			Core.Common.Library.TaskFactory.Start(MethodInfo.GetCurrentMethod().Name, new Action(this.onExportSubcategoryItemsFinished));
			return response;
		}

		public DefaultResponse GetStatusExportCategoryItems()
		{
			return SendRequest<DefaultResponse>(MethodInfo.GetCurrentMethod());
		}

		public DefaultResponse SetCategoryChecked(SetCategoryCheckedArgs args)
		{
			Log.Info(LogModule.IPC, MethodInfo.GetCurrentMethod().Name + this.HostServiceRegistrationName, false);

			return SendRequest<DefaultResponse>(args, MethodInfo.GetCurrentMethod());
		}

		public DefaultResponse SetSubcategoryChecked(SetCategoryCheckedArgs args)
		{
			Log.Info(LogModule.IPC, MethodInfo.GetCurrentMethod().Name + this.HostServiceRegistrationName, false);

			return SendRequest<DefaultResponse>(args, MethodInfo.GetCurrentMethod());
		}

		public DefaultResponse SetAllSubcategoryItemsChecked(SetCategoryItemsCheckedArgs args)
		{
			Log.Info(LogModule.IPC, MethodInfo.GetCurrentMethod().Name + this.HostServiceRegistrationName, false);
			var response = SendRequest<DefaultResponse>(args, MethodInfo.GetCurrentMethod());

			// Completion is read from GetStatusSetCategoryItemsChecked and raised as
			// OnSetSubcategoryItemsFinished.
			Core.Common.Library.TaskFactory.Start(MethodInfo.GetCurrentMethod().Name, new Action(this.onSetSubcategoryItemsFinished));
			return response;
		}

		public DefaultResponse GetStatusSetCategoryItemsChecked()
		{
			return SendRequest<DefaultResponse>(MethodInfo.GetCurrentMethod());
		}

		public CleanerBackendSummary GetBackendSummary()
		{
			Log.Info(LogModule.IPC, MethodInfo.GetCurrentMethod().Name + this.HostServiceRegistrationName, false);
			return SendRequest<CleanerBackendSummary>(MethodInfo.GetCurrentMethod());
		}

		public DefaultResponse SetItemChecked(SetItemCheckedArgs args)
		{
			Log.Info(LogModule.IPC, MethodInfo.GetCurrentMethod().Name + this.HostServiceRegistrationName, false);
			var response = SendRequest<DefaultResponse>(args, MethodInfo.GetCurrentMethod());

			// Uses a separate handler that polls the same status method and raises the same event
			// as SetAllSubcategoryItemsChecked, so subscribers cannot tell which call finished.
			Core.Common.Library.TaskFactory.Start(MethodInfo.GetCurrentMethod().Name, new Action(this.onSetSetCategoryItemsChecked));

			return response;
		}

		public SetItemsCheckedResponse SetItemsChecked(SetItemsCheckedArgs args)
		{
			// Unlike SetItemChecked, this returns the host's reply directly and starts no
			// background wait.
			return SendRequest<SetItemsCheckedResponse>(args, MethodInfo.GetCurrentMethod());
		}

		/// <summary>
		/// These reset and exclude calls start no background task, so the returned response is
		/// their only outcome.
		/// </summary>
		public DefaultResponse ResetAllCategoriesChecked()
		{
			Log.Info(LogModule.IPC, MethodInfo.GetCurrentMethod().Name + this.HostServiceRegistrationName, false);
			var response = SendRequest<DefaultResponse>(MethodInfo.GetCurrentMethod());

			return response;
		}
		public DefaultResponse ResetAllSubcategoryItemsChecked(CategoryArgs args)
		{
			Log.Info(LogModule.IPC, MethodInfo.GetCurrentMethod().Name + this.HostServiceRegistrationName, false);
			var response = SendRequest<DefaultResponse>(args, MethodInfo.GetCurrentMethod());

			return response;
		}


		public DefaultResponse ExcludeItemFromResult(ExcludeArgs args)
		{
			Log.Info(LogModule.IPC, MethodInfo.GetCurrentMethod().Name + this.HostServiceRegistrationName, false);
			var response = SendRequest<DefaultResponse>(args, MethodInfo.GetCurrentMethod());

			return response;
		}


		#endregion IResultItemsServiceClient Methods

		#region IResultItemsServiceEvents Methods

		/// <summary>
		/// The backing delegates are private, so only the completion handlers below invoke them. A
		/// null field means there are no subscribers.
		/// </summary>
		private ItemsQueryCategoriesFinishedEventHandler _queryCategoriesFinishedEvent;
		public event ItemsQueryCategoriesFinishedEventHandler OnQueryCategoriesFinished
		{
			add { _queryCategoriesFinishedEvent += value; }
			remove { _queryCategoriesFinishedEvent -= value; }
		}

		private ItemsQuerySubcategoryItemsFinishedEventHandler _querySubcategoryItemsFinishedEvent;
		public event ItemsQuerySubcategoryItemsFinishedEventHandler OnQuerySubcategoryItemsFinished
		{
			add { _querySubcategoryItemsFinishedEvent += value; }
			remove { _querySubcategoryItemsFinishedEvent -= value; }
		}

		private ItemsSubcategoryExportFinishedEventHandler _exportSubcategoryItemsFinishedEvent;
		public event ItemsSubcategoryExportFinishedEventHandler OnExportSubcategoryItemsFinished
		{
			add { _exportSubcategoryItemsFinishedEvent += value; }
			remove { _exportSubcategoryItemsFinishedEvent -= value; }
		}

		private ItemsSetAllSubcategoryItemsFinishedEventHandler _setSubcategoryItemsFinishedEvent;
		public event ItemsSetAllSubcategoryItemsFinishedEventHandler OnSetSubcategoryItemsFinished
		{
			add { _setSubcategoryItemsFinishedEvent += value; }
			remove { _setSubcategoryItemsFinishedEvent -= value; }
		}

		private CleanerBackendSummaryEventHandler _queryBackendDataFinishedEvent;
		public event CleanerBackendSummaryEventHandler OnQueryBackendData
		{
			add { _queryBackendDataFinishedEvent += value; }
			remove { _queryBackendDataFinishedEvent -= value; }
		}

		#endregion IResultItemsServiceEvents Methods

		/// <summary>
		/// Tells the base class which host interface these requests target.
		/// </summary>
		protected override Type HostServiceType
		{
			get { return typeof(IResultItemsServiceHost); }
		}


		private void onQueryCategoriesFinished()
		{
			// Blocks the background task on WaitForQueryResult, with 60 as its second argument,
			// and hands subscribers only the Categories part of the result.
			var result = (QueryCategoriesResponse)WaitForQueryResult(GetQueryCategories, 60);
			if (_queryCategoriesFinishedEvent != null)
			{
				_queryCategoriesFinishedEvent(this, result.Categories);
			}
		}

		private void onQuerySubcategoryItemsFinished()
		{
			// The delegate is the merging GetQuerySubcategoryItems, so each time
			// WaitForQueryResult invokes it, both the type request and the list request are sent.
			var result = (QuerySubcategoryItemsResponse)WaitForQueryResult(GetQuerySubcategoryItems, 60);

			if (_querySubcategoryItemsFinishedEvent != null)
			{
				_querySubcategoryItemsFinishedEvent(this, result);
			}
		}

		private void onQueryBackendDataFinished()
		{
			var result = (CleanerBackendSummary)WaitForQueryResult(GetBackendSummary, 60);

			if (_queryBackendDataFinishedEvent != null)
			{
				_queryBackendDataFinishedEvent(this, result);
			}
		}


		private void onExportSubcategoryItemsFinished()
		{
			// Only the Response status is read here, so the result is used as a plain
			// DefaultResponse without a cast.
			var result = WaitForQueryResult(GetStatusExportCategoryItems, 60);

			if (_exportSubcategoryItemsFinishedEvent != null)
			{
				_exportSubcategoryItemsFinishedEvent(this, result.Response);
			}
		}

		private void onSetSubcategoryItemsFinished()
		{
			var result = WaitForQueryResult(GetStatusSetCategoryItemsChecked, 60);

			if (_setSubcategoryItemsFinishedEvent != null)
			{
				_setSubcategoryItemsFinishedEvent(this, result.Response);
			}
		}
		/// <summary>
		/// Mirrors onSetSubcategoryItemsFinished and raises the event stored in the same field.
		/// </summary>
		private void onSetSetCategoryItemsChecked()
		{
			var result = WaitForQueryResult(GetStatusSetCategoryItemsChecked, 60);

			if (_setSubcategoryItemsFinishedEvent != null)
			{
				_setSubcategoryItemsFinishedEvent(this, result.Response);
			}
		}

	}
}
