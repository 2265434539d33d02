/*
 * Message asking listeners to refresh one settings section, named by a string;
 * RefreshSettingsMessageName holds the known section names.
 */
namespace Dalrotia.Optimizer.UI.Common
{
    public static class RefreshSettingsMessageName
    {
        /// <summary>
        /// These are static fields, not constants, so reassigning one changes the name that every
        /// later sender uses.
        /// </summary>
        public static string General = "General";
        public static string Scanner = "Scanner";
        public static string PowerSchemes = "PowerSchemes";
        public static string Privacy = "Privacy";
        public static string License = "License";
        public static string BootOptimizer = "BootOptimizer";
        public static string Defragmenter = "Defragmenter";
        public static string Storage = "Storage";
        public static string UserInterface = "UserInterface";
        public static string SystemCare = "SystemCare";
    }

    public class RefreshSettingsMessage
    {
        public string Name;

        /// <summary>
        /// Leaves Name null.
        /// </summary>
        public RefreshSettingsMessage()
        {
        }

        public RefreshSettingsMessage(string name)
        {
            this.Name = name;
        }
    }
}
