/*
 * Builds and shows the confirmation prompt used before harmful items are acted on, and sets or
 * clears the main window's menu lock. The public entry points choose a headline, an optional
 * warning body and a singular or plural bottom line. They hand these to ShowDialog, which first
 * reads the Scanner setting that can turn the prompt off. Warning strings starting with "STR_" are
 * treated as localization ids and resolved to text, and any other string is shown literally.
 */
using System;
using Dalrotia.Optimizer.UI.Resources.Text;
using Microsoft.Practices.Unity;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.UI.Common;

namespace Dalrotia.Optimizer.UI.ViewModels
{
    public static class HarmfulItemsConfirmation
    {
        /// <summary>
        /// Returns the generic localized confirmation text for a literal warning, or the resolved
        /// text for an "STR_" id. customWarning must not be null because StartsWith is called on
        /// it.
        /// </summary>
        public static string GetHeadlineText(string customWarning)
        {
            // will check for localized message ids
            if(!customWarning.StartsWith("STR_")){
                return Localization.CleanerCheckHarmfulConfirmationText;
            }

            return LocalizationHelper.TextFromId(customWarning);
        }

        /// <summary>
        /// Works alongside GetHeadlineText. A literal warning becomes the body text, while an id
        /// gives an empty body because its text already went into the headline. An empty string
        /// passes the check and comes back empty.
        /// </summary>
        public static string GetWarningText(string customWarning)
        {
            // will check for localized message ids
            if (!customWarning.StartsWith("STR_"))
            {
                return customWarning;
            }

            return string.Empty;
        }

        private static string GetBottomlineText(HarmfulItemsConfirmationKind kind)
        {
            switch (kind)
            {
                case HarmfulItemsConfirmationKind.Singular:
                    return Localization.CleanerCheckHarmfulBottomlineText;
                case HarmfulItemsConfirmationKind.Plural:
                    return Localization.CleanerCheckHarmfulBottomlineTextPlural;
            }

            // Any kind other than Singular or Plural gives an empty bottom line.
            return string.Empty;
        }

        private static bool ShowDialog(IUnityContainer container, string headLine, string customWarning, string bottomLine)
        {
            var client = container.Resolve<ISettingsServiceClient>();
            // A missing setting falls back to "1", so the prompt shows by default; any stored
            // value other than exactly "1" turns it off.
            bool showDialog = client.GetValue(new SettingsGetArgs { Section = "Scanner", Key = "ShowHarmfulCheckConfirmation", Default = "1" }).Value == "1";

            if (!showDialog)
            {
                // With the prompt turned off, the action counts as confirmed.
                return true;
            }

            var result = false;

            // If either the dialog view model or the dialog service is not registered, no dialog
            // appears and result stays false, so the action is refused.
            if (container.IsRegistered<object>("HarmfullItemsConfirmationDialogViewModel") && container.IsRegistered<IDialogService>())
            {
                var confirmViewModel = (HarmfullItemsConfirmationDialogViewModel)container.Resolve<object>("HarmfullItemsConfirmationDialogViewModel");

                var dialogService = container.Resolve<IDialogService>();

                confirmViewModel.Init(headLine, GetWarningText(customWarning), bottomLine);

                dialogService.ShowDialog(null, confirmViewModel, "HarmfullItemsConfirmationDialog");

                // Only an explicit Yes confirms; every other MessageBoxResult counts as a refusal.
                result = confirmViewModel.Result == MessageBoxResult.Yes;
            }

            return result;
        }

        public static bool ShowConfirmation(IUnityContainer container, string message, HarmfulItemsConfirmationKind kind)
        {
            // The message is used as the headline as it stands, with no id lookup, and the warning
            // body is empty.
            return ShowDialog(container, message, string.Empty, GetBottomlineText(kind));
        }

        public static bool ShowCategoryConfirmation(IUnityContainer container, string customWarning)
        {
            return ShowDialog(container, GetHeadlineText(customWarning), customWarning, GetBottomlineText(HarmfulItemsConfirmationKind.Singular));
        }


        /// <summary>
        /// Applies the same rule as GetHeadlineText: literal text maps to the generic confirmation
        /// text, and an "STR_" id maps to its resolved text.
        /// </summary>
        public static string FormatWarningText(string warningText)
        {
            //will check for localized message ids
            if (!warningText.StartsWith("STR_"))
            {
                return Localization.CleanerCheckHarmfulConfirmationText;
            }

            return LocalizationHelper.TextFromId(warningText);
        }

        public static void BlockMainMenu(IUnityContainer container)
        {
            // The main window view model is resolved by its type name, registered against object.
            // BlockMainMenu and UnblockMainMenu differ only in the value they assign.
            var vm = (MainWindowViewModel)container.Resolve<object>(typeof(MainWindowViewModel).Name);
            vm.BlockMainMenu = true;
        }

        public static void UnblockMainMenu(IUnityContainer container)
        {
            var vm = (MainWindowViewModel)container.Resolve<object>(typeof(MainWindowViewModel).Name);
            vm.BlockMainMenu = false;
        }
    }
}
