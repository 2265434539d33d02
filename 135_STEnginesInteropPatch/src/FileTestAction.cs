/*
 * Numbered file test modes, written as numbers to FiletestMode; no member has 4.
 */
namespace ST.Engines.Interop.Patch
{
    public enum FileTestAction
    {
        Delete = 0,
        Change = 1,
        Ignore = 2,
        Add = 3,
        OnlyCheckExistence = 5
    }
}
