/*
 * Key name constants for first-check delay and check period, each string equal to its field name.
 */
namespace Dalrotia.PrivacyPal.Core.Contracts
{
    public static class MyAKeys
    {
        public const string FirstCheckDelay = "FirstCheckDelay";
        public const string CheckPeriod = "CheckPeriod";
    }
}
