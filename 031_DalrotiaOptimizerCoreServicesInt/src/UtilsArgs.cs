/*
 * Defines the utility requests: run an executable with parameters, check a process by name and get
 * a file's icon.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    /// <summary>
    /// This derives from Message directly rather than from DefaultArgs, unlike the other two types
    /// here.
    /// </summary>
    [Serializable]
    public class UtilsExecutionArgs : Message
    {
        public string Executable { get; set; }
        public string Parameters { get; set; }
    }

    [Serializable]
    public class UtilsGetProcessRunningArgs : DefaultArgs
    {
        public string Name { get; set; }
    }

    [Serializable]
    public class UtilsGetFileIconArgs : DefaultArgs
    {
        public string FileName { get; set; }
    }
}
