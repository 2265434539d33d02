/*
 * Manager for the license-expired popup type that never shows a dialog: Initialize raises nothing,
 * and CreateDialog returns null, which makes PopupDispatcher.ShowDialog exit the process if this
 * type is ever requested.
 */
using System.Globalization;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Styles.Standard;
using Dalrotia.SystemSpeedup.UI.Views;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.Popup
{
    internal class LicenseExpiredDialogManager : DialogManager
    {
        private const long MinCleanedSize = 104857600; // let's assume it is at least 100 MB, otherwise we'd not show the others anyway

        private enum DialogReason
        {
            FreeNoCleanup=0,
            FreeCleanedup,
            PaidNoCleanup,
            PaidCleanedup,
            ExpiredNoCleanup,
            ExpiredCleanedup,
        };

        public LicenseExpiredDialogManager(IUnityContainer container)
            : base(container)
        {
            PopupType = PopupDialogType.LicenseExpired;
        }

        public override void Initialize()
        {
        }

        public override void Uninitialize() { }

        public override PopupDialog CreateDialog()
        {
            //License expiration is no more a pop-up.
            return null;
        }

        /// <summary>
        /// Formats a size with FileSizeConverter and, when boldNumber is set, wraps the text before
        /// the last space in a Bold tag, e.g. "12.5 MB" becomes "&lt;Bold&gt;12.5&lt;/Bold&gt; MB";
        /// text with no space, or starting with one, is left unchanged.
        /// </summary>
        private string SizeToStr(long size, bool boldNumber = false)
        {
            string s = (string) new FileSizeConverter().Convert(size, null, null, CultureInfo.InvariantCulture);
            if(boldNumber)
            {
                int i = s.LastIndexOf(" ", System.StringComparison.InvariantCultureIgnoreCase); // Number comes before space
                if(i > 0 && i < s.Length)
                    s = string.Format("<Bold>{0}</Bold> {1}", s.Substring(0,i), s.Substring(i+1));
            }
            return s;
        }
    }
}
