using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Services.Interface;
using Microsoft.Practices.Unity;
using Dalrotia.Optimizer.Core.Host.Services.Startup;

namespace Dalrotia.Optimizer.Core.Host.Services
{
    public class BootApplyBackend: IBootApplyBackend
    {
        [Dependency]
		public IUnityContainer Container { get; set; }

        /// <summary>
        /// Any non-negative id differs from this value, so the first valid set always loads the
        /// environment.
        /// </summary>
        private int _sessionId = -1; // initialized to an invalid session id

        /// <summary>
        /// Gets or sets Session id; setting this property will load user's environment variable values
        /// in HKEY_CURRENT_USER of current running process; Only call this method when session is changing
        /// as it is load registry keys
        /// </summary>
        public int SessionId
        {
            set
            {
                // Repeating the same session id, or passing a negative one, skips the registry
                // load, which is costly.
                if (value == _sessionId || value < 0) return;
                StartupChangeHelper.LoadUserEnvironment(value);
                _sessionId = value;
            }
        }

        [Dependency]
        public StartupChangeHelper StartupChangeHelper { get; set; }

        public bool ChangeStartupState(IStartupItemBase startupItem)
        {
            return StartupChangeHelper.Change(startupItem);
        }
    }
}
