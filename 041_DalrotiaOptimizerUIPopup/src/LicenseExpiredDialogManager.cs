/*
 * Manages the license-expired popup type, which requests no dialog on start and builds none. It
 * also holds a helper that formats a byte count and can bold the number part.
 */
using System;
using System.Globalization;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.UI.Resources.Text;
using Dalrotia.Optimizer.UI.Styles.Standard;
using Dalrotia.Optimizer.UI.Views;
using Dalrotia.Optimizer.UI.ViewModels;
using Dalrotia.Optimizer.Common.Tools;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.UI.Popup
{
    class LicenseExpiredDialogManager : DialogManager
    {
        enum DialogReason { FreeNoCleanup, FreeCleanedup, PaidNoCleanup, PaidCleanedup, ExpiredNoCleanup, ExpiredCleanedup };
        /// <summary>
        /// This equals 104857600 bytes, which is 1024 * 1024 * 100.
        /// </summary>
        private const long MinCleanedSize = 1024 * 1024 * 100; // 100MB

        public LicenseExpiredDialogManager(IUnityContainer container) : base(container)
        {
            PopupType = PopupDialogType.LicenseExpired;
        }

        public override void Initialize()
        {
        }

        public override void Uninitialize()
        {
        }

        /// <summary>
        /// A null result makes PopupDispatcher.ShowDialog exit the process whenever this type is
        /// requested.
        /// </summary>
        public override PopupDialog CreateDialog()
        {
            return null;
        }

        private string SizeToStr(long size, bool boldNumber = false)
        {
            var converter = new FileSizeConverter();
            var sizeStr = (string)converter.Convert(size, null, null, CultureInfo.InvariantCulture);
            if (boldNumber)
            {
                // Splits at the last space so only the number is bolded; for example, "12.5 MB"
                // becomes "<Bold>12.5</Bold> MB". Text with no space, or with its only space at
                // index 0, is returned unchanged.
                var index = sizeStr.LastIndexOf(" ", StringComparison.InvariantCultureIgnoreCase);
                if (index > 0 && index < sizeStr.Length)
                    sizeStr = string.Format("<Bold>{0}</Bold> {1}", sizeStr.Substring(0, index), sizeStr.Substring(index + 1));
            }
            return sizeStr;
        }
    }
}
