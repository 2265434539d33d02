/*
 * Keeps the antivirus quick-action list that is substituted for the antivirus "/quickactions"
 * resource. The list holds a quick scan, an update and, while the guard is not password protected,
 * a real-time protection toggle. Each action carries a JSON payload that a client POSTs to a local
 * ACP endpoint, either to start a Windows process or to send an elevated status-change message.
 * The list is built in the constructor and rebuilt on the thread pool whenever the connector
 * raises DeviceStatusChanged after Start. Each refresh runs under a lock on the list, compares
 * installation state and a GuardInformation snapshot, and raises created, updated or deleted
 * events for what changed.
 */
using System.Linq;

namespace Dalrotia.OE.ServiceHost
{
    /// <summary>
    /// Exported as IAvQuickActionsRepository and marked as the substitute for host "antivirus",
    /// path "/quickactions", with a registration condition naming the antivirus prototype and a
    /// maximum version.
    /// </summary>
    [System.ComponentModel.Composition.Export(typeof(IAvQuickActionsRepository))]
    [Dalrotia.OE.WinCore.AcpMessageProvider.SubstituteRepository(Host = "antivirus", Path = "/quickactions")]
    [Dalrotia.OE.WinCore.AcpSubstitute.InstalledApplication.SubstituteRegistrationCondition(AppPrototype = "antivirus", MaxVersion = "15.0.28.999999")]
    public class AvQuickActionsRepository : Dalrotia.Acp.BaseResourceRepository<Dalrotia.Acp.Resources.QuickAction>, IAvQuickActionsRepository, Dalrotia.Acp.IStartStopable
    {
        /// <summary>
        /// Values for each action's Order property: quick scan first, update second, guard toggle
        /// third.
        /// </summary>
        private const int StartQuickscanOrder = 1;
        
        private const int StartUpdateOrder = 2;
        
        private const int ToggleGuardOrder = 3;
        
        /// <summary>
        /// Tags identify each action; the guard toggle takes one of two tags depending on whether
        /// it enables or disables protection.
        /// </summary>
        private const string StartQuickscanTag = "StartQuickScan";
        
        private const string StartUpdateTag = "StartUpdate";
        
        private const string EnableOnAccessTag = "enableOnAccess";
        
        private const string DisableOnAccessTag = "disableOnAccess";
        
        private readonly Dalrotia.OE.AvConnector.Interface.IAvConnector avConnector;
        
        /// <summary>
        /// Current actions as JSON API resources; the list itself is the lock object for every read
        /// and change.
        /// </summary>
        private readonly System.Collections.Generic.List<Dalrotia.Acp.Messages.JsonApi.Resource<Dalrotia.Acp.Resources.QuickAction>> quickActions = new System.Collections.Generic.List<Dalrotia.Acp.Messages.JsonApi.Resource<Dalrotia.Acp.Resources.QuickAction>>();
        
        /// <summary>
        /// Id of the guard toggle in quickActions, set when the toggle is created and cleared when
        /// password protection removes it; UpdateGuardStatus finds the toggle through it.
        /// </summary>
        private string toggleGuardQuickactionId;
        
        /// <summary>
        /// Guard snapshot taken when actions were last created or the toggle last updated;
        /// refreshes compare the live status against it.
        /// </summary>
        private GuardInformation lastKnownGuardInformation;
        
        [System.ComponentModel.Composition.ImportingConstructor]
        public AvQuickActionsRepository(Dalrotia.OE.AvConnector.Interface.IAvConnector avConnector, Dalrotia.OE.WinCore.AcpMessageProvider.IGlobalResourceProvider globalResourceProvider)
        {
            this.avConnector = avConnector;
            // Builds the initial list synchronously, so ReadAll has data before Start subscribes
            // to status changes.
            this.RefreshQuickActions();
        }
        
        /// <summary>
        /// The connector must also implement IServiceStatusProvider, since the cast throws
        /// otherwise.
        /// </summary>
        public void Start()
        {
            ((Dalrotia.OE.WinCore.Interface.IServiceStatusProvider)(this.avConnector)).DeviceStatusChanged += new System.EventHandler<System.EventArgs>(this.RefreshQuickActions);
        }
        
