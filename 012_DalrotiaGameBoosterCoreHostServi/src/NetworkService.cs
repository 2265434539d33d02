/*
 * Makes network traffic more responsive by writing TCPNoDelay, TcpAckFrequency and TcpDelAckTicks
 * under each Tcpip interface subkey, and undoes this from values saved in the settings service.
 * ImprovePing walks interfaceNames and lets improveRegistyEntries save each original value to the
 * BoostState section under the value name plus the interface name, then write 1, 1 and 0.
 * RestorePingSettings reads those keys back through restoreRegistryEntries. The NetworkImproved
 * setting gates the pair: improve goes ahead only when it does not report set, restore only when
 * it does, and each side flips it. DNS changes go through WMI adapter configurations and are
 * tracked by the DnsServersChanged setting, while the static _state holds the Boosted or Ready
 * state that GetBoostable reports.
 */
using Dalrotia.GameBooster.Core.CommonUtils;
using Dalrotia.GameBooster.Core.Contracts;
using System;
using System.DirectoryServices.ActiveDirectory;
using System.Management;
using Microsoft.Practices.Unity;
using Microsoft.Win32;
using System.Net.NetworkInformation;

namespace Dalrotia.GameBooster.Core.Host.Services
{
    public class NetworkService : INetworkService, IBoostable
    {
        #region Constructors

		#endregion

		#region Fields

        /// <summary>
        /// Static, so every NetworkService instance reads and changes this one field; ImprovePing
        /// sets it to Boosted and RestorePingSettings sets it back to Ready.
        /// </summary>
        private static BoostableState _state = new BoostableState("NetworkBoosting", "NetworkBoostFinished", "NetworkRestoring", "NetworkRestoreFinished" ,"SettingsImproveNetwork", "ActivateThisOptionInSettings");
        #endregion

		#region Properties

        /// <summary>
        /// Filled by Unity property injection when the container builds the service; every method
        /// below calls it without a null check.
        /// </summary>
        [Dependency]
        public ISettingsService SettingsService { get; set; }


		#endregion

		#region Methods

		#region Public Methods

        #region ImprovePing
        /// <summary>
        /// Returns Error when the network is already marked improved, otherwise Success after every
        /// interface subkey has been processed.
        /// </summary>
        public DefaultResponse ImprovePing()
        {
            var response = new DefaultResponse
            {
                Response = EResponse.Error
            };

            // A second call while the improvement is recorded returns Error and leaves the
            // registry and the saved originals untouched, so a later restore still finds the first
            // saved values.
            if (this.SettingsService.IsSettingSet(SettingsSections.BoostState, "NetworkImproved", "0"))
            {
                return response;
            }

            // Saves the current TCP values of each interface and writes the faster ones before the
            // state is marked as boosted.
            foreach (string name in interfaceNames())
            {
                improveRegistyEntries(name);
            }
            // With no interface subkeys the loop does nothing and NetworkImproved is never
            // written, yet the state still becomes Boosted and Success is returned.
            _state.CurrentState = BoostableState.State.Boosted;
            response.Response = EResponse.Success;
            return response;
        }

        #endregion

        #region GetBoostable
        /// <summary>
        /// Callers get the shared static state, so a change made by any instance shows here.
        /// </summary>
        public BoostableState GetBoostable()
        {
            return _state;
        }
        #endregion

        #region RestorePingsettings
        public DefaultResponse RestorePingSettings()
        {
            var response = new DefaultResponse
            {
                Response = EResponse.Error
            };

            // The reverse gate of ImprovePing: restore runs only while NetworkImproved reports
            // set, otherwise Error is returned with nothing written.
            if (!this.SettingsService.IsSettingSet(SettingsSections.BoostState, "NetworkImproved", "0"))
            {
                return response;
            }

            foreach (string name in interfaceNames())
            {
                restoreRegistryEntries(name);
            }

            // DNS servers are reset only when DnsServersChanged reports set, which only
            // changeDnsServer records.
            if (this.SettingsService.IsSettingSet(SettingsSections.BoostState, "DnsServersChanged", "0"))
            {
                restoreDnsServers();
            }

            // Cleared only after the registry and DNS steps; if one of them throws, the flag stays
            // set and a later call tries the restore again.
            this.SettingsService.SetValue(new SettingsSetArgs()
            {
                Section = SettingsSections.BoostState,
                Key = "NetworkImproved",
                Value = DefaultValue.No
            });
            _state.CurrentState = BoostableState.State.Ready;
            response.Response = EResponse.Success;
            return response;
        }
        #endregion

