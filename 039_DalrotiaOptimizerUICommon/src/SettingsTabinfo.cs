using System;

namespace Dalrotia.Optimizer.UI.Common
{
    /// <summary>
    /// Encapsulates information about a settings tab.
    /// In can initiate the content creation.
    /// </summary>
    public class SettingsTabinfo
    {
        /// <summary>
        /// GUI Update friendly property.
        /// Marks which view key is visible.
        /// </summary>
        public string ViewKey { get; set; }

        /// <summary>
        /// GUI Update friendly property.
        /// </summary>
        public object Header { get; set; }

        /// <summary>
        /// GUI Update friendly property.
        /// </summary>
        public object Content
        {
            // The function runs on every get, so each read may build new content. GetContentFunc
            // must be set first.
            get
            {
                return GetContentFunc();
            }
        }

        /// <summary>
        /// Stores the function responsible for content creation and initialization.
        /// </summary>
        public Func<object> GetContentFunc { private get; set; }

        /// <summary>
        /// Unique tab identifier.
        /// </summary>
        public int Id { get; set; }
    }
}
