/*
 * Reports accumulated junk, passing the combined issue count and total size as string parameters.
 */
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Analyzer
{
    class JunkAnalyzerEventArgs : AnalyzerEventArgs
    {
        public override string EventType { get { return "much_junk_found"; } }
        public long NumberOfFiles { get; set; }
        public long Size { get; set; }

        public override Dictionary<string, string> GetParameters()
        {
            return new Dictionary<string, string>
            {
                { "number_of_files", NumberOfFiles.ToString() },
                { "size", Size.ToString() }
            };
        }
    }
}