		#endregion

		#region Private Methods

        #region changeDnsServer
        /// <summary>
        /// Points the DNS search order of IP-enabled adapters at the two servers in the array below
        /// and records DnsServersChanged so restoreDnsServers can undo it. Any early return leaves
        /// the remaining adapters unchanged.
        /// </summary>
        private void changeDnsServer()
        {
            if (this.SettingsService.IsSettingSet(SettingsSections.BoostState, "DnsServersChanged", "0"))
            {
                //Already done;
                return;
            }

            // ComputerIsInActiveDirectory returns true for a domain-joined machine, so such
            // machines keep their DNS configuration.
            if (ComputerIsInActiveDirectory())
            {
                //Do not change the action on Computers in Active Directory
                return;
            }

            foreach (NetworkInterface n in NetworkInterface.GetAllNetworkInterfaces())
            {
                var name = n.Id;
                string KeyString = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\Tcpip\Parameters\Interfaces\" + name;

                try
                {
                    object value = Registry.GetValue(KeyString, "NameServer", null);
                    // One interface with a non-empty NameServer string stops the whole method, not
                    // just this interface, so no adapter is changed.
                    if (value != null && value is string && (value as string) != "")
                    {
                        return;
                    }
                }
                catch (Exception e)
                {
                    // A failed read is logged and the loop goes on to the next interface.
                    Log.Error(LogModule.DalrotiaGameBooster, string.Format("Error reading from registry: {0}", e.Message));
                }
            }
            ManagementClass objMC = new ManagementClass("Win32_NetworkAdapterConfiguration");
            ManagementObjectCollection objMOC = objMC.GetInstances();
            foreach (ManagementObject objMO in objMOC)
            {
                if ((bool)objMO["IPEnabled"])
                {
                    ManagementBaseObject newDNS =
                        objMO.GetMethodParameters("SetDNSServerSearchOrder");
                    if (newDNS != null)
                    {
                        // Google dns Servers
                        // 8.8.8.8 
                        // 8.8.4.4

                        //Add additional DNS
                        var originalDnsServers = (string[])objMO["DNSServerSearchOrder"];
                        var dnsServers = new[] { "8.8.8.8", "8.8.4.4" };
                        dnsServers[1] = originalDnsServers[0];

                        newDNS["DNSServerSearchOrder"] = dnsServers;
                        try
                        {
                            objMO.InvokeMethod("SetDNSServerSearchOrder", newDNS, null);
                        }
                        catch (Exception e)
                        {
                            Log.Error(LogModule.DalrotiaGameBooster, "Could not change DNS: " + e.Message);
                        }
                        // Written after the try block, so DnsServersChanged is set even when
                        // InvokeMethod threw and was only logged.
                        this.SettingsService.SetValue(new SettingsSetArgs()
                        {
                            Section = SettingsSections.BoostState,
                            Key = "DnsServersChanged",
                            Value = DefaultValue.Yes
                        });
                    }




                    ManagementBaseObject newDNSSuffix =
                        objMO.GetMethodParameters("SetDNSSuffixSearchOrder");
                    

                    if (newDNSSuffix != null)
                    {
                        string[] dnsSuffix = (string[])objMO["DNSDomainSuffixSearchOrder"];

                        // An empty suffix list returns from the whole method, so adapters after
                        // this one are skipped.
                        if (dnsSuffix.Length == 0)
                        {
                            return;
                        }

                        newDNSSuffix["DNSDomainSuffixSearchOrder"] = dnsSuffix;
                        
                        try {
                            // The adapter's current suffix list is passed back unchanged through a
                            // call on the ManagementClass, not on this adapter object.
                            objMC.InvokeMethod("SetDNSSuffixSearchOrder", newDNSSuffix, null);
                        }
                        catch(Exception e)
                        {
                            Log.Error(LogModule.DalrotiaGameBooster, "Could not change DNS suffix search order: " + e.Message);
                        }
                    }
                }
            }
        }
        #endregion

