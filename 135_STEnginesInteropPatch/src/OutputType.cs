/*
 * Scan result formats; ScanRunParameters defaults to Xml5, and Invalid is -1.
 */
namespace ST.Engines.Interop.Patch {

    public enum OutputType {
        Invalid = -1,
        Raw = 0,
        Xml5 = 0x1,  //default
        Xml4 = 0x2
    }
}
