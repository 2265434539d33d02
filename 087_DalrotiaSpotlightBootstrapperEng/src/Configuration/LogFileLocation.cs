/*
 * Names a folder and one or more file-name patterns under which log files are looked for.
 */
using System.Linq;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Configuration
{
    public class LogFileLocation
    {
        public LogFileLocation(string folderPath, string fileNamePattern, params string[] additionalFileNamePatterns)
        {
            FolderPath = folderPath;

            // The first pattern always comes first, followed by the extra ones in the order given.
            // An explicit null array for the params argument makes Concat throw.
            FileNamePatterns = new[] {fileNamePattern}.Concat(additionalFileNamePatterns).ToArray();
        }

        public string FolderPath { get; }
        public string[] FileNamePatterns { get; }
    }
}
