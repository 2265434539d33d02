/*
 * Helpers that decide whether the cleaner may go ahead with harmful items, and that build the
 * confirmation dialog texts. A warning starting with "STR_" is treated as a resource id: its
 * translation becomes the headline and the body stays blank. Any other warning becomes the body
 * under a generic headline. ShowDialog checks a Scanner setting first and treats a disabled
 * confirmation as consent. Otherwise it shows a registered dialog and returns true only on Yes.
 * Expert-mode confirmation and main-menu blocking also work through container-resolved view
 * models.
 */
using System;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Practices.Unity;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public static class HarmfulItemsConfirmation
    {
        /// <summary>
        /// Get the text for the dialog headline message
        /// </summary>
        public static string GetHeadlineText(string customWarning)
        {
            // The prefix test is case-sensitive, and a null argument throws. For example,
            // "STR_Foo" is translated by id, while "Removes saved logins" falls back to the
            // generic headline.
            if (!customWarning.StartsWith("STR_"))
            {
                return Localization.CleanerCheckHarmfulConfirmationText;
            }

            return LocalizationHelper.TextFromId(customWarning);
        }

        /// <summary>
        /// Get the text for the warning message to be displayed in the dialog
        /// </summary>
        public static string GetWarningText(string customWarning)
        {
            // Pairs with GetHeadlineText: an id goes into the headline, so the body is empty, and
            // free text goes into the body.
            if (!customWarning.StartsWith("STR_"))
            {
                return customWarning;
            }

            //ignore this type of message; is going to be overwritten with the translated version
            return string.Empty;
        }

        private static string GetBottomlineText(HarmfulItemsConfirmationKind kind)
        {
            // Any kind other than Singular or Plural gives an empty bottom line.
            switch (kind)
            {
                case HarmfulItemsConfirmationKind.Singular:
                    return Localization.CleanerCheckHarmfulBottomlineText;
                case HarmfulItemsConfirmationKind.Plural:
                    return Localization.CleanerCheckHarmfulBottomlineTextPlural;
                default:
                    return string.Empty;
            }
        }
        
        private static bool ShowDialog(IUnityContainer container, string headLine, string customWarning, string bottomLine)
        {
            var settingsService = container.Resolve<ISettingsServiceClient>();
            // The stored value is a string, and only exactly "1" enables the dialog. A missing key
            // falls back to "1", so the dialog shows by default. Values such as "0" or "true" skip
            // it.
            bool showDialog = settingsService.GetValue(new SettingsGetArgs
            {
                Section = "Scanner",
                Key = "ShowHarmfulCheckConfirmation",
                Default = "1"
            }).Value == "1";

            if (!showDialog)
            {
                // A disabled confirmation counts as approval, so the caller proceeds without
                // asking.
                return true;
            }

            // Stays false when the dialog view model or the dialog service is not registered, so
            // the action is declined rather than approved silently.
            var result = false;
            if (container.IsRegistered<object>("HarmfullItemsConfirmationDialogViewModel") && 
                container.IsRegistered<IDialogService>())
            {
                HarmfullItemsConfirmationDialogViewModel dialogViewModel = (HarmfullItemsConfirmationDialogViewModel)container.Resolve<object>("HarmfullItemsConfirmationDialogViewModel", new ResolverOverride[0]);
                IDialogService dialogService = container.Resolve<IDialogService>(new ResolverOverride[0]);

                dialogViewModel.Init(headLine, GetWarningText(customWarning), bottomLine);
                dialogService.ShowDialog(null, dialogViewModel, "HarmfullItemsConfirmationDialog");

                // Read as soon as ShowDialog returns. Only Yes approves, and No, cancel or any
                // other result returns false.
                result = dialogViewModel.Result == MessageBoxResult.Yes;
            }

            return result;
        }

        public static bool ShowConfirmation(IUnityContainer container, string message, HarmfulItemsConfirmationKind kind)
        {            
            // An empty custom warning always yields an empty body, so the message acts only as the
            // headline.
            return ShowDialog(container, message, string.Empty, GetBottomlineText(kind));
        }

        public static bool ShowCategoryConfirmation(IUnityContainer container, string customWarning)
        {            
            // With "STR_Foo", the headline is the translated text, the body is empty and the
            // singular bottom line is used.
            return ShowDialog(container, GetHeadlineText(customWarning), customWarning, GetBottomlineText(HarmfulItemsConfirmationKind.Singular));
        }

        public static bool ExpertModeConfirmation(IUnityContainer container, long extraTotalSize)
        {
            var settingsService = container.Resolve<ISettingsServiceClient>();

            // This method shows nothing itself. True means the expert-mode view model was prepared
            // with the extra size, and false means expert mode was enabled directly.
            bool showDialog = settingsService.GetValue(new SettingsGetArgs
            {
                Section = "Scanner",
                Key = "ExpertModeConfirmation",
                Default = "1"
            }).Value.Equals("1");

            if (showDialog)
            {
                var viewModel = container.Resolve<object>(typeof(ExpertModeViewModel).Name) as ExpertModeViewModel;
                // If the resolved object is not an ExpertModeViewModel, the cast gives null and
                // Init is skipped, but the method still returns true.
                if(viewModel != null)
                {
                    viewModel.Init(extraTotalSize);
                }
                return true;
            }
            else
            {
                // With confirmation turned off, a broadcast enables expert mode at once. False
                // tells the caller that no confirmation is pending.
                Messenger.Default.Send(new ExpertModeChangedMessage { Enabled = true });
                return false;
            }
        }

        /// <summary>
        /// Gives the same result as GetHeadlineText for every input.
        /// </summary>
        public static string FormatWarningText(string warningText)
        {
            if (!warningText.StartsWith("STR_"))
            {
                return Localization.CleanerCheckHarmfulConfirmationText;
            }

            return LocalizationHelper.TextFromId(warningText);
        }

        public static void BlockMainMenu(IUnityContainer container)
        {
            // The direct cast throws if the registration resolves to another type. Calls should be
            // paired with UnblockMainMenu, because nothing else here clears the flag.
            MainWindowViewModel mainWindow = (MainWindowViewModel)container.Resolve<object>(typeof(MainWindowViewModel).Name, new ResolverOverride[0]);
            mainWindow.BlockMainMenu = true;
        }

        public static void UnblockMainMenu(IUnityContainer container)
        {
            MainWindowViewModel mainWindow = (MainWindowViewModel)container.Resolve<object>(typeof(MainWindowViewModel).Name, new ResolverOverride[0]);
            mainWindow.BlockMainMenu = false;
        }
    }
}
