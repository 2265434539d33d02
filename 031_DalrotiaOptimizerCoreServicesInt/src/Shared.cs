using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public enum SystemRestoreResult
    {
        Success,
        Failed,
        // Members the code uses.
        Complete,
        InProgress
    }

    /// <summary>
    /// Mixed, value 4, covers results that contain more than one type.
    /// </summary>
    public enum ResultItemType
    {
        File = 0,
        Registry = 1,
        Database = 2,
        Startup = 3,
        Mixed = 4,
        All = 5,
        // Members the code uses.
        Multiple
    }

    /// <summary>
    /// Unknown is 0, so this is the default value of an uninitialized PowerMode.
    /// </summary>
    public enum PowerMode 
    {
        Unknown,
        Windows,
        Eco,
        Speed,
        // Further names the UI uses.
        Custom, Performance = Speed,
        // The names the service profile changer gives the battery (Eco) and turbo (Speed) modes.
        Battery = Eco, Turbo = Speed,
    };
}
