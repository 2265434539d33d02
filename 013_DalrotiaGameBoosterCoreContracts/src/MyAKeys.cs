/*
 * Setting keys for the first-check delay and the check period.
 */
namespace Dalrotia.GameBooster.Core.Contracts
{
    public static class MyAKeys
    {
        public static string FirstCheckDelay = "FirstCheckDelay";
        public static string CheckPeriod = "CheckPeriod";
    }
}
