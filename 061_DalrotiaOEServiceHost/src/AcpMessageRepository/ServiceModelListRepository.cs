/*
 * Serves each user's app list to the "launcher" host at "/apps" and pushes a fresh list whenever
 * the backing storage reports a change. The constructor subscribes to the storage events and
 * registers the repository with the global resource provider, so it is live as soon as composition
 * creates it. Reads parse a "usersid=<sid>" filter. Reads and notifications both go through
 * GetMessageData, which filters the user's service models by visibility and maps each one to an
 * AppInformation. Every storage event ends in DispatchActualServiceModelList, which posts the
 * whole current collection rather than just what changed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using Dalrotia.Acp;
using Dalrotia.Acp.Messages;
using Dalrotia.OE.WinCore.AcpMessageProvider;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
	[Export(typeof(IResourceRepository<AppInformation>))]
	public class ServiceModelListRepository : BaseResourceRepository<AppInformation>
	{
		private readonly IGlobalResourceProvider globalResourceProvider;
		private readonly IServiceModelListStorage serviceModelListStorage;
		private readonly ISessionManager sessionManager;
		private readonly IAppImageHelper appImageHelper;
		private readonly IAcpMessageBroker acpMessageBroker;

		[ImportingConstructor]
		public ServiceModelListRepository(
			IGlobalResourceProvider globalResourceProvider,
			IServiceModelListStorage serviceModelListStorage,
			ISessionManager sessionManager,
			IAppImageHelper appImageHelper,
			IAcpMessageBroker acpMessageBroker)
		{
			this.globalResourceProvider = globalResourceProvider;
			this.serviceModelListStorage = serviceModelListStorage;
			this.sessionManager = sessionManager;
			this.appImageHelper = appImageHelper;
			this.acpMessageBroker = acpMessageBroker;


			// The updated event uses the same args type as the created event, which is why
			// ServiceModelChanged takes ServiceModelCreatedEventArgs.
			serviceModelListStorage.ServiceModelCreated += ServiceModelCreated;
			serviceModelListStorage.ServiceModelRemoved += ServiceModelRemoved;
			serviceModelListStorage.ServiceModelUpdated += ServiceModelChanged;
			serviceModelListStorage.ServiceModelDictionaryChanged += ServiceModelDictionaryChanged;

			RegisterResourceRepository();
		}

		public override List<AcpMessageData<AppInformation>> ReadAll(string filter)
		{
			var userSid = GetUserSidFromFilter(filter);
			return GetMessageData(userSid);
		}

		private string GetUserSidFromFilter(string filter)
		{
			// For example, "usersid=S-1-5-21" splits into two parts and returns "S-1-5-21". A sid
			// that contains '=' produces more than two parts and is rejected, and the "usersid"
			// key must match case-sensitively. A null filter throws before this check runs.
			var splitFilter = filter.Split('=');
			if (splitFilter.Length != 2 || !splitFilter[0].Equals("usersid"))
			{
				throw new ResourceReadException(
					HttpStatusCode.BadRequest,
					new[]
					{
						new Error
						{
							Title = "Filter has wrong format",
							Detail = string.Format("Wrong filter: {0}, filter should look like: usersid=<userid>.", filter)
						}
					});
			}

			return splitFilter[1];
		}

		private List<AcpMessageData<AppInformation>> GetMessageData(string userSid)
		{
			var serviceModelDictionary = serviceModelListStorage.GetServiceModelDictionary(userSid);

			var messageData = serviceModelDictionary
				.Where(kv => kv.Value.Visible == 1 || (kv.Value.Visible == 2 && kv.Value.CurrentStatus == ServiceModel.Status.UpAndRunning))
				.Select(keyValue => new AcpMessageData<AppInformation>
				{
					Id = keyValue.Key,
					Type = "appInfo",
					Attributes = CreateAppInformation(keyValue.Value)
				})
				.ToList();

			return messageData;
		}

		private void RegisterResourceRepository()
		{
			globalResourceProvider.RegisterResourceRepository(this, new ResourceLocation
			{
				Host = "launcher",
				Path = "/apps"
			});
		}

		private void ServiceModelChanged(object sender, ServiceModelCreatedEventArgs e)
		{
			DispatchActualServiceModelList(e.UserSid);
		}

		private void ServiceModelRemoved(object sender, ServiceModelRemovedEventArgs e)
		{
			DispatchActualServiceModelList(e.UserSid);
		}

		private void ServiceModelCreated(object sender, ServiceModelCreatedEventArgs e)
		{
			// The handler is attached once for each created model, and only CurrentStatus changes
			// make it re-send the full list for the user that created the model. Other property
			// changes are ignored.
			e.ServiceModel.PropertyChanged += (o, args) =>
			{
				if (args.PropertyName.ToLower().Equals("currentstatus", StringComparison.InvariantCultureIgnoreCase))
				{
					DispatchActualServiceModelList(e.UserSid);
				}
			};

			DispatchActualServiceModelList(e.UserSid);
		}

		private void ServiceModelDictionaryChanged(object sender, EventArgs eventArgs)
		{
			// This event carries no user, so the active session's user is the one whose list is
			// sent.
			DispatchActualServiceModelList(sessionManager.GetActiveSession().UserSid);
		}

		private void DispatchActualServiceModelList(string userSid)
		{
			var payload = new AcpCollectionMessagePayload<AppInformation>
			{
				Data = GetMessageData(userSid)
			};

			// The path puts the sid in the same usersid query form that ReadAll accepts as a
			// filter.
			var notification = Notification.CreateCollection(
					"POST",
					"/apps?usersid=" + userSid,
					"launcher",
					payload);

			acpMessageBroker.DispatchNotification(notification);
		}

		private AppInformation CreateAppInformation(ServiceModel serviceModel)
		{
			// State comes from the current status through ServiceStateProvider, and the active and
			// inactive icon paths are both built from the same icon name.
			return new AppInformation
			{
				Order = serviceModel.Order,
				DisplayText = serviceModel.ServiceName,
				State = ServiceStateProvider.GetState(serviceModel.CurrentStatus),
				Icon = new AppIconData
				{
					Active = appImageHelper.GetServiceIconPath(serviceModel.Icon.Name),
					Inactive = appImageHelper.GetInactiveServiceIconPath(serviceModel.Icon.Name)
				}
			};
		}
	}

	/// <summary>
	/// The DataMember names set the serialized keys, independent of the C# property names.
	/// </summary>
	[DataContract]
	public class AppInformation
	{
		[DataMember(Name = "display_text")]
		public string DisplayText { get; set; }

		[DataMember(Name = "icon")]
		public AppIconData Icon { get; set; }

		[DataMember(Name = "state")]
		public string State { get; set; }

		[DataMember(Name = "order")]
		public int Order { get; set; }
	}

	[DataContract]
	public class AppIconData
	{
		[DataMember(Name = "active")]
		public string Active { get; set; }

		[DataMember(Name = "inactive")]
		public string Inactive { get; set; }
	}

	[DataContract]
	public class ExecutionInformation
	{
		[DataMember(Name = "uri")]
		public string Uri { get; set; }
	}

	[DataContract]
	public class DownloadInfo
	{
		[DataMember(Name = "progress")]
		public int Progress { get; set; }
	}

	/// <summary>
	/// DownloadInfo is nested under the "download_info" key.
	/// </summary>
	[DataContract]
	public class DeploymentInfo
	{
		[DataMember(Name = "serviceidentifier")]
		public string ServiceIdentifier { get; set; }

		[DataMember(Name = "state")]
		public string State { get; set; }

		[DataMember(Name = "download_info")]
		public DownloadInfo DownloadInfo { get; set; }
	}
}
