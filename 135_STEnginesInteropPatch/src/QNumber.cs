/*
 * Mutable record for one Q-number entry: its name, bulletin, product, service pack and deployed
 * service pack names, deploy id and rescan flag. Every property has a public setter and there is
 * no constructor, so strings start null, DeployId starts at 0 and IsRescanItem starts false.
 */
namespace ST.Engines.Interop.Patch
{
    public sealed class QNumber
    {
        string _bulletinName;

        string _deployedServicePackName;

        long _deployId;

        bool _isRescanItem;

        string _productName;

        string _qNumberName;

        string _servicePackName;

        public string BulletinName
        {
            get { return _bulletinName; }
            set { _bulletinName = value; }
        }

        public string DeployedServicePackName
        {
            get { return _deployedServicePackName; }
            set { _deployedServicePackName = value; }
        }

        public long DeployId
        {
            get { return _deployId; }
            set { _deployId = value; }
        }

        public bool IsRescanItem
        {
            get { return _isRescanItem; }
            set { _isRescanItem = value; }
        }

        public string ProductName
        {
            get { return _productName; }
            set { _productName = value; }
        }

        public string QNumberName
        {
            get { return _qNumberName; }
            set { _qNumberName = value; }
        }

        public string ServicePackName
        {
            get { return _servicePackName; }
            set { _servicePackName = value; }
        }
    }
}
