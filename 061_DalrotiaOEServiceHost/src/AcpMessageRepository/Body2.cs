/*
 * Serves ACP read requests for services whose licenses are about to expire. It is registered as
 * the "launcher" host's "/expiring-licenses" resource. ReadAll parses the filter and validates it
 * through CheckFilter, which requires a user SID and, if days_left is given, an integer. It then
 * loads that user's service models and, when days_left is present, keeps only those expiring
 * within that many days. Each remaining model becomes an ExpiredLicenseInformation wrapped as a
 * JSON API resource of type "licenses", and an empty list is returned when no model qualifies.
 */
using Dalrotia.Acp.Resources.ConnectClient;
using System.Linq;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    /// <summary>
    /// Extends the shared license record with the remaining days, serialized under the JSON name
    /// "days_left" and held as text filled from the renewal logic's day count.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute]
    public class ExpiredLicenseInformation : LicenseInformation
    {
        [System.Runtime.Serialization.DataMemberAttribute(Name = "days_left")]
        public string DaysLeft
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Exported through MEF as the repository for ExpiredLicenseInformation; the importing
    /// constructor supplies the model storage, the renewal day calculation and the icon path
    /// helper.
    /// </summary>
    [System.ComponentModel.Composition.Export(typeof(Dalrotia.Acp.IResourceRepository<ExpiredLicenseInformation>))]
    public class ExpiringLicensesRepository : Dalrotia.Acp.BaseResourceRepository<ExpiredLicenseInformation>
    {
        private readonly Dalrotia.OE.WinCore.AcpMessageProvider.IGlobalResourceProvider globalResourceProvider;
        
        private readonly Dalrotia.OE.WinCore.Interface.IServiceModelListStorage serviceModelListStorage;
        
        private readonly IRenewalLogic renewalLogic;
        
        private readonly Dalrotia.OE.WinCore.Utility.IAppImageHelper appImageHelper;
        
        [System.ComponentModel.Composition.ImportingConstructor]
        public ExpiringLicensesRepository(Dalrotia.OE.WinCore.AcpMessageProvider.IGlobalResourceProvider globalResourceProvider, Dalrotia.OE.WinCore.Interface.IServiceModelListStorage serviceModelListStorage, IRenewalLogic renewalLogic, Dalrotia.OE.WinCore.Utility.IAppImageHelper appImageHelper)
        {
            this.globalResourceProvider = globalResourceProvider;
            this.serviceModelListStorage = serviceModelListStorage;
            this.renewalLogic = renewalLogic;
            this.appImageHelper = appImageHelper;
            // Registration comes after every field is assigned, so the repository handed to the
            // global provider is already complete.
            this.RegisterResourceRepository();
        }
        
        private void RegisterResourceRepository()
        {
            Dalrotia.Acp.ResourceLocation resourceLocation = new Dalrotia.Acp.ResourceLocation();
            resourceLocation.Host = "launcher";
            resourceLocation.Path = "/expiring-licenses";
            this.globalResourceProvider.RegisterResourceRepository<ExpiredLicenseInformation>(this, resourceLocation);
        }
        
        public override System.Collections.Generic.List<Dalrotia.Acp.Messages.JsonApi.Resource<ExpiredLicenseInformation>> ReadAll(string filter)
        {
            // The raw filter is parsed once into name/value parameters, and that one list feeds
            // both the validation and the two lookups below.
            System.Collections.Generic.List<Dalrotia.Acp.AcpRequestParameter> acpFilter = Dalrotia.Acp.AcpRequestParameterParser.Parse(filter);
            // Must run before the lookups. It throws a BadRequest read exception when "usersid" is
            // missing or "days_left" is not an integer, which is what lets GetModels parse
            // days_left without checking.
            this.CheckFilter(filter, acpFilter);
            string userSid = this.GetFilterParameter(acpFilter, "usersid");
            // Yields an empty string when the filter has no days_left, which GetModels treats as
            // no day limit.
            string daysLeft = this.GetFilterParameter(acpFilter, "days_left");
            System.Collections.Generic.List<Dalrotia.OE.WinCore.Interface.ServiceModel> expiringModels = this.GetModels(userSid, daysLeft);
            if ((expiringModels.Any() == false)) {
                return new System.Collections.Generic.List<Dalrotia.Acp.Messages.JsonApi.Resource<ExpiredLicenseInformation>>();
            }
            System.Collections.Generic.List<ExpiredLicenseInformation> infos = this.GetLicensesInformation(expiringModels);
            return this.CreateResourceList(infos);
        }
        
        /// <summary>
        /// Returns the value of the first parameter whose property equals filterName exactly
        /// (ordinal, case-sensitive), or string.Empty when none does; later duplicates are ignored.
        /// </summary>
        private string GetFilterParameter(System.Collections.Generic.List<Dalrotia.Acp.AcpRequestParameter> filterParameter, string filterName)
        {
            string user = string.Empty;
            if (filterParameter.Any((f) => f.Property.Equals(filterName))) {
                user = filterParameter.First((f) => f.Property.Equals(filterName)).Value;
            }
            return user;
        }
        
        private System.Collections.Generic.List<Dalrotia.OE.WinCore.Interface.ServiceModel> GetModels(string userSid, string daysLeft)
        {
            Dalrotia.OE.WinCore.Interface.ServiceModelDictionary models = this.serviceModelListStorage.GetServiceModelDictionary(userSid);
            if (string.IsNullOrEmpty(daysLeft)) {
                return models.Values.ToList();
            }
            // Keeps models whose remaining time, in fractional days against UTC now, lies strictly
            // between 0 and daysLeft. With days_left=30, an expiration 10.5 days away is kept,
            // while one 30.2 days away, exactly 30.0 away or already past is dropped.
            return models.Values.ToList().FindAll((m) => (((m.LicenseExpirationDate - System.DateTime.UtcNow).TotalDays < int.Parse(daysLeft)) 
                            && ((m.LicenseExpirationDate - System.DateTime.UtcNow).TotalDays > 0)));
        }
        
        private System.Collections.Generic.List<Dalrotia.Acp.Messages.JsonApi.Resource<ExpiredLicenseInformation>> CreateResourceList(System.Collections.Generic.List<ExpiredLicenseInformation> licenseInformations)
        {
            return licenseInformations.Select((licenseInformation) => {
                        Dalrotia.Acp.Messages.JsonApi.Resource<ExpiredLicenseInformation> license = new Dalrotia.Acp.Messages.JsonApi.Resource<ExpiredLicenseInformation>();
                        // The resource id is the service identifier, so each entry can be matched
                        // to its service.
                        license.Id = licenseInformation.ServiceId;
                        license.Type = "licenses";
                        license.Attributes = licenseInformation;
                        return license;
                    }).ToList();
        }
        
        private System.Collections.Generic.List<ExpiredLicenseInformation> GetLicensesInformation(System.Collections.Generic.List<Dalrotia.OE.WinCore.Interface.ServiceModel> expiringModels)
        {
            System.Collections.Generic.List<ExpiredLicenseInformation> licenseInformations = new System.Collections.Generic.List<ExpiredLicenseInformation>();
            expiringModels.ForEach((model) => {
                    ExpiredLicenseInformation licenseInformation = new ExpiredLicenseInformation();
                    licenseInformation.ServiceId = model.ServiceIdentifier;
                    // A pending bundle name, when set, replaces the service name as the displayed
                    // name.
                    licenseInformation.ServiceName = (string.IsNullOrEmpty(model.ExpiringBundleName) 
                                ? model.ServiceName
                                : model.ExpiringBundleName);
                    // Models without an icon get the helper's placeholder path instead of a
                    // resolved icon file.
                    licenseInformation.Icon = ((model.Icon == null) 
                                ? Dalrotia.OE.WinCore.Utility.AppImageHelper.IconPlaceHolderPath
                                : this.appImageHelper.GetServiceIconPath(model.Icon.Name));
                    // The day count shown is computed by the renewal logic from the expiration
                    // date and stored as text.
                    licenseInformation.DaysLeft = this.renewalLogic.GetDaysLeft(model.LicenseExpirationDate).ToString();
                    licenseInformation.BundleId = model.ExpiringBundleId;
                    licenseInformations.Add(licenseInformation);
                });
            return licenseInformations;
        }
        
        private void CheckFilter(string filter, System.Collections.Generic.List<Dalrotia.Acp.AcpRequestParameter> filterParameter)
        {
            if ((filterParameter.Any((f) => f.Property.Equals("usersid")) == false)) {
                this.ThrowReadException(filter, "filter should look like: usersid =< userid >.");
            }
            if (filterParameter.Any((f) => f.Property.Equals("days_left"))) {
                int outInt;
                if ((int.TryParse(filterParameter.First((f) => f.Property.Equals("days_left")).Value, out outInt) == false)) {
                    this.ThrowReadException(filter, "days_left is not a valid integer value.");
                }
            }
        }
        
        private void ThrowReadException(string filter, string errroMessage)
        {
            // Always throws, so a failed check never returns to ReadAll; the error carries HTTP
            // 400, a fixed title and a detail naming the offending filter and the reason.
            throw new Dalrotia.Acp.ResourceReadException(System.Net.HttpStatusCode.BadRequest, new Dalrotia.Acp.Messages.JsonApi.Error[] {
                        new Dalrotia.Acp.Messages.JsonApi.Error() {
                            Title = "Filter has wrong format",
                            Detail = string.Format("Wrong filter: {0}, {1}", filter, errroMessage)}});
        }
    }
}
