// Plain stand-in for the COM class ProductUpdater of Speedup.dll (a Windows host part, declared
// nowhere): no update server is reachable through it here, so each call reports SwmRetVals.ERROR.
namespace SpeedupInterface
{
    public class ProductUpdater : IProductUpdater
    {
        public int Check() => (int)SwmRetVals.ERROR;

        public string UpdateFile => null;

        public int Download(string tempdir) => (int)SwmRetVals.ERROR;

        public int Install(int verysilent) => (int)SwmRetVals.ERROR;

        public string LastError() => "Speedup.dll product updater is not available on this machine";
    }
}