        #region ComputerIsInActiveDirectory
        /// <summary>
        /// Returns True when in AD and false when not.
        /// </summary>
        /// <returns></returns>
        private bool ComputerIsInActiveDirectory()
        {
            try
            {
                // Only ActiveDirectoryObjectNotFoundException becomes false; any other exception
                // from this call reaches the caller.
                Domain.GetComputerDomain();
            }
            catch(ActiveDirectoryObjectNotFoundException)
            {
                return false;
            }
            
            return true;
        }
        #endregion

        #region improveRegistyEntries
        private void improveRegistyEntries(string name)
        {
            // Each original value is saved, under keys named for the interface, before anything is
            // written, so restore can put it back.
            object got = RegistryHelper.Read(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Services\Tcpip\Parameters\Interfaces\" + name, "TCPNoDelay");
            // A missing value is stored as 0, and restoreRegistryEntries falls back to the same 0
            // when the key is absent, so both sides agree.
            if (got == null)
            {
                this.SettingsService.SetValue(new SettingsSetArgs()
                {
                    Section = SettingsSections.BoostState,
                    Key = "TCPNoDelay" + name,
                    Value = 0.ToString()
                });
            }
            else
            {
                this.SettingsService.SetValue(new SettingsSetArgs()
                {
                    Section = SettingsSections.BoostState,
                    Key = "TCPNoDelay" + name,
                    Value = got.ToString()
                });
            }

            object got2 = RegistryHelper.Read(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Services\Tcpip\Parameters\Interfaces\" + name, "TcpAckFrequency");
            if (got2 == null)
            {
                // Saved as TCPAckFrequency, not with the casing of the registry value name;
                // restoreRegistryEntries reads this exact key, so the two must change together.
                this.SettingsService.SetValue(new SettingsSetArgs()
                {
                    Section = SettingsSections.BoostState,
                    Key = "TCPAckFrequency" + name,
                    Value = 0.ToString()
                });
            }
            else
            {
                this.SettingsService.SetValue(new SettingsSetArgs()
                {
                    Section = SettingsSections.BoostState,
                    Key = "TCPAckFrequency" + name,
                    Value = got2.ToString()
                });
            }

            object got3 = RegistryHelper.Read(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Services\Tcpip\Parameters\Interfaces\" + name, "TcpDelAckTicks");
            if (got3 == null)
            {
                // Here the fallback is 2, matching the default restoreRegistryEntries uses for
                // this key.
                this.SettingsService.SetValue(new SettingsSetArgs()
                {
                    Section = SettingsSections.BoostState,
                    Key = "TcpDelAckTicks" + name,
                    Value = 2.ToString()
                });
            }
            else
            {
                this.SettingsService.SetValue(new SettingsSetArgs()
                {
                    Section = SettingsSections.BoostState,
                    Key = "TcpDelAckTicks" + name,
                    Value = got3.ToString()
                });
            }

            // Set once per interface and before the writes, so a write that throws still leaves
            // restore enabled for the originals already saved.
            this.SettingsService.SetValue(new SettingsSetArgs()
            {
                Section = SettingsSections.BoostState,
                Key = "NetworkImproved",
                Value = DefaultValue.Yes
            });

            // Compared through ToString, so a stored DWORD 1 gives "1" and is not rewritten, while
            // a missing value or 0 is written as 1. TcpDelAckTicks is the reverse, written as 0
            // unless it already reads "0".
            if(got == null || got.ToString() != 1.ToString())
            {
                RegistryHelper.Write(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Services\Tcpip\Parameters\Interfaces\" + name, "TCPNoDelay", 1);
            }
            if(got2 == null || got2.ToString() != 1.ToString())
            {
                RegistryHelper.Write(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Services\Tcpip\Parameters\Interfaces\" + name, "TcpAckFrequency", 1);
            }
            if(got3 == null || got3.ToString() != 0.ToString())
            {
                RegistryHelper.Write(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Services\Tcpip\Parameters\Interfaces\" + name, "TcpDelAckTicks", 0);
            }
        }
        #endregion

        #region restoreRegistryEntries
        /// <summary>
        /// Every value is written back even when it was absent before improving, so an interface
        /// that had no TCPNoDelay ends with it set to 0, not removed.
        /// </summary>
        private void restoreRegistryEntries(string name)
        {
            // Int32.Parse throws on a stored value that is not an integer, and the values after it,
            // on this interface and the next ones, are then not restored.
            RegistryHelper.Write(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Services\Tcpip\Parameters\Interfaces\" + name, "TCPNoDelay", Int32.Parse(this.SettingsService.GetValue(new SettingsGetArgs()
            {
                Section = SettingsSections.BoostState,
                Key = "TCPNoDelay" + name,
                Default = "0"
            }).Value));
            RegistryHelper.Write(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Services\Tcpip\Parameters\Interfaces\" + name, "TcpAckFrequency", Int32.Parse(this.SettingsService.GetValue(new SettingsGetArgs()
            {
                Section = SettingsSections.BoostState,
                Key = "TCPAckFrequency" + name,
                Default = "0"
            }).Value));
            // The fallback 2 matches what improveRegistyEntries saves for a missing
            // TcpDelAckTicks.
            RegistryHelper.Write(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Services\Tcpip\Parameters\Interfaces\" + name, "TcpDelAckTicks", Int32.Parse(this.SettingsService.GetValue(new SettingsGetArgs()
            {
                Section = SettingsSections.BoostState,
                Key = "TcpDelAckTicks" + name,
                Default = "2"
            }).Value));
        }
        #endregion

