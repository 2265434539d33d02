namespace ST.Engines.Interop.Patch {
    /// <summary>
    /// Represents the set of target machine types in a scan
    /// </summary>
    public enum TargetMachineTypeScanFilter : int {
        /// <summary>Represents machines that are intended to be used as workstations
        /// Also known as UserMachines</summary>
        WorkstationsOnly = 1,
        /// <summary>Represents machines that are intended to be used as servers
        /// Also known as NetworkMachines</summary>
        ServersOnly,
        /// <summary>Represents machines that are intended to be used as servers and workstation
        /// Also known as UserAndNetworkMachines</summary>
        ServersAndWorkstations,
    }

}
