// The one-click-fix mapping the scanners call and no Optimizer file declares, written from its callers.
using System;
using System.Collections.Generic;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Services.Interface;

namespace Dalrotia.Optimizer.Common.Tools.Extensions { }

namespace Dalrotia.Optimizer.Core.DeviceOptimization.Scanner
{
    /// <summary>
    /// The categories a one-click fix cleans: "category;subcategory" lines of the definition file ("*" for every
    /// subcategory). Without a definition every item passes.
    /// </summary>
    public class OneClickFixMapping
    {
        private readonly HashSet<string> _entries = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public OneClickFixMapping(string fileName, IDefinitionFileLoaderBackend loader)
        {
            var content = string.Empty;
            try
            {
                if (!loader.Load(ref content, fileName)) content = string.Empty;
            }
            catch (Exception ex)
            {
                Log.Warning(LogModule.Optimizer, "One-click fix mapping not loaded: " + ex.Message);
            }
            foreach (var line in content.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                if (!line.TrimStart().StartsWith(";")) _entries.Add(line.Trim());
        }

        public bool MapItem(ICleanerItem item) =>
            _entries.Count == 0 || _entries.Contains(item.RuleCategory + ";*") || _entries.Contains(item.RuleCategory + ";" + item.RuleSubcategory);
    }
}