        /// <summary>
        /// Removing a newly created delegate works because delegates with the same target and
        /// method compare equal.
        /// </summary>
        public void Stop()
        {
            ((Dalrotia.OE.WinCore.Interface.IServiceStatusProvider)(this.avConnector)).DeviceStatusChanged -= new System.EventHandler<System.EventArgs>(this.RefreshQuickActions);
        }
        
        private void RefreshQuickActions(object sender, System.EventArgs args)
        {
            // The handler only queues the refresh, so the thread raising DeviceStatusChanged is
            // not held; queued refreshes serialize on the list lock.
            System.Threading.ThreadPool.QueueUserWorkItem((o) => {
                    this.RefreshQuickActions();
                });
        }
        
        public override System.Collections.Generic.List<Dalrotia.Acp.Messages.JsonApi.Resource<Dalrotia.Acp.Resources.QuickAction>> ReadAll(string filter)
        {
            lock (this.quickActions) {
                // Returns a copy taken under the lock, so later changes made by a refresh do not
                // affect callers.
                return this.quickActions.ToList();
            }
        }
        
        /// <summary>
        /// Runs with the list lock held. It gives the resource a fresh unique id, appends it and
        /// announces it through OnCreated with the resource's own type.
        /// </summary>
        private Dalrotia.Acp.Messages.JsonApi.Resource<Dalrotia.Acp.Resources.QuickAction> CreateQuickAction(Dalrotia.Acp.Messages.JsonApi.Resource<Dalrotia.Acp.Resources.QuickAction> resource)
        {
            resource.Id = Dalrotia.OE.WinCore.Interface.UniqueIdProvider.Get();
            this.quickActions.Add(resource);
            this.OnCreated(new Dalrotia.Acp.CreatedEventArgs<Dalrotia.Acp.Resources.QuickAction>(resource.Attributes, resource.Id, resource.Type));
            return resource;
        }
        
        private void TriggerOnUpdatedEvent(Dalrotia.Acp.Messages.JsonApi.Resource<Dalrotia.Acp.Resources.QuickAction> quickAction)
        {
            this.OnUpdated(new Dalrotia.Acp.UpdatedEventArgs<Dalrotia.Acp.Resources.QuickAction>(quickAction.Attributes, quickAction.Id, quickAction.Type));
        }
        
        private void DeleteQuickAction(string id)
        {
            // SingleOrDefault throws if two entries share the id; when none matches, nothing is
            // removed and no event is raised.
            Dalrotia.Acp.Messages.JsonApi.Resource<Dalrotia.Acp.Resources.QuickAction> r = this.quickActions.SingleOrDefault((q) => (q.Id == id));
            if (((r != null) 
                        && this.quickActions.Remove(r))) {
                // The deletion event reports the fixed type "app-actions".
                this.OnDeleted(new Dalrotia.Acp.DeletedEventArgs(r.Id, "app-actions"));
            }
        }
        
        /// <summary>
        /// Empty list with antivirus installed builds all actions. A non-empty list with antivirus
        /// gone clears them with deletion events. A non-empty list with a changed guard adjusts
        /// only the toggle. Any other combination changes nothing.
        /// </summary>
        private void RefreshQuickActions()
        {
            // Installation state is read before taking the lock.
            bool avIsInstalled = ((Dalrotia.OE.WinCore.Interface.IServiceStatusProvider)(this.avConnector)).IsInstalled();
            lock (this.quickActions) {
                if ((!this.quickActions.Any() 
                            && avIsInstalled)) {
                    this.CreateQuickActions();
                }
                else {
                    if ((this.quickActions.Any() 
                                && (avIsInstalled == false))) {
                        this.ClearQuickActions();
                    }
                    else {
                        if ((this.quickActions.Any() 
                                    && this.GuardInformationChanged())) {
                            this.UpdateGuardStatus();
                        }
                    }
                }
            }
        }
        
        private bool GuardInformationChanged()
        {
            // lastKnownGuardInformation is set here, because this runs only on a non-empty list,
            // and the list first fills through CreateQuickActions, which takes the snapshot.
            return GuardInformation.HasChanged(GuardInformation.FromServiceStatus(this.avConnector.AvServiceStatusData), this.lastKnownGuardInformation);
        }
        
