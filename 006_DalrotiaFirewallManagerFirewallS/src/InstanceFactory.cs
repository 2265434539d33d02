/*
 * Creates COM firewall objects from two ProgIDs; each call builds a new instance, and GetInstance
 * returns null for any other name.
 */
using System;

namespace Dalrotia.FirewallManager.FirewallSdk
{
    

    public class InstanceFactory : IInstanceFactory
    {
      
        public object GetInstance(string typeName)
        {
            switch (typeName)
            {
                case "HNetCfg.FwPolicy2":
                    return (Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2")));
                case "HNetCfg.FWRule":
                    return (Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FWRule")));
                // Callers must check for null when they pass a name that is not listed.
                default:
                    return null;
            }
        }
    }

}
