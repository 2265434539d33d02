/*
 * Starts msiexec.exe from the system directory whatever path is requested. For uninstall
 * operations it also rewrites the argument string built by the base class, so that a leading /I
 * switch becomes /X.
 */
using System.IO;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using System.Text.RegularExpressions;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution
{
    public class MsiExecutableProcess : ExecutableProcess
    {
        private readonly MsiProcessOperation _msiProcessOperation;
        private readonly IEnvironment _environment;

        public MsiExecutableProcess(MsiProcessOperation msiProcessOperation, IProcessFactory processFactory, IEnvironment environment)
         : base(processFactory)
        {
            _msiProcessOperation = msiProcessOperation;
            _environment = environment;
        }

        protected override string BuildArguments(string path, string arguments)
        {
            var parentArguments = base.BuildArguments(path, arguments);

            if (_msiProcessOperation != MsiProcessOperation.Uninstall)
            {
                return parentArguments;
            }

            // The /I match ignores case and is anchored at the start, so "/i pkg.msi /qn" becomes
            // "/X pkg.msi /qn", while an /I later in the string stays as it is.
            return Regex.Replace(parentArguments, @"(?i)^\/I(?-i)", "/X");
        }

        protected override string BuildPath(string path)
        {
            return Path.Combine(_environment.SystemDirectory, "msiexec.exe");
        }
    }
}
