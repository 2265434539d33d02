/*
 * Extends AppInformation with display, warning, sponsorship and install details, serialized under
 * the contract name apps. Whatever the base class contributes is combined with these members in
 * one payload.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Dalrotia.Acp.Resources.ConnectClient;

namespace Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes
{
    [DataContract(Name = "apps")]
    public class AppDetailInformation : AppInformation
    {
        [DataMember(Name = "marketing_text")]
        public string MarketingText { get; set; }

        [DataMember(Name = "has_marketing_card")]
        public bool HasMarketingCard { get; set; }

        /// <summary>
        /// Visible is carried as an int, while the neighbouring flags are bools, so payloads must
        /// send a number here.
        /// </summary>
        [DataMember(Name = "visible")]
        public int Visible { get; set; }

        [DataMember(Name = "state")]
        public string State { get; set; }

        [DataMember(Name = "show_warning")]
        public bool ShowWarning { get; set; }

        [DataMember(Name = "warning_info")]
        public AppWarningInfo AppWarningInfo { get; set; }

        [DataMember(Name = "is_sponsored")]
        public bool IsSponsored { get; set; }

        /// <summary>
        /// The two install members use camelCase keys, unlike the snake_case keys above, so a
        /// payload must match each key exactly.
        /// </summary>
        [DataMember(Name = "installAction")]
        public InstallActionType InstallAction { get; set; }

        [DataMember(Name = "installOptions")]
        public List<ExtensionInstallOption> InstallOption { get; set; }
    }
}
