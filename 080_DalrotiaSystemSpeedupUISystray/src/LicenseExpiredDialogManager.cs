/*
 * Builds a license popup from the license state and from two junk sizes fetched through
 * ServiceCommunicator. CreateDialog returns null when the license cannot be read. In normal mode
 * it also returns null when both the found and cleaned sizes are zero. A nonzero PopupTest setting
 * sends canned licenses and sizes through SetupTestDialog instead, and then resets the setting to
 * "0". SetupDialog fills the view model's warning, description, size and button text. The Closed
 * handler opens the buy URL when the action button was pressed and then calls ReleaseDialog.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.SystemSpeedup.UI.Styles.Standard;
using Dalrotia.SystemSpeedup.UI.ViewModels;
using Dalrotia.SystemSpeedup.UI.ViewModels.Utilities;
using Dalrotia.SystemSpeedup.UI.Views;
using Microsoft.Practices.Unity;
using System;
using System.Globalization;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Interface;
using Dalrotia.SystemSpeedup.Core.Common.Library;


namespace Dalrotia.SystemSpeedup.UI.Systray
{
    internal class LicenseExpiredDialogManager : DialogManager
    {
        /// <summary>
        /// 104857600 is 100 × 1024 × 1024 bytes. A cleaned size above this threshold selects the
        /// cleaned wording.
        /// </summary>
        private const long MinCleanedSize = 104857600; // size in bytes
        /// <summary>
        /// Set by SetupDialog, so it holds the real license or the last test license given to it.
        /// </summary>
        private LicenseResponse _license;

        public LicenseExpiredDialogManager(IUnityContainer container) : base(container)
        {
            Type = PopupDialogType.LicenseExpired;
        }

        #region DialogManager implementation
        public override void Initialize()
        {
        }

        public override void Uninitialize()
        {
        }

        public override PopupDialog CreateDialog()
        {
            //get license info
            LicenseResponse license = null;

            // A failed license read produces no popup.
            if (!ReadLicenseInfo(ref license))
            {
                return null;
            }

            //check if we need to show dialog. if not, return null;
            var expirationTimeSpan = license.Expiration - DateTime.Now;
            // Ceiling rounds partial days upward. For example, 2.3 days left shows as 3, and a
            // license that expired 1.5 days ago gives -1.5, which becomes -1.
            double daysLeft = Math.Ceiling(expirationTimeSpan.TotalDays);

            // get junk info
            var serviceCommunicator = _container.Resolve<ServiceCommunicator>();
            // The size from the call with false is taken as junk found. The size from the call
            // with true is taken as junk cleaned.
            var junkStatusResponse = serviceCommunicator.GetJunkStatus(false);
            long junkFoundSize = junkStatusResponse.Size;
            junkStatusResponse = _container.Resolve<ServiceCommunicator>().GetJunkStatus(true);
            long junkCleanedSize = junkStatusResponse.Size;


            //create dialog object
            _container.RegisterType<object, LicenseExpiredWindowViewModel>(typeof(LicenseExpiredWindowViewModel).Name, new ContainerControlledLifetimeManager());
            _container.RegisterType<IShow, PopupDialog>(Type.ToString(), new ContainerControlledLifetimeManager(), new InjectionConstructor(Type));

            PopupDialog dialog = _container.Resolve<PopupDialog>(Type.ToString());

            // The PopupTest setting defaults to 0, which selects the real data path.
            int testView = Utils.ReadSetting(_container, SettingsSections.General, "PopupTest", 0);
            if (0 == testView)
            {
                // With no junk found and none cleaned there is nothing to report, so no popup is
                // built.
                if (0 == junkFoundSize && 0 == junkCleanedSize) return null;
                SetupDialog(license, daysLeft, junkFoundSize, junkCleanedSize);
            }
            else
            {
                SetupTestDialog(testView);
                // Writing "0" back means the canned view is shown once, and later calls take the
                // real path.
                Utils.WriteRegistryValue(_container, SettingsSections.General, "PopupTest", "0");
            }

            dialog.Container = _container; //init when container is ready only
            dialog.Closed += (sender, args) =>
            {
                // This resolves the same container-controlled view model instance that SetupDialog
                // filled.
                var vmLicenseExpired = _container.Resolve<LicenseExpiredWindowViewModel>(typeof(LicenseExpiredWindowViewModel).Name);
                if (vmLicenseExpired.ActionButtonIsPressed)
                {
                    _container.Resolve<ServiceCommunicator>().OpenBuyUrl();
                }
                ReleaseDialog();
            };


            return dialog;
        }
#endregion

        bool ReadLicenseInfo(ref LicenseResponse license)
        {            
            var serviceCommunicator = _container.Resolve<ServiceCommunicator>();
            LicenseResponse licenseResponse = serviceCommunicator.GetLicense();
            // Only NoServer and FileNotFound count as failure. Any other response is handed back
            // as the license.
            if(licenseResponse.Response == EResponse.NoServer || licenseResponse.Response == EResponse.FileNotFound)
                return false;

            license = licenseResponse;
            return true;
        }

        string SizeToStr(long size, bool boldNumber = false)
        {
            string res = (string)new FileSizeConverter().Convert(size, null, null, CultureInfo.InvariantCulture);
            if (boldNumber)
            {
                // The text is split at its last space, so the number is bolded and the unit is
                // kept. For example, "941 MB" becomes "<Bold>941</Bold> MB". With no space, pos is
                // -1 and the text is left plain.
                int pos = res.LastIndexOf(" ", StringComparison.InvariantCultureIgnoreCase);
                if (pos > 0 && pos < res.Length )
                {
                    res = string.Format("<Bold>{0}</Bold> {1}", res.Substring(0, pos), res.Substring(pos + 1));
                }
            }
            return res;
        }

        void SetupDialog(LicenseResponse license, double daysLeft, long junkFoundSize, long junkCleanedSize)
        {
            _license = license;
            var vmLicenseExpired = _container.Resolve<LicenseExpiredWindowViewModel>(typeof(LicenseExpiredWindowViewModel).Name);
            // An expired paid or a valid free license shows the fixed expired text. Otherwise the
            // days-left count is formatted in, and any literal \n sequences become CRLF line
            // breaks.
            vmLicenseExpired.WarningText  = License.ExpiredPaid(_license) || License.ValidFree(_license) ?   
                Localization.LicenseExpired :
                string.Format(Localization.LicenseExpiresIn, daysLeft).Replace(@"\n", "\r\n");

  
            // The cleaned wording is chosen when more than 100 MiB was cleaned, or when more was
            // cleaned than found. For example, test case 4 (536 MiB cleaned) takes this branch.
            // Test case 2 (50 of 1503 MiB) falls to the found branch.
            if (MinCleanedSize < junkCleanedSize || junkCleanedSize > junkFoundSize)
            {
                vmLicenseExpired.Cleaned = true;
                vmLicenseExpired.Description = string.Format(Localization.LicenseJunkCleaned, SizeToStr(junkCleanedSize, false));
                vmLicenseExpired.IssuesSize = SizeToStr(junkCleanedSize, true);
            }
            else
            {
                vmLicenseExpired.Cleaned = false;
                // Zero cleaned selects the unused wording, as in test case 1. Any smaller nonzero
                // cleaned size selects the plain found wording.
                if (0 == junkCleanedSize)
                {
                    vmLicenseExpired.Description = string.Format(Localization.LicenseJunkFoundUnused, SizeToStr(junkFoundSize, false));
                }
                else
                {
                    vmLicenseExpired.Description = string.Format(Localization.LicenseJunkFound, SizeToStr(junkFoundSize, false));
                }
                vmLicenseExpired.IssuesSize = SizeToStr(junkFoundSize, true);
            }

            // Expired paid and valid paid licenses both get the renew text. Every other license
            // gets the buy text.
            if (License.ExpiredPaid(_license))
            {
                vmLicenseExpired.ActionButtonText = Localization.RenewNow;
            }
            else if (License.ValidPaid(_license))
            {
                vmLicenseExpired.ActionButtonText = Localization.RenewNow;
            }
            else // free or expired-free
            {
                vmLicenseExpired.ActionButtonText = Localization.BuyLicense;
            }
        }

        /// <summary>
        /// Each value from 1 to 7 builds a license and sizes in MiB that steer SetupDialog into one
        /// of its wording branches. Case 1 leaves Expiration at its default value.
        /// </summary>
        void SetupTestDialog(int testView)
        {
            // for test purposes
            LicenseResponse license = new LicenseResponse();
            switch (testView)
            {
                case 1:  // free expired
                    license.Product = LicenseProduct.Free;
                    license.Available = false;
                    SetupDialog(license, -75, 941L * 1024 * 1024, 0);
                    break;
                case 2:  // free expired & has cleaned
                    license.Product = LicenseProduct.Free;
                    license.Available = false;
                    license.Expiration = DateTime.MaxValue;
                    SetupDialog(license, -75, 1503L * 1024 * 1024, 50L * 1024 * 1024);
                    break;
                case 3:  // paid
                    license.Product = LicenseProduct.StandardPaid;
                    license.Available = true;
                    license.Expiration = DateTime.MaxValue;
                    SetupDialog(license, 5, 300L * 1024 * 1024, 0);
                    break;
                case 4:  // paid & has cleaned
                    license.Product = LicenseProduct.StandardPaid;
                    license.Available = true;
                    license.Expiration = DateTime.MaxValue;
                    SetupDialog(license, 5, 300L * 1024 * 1024, 536L * 1024 * 1024 + 0);
                    break;
                case 5:  // paid expired
                    license.Product = LicenseProduct.StandardPaid;
                    license.Available = true;
                    license.Expiration = DateTime.Now.AddDays(-1);
                    SetupDialog(license, -1, 941L * 1024 * 1024, 0);
                    break;
                case 6:  // paid expired & cleaned
                    license.Product = LicenseProduct.StandardPaid;
                    license.Available = true;
                    license.Expiration = DateTime.Now.AddDays(-1);
                    SetupDialog(license, -1, 1503L * 1024 * 1024, 50L * 1024 * 1024);
                    break;
                case 7:  // paid will expired 
                    license.Product = LicenseProduct.StandardPaid;
                    license.Available = true;
                    license.Expiration = DateTime.Now.AddDays(9);
                    SetupDialog(license, 9, 1503L * 1024 * 1024, 00L * 1024 * 1024);
                    break;

                // For 0 and unknown values the view model is left untouched. CreateDialog still
                // returns the dialog in that case.
                case 0: // do not test, real code
                default:
                    break;
            }
        }
        /// <summary>
        /// Repeats the Closed handler's logic: it opens the buy URL if the action button was
        /// pressed, and always calls ReleaseDialog.
        /// </summary>
        void ActionButtonClick(object sender, EventArgs args)
        {
            var vmLicenseExpired = _container.Resolve<LicenseExpiredWindowViewModel>(typeof(LicenseExpiredWindowViewModel).Name);
            if (vmLicenseExpired.ActionButtonIsPressed)
            {
                var serviceCommunicator = _container.Resolve<ServiceCommunicator>();
                serviceCommunicator.OpenBuyUrl();
            }

            ReleaseDialog();
        }
    }
}