        #region interfaceNames
        /// <summary>
        /// The subkeys of the network interfaces: the TCP values take effect there, not on the
        /// Interfaces key itself.
        /// </summary>
        private static string[] interfaceNames()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\Tcpip\Parameters\Interfaces"))
            {
                // A missing Interfaces key gives an empty array, so improve and restore then loop
                // over nothing.
                return key == null ? new string[0] : key.GetSubKeyNames();
            }
        }
        #endregion

        #region restoreDnsServers
        /// <summary>
        /// Resets the DNS server search order of every IP-enabled adapter, not only those
        /// changeDnsServer touched, then clears DnsServersChanged.
        /// </summary>
        private void restoreDnsServers()
        {
            ManagementClass
                objMC =
                    new ManagementClass("Win32_NetworkAdapterConfiguration");
            ManagementObjectCollection objMOC = objMC.GetInstances();
            foreach (ManagementObject objMO in objMOC)
            {
                if ((bool)objMO["IPEnabled"])
                {
                    ManagementBaseObject
                        newDNS =
                            objMO.GetMethodParameters("SetDNSServerSearchOrder");
                    if (newDNS != null)
                    {
                        // A null search order clears the servers set on the adapter instead of
                        // writing a saved list; the original servers are not kept anywhere.
                        newDNS["DNSServerSearchOrder"] = null;
                        // Not wrapped in try, so a failure here skips the flag reset below and
                        // leaves DnsServersChanged set.
                        objMO.InvokeMethod("SetDNSServerSearchOrder", newDNS,
                                           null);
                    }
                }
            }
            this.SettingsService.SetValue(new SettingsSetArgs()
            {
                Section = SettingsSections.BoostState,
                Key = "DnsServersChanged",
                Value = DefaultValue.No
            });
        }
        #endregion


		#endregion

		#endregion
    }
}
