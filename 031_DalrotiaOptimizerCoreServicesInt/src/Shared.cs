using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public enum SystemRestoreResult
    {
        Success,
        Failed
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
        Mixed = 4
    }

    /// <summary>
    /// Unknown is 0, so this is the default value of an uninitialized PowerMode.
    /// </summary>
    public enum PowerMode 
    {
        Unknown,
        Windows,
        Eco,
        Speed
    };
}