        private void ClearQuickActions()
        {
            // Each action is announced as deleted before the list is emptied, giving listeners one
            // event per action.
            this.quickActions.ForEach((q) => {
                    this.OnDeleted(new Dalrotia.Acp.DeletedEventArgs(q.Id, "app-actions"));
                });
            this.quickActions.Clear();
        }
        
        private void CreateQuickActions()
        {
            // Snapshot first, because both the password check and the toggle's target state read
            // it.
            this.RefreshGuardInformation();
            if ((this.lastKnownGuardInformation.IsPasswordProtected == false)) {
                // Only the toggle's id is kept, because it is the only action later replaced or
                // removed.
                this.toggleGuardQuickactionId = this.Create(this.CreateToggleGuardQuickAction()).Id;
            }
            this.Create(this.CreateQuickscanQuickAction());
            this.Create(this.CreateStartUpdateQuickAction());
        }
        
        private void RefreshGuardInformation()
        {
            this.lastKnownGuardInformation = GuardInformation.FromServiceStatus(this.avConnector.AvServiceStatusData);
        }
        
        private Dalrotia.Acp.Resources.QuickAction CreateStartUpdateQuickAction()
        {
            // The update action runs avcenter.exe from the install location with the argument
            // STARTUPDATE.
            string updaterPath = System.IO.Path.Combine(((Dalrotia.OE.WinCore.Interface.IServiceStatusProvider)(this.avConnector)).GetInstallLocation(), "avcenter.exe");
            string arguments = "STARTUPDATE";
            return this.CreateStartWindowsProcessQuickAction(Dalrotia.OE.ServiceHost.Properties.ResourcesEvreBexServiceHost.StartUpdate, StartUpdateTag, StartUpdateOrder, updaterPath, arguments);
        }
        
        private Dalrotia.Acp.Resources.QuickAction CreateQuickscanQuickAction()
        {
            string quickscanPath = System.IO.Path.Combine(((Dalrotia.OE.WinCore.Interface.IServiceStatusProvider)(this.avConnector)).GetInstallLocation(), "avscan.exe");
            string avpFile = System.IO.Path.Combine(((Dalrotia.OE.WinCore.Interface.IServiceStatusProvider)(this.avConnector)).GetInstallLocation(), "quicksysscan.avp");
            // The config path is quoted so an install location containing spaces stays a single
            // argument, giving /CFG="<install>\quicksysscan.avp" /GUIMODE=1.
            string args = string.Format("/CFG=\"{0}\" /GUIMODE=1", avpFile);
            return this.CreateStartWindowsProcessQuickAction(Dalrotia.OE.ServiceHost.Properties.ResourcesEvreBexServiceHost.QuickScan, StartQuickscanTag, StartQuickscanOrder, quickscanPath, args);
        }
        
