/*
 * Base for cleaner entries that can be built empty or filled from one database result row, copying
 * the rule category, subcategory, checked value and warning out of columns named by
 * CleanerFileItemsColumn values.
 */
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public abstract class CleanerItem : ICleanerItem
    {
        public CleanerItemContent Content
        {
            get;
            set;
        }
        public string RuleCategory
        {
            get;
            set;
        }
        public string RuleSubcategory
        {
            get;
            set;
        }
        public int Checked
        {
            get;
            set;
        }
        public string Warning
        {
            get;
            set;
        }
        
        protected CleanerItem()
        {
        }

        /// <summary>
        /// Each column is looked up by the enum member's name as a string, so renaming a
        /// CleanerFileItemsColumn member changes which column is read; only Checked is converted,
        /// via ToInt.
        /// </summary>
        protected CleanerItem(DatabaseBackendExecuteResultItem item)
        {
            RuleCategory = item[CleanerFileItemsColumn.RuleCategory.ToString()];
            RuleSubcategory = item[CleanerFileItemsColumn.RuleSubcategory.ToString()];
            Checked = item[CleanerFileItemsColumn.RuleChecked.ToString()].ToInt();
            Warning = item[CleanerFileItemsColumn.Warning.ToString()];
        }
      
    }
}
