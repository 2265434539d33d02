/*
 * Persists the pending-reboot flag through the injected registry helper under one key, storing "1"
 * when set and deleting the key when cleared.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Helper {
    [ExportEx(typeof(IPendingRebootStateHelper))]
    public class PendingRebootStateHelper : IPendingRebootStateHelper {
        private const string RebootPendingKeyName = "bootstrapperRebootPending";
        private readonly ICommonDalrotiaRegistry _commonDalrotiaRegistryHelper;

        public PendingRebootStateHelper(ICommonDalrotiaRegistry commonDalrotiaRegistryHelper) {
            _commonDalrotiaRegistryHelper = commonDalrotiaRegistryHelper;
        }

        public bool IsRebootPending {
            // A missing key reads as the default "0", so the getter returns false after Delete;
            // any stored value other than "1" also counts as not pending.
            get { return _commonDalrotiaRegistryHelper.Read(RebootPendingKeyName, "0") == "1"; }
            set {
                if (value) {
                    _commonDalrotiaRegistryHelper.Write(RebootPendingKeyName, "1");
                } else {
                    _commonDalrotiaRegistryHelper.Delete(RebootPendingKeyName);
                }
            }
        }
    }
}