        private Dalrotia.Acp.Resources.QuickAction CreateToggleGuardQuickAction()
        {
            // The target is the opposite of the snapshot. Enabled becomes Warn, labelling the
            // action as disabling protection; any other status, Unknown included, becomes Enabled,
            // labelling it as enabling.
            Dalrotia.OE.AvConnector.Interface.AvModuleStatus guardStatus = ((this.lastKnownGuardInformation.Status == Dalrotia.OE.AvConnector.Interface.AvModuleStatus.Enabled) 
                        ? Dalrotia.OE.AvConnector.Interface.AvModuleStatus.Warn
                        : Dalrotia.OE.AvConnector.Interface.AvModuleStatus.Enabled);
            string startWindowsProcessRequestUri = "AV.SERVICE.SETSTATUS";
            ServiceStack.Text.JsonObject args = new ServiceStack.Text.JsonObject();
            // The target status is sent as its numeric enum value in text, under the key "guard".
            args.Add("guard", ((int)(guardStatus)).ToString());
            // The request is wrapped as an elevated message; a client performs the toggle by
            // POSTing this payload to the elevated_messages endpoint.
            Dalrotia.OE.WinCore.ElevatedMessage request = new Dalrotia.OE.WinCore.ElevatedMessage(Dalrotia.OE.WinCore.Interface.Message.CreateRequest<ServiceStack.Text.JsonObject>(startWindowsProcessRequestUri, args));
            Dalrotia.Acp.Messages.JsonApi.SingleResourceDocument<Dalrotia.OE.WinCore.ElevatedMessage> resource = new Dalrotia.Acp.Messages.JsonApi.SingleResourceDocument<Dalrotia.OE.WinCore.ElevatedMessage>();
            resource.Data = new Dalrotia.Acp.Messages.JsonApi.Resource<Dalrotia.OE.WinCore.ElevatedMessage>();
            resource.Data.Type = Dalrotia.Acp.Extensions.ObjectExtensions.GetAcpTypeName(request);
            resource.Data.Attributes = request;
            return new Dalrotia.Acp.Resources.QuickAction() {
                    Text = ((guardStatus == Dalrotia.OE.AvConnector.Interface.AvModuleStatus.Enabled) 
                            ? Dalrotia.OE.ServiceHost.Properties.ResourcesEvreBexServiceHost.EnableRealTimeProtection
                            : Dalrotia.OE.ServiceHost.Properties.ResourcesEvreBexServiceHost.DisableRealTimeProtection),
                    Tag = ((guardStatus == Dalrotia.OE.AvConnector.Interface.AvModuleStatus.Enabled) 
                            ? EnableOnAccessTag
                            : DisableOnAccessTag),
                    Order = ToggleGuardOrder,
                    Enabled = true,
                    ActionVerb = "POST",
                    ActionUri = "acp://localhost/elevated_messages",
                    ActionPayload = Dalrotia.OE.WinCore.Extensions.ObjectExtensions.ToJsonObject(resource)};
        }
        
        /// <summary>
        /// Shared builder for process-starting actions: it wraps the file path and arguments in a
        /// WindowsProcess resource document and serializes it as the payload POSTed to
        /// windows-processes.
        /// </summary>
        private Dalrotia.Acp.Resources.QuickAction CreateStartWindowsProcessQuickAction(string text, string tag, int order, string path, string arguments)
        {
            Dalrotia.OE.WinCore.Interface.WindowsProcess process = new Dalrotia.OE.WinCore.Interface.WindowsProcess();
            process.FilePath = path;
            process.Arguments = arguments;
            Dalrotia.Acp.Messages.JsonApi.SingleResourceDocument<Dalrotia.OE.WinCore.Interface.WindowsProcess> resource = new Dalrotia.Acp.Messages.JsonApi.SingleResourceDocument<Dalrotia.OE.WinCore.Interface.WindowsProcess>();
            resource.Data = new Dalrotia.Acp.Messages.JsonApi.Resource<Dalrotia.OE.WinCore.Interface.WindowsProcess>();
            resource.Data.Type = Dalrotia.Acp.Extensions.ObjectExtensions.GetAcpTypeName(process);
            resource.Data.Attributes = process;
            return new Dalrotia.Acp.Resources.QuickAction() {
                    Text = text,
                    Tag = tag,
                    Order = order,
                    Enabled = true,
                    ActionVerb = "POST",
                    ActionUri = "acp://localhost/windows-processes",
                    ActionPayload = Dalrotia.OE.WinCore.Extensions.ObjectExtensions.ToJsonObject(resource)};
        }
        
        /// <summary>
        /// Wraps the attributes in a resource typed by their ACP type name; the id is assigned
        /// afterwards in CreateQuickAction.
        /// </summary>
        private Dalrotia.Acp.Messages.JsonApi.Resource<Dalrotia.Acp.Resources.QuickAction> Create(Dalrotia.Acp.Resources.QuickAction quickAction)
        {
            Dalrotia.Acp.Messages.JsonApi.Resource<Dalrotia.Acp.Resources.QuickAction> quickActionToCreate = new Dalrotia.Acp.Messages.JsonApi.Resource<Dalrotia.Acp.Resources.QuickAction>();
            quickActionToCreate.Type = Dalrotia.Acp.Extensions.ObjectExtensions.GetAcpTypeName(quickAction);
            quickActionToCreate.Attributes = quickAction;
            return this.CreateQuickAction(quickActionToCreate);
        }
        
