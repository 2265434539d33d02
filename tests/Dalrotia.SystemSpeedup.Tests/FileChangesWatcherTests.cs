using System.IO;
using Dalrotia.SystemSpeedup.Core.Host.Services;
using Microsoft.Practices.Unity;
using Xunit;

namespace Dalrotia.SystemSpeedup.Tests
{
    /// <summary>SystemSpeedup core library (117) through the host's own classes.</summary>
    public class FileChangesWatcherTests : HostModuleTests
    {
        [Fact] // file changes: a start on a folder that is gone stops watching the folder watched before
        public void File_changes_stop_watching_the_old_folder_when_the_new_one_is_missing()
        {
            var dir = Path.Combine(_dir, "watched");
            Directory.CreateDirectory(dir);
            var service = _container.Resolve<FileSystemChangesService>();
            try
            {
                service.Start(false, dir);
                Assert.True(service.Active());

                service.Start(false, Path.Combine(dir, "missing"));
                Assert.False(service.Active());
            }
            finally
            {
                service.Dispose();
            }
        }
    }
}