        private void UpdateGuardStatus()
        {
            // Runs under the list lock after a guard change; the snapshot is refreshed first so
            // later refreshes compare against this state.
            this.RefreshGuardInformation();
            Dalrotia.Acp.Messages.JsonApi.Resource<Dalrotia.Acp.Resources.QuickAction> toggleGuard = this.GetToggleGuardQuickAction();
            if ((toggleGuard != null)) {
                // A protected guard gets no toggle, so it is removed and its id cleared; a later
                // unprotect recreates it through the check below.
                if ((this.lastKnownGuardInformation.IsPasswordProtected == true)) {
                    this.DeleteQuickAction(toggleGuard.Id);
                    this.toggleGuardQuickactionId = null;
                }
                else {
                    // Otherwise the existing resource keeps its id and gets rebuilt attributes;
                    // after the guard goes from Enabled to Warn, for example, the action switches
                    // to enabling protection.
                    toggleGuard.Attributes = this.CreateToggleGuardQuickAction();
                    this.TriggerOnUpdatedEvent(toggleGuard);
                }
            }
            // toggleGuard still holds the value found before any deletion, so a toggle just
            // removed is not recreated here.
            if (((toggleGuard == null) 
                        && (this.lastKnownGuardInformation.IsPasswordProtected == false))) {
                this.toggleGuardQuickactionId = this.Create(this.CreateToggleGuardQuickAction()).Id;
            }
        }
        
        private Dalrotia.Acp.Messages.JsonApi.Resource<Dalrotia.Acp.Resources.QuickAction> GetToggleGuardQuickAction()
        {
            // Taking the lock again is allowed because Monitor locks are reentrant, and
            // RefreshQuickActions already holds it on this thread.
            lock (this.quickActions) {
                return this.quickActions.SingleOrDefault((q) => (q.Id == this.toggleGuardQuickactionId));
            }
        }
        
        /// <summary>
        /// Snapshot of guard status and password protection with private setters and constructor,
        /// so only FromServiceStatus builds one.
        /// </summary>
        private class GuardInformation
        {
            
            public Dalrotia.OE.AvConnector.Interface.AvModuleStatus Status
            {
                get;
                private set;
            }
            
            public bool IsPasswordProtected
            {
                get;
                private set;
            }
            
            private GuardInformation()
            {
            }
            
            public static GuardInformation FromServiceStatus(Dalrotia.OE.WinCore.ServiceStatus<Dalrotia.OE.AvConnector.Interface.AvStatusData> serviceStatus)
            {
                return new GuardInformation() {
                        Status = GuardInformation.ExtractStatus(serviceStatus),
                        IsPasswordProtected = GuardInformation.ExtractIsPasswordProtected(serviceStatus)};
            }
            
            /// <summary>
            /// True when either field differs; swapping the two arguments gives the same result.
            /// </summary>
            public static bool HasChanged(GuardInformation old, GuardInformation @new)
            {
                return ((old.IsPasswordProtected != @new.IsPasswordProtected) 
                            || (old.Status != @new.Status));
            }
            
            private static bool ExtractIsPasswordProtected(Dalrotia.OE.WinCore.ServiceStatus<Dalrotia.OE.AvConnector.Interface.AvStatusData> serviceStatus)
            {
                // A missing status or config counts as not protected, which keeps the toggle
                // offered.
                if ((serviceStatus == null)) {
                    return false;
                }
                if ((serviceStatus.Status.ConfigData == null)) {
                    return false;
                }
                return serviceStatus.Status.ConfigData.GuardPasswordProtected;
            }
            
            private static Dalrotia.OE.AvConnector.Interface.AvModuleStatus ExtractStatus(Dalrotia.OE.WinCore.ServiceStatus<Dalrotia.OE.AvConnector.Interface.AvStatusData> serviceStatus)
            {
                // A missing status or services block gives Unknown; otherwise GuardStatus is cast
                // directly to AvModuleStatus.
                if ((serviceStatus == null)) {
                    return Dalrotia.OE.AvConnector.Interface.AvModuleStatus.Unknown;
                }
                if ((serviceStatus.Status.Services == null)) {
                    return Dalrotia.OE.AvConnector.Interface.AvModuleStatus.Unknown;
                }
                return ((Dalrotia.OE.AvConnector.Interface.AvModuleStatus)(serviceStatus.Status.Services.GuardStatus));
            }
        }
    }
}
